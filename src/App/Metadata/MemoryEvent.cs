/*
 * Represents one event of a loaded type as an event declaration that reads its name and type
 * lazily from the declaring type's module by stored indexes. Identity, ordering and hashing go
 * through the name and through AssemblyUtilities. Most setters throw NotSupportedException: only
 * the add, remove and invoke accessors and the two flag bits can be changed after construction.
 * Custom attributes are attached one at a time through AddAttribute.
 */
using Reflector.CodeModel;

using System;

namespace App.Metadata
{
	internal sealed class MemoryEvent : IEventDeclaration, IMemberDeclaration, ICustomAttributeProvider, IDocumentationProvider, IEventReference, IMemberReference, IComparable
	{
		private TypeDefinition declaringType;
		private ICustomAttribute[] attributes;
		/// <summary>
		/// Raw event flag bits; bit 512 is SpecialName and bit 1024 is RuntimeSpecialName, and the
		/// other bits are kept as given.
		/// </summary>
		private ushort flags;
		private int nameIndex;
		private int typeIndex;
		private IMethodReference addMethod;
		private IMethodReference removeMethod;
		private IMethodReference invokeMethod;

		/// <summary>
		/// Accessor methods start null and are assigned through their property setters after
		/// construction.
		/// </summary>
		public MemoryEvent(TypeDefinition declaringType, ushort flags, int nameIndex, int typeIndex)
		{
			this.declaringType = declaringType;
			this.flags = flags;
			this.nameIndex = nameIndex;
			this.typeIndex = typeIndex;
			this.addMethod = null;
			this.removeMethod = null;
			this.invokeMethod = null;
		}

		/// <summary>
		/// Hashes by name only, so events with equal names share a bucket; each call reads the name
		/// from the module heap again.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}

		/// <summary>
		/// The reference check is a shortcut; any other IEventReference is compared by
		/// AssemblyUtilities.EventEquals, and a non-event object yields false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IEventReference reference1 = (obj as IEventReference);
			if (reference1 != null)
			{
				return AssemblyUtilities.EventEquals(this, reference1);
			}
			return false;
		}

		/// <summary>
		/// Non-event arguments, null included, throw NotSupportedException instead of comparing.
		/// </summary>
		public int CompareTo(object obj)
		{
			IEventReference reference1 = (obj as IEventReference);
			if (reference1 != null)
			{
				return AssemblyUtilities.CompareEvents(this, reference1);
			}
			throw new NotSupportedException();
		}

		public override string ToString()
		{
			return (this.DeclaringType.ToString() + "." + this.Name);
		}

		public IEventReference GenericEvent
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IEventDeclaration Resolve()
		{
			return this;
		}

		public IType DeclaringType
		{
			get
			{
				return this.declaringType;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public string Name
		{
			get
			{
				// The name is not cached; each read resolves nameIndex through the module.
				return this.declaringType.GetModule().GetHeapString(this.nameIndex);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public ITypeReference EventType
		{
			get
			{
				// Resolved with the declaring type as the generic context on every read.
				return (ITypeReference) this.declaringType.GetModule().ResolveGenericType(this.typeIndex, this.declaringType, null);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IMethodReference AddMethod
		{
			get
			{
				return this.addMethod;
			}
			set
			{
				this.addMethod = value;
			}
		}

		public IMethodReference InvokeMethod
		{
			get
			{
				return this.invokeMethod;
			}
			set
			{
				this.invokeMethod = value;
			}
		}

		public IMethodReference RemoveMethod
		{
			get
			{
				return this.removeMethod;
			}
			set
			{
				this.removeMethod = value;
			}
		}

		public bool SpecialName
		{
			get
			{
				return ((this.flags & ((ushort) 512)) != 0);
			}
			set
			{
				// Clears the bit and then ORs it back when true; for example flags 1536 with false
				// gives 1024, and with true gives 1536.
				this.flags = (ushort) ((this.flags & ~((ushort) 512)) | (value ? ((ushort) 512) : ((ushort) 0)));
			}
		}

		public bool RuntimeSpecialName
		{
			get
			{
				return ((this.flags & ((ushort) 1024)) != 0);
			}
			set
			{
				this.flags = (ushort) ((this.flags & ~((ushort) 1024)) | (value ? ((ushort) 1024) : ((ushort) 0)));
			}
		}

		public ICustomAttributeCollection Attributes
		{
			get
			{
				// The module's attribute load is triggered before the field is read; with no
				// attributes a shared empty collection is returned.
				this.declaringType.GetModule().LoadCustomAttributes();
				if (this.attributes == null)
				{
					return CustomAttributeCollection2.GetEmpty();
				}
				return new CustomAttributeCollection2(this.attributes);
			}
		}

		public string Documentation
		{
			get
			{
				return this.declaringType.GetModule().FormatValue(this);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Grows the array by one and copies it each time, keeping insertion order: with 2 entries
		/// the new array has length 3 and the new attribute goes at index 2. Duplicates are not
		/// checked.
		/// </summary>
		internal void AddAttribute(ICustomAttribute attribute)
		{
			if (this.attributes == null)
			{
				this.attributes = new ICustomAttribute[] { attribute };
			}
			else
			{
				ICustomAttribute[] attributeArray1 = this.attributes;
				this.attributes = new ICustomAttribute[attributeArray1.Length + 1];
				attributeArray1.CopyTo(this.attributes, 0);
				this.attributes[attributeArray1.Length] = attribute;
			}
		}
	}
}
