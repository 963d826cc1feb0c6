/*
 * Holds a label together with the statement it marks, which may be absent. Equality needs the
 * names to match and the statements to match, with null matching only null. The hash uses the name
 * alone. Name must be set before comparing, hashing or printing.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class LabeledStatement : Statement, ILabeledStatement
	{
		public override int StartIlOffset
		{
			get
			{
				if(this.statement != null)
				{
					// A negative offset from the wrapped statement is treated as unknown, and the
					// base class offset is used instead.
					int offset = this.statement.StartIlOffset;
					if(offset >= 0)
						return offset;
				}
				return base.StartIlOffset;
			}
		}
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
		public IStatement Statement
		{
			get
			{
				return this.statement;
			}
			set
			{
				if (this.statement != value)
				{
					this.statement = value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			ILabeledStatement instance = obj as ILabeledStatement;
			if(instance != null)
			{
				if(!this.Name.Equals(instance.Name))
					return false;

				if(this.Statement != null)
				{
					if(!this.Statement.Equals(instance.Statement))
						return false;
				}
				else if(instance.Statement != null)
				{
					return false;
				}

				return true;
			}
			return false;
		}
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
		public override string ToString()
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				// With a statement this prints the label, a newline and then the statement.
				// Without one it prints "L:;" and a newline, so an empty label still forms a
				// complete statement.
				writer.Write(this.Name + ":");

				if(this.Statement != null)
				{
					writer.WriteLine();
					writer.Write(this.Statement);
				}
				else
				{
					writer.Write(";");
					writer.WriteLine();
				}

				return writer.ToString();
			}
		}

		private string name;
		private IStatement statement;
	}
}
