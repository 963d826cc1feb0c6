/*
 * Holds a type declaration: its name, namespace, base type, owner, metadata token and
 * documentation, plus lazily created collections of members, nested types, interfaces, attributes
 * and generic arguments. Visibility and the boolean type attributes are packed into one integer of
 * bit flags, and each property masks only its own bits. Comparison and equality go through
 * AssemblyUtilities, so a declaration can be compared with any type reference. The hash uses the
 * name, and ToString shows the name with any generic arguments in angle brackets.
 */
namespace Reflector.CodeModel.Memory
{
	using System.Globalization;
	using System.IO;
	using Internal;
using App.Metadata;

	public sealed class TypeDeclaration : ITypeDeclaration
	{
		/// <summary>
		/// Token reads -1 until a value is assigned.
		/// </summary>
		private int metadataToken = -1;
		private ICustomAttributeCollection customAttributes;
		private object owner;
		private string name;
		private string ns;
		/// <summary>
		/// Visibility takes the low three bits; Interface (32), Abstract (128), Sealed (256),
		/// SpecialName (1024), RuntimeSpecialName (2048) and BeforeFieldInit (0x00100000) each take
		/// one bit.
		/// </summary>
		private int flags;
		private ITypeReference baseType;
		private IMethodDeclarationCollection methods;
		private IFieldDeclarationCollection fields;
		private IPropertyDeclarationCollection properties;
		private IEventDeclarationCollection events;
		private ITypeDeclarationCollection nestedTypes;
		private ITypeReferenceCollection interfaces;
		private ITypeCollection genericArguments;
		private string documentation;

		#region ITypeReference Members

		/// <summary>
		/// A declaration is already resolved, so it returns itself.
		/// </summary>
		public ITypeDeclaration Resolve()
		{
			return this;
		}

		#endregion

		#region IMetadataItem Members

		public int Token
		{
			get
			{
				return this.metadataToken;
			}
			set
			{
				this.metadataToken = value;
			}
		}

		#endregion

		#region ITypeDeclaration Members

		public object Owner
		{
			get
			{
				return this.owner;
			}
			set
			{
				this.owner = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string Namespace
		{
			get
			{
				return this.ns;
			}
			set
			{
				this.ns = value;
			}
		}

		/// <summary>
		/// Derived rather than stored: true when the base type is the non-generic System.ValueType
		/// or System.Enum. A struct based on System.ValueType gives true, and a class based on
		/// System.Object gives false. Assigning a value throws NotSupportedException.
		/// </summary>
		public bool ValueType
		{
			get
			{
				ITypeReference baseType = this.BaseType;
				if (baseType != null)
				{
					if (baseType.Name == "ValueType" || baseType.Name == "Enum")
					{
						if (baseType.Namespace == "System" && baseType.GenericArguments.Count == 0)
						{
							// System.Enum is itself a reference type even though its base is
							// System.ValueType, so it is excluded.
							if (this.Name == "Enum" && this.Namespace == "System" && this.GenericArguments.Count == 0)
							{
								return false;
							}
							return true;
						}
					}
				}

				return false;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		public ITypeReference BaseType
		{
			get
			{
				return this.baseType;
			}
			set
			{
				this.baseType = value;
			}
		}

		/// <summary>
		/// This collection and the ones below it are created on first read, so callers get a
		/// non-null collection they can add to.
		/// </summary>
		public IMethodDeclarationCollection Methods
		{
			get
			{
				if (this.methods == null)
				{
					this.methods = new MethodDeclarationCollection();
				}
				return this.methods;
			}
		}

		public IFieldDeclarationCollection Fields
		{
			get
			{
				if (this.fields == null)
				{
					this.fields = new FieldDeclarationCollection();
				}
				return this.fields;
			}
		}

		public IPropertyDeclarationCollection Properties
		{
			get
			{
				if (this.properties == null)
				{
					this.properties = new PropertyDeclarationCollection();
				}
				return this.properties;
			}
		}

		public IEventDeclarationCollection Events
		{
			get
			{
				if (this.events == null)
				{
					this.events = new EventDeclarationCollection();
				}
				return this.events;
			}
		}

		public ITypeReferenceCollection Interfaces
		{
			get
			{
				if (this.interfaces == null)
				{
					this.interfaces = new TypeReferenceCollection();
				}
				return this.interfaces;
			}
		}

		public ITypeDeclarationCollection NestedTypes
		{
			get
			{
				if (this.nestedTypes == null)
				{
					this.nestedTypes = new TypeDeclarationCollection();
				}
				return this.nestedTypes;
			}
		}

		#endregion

		#region ICustomAttributeProvider Members

		public ICustomAttributeCollection Attributes
		{
			get
			{
				if (this.customAttributes == null)
				{
					this.customAttributes = new CustomAttributeCollection();
				}
				return this.customAttributes;
			}
		}

		#endregion

		#region IGenericArgumentProvider Members

		/// <summary>
		/// This property is always null on a declaration, and assigning it throws
		/// NotSupportedException.
		/// </summary>
		public ITypeReference GenericType
		{
			get
			{
				return null;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		public ITypeCollection GenericArguments
		{
			get
			{
				if (this.genericArguments == null)
				{
					this.genericArguments = new TypeCollection();
				}
				return this.genericArguments;
			}
		}

		#endregion

		#region IType Members

		public TypeVisibility Visibility
		{
			get
			{
				return (TypeVisibility)(this.flags & 0x07);
			}
			set
			{
				// The setter clears the low three bits and ORs in the value masked to three bits,
				// so the other flags survive. For example, flags 0x82 set to 5 becomes 0x85.
				this.flags = (this.flags & ~0x07) | ((int)value & 0x07);
			}
		}

		public bool Interface
		{
			get
			{
				return (this.flags & 32) != 0;
			}
			set
			{
				// Each boolean setter clears its own bit and sets it again only when value is
				// true, leaving every other bit unchanged.
				this.flags = (this.flags & ~32) | (value ? 32 : 0);
			}
		}

		public bool Abstract
		{
			get
			{
				return (this.flags & 128) != 0;
			}
			set
			{
				this.flags = (this.flags & ~128) | (value ? 128 : 0);
			}
		}

		public bool Sealed
		{
			get
			{
				return (this.flags & 256) != 0;
			}
			set
			{
				this.flags = (this.flags & ~256) | (value ? 256 : 0);
			}
		}

		public bool SpecialName
		{
			get
			{
				return (this.flags & 1024) != 0;
			}
			set
			{
				this.flags = (this.flags & ~1024) | (value ? 1024 : 0);
			}
		}

		public bool RuntimeSpecialName
		{
			get
			{
				return (this.flags & 2048) != 0;
			}
			set
			{
				this.flags = (this.flags & ~2048) | (value ? 2048 : 0);
			}
		}

		public bool BeforeFieldInit
		{
			get
			{
				return (this.flags & 0x00100000) != 0;
			}
			set
			{
				this.flags = (this.flags & ~0x00100000) | (value ? 0x00100000 : 0);
			}
		}

		#endregion

		#region IDocumentationProvider Members

		public string Documentation
		{
			get
			{
				return this.documentation;
			}
			set
			{
				this.documentation = value;
			}
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			ITypeReference type = obj as ITypeReference;
			if (type != null)
			{
				// Ordering and equality are delegated to AssemblyUtilities, so any type
				// reference, not only another declaration, can be compared.
				return AssemblyUtilities.CompareTypes(this, type);
			}

			// Anything that is not a type reference, including null, gets -1, which places this
			// declaration before it.
			return -1;
		}

		#endregion

		#region Object Overrides and Operators

		public override bool Equals(object obj)
		{
			IType right = obj as IType;
			if (right != null)
			{
				return AssemblyUtilities.TypeEquals(this, right);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// The hash uses the name alone, so declarations with the same name in different
			// namespaces share a hash.
			return this.Name.GetHashCode();
		}

		public override string ToString()
		{
			ITypeCollection arguments = this.GenericArguments;
			// With generic arguments, the name is followed by the comma-separated arguments in
			// angle brackets, e.g. "List<T, U>"; otherwise the bare name is returned.
			if (arguments.Count > 0)
			{
				using (StringWriter output = new StringWriter(CultureInfo.InvariantCulture))
				{
					for (int index = 0; index < arguments.Count; index++)
					{
						if (index != 0)
						{
							output.Write(", ");
						}
						output.Write((((object)arguments[index]).ToString()));
					}
					return this.Name + "<" + output.ToString() + ">";
				}
			}
			return this.Name;
		}

		#endregion
	}
}
