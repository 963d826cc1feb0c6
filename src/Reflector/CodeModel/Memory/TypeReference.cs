/*
 * Holds a type's name, namespace, generic arguments, token, owner and value-type flag, and reaches
 * the matching declaration through Resolve, which asks AssemblyUtilities and keeps the answer only
 * weakly. Ordering and equality are left to AssemblyUtilities; the hash uses only the name.
 */
using System;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	/// <summary>
	/// Describes a named type by namespace, name and generic arguments; the declaration it stands
	/// for is looked up on demand through AssemblyUtilities.
	/// </summary>
	public sealed class TypeReference : ITypeReference
	{
		/// <summary>
		/// Stays -1 until a token is assigned.
		/// </summary>
		private int _token = -1;
		/// <summary>
		/// A weak reference lets the resolved declaration be collected; Resolve then looks it up
		/// again.
		/// </summary>
		private WeakReference _type;
		private object _owner;
		private string _name;
		private string _namespace;
		private ITypeCollection _arguments;
		private bool _isValueType;

		public ITypeDeclaration Resolve()
		{
			// A failed lookup returns null and leaves any earlier reference in place, so the next
			// call tries again.
			if ((_type == null) || ! _type.IsAlive)
			{
				object type = AssemblyUtilities.ResolveType(this);
				if (type == null)
				{
					return null;
				}
				_type = new WeakReference(type);
			}
			return (ITypeDeclaration) _type.Target;
		}

		public int Token
		{
			get
			{
				return _token;
			}

			set
			{
				_token = value;
			}
		}

		public object Owner
		{
			get
			{
				return _owner;
			}

			set
			{
				_owner = value;
			}
		}

		/// <summary>
		/// Reads as null, and setting it throws; a type reference keeps its arguments in
		/// GenericArguments.
		/// </summary>
		public ITypeReference GenericType
		{
			get
			{
				return null;
			}

			set
			{
				throw new NotSupportedException("GenericType cannot be set on type reference, only on method reference.");
			}
		}

		public ITypeCollection GenericArguments
		{
			get
			{
				// Created on first read, so callers and ToString never get null.
				if (_arguments == null)
					_arguments = new TypeCollection();
				return _arguments;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		public string Namespace
		{
			get
			{
				return _namespace;
			}

			set
			{
				_namespace = value;
			}
		}

		public bool ValueType
		{
			get
			{
				return _isValueType;
			}

			set
			{
				_isValueType = value;
			}
		}

		public int CompareTo(object obj)
		{
			ITypeReference other = obj as ITypeReference;
			if (other != null)
			{
				return AssemblyUtilities.CompareTypes(this, other);
			}
			else
			{
				// A non-type object gets -1, which places this reference before it.
				return -1;
			}
		}

		public override bool Equals(object obj)
		{
			IType other = obj as IType;
			if (other != null)
			{
				return AssemblyUtilities.TypeEquals(this, other);
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Hashes the name alone, leaving out namespace and arguments.
			return this.Name.GetHashCode();
		}

		public override string ToString()
		{
			ITypeCollection arguments = this.GenericArguments;
			if (arguments.Count > 0)
			{
				using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
				{
					for (int index = 0; index < arguments.Count; index++)
					{
						if (index != 0)
						{
							writer.Write(", ");
						}
						writer.Write(arguments[index].ToString());
					}
					// Example: Name "Dictionary" with two arguments whose ToString gives "A" and
					// "B" returns "Dictionary<A, B>".
					return this.Name + "<" + writer.ToString() + ">";
				}
			}
			else
			{
				return this.Name;
			}
		}
	}
}
