/*
 * Represents a block statement as an ordered list of statements, created on first read. Two blocks
 * are equal when they hold the same number of statements and each pair at the same index is equal,
 * and the hash is just the count. ToString prints the statements between braces and indents each
 * of their lines by two spaces.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class BlockStatement : Statement, IBlockStatement
	{
		public BlockStatement()
		{
		}
		
		// IBlockStatement

		private IStatementCollection statements;
		public IStatementCollection Statements
		{
			get
			{
				if (this.statements == null)
				{
					this.statements = new StatementCollection();
				}
				return this.statements;
			}
		}
		
		// object
		
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			IBlockStatement that = obj as IBlockStatement;
			if (that != null)
			{
				if (this.Statements.Count != that.Statements.Count)
				{
					return false;
				}
				
				for (int i = 0; i < this.Statements.Count; i++)
				{
					if (!this.Statements[i].Equals(that.Statements[i]))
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
			return this.Statements.Count;
		}

		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.WriteLine("{");
				foreach (IStatement statement in this.Statements)
				{
					// A null entry becomes an empty line, so every slot in the list still produces
					// output.
					if (statement == null)
					{
						writer.Write(string.Empty);
						writer.WriteLine();
					}
					else
					{
						using (StringReader reader = new StringReader(statement.ToString()))
						{
							while (reader.Peek() != -1)
							{
								writer.WriteLine("  " + reader.ReadLine());
							}
						}
					}
				}
				writer.Write('}');
				writer.WriteLine();
				
				return writer.ToString();
			}
		}

		/// <summary>
		/// Starts from the base offset and scans statements in order. The first non-negative offset
		/// that is below the current value, or any non-negative offset when the base is negative,
		/// replaces it and ends the loop. Later statements are not checked, so a smaller offset
		/// further down is never seen.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = base.StartIlOffset;
				if (this.statements != null && this.statements.Count > 0)
				{
					foreach (IStatement statement in this.Statements)
					{
						if (statement != null)
						{
							int off = statement.StartIlOffset;
							if (off >= 0)
							{
								if ((offset < 0) || (off < offset))
								{
									offset = off;
									break;
								}
							}
						}
					}
				}
				return offset;
			}
		}
	}
}
