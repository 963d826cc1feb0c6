/*
 * Represents a fixed statement made of a variable declaration, the expression it is initialised
 * from, and a body block. Its start offset comes from the expression when known. Equals,
 * GetHashCode and ToString each use all three parts. Any exception is reported through
 * ExceptionReporter.Report and rethrown.
 */
using System;
using System.Globalization;
using System.IO;
using Diagnostics;
using Reflector;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId((short) 871)]
    public sealed class FixedStatement : Statement, IFixedStatement
	{
        private IVariableDeclaration variable;
        private IExpression expression;
        private IBlockStatement body;

        public override int StartIlOffset
        {
            get
            {
            int startOffset = 0;
            try
            {
                // Expression must be set, or NullReferenceException is raised and reported. An
                // offset of 0 or more is used as it is (7 gives 7), while a negative one such as
                // -1 defers to base.StartIlOffset.
                startOffset = this.Expression.StartIlOffset;

                if (startOffset >= 0)
                    return startOffset;

                return base.StartIlOffset;
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7924, (object) startOffset, this);
                throw;
            }
        }
        }

        public IVariableDeclaration Variable
		{
			get
			{
				try
				{
					return variable;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7925, this );
					throw;
				}
			}
			set
			{
				try
				{
					if ( variable != value )
					{
						variable = value;
					}
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7926, this, value );
					throw;
				}
			}
		}

		public IExpression Expression
		{
			get
			{
				try
				{
					return expression;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7927, this );
					throw;
				}
			}
			set
			{
				try
				{
					if ( expression != value )
					{
						expression = value;
					}
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7928, this, value );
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
					ExceptionReporter.Report ( Ex, 7929, this );
					throw;
				}
			}
			set
			{
				try
				{
					if ( body != value )
					{
						body = value;
					}
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7930, this, value );
					throw;
				}
			}
		}

		public override bool Equals ( object obj )
		{
			IFixedStatement otherStatement = null;
			try
			{
				if ( this == obj )
					return true;

				otherStatement = obj as IFixedStatement;
				if ( otherStatement != null )
				{
					// All three parts of this instance must be non-null, since each is compared by
					// calling its Equals; the first mismatch ends the check.
					if ( !Variable.Equals ( otherStatement.Variable ) )
					{
						return false;
					}
					if ( !Expression.Equals ( otherStatement.Expression ) )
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
				ExceptionReporter.Report ( ex, 7931, otherStatement, this, obj );
				throw;
			}
		}

		public override int GetHashCode ()
		{
			try
			{
				// Sums the hash codes of the three parts that Equals compares, so equal statements
				// hash alike when those parts agree; any null part throws.
				return ( Variable.GetHashCode () + Expression.GetHashCode () + Body.GetHashCode () );
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7932, this );
				throw;
			}
		}

		public override string ToString ()
		{
			StringWriter writer = null;
			string text = null;
			try
			{
				// Uses a culture-invariant writer. The header with variable and expression goes on
				// one line, then the body on the next, followed by a line break.
				writer = new StringWriter ( CultureInfo.InvariantCulture );
				writer.Write ( "fixed (" );
				writer.Write ( Variable.ToString () );
				writer.Write ( ") " );
				writer.Write ( Expression.ToString () );
				writer.Write ( ")" );
				writer.WriteLine ();
				writer.Write ( Body.ToString () );
				writer.WriteLine ();

				text = writer.ToString ();

				writer.Close ();
				return text;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7933, writer, text, this );
				throw;
			}
		}

		/// <summary>
		/// Does no work; the three parts start null and must all be set before Equals, GetHashCode
		/// or ToString is used, and Expression must be set before StartIlOffset.
		/// </summary>
		public FixedStatement ()
		{
			try
			{
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7934, this );
				throw;
			}
		}
    }
}
