/*
 * Represents a try statement as a Try block, a list of catch clauses created on first read, and
 * Finally and Fault blocks. Equality compares Try, Finally and Fault, then the catch clauses
 * pairwise in order, and the hash uses only the Try block. Equals and ToString call members on
 * Try, Finally and Fault directly, so those blocks must be set on this side. StartIlOffset
 * tolerates null blocks.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class TryCatchFinallyStatement : Statement, ITryCatchFinallyStatement
	{
		public TryCatchFinallyStatement()
		{
		}
		
		private IBlockStatement body;
		public IBlockStatement Try
		{
			get
			{
				return this.body;
			}
			set
			{
				if (this.body != value)
				{
					this.body = value;
				}
			}
		}

		private ICatchClauseCollection catchClauses;
		public ICatchClauseCollection CatchClauses
		{
			get
			{
				if (this.catchClauses == null)
				{
					this.catchClauses = new CatchClauseCollection();
				}
				return this.catchClauses;
			}
		}

		private IBlockStatement @finally;
		public IBlockStatement Finally
		{
			get
			{
				return this.@finally;
			}
			set
			{
				if (this.@finally != value)
				{
					this.@finally = value;
				}
			}
		}

		private IBlockStatement fault;
		public IBlockStatement Fault
		{
			get
			{
				return this.fault;
			}
			set
			{
				if (this.fault != value)
				{
					this.fault = value;
				}
			}
		}

		// object
		
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			ITryCatchFinallyStatement that = obj as ITryCatchFinallyStatement;
			if (that != null)
			{
				if (!this.Try.Equals(that.Try))
				{
					return false;
				}
				
				if (!this.Finally.Equals(that.Finally))
				{
					return false;
				}
				
				if (!this.Fault.Equals(that.Fault))
				{
					return false;
				}
				
				if (this.CatchClauses.Count != that.CatchClauses.Count)
				{
					return false;
				}
				
				for (int i = 0; i < this.CatchClauses.Count; i++)
				{
					if (!this.CatchClauses[i].Equals(that.CatchClauses[i]))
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
			return this.Try.GetHashCode();
		}

		/// <summary>
		/// Sections are written in try, catch, fault, finally order. A finally section is printed
		/// when it has statements, or when there is neither a non-empty fault block nor any catch
		/// clause, so a bare try still shows an empty finally.
		/// </summary>
		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write("try ");
				writer.WriteLine();
				writer.Write(this.Try.ToString());
				foreach (ICatchClause clause in this.CatchClauses)
				{
					// Only the clause variable is printed, not its condition, and the two writes
					// leave two spaces after "catch".
					writer.Write("catch ");
					writer.Write(" ");
					writer.Write(clause.Variable.ToString());
					writer.WriteLine();
					writer.Write(clause.Body.ToString());
				}
				
				if (this.Fault.Statements.Count > 0)
				{
					writer.Write("fault ");
					writer.WriteLine();
					writer.Write(this.Fault.ToString());
				}
				
				if ((this.Finally.Statements.Count > 0) || ((this.Fault.Statements.Count == 0) && (this.CatchClauses.Count == 0)))
				{
					writer.Write("finally ");
					writer.WriteLine();
					writer.Write(this.Finally.ToString());
				}
				
				return writer.ToString();
			}
		}

		/// <summary>
		/// When a Try block exists, the result is the smaller non-negative of the base offset and
		/// the Try block's offset, and the finally, fault and catch parts are skipped. Only without
		/// a Try block are those parts used, each lowering the offset when its own value is
		/// non-negative and smaller. Example: base -1, finally 20 and catch condition 14 give 14.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = base.StartIlOffset;
				if (this.body != null)
				{
					int off = this.body.StartIlOffset;
					if (off >= 0)
					{
						if ((offset < 0) || (off < offset))
						{
							offset = off;
						}
					}
					return offset;
				}
				
				if (this.@finally != null)
				{
					int off = this.@finally.StartIlOffset;
					if (off >= 0)
					{
						if ((offset < 0) || (off < offset))
						{
							offset = off;
						}
					}
				}
				
				if (this.fault != null)
				{
					int off = this.fault.StartIlOffset;
					if (off >= 0)
					{
						if ((offset < 0) || (off < offset))
						{
							offset = off;
						}
					}
				}
				
				if (this.catchClauses != null)
				{
					foreach (ICatchClause clause in this.catchClauses)
					{
						// A catch clause's offset comes from its filter condition when present,
						// otherwise from its body.
						int off = (clause.Condition != null) ? clause.Condition.StartIlOffset : clause.Body.StartIlOffset;
						if (off >= 0)
						{
							if ((offset < 0) || (off < offset))
							{
								offset = off;
							}
						}
					}
				}
				
				return offset;
			}
		}
	}
}
