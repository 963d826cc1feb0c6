/*
 * Models a switch statement as a switched expression plus an ordered, lazily created collection of
 * cases. Equals compares the expression and then each case by position, and the hash uses only the
 * expression. ToString renders a C#-like block in which each case's own text is indented by two
 * spaces.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Globalization;
	using System.IO;

	public sealed class SwitchStatement : Statement, ISwitchStatement
	{
		private IExpression expression;
		private ISwitchCaseCollection cases;

		#region ISwitchStatement Members

		public IExpression Expression
		{
			get
			{
				return this.expression;
			}
			set
			{
				if (this.expression != value)
				{
					this.expression = value;
				}
			}
		}

		public ISwitchCaseCollection Cases
		{
			get
			{
				if (this.cases == null)
				{
					// The collection is created on first read, so Cases never returns null and a
					// new statement reports zero cases.
					this.cases = new SwitchCaseCollection();
				}
				return this.cases;
			}
		}

		#endregion

		#region Object Overrides and Operators

		public override bool Equals(object obj)
		{
			int index;

			if (this == obj)
			{
				return true;
			}

			ISwitchStatement statement = obj as ISwitchStatement;
			if (statement != null)
			{
				if (!this.Expression.Equals(statement.Expression))
				{
					return false;
				}
				if (this.Cases.Count != statement.Cases.Count)
				{
					return false;
				}
				// Cases are matched by index, so the same cases in a different order make two
				// statements unequal.
				for (index = 0; index < this.Cases.Count; index++)
				{
					if (!this.Cases[index].Equals(statement.Cases[index]))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return this.Expression.GetHashCode();
		}

		public override string ToString()
		{
			using (StringWriter output = new StringWriter(CultureInfo.InvariantCulture))
			{
				output.Write("switch (");
				output.Write(this.Expression);
				output.Write(")");
				output.WriteLine();
				output.Write("{");
				output.WriteLine();

				for (int indexCase = 0; indexCase < this.Cases.Count; indexCase++)
				{
					// Each case's text is split into lines and written back with two leading
					// spaces, so multi-line cases stay indented inside the braces; a blank line
					// follows every case.
					using (StringReader reader = new StringReader(this.Cases[indexCase].ToString()))
					{
						while (reader.Peek() != -1)
						{
							output.WriteLine("  " + reader.ReadLine());
						}
					}
					output.WriteLine();
				}

				output.Write("}");
				output.WriteLine();

				return output.ToString();
			}
		}

		#endregion

		#region IHasIlOffset Members

		public override int StartIlOffset
		{
			// The start offset comes from the switched expression alone.
			get { return this.expression.StartIlOffset; }
		}

		#endregion
	}
}
