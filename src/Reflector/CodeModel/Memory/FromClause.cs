/*
 * Represents a query from clause that binds a variable declaration to a source expression. Equals
 * and GetHashCode both use the variable and expression, and ToString renders "from <variable> in
 * <expression>" with invariant culture. Failures are reported through ExceptionReporter.Report and
 * rethrown.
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
    [TypeId((short) 874)]
    public sealed class FromClause : IFromClause
	{
        private IVariableDeclaration variable;
        private IExpression expression;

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
					ExceptionReporter.Report ( Ex, 7958, this );
					throw;
				}
			}
			set
			{
				try
				{
					variable = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7959, this, value );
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
					ExceptionReporter.Report ( Ex, 7960, this );
					throw;
				}
			}
			set
			{
				try
				{
					expression = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7961, this, value );
					throw;
				}
			}
		}

		public override int GetHashCode ()
		{
			try
			{
				// Sums the two parts' hash codes; both must be set, or NullReferenceException is
				// reported and rethrown.
				return ( Variable.GetHashCode () + Expression.GetHashCode () );
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7962, this );
				throw;
			}
		}

		public override bool Equals ( object obj )
		{
			IFromClause otherClause = null;
			try
			{
				if ( this == obj )
					return true;

				otherClause = obj as IFromClause;
				if ( otherClause != null )
				{
					// Compares the variable first, then the expression, through each part's
					// Equals. This instance's parts must be non-null, while the other clause's
					// parts are passed in as they are.
					if ( !Variable.Equals ( otherClause.Variable ) )
					{
						return false;
					}
					if ( !Expression.Equals ( otherClause.Expression ) )
					{
						return false;
					}
					return true;
				}

				return false;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7963, otherClause, this, obj );
				throw;
			}
		}

		public override string ToString ()
		{
			StringWriter writer = null;
			string text = null;
			try
			{
				// Invariant culture keeps the output independent of the current thread culture;
				// for example, variable text x and expression text items give "from x in items".
				writer = new StringWriter ( CultureInfo.InvariantCulture );
				writer.Write ( "from " );
				writer.Write ( Variable.ToString () );
				writer.Write ( " in " );
				writer.Write ( Expression.ToString () );

				text = writer.ToString ();

				writer.Close ();
				return text;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7964, writer, text, this );
				throw;
			}
		}

		/// <summary>
		/// Does no work; both parts start null and must be set before hashing, comparing or
		/// rendering.
		/// </summary>
		public FromClause ()
		{
			try
			{
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7965, this );
				throw;
			}
		}
    }
}
