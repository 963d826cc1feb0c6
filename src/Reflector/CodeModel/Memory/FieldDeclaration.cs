/*
 * Holds an in-memory description of a field: name, declaring and field types, an initializer
 * expression, custom attributes, documentation text, a Hashtable exposed as ConstructionIlOffset,
 * and several attributes packed as bits of one ushort. The declaration also acts as its own
 * reference: Resolve returns itself, and Equals and CompareTo accept any IFieldReference and hand
 * the comparison to AssemblyUtilities. Each accessor catches any exception, reports it to
 * ExceptionReporter.Report with an integer code, the instance and any incoming value, and rethrows
 * it unchanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Diagnostics;
using Internal;
using App.Metadata;
using Reflector;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId((short) 865)]
    public sealed class FieldDeclaration : IFieldDeclaration
	{
		/// <summary>
		/// Created together with the instance, unlike attributes, so ConstructionIlOffset is
		/// non-null until a caller replaces it; its setter accepts any Hashtable, null included.
		/// </summary>
		private Hashtable constructionIlOffset = new Hashtable ();

		public IFieldReference GenericField
		{
			get
			{
				try
				{
					return genericField;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7826, this );
					throw;
				}
			}
			set
			{
				try
				{
					genericField = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7827, this, value );
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the same instance, so a caller holding it as IFieldReference resolves to this
		/// very object.
		/// </summary>
		public IFieldDeclaration Resolve()
		{
			return this;
		}

		public IType DeclaringType
		{
			get
			{
				try
				{
					return declaringType;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7829, this );
					throw;
				}
			}
			set
			{
				try
				{
					declaringType = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7830, this, value );
					throw;
				}
			}
		}

		public string Name
		{
			get
			{
				try
				{
					return name;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7831, this );
					throw;
				}
			}
			set
			{
				try
				{
					name = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7832, this, value );
					throw;
				}
			}
		}

		public IType FieldType
		{
			get
			{
				try
				{
					return fieldType;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7833, this );
					throw;
				}
			}
			set
			{
				try
				{
					fieldType = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7834, this, value );
					throw;
				}
			}
		}

		public FieldVisibility Visibility
		{
			get
			{
				try
				{
					// The low three bits (mask 0x0007) hold the FieldVisibility value as a number
					// from 0 to 7; higher bits are masked off before the cast.
					return ( FieldVisibility ) ( flags & 0x0007 );
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7835, this );
					throw;
				}
			}
			set
			{
				try
				{
					// Clears the three low bits and ORs in the enum's numeric value without
					// masking it, so the value must fit in 0 to 7 to leave the other flag bits
					// alone. For example, flags 0x0010 with a visibility of numeric value 6
					// becomes 0x0016.
					flags = ( ushort ) ( flags & ~0x0007 | ( int ) value );
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7836, this, (object)value );
					throw;
				}
			}
		}

		public bool Static
		{
			get
			{
				try
				{
					return ( flags & 0x0010 ) != 0;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7837, this );
					throw;
				}
			}
			set
			{
				try
				{
					// Each boolean flag uses clear-then-set on its own bit: Static 0x0010,
					// ReadOnly 0x0020, Literal 0x0040, SpecialName 0x0200 and RuntimeSpecialName
					// 0x0400. For example, flags 0x0006 with Static set true becomes 0x0016, and
					// with Static set false stays 0x0006.
					flags = ( ushort ) ( flags & ~0x0010 | ( value ? 0x0010 : 0 ) );
				}
				catch ( Exception x )
				{
					ExceptionReporter.Report ( x, 7838, this, (object)value );
					throw;
				}
			}
		}

		public bool ReadOnly
		{
			get
			{
				try
				{
					return ( flags & 0x0020 ) != 0;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7839, this );
					throw;
				}
			}
			set
			{
				try
				{
					flags = ( ushort ) ( flags & ~0x0020 | ( value ? 0x0020 : 0 ) );
				}
				catch ( Exception x )
				{
					ExceptionReporter.Report ( x, 7840, this, (object)value );
					throw;
				}
			}
		}

		public bool Literal
		{
			get
			{
				try
				{
					return ( flags & 0x0040 ) != 0;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7841, this );
					throw;
				}
			}
			set
			{
				try
				{
					flags = ( ushort ) ( flags & ~0x0040 | ( value ? 0x0040 : 0 ) );
				}
				catch ( Exception x )
				{
					ExceptionReporter.Report ( x, 7842, this, (object)value );
					throw;
				}
			}
		}

		public bool SpecialName
		{
			get
			{
				try
				{
					return ( flags & 0x0200 ) != 0;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7843, this );
					throw;
				}
			}
			set
			{
				try
				{
					flags = ( ushort ) ( flags & ~0x0200 | ( value ? 0x0200 : 0 ) );
				}
				catch ( Exception x )
				{
					ExceptionReporter.Report ( x, 7844, this, (object)value );
					throw;
				}
			}
		}

		public bool RuntimeSpecialName
		{
			get
			{
				try
				{
					return ( flags & 0x0400 ) != 0;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7845, this );
					throw;
				}
			}
			set
			{
				try
				{
					flags = ( ushort ) ( flags & ~0x0400 | ( value ? 0x0400 : 0 ) );
				}
				catch ( Exception x )
				{
					ExceptionReporter.Report ( x, 7846, this, (object)value );
					throw;
				}
			}
		}

		public IExpression Initializer
		{
			get
			{
				try
				{
					return initializer;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7847, this );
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
					ExceptionReporter.Report ( e, 7848, this, value );
					throw;
				}
			}
		}

		public ICustomAttributeCollection Attributes
		{
			get
			{
				try
				{
					// Created on first read and then reused; with no setter, the collection can
					// neither be replaced nor reset to null.
					if ( attributes == null )
					{
						attributes = new CustomAttributeCollection ();
					}
					return attributes;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7849, this );
					throw;
				}
			}
		}

		public string Documentation
		{
			get
			{
				try
				{
					return documentation;
				}
				catch ( Exception Ex )
				{
					ExceptionReporter.Report ( Ex, 7850, this );
					throw;
				}
			}
			set
			{
				try
				{
					documentation = value;
				}
				catch ( Exception e )
				{
					ExceptionReporter.Report ( e, 7851, this, value );
					throw;
				}
			}
		}

		/// <summary>
		/// Identity is checked first. Other IFieldReference values are compared by
		/// AssemblyUtilities.FieldEquals, and non-field objects are unequal.
		/// </summary>
		public override bool Equals ( object obj )
		{
			IFieldReference otherField = null;
			try
			{
				if ( this == obj )
					return true;

				otherField = obj as IFieldReference;
				if ( otherField != null )
					return ( AssemblyUtilities.FieldEquals( this, otherField ) );

				return false;
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7852, otherField, this, obj );
				throw;
			}
		}

		public override int GetHashCode ()
		{
			try
			{
				// A null Name throws NullReferenceException here, which is reported and rethrown.
				return ( Name.GetHashCode () );
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7853, this );
				throw;
			}
		}

		public override string ToString ()
		{
			try
			{
				return Name;
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7854, this );
				throw;
			}
		}

		#region IComparable Members

		public int CompareTo ( object obj )
		{
			IFieldReference otherField = null;

			try
			{
				// Unlike Equals there is no identity check, so comparing an instance with itself
				// also goes through CompareFields. Anything not an IFieldReference, null included,
				// throws NotSupportedException, which the catch below reports before it
				// propagates.
				otherField = obj as IFieldReference;
				if (otherField != null)
					return (AssemblyUtilities.CompareFields(this, otherField));
	
				throw new NotSupportedException();
			}
			catch ( Exception ex )
			{
				ExceptionReporter.Report ( ex, 7855, otherField, this, obj );
				throw;
			}
		}

		#endregion

        public Hashtable ConstructionIlOffset
        {
            get
            {
                try
                {
                    return constructionIlOffset;
                }
                catch (Exception Ex)
                {
                    ExceptionReporter.Report(Ex, 7856, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    constructionIlOffset = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7857, this, value);
                    throw;
                }
            }
        }

		/// <summary>
		/// Does no work; fields take their declared defaults, so flags is 0 (visibility value 0 and
		/// every flag false) and only constructionIlOffset is non-null.
		/// </summary>
		public FieldDeclaration ()
		{
			try
			{
			}
			catch ( Exception Ex )
			{
				ExceptionReporter.Report ( Ex, 7858, this );
				throw;
			}
		}

        /// <summary>
        /// Field storage follows the members; flags is the single ushort read and written by
        /// Visibility and the five boolean flag properties.
        /// </summary>
        private ICustomAttributeCollection attributes = null;
		private IType declaringType;
		private string name = null;
		private IType fieldType = null;
		private IExpression initializer = null;
		private ushort flags;
		private string documentation = null;
		private IFieldReference genericField = null;
	}
}
