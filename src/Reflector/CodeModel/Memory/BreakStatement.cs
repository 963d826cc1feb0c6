/*
 * Represents a break statement with no state. Every IBreakStatement counts as equal, the hash is a
 * constant 0, and the text is "break" followed by a line break.
 */
using System;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class BreakStatement : Statement, IBreakStatement, IStatement
	{
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IBreakStatement breakStatement = obj as IBreakStatement;
			if (breakStatement != null)
			{
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				stringWriter.Write("break");
				stringWriter.WriteLine();
				return stringWriter.ToString();
			}
		}
	}
}
