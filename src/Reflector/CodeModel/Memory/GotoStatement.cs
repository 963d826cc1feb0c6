/*
 * Holds a goto statement as just its target label name. Two gotos are equal when their names
 * match, and the hash uses the name, so Name must be set before either is used.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class GotoStatement : Statement, IGotoStatement
	{
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (this.name != value)
				{
					this.name = value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			IGotoStatement instance = obj as IGotoStatement;
			return (instance != null) ? this.Name == instance.Name : false;
		}
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
		public override string ToString()
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				// Renders as "goto L;" followed by a newline, so consecutive statements print on
				// separate lines.
				writer.Write("goto " + this.Name + ";");
				writer.WriteLine();
				return writer.ToString();
			}
		}

		private string name;
	}
}
