/*
 * Represents a for loop with an initializer statement, a condition expression, an increment
 * statement and a body block. Equals treats the initializer and increment as optional but compares
 * condition and body directly. GetHashCode uses the body alone, and ToString renders a for header
 * followed by the body. Exceptions are reported through ExceptionReporter.Report and rethrown.
 */
using System;
using System.IO;
using Diagnostics;
using Reflector;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId((short) 873)]
    public sealed class ForStatement : Statement, IForStatement
	{
        private IStatement initializer;
        private IExpression condition;
        private IStatement increment;
        private IBlockStatement body;

        public IStatement Initializer
		{
			get
			{
				try
				{
					return initializer;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7946, this );
					throw;
				}
			}
			set
			{
				try
				{
					initializer = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7947, this, value );
					throw;
				}
			}
		}

		public IExpression Condition
		{
			get
			{
				try
				{
					return condition;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7948, this );
					throw;
				}
			}
			set
			{
				try
				{
					condition = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7949, this, value );
					throw;
				}
			}
		}

		public IStatement Increment
		{
			get
			{
				try
				{
					return increment;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7950, this );
					throw;
				}
			}
			set
			{
				try
				{
					increment = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7951, this, value );
					throw;
				}
			}
		}

		public IBlockStatement Body
		{
			get
			{
				try
				{
					return body;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7952, this );
					throw;
				}
			}
			set
			{
				try
				{
					body = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7953, this, value );
					throw;
				}
			}
		}

		public override bool Equals ( object obj )
		{
			IForStatement otherStatement = null;
			try
			{
				if ( this == obj )
					return true;

				otherStatement = obj as IForStatement;
				if ( otherStatement != null )
				{
					// Initializer and Increment may be null: a pair of nulls matches, and a null
					// against a value does not. Condition and Body have no such check, so on this
					// instance they must be set.
					if ( Initializer != null )
					{
						if ( !Initializer.Equals ( otherStatement.Initializer ) )
						{
							return false;
						}
					}
					else if ( otherStatement.Initializer != null )
					{
						return false;
					}
					if ( !Condition.Equals ( otherStatement.Condition ) )
					{
						return false;
					}
					if ( Increment != null )
					{
						if ( !Increment.Equals ( otherStatement.Increment ) )
						{
							return false;
						}
					}
					else if ( otherStatement.Increment != null )
					{
						return false;
					}
					if ( !Body.Equals ( otherStatement.Body ) )
					{
						return false;
					}
					return true;
				}

				return false;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7954, otherStatement, this, obj );
				throw;
			}
		}

		public override int GetHashCode ()
		{
			try
			{
				// Hashing only Body stays consistent with Equals, which returns true for distinct
				// instances only after the bodies compare equal; statements that differ only in
				// their header parts share a hash.
				return ( Body.GetHashCode () );
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7955, this );
				throw;
			}
		}

		public override string ToString ()
		{
			StringWriter writer = null;
			IExpressionStatement initStatement = null, incrStatement = null;
			string text = null;
			try
			{
				writer = new StringWriter ();
				writer.Write ( "for (" );
				// An ExpressionStatement's own ToString adds ";" and a line break, so its inner
				// expression is written instead to keep the header on one line, as in "for (i = 0;
				// i < n; i++)". Other statement kinds use their own ToString, and a null part
				// writes nothing.
				initStatement = Initializer as IExpressionStatement;
				if ( initStatement != null )
				{
					writer.Write ( initStatement.Expression.ToString () );
				}
				else if ( Initializer != null )
				{
					writer.Write ( Initializer.ToString () );
				}
				writer.Write ( "; " );
				// TextWriter.Write(object) writes nothing for null, so a missing condition leaves
				// "; ; " in the header instead of throwing.
				writer.Write ( Condition );
				writer.Write ( "; " );
				incrStatement = Increment as IExpressionStatement;
				if ( incrStatement != null )
				{
					writer.Write ( incrStatement.Expression.ToString () );
				}
				else if ( Increment != null )
				{
					writer.Write ( Increment.ToString () );
				}
				writer.Write ( ")" );
				writer.WriteLine ();
				// The body goes on its own line, followed by an extra blank line.
				writer.WriteLine ( Body );
				writer.WriteLine ();

				text = writer.ToString ();

				writer.Close ();

				return text;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7956, writer, initStatement, incrStatement, text, this );
				throw;
			}
		}

		public ForStatement ()
		{
			try
			{
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7957, this );
				throw;
			}
		}
    }
}
