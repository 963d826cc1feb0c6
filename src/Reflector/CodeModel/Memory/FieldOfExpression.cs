/*
 * Represents a fieldof expression over a field reference with an optional type reference. Equals
 * needs matching fields and treats two null types as equal, GetHashCode uses only the field, and
 * ToString renders the fieldof(...) text with invariant culture. Failures are reported through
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
    [TypeId((short) 867)]
    public sealed class FieldOfExpression : Expression, IFieldOfExpression
	{
        private IFieldReference field;
        private ITypeReference type;

		public IFieldReference Field
		{
			get
			{
				try
				{
					return field;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7876, this );
					throw;
				}
			}
			set
			{
				try
				{
					field = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7877, this, value );
					throw;
				}
			}
		}

		public ITypeReference Type
		{
			get
			{
				try
				{
					return type;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7878, this );
					throw;
				}
			}
			set
			{
				try
				{
					type = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7879, this, value );
					throw;
				}
			}
		}

		public override bool Equals ( object obj )
		{
			IFieldOfExpression otherExpression = null;
			try
			{
				if ( this == obj )
					return true;

				otherExpression = obj as IFieldOfExpression;
				if ( otherExpression != null )
				{
					// This instance's Field must be set, or NullReferenceException is thrown,
					// reported and rethrown.
					if ( !Field.Equals ( otherExpression.Field ) )
					{
						return false;
					}
					// Type is optional: two nulls count as a match, while one null and one set
					// value count as a mismatch.
					if ( Type != null )
					{
						if ( !Type.Equals ( otherExpression.Type ) )
						{
							return false;
						}
					}
					else if ( otherExpression.Type != null )
					{
						return false;
					}
					return true;
				}

				return false;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7880, otherExpression, this, obj );
				throw;
			}
		}

		public override int GetHashCode ()
		{
			try
			{
				// Hashing only Field stays consistent with Equals, because equal expressions must
				// have equal fields whatever their types.
				return ( Field.GetHashCode () );
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7881, this );
				throw;
			}
		}

		public override string ToString ()
		{
			StringWriter writer = null;
			string text = null;
			try
			{
				writer = new StringWriter ( CultureInfo.InvariantCulture );
				writer.Write ( "fieldof(" );
				writer.Write ( Field.ToString () );
				// The type part is written only when present, giving for example "fieldof(f)" or
				// "fieldof(f, T)" with each operand's own ToString text.
				if ( Type != null )
				{
					writer.Write ( ", " );
					writer.Write ( Type.ToString () );
				}
				writer.Write ( ")" );

				text = writer.ToString ();

				writer.Close ();
				return text;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7882, writer, text, this );
				throw;
			}
		}

		public FieldOfExpression ()
		{
			try
			{
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7883, this );
				throw;
			}
		}
    }
}
