/*
 * Represents a generic type instantiation as a reference to the generic type plus its type
 * arguments. Name, namespace, owner, token and the value-type flag are read from the generic type
 * and cannot be set here. Resolve builds a matching TypeInstanceDeclaration on demand and keeps it
 * only through a weak reference. The static CompareTo and Equals give ordering and equality for
 * any ITypeReference, by generic type first and then by argument list.
 */
using System;
using System.Globalization;
using System.IO;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class TypeInstanceReference : ITypeReference, IType, IGenericArgumentProvider, IComparable, IMetadataItem
	{
		/// <summary>
		/// Weak cache of the resolved declaration; once it is collected, the next Resolve rebuilds
		/// it.
		/// </summary>
		private WeakReference m_target;
		/// <summary>
		/// The generic type being instantiated; every forwarded property reads from it.
		/// </summary>
		private ITypeReference m_baseType;
		private ITypeCollection m_args;

		public int CompareTo(object obj)
		{
			ITypeReference reference = obj as ITypeReference;
			if (reference != null)
			{
				return CompareTo(this, reference);
			}
			return -1;
		}

		public override bool Equals(object obj)
		{
			ITypeReference y = obj as ITypeReference;
			if (y != null)
			{
				return Equals(this, y);
			}
			// A generic argument matches only after it resolves to a type reference, and an
			// argument owned by a method reference without a GenericMethod is never equal.
			IGenericArgument argument = obj as IGenericArgument;
			if (argument != null)
			{
				IMethodReference owner = argument.Owner as IMethodReference;
				if ((owner != null) && (owner.GenericMethod == null))
				{
					return false;
				}
				ITypeReference reference2 = argument.Resolve() as ITypeReference;
				if (reference2 != null)
				{
					return Equals(this, reference2);
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the generic type's name only, so List<int> and List<string> collide; Equals
			// separates them by their arguments.
			return this.Name.GetHashCode();
		}

		public ITypeReference GenericType
		{
			get
			{
				return this.m_baseType;
			}
			set
			{
				this.m_baseType = value;
			}
		}

		public int Token
		{
			get
			{
				return this.m_baseType.Token;
			}
		}

		public ITypeCollection GenericArguments
		{
			get
			{
				if (this.m_args == null)
				{
					this.m_args = new TypeCollection();
				}
				return this.m_args;
			}
		}

		public object Owner
		{
			get
			{
				return this.m_baseType.Owner;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public string Namespace
		{
			get
			{
				return this.m_baseType.Namespace;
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
				return this.m_baseType.Name;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool ValueType
		{
			get
			{
				return this.m_baseType.ValueType;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public ITypeDeclaration Resolve()
		{
			// This is a cache hit when the weak reference still holds a live declaration.
			ITypeDeclaration target = (this.m_target == null) ? null : (ITypeDeclaration)this.m_target.Target;
			if (target == null)
			{
				ITypeDeclaration genericType = this.GenericType.Resolve();
				// When the generic type cannot be resolved, returns null and caches nothing, so a
				// later call tries again.
				if (genericType == null)
				{
					return null;
				}
				target = new TypeInstanceDeclaration();
				target.GenericType = genericType;
				target.GenericArguments.AddRange(this.GenericArguments);
				this.m_target = new WeakReference(target);
			}
			// The local variable holds the target strongly, so it cannot be collected before it
			// is returned.
			return target;
		}

		public override string ToString()
		{
			StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
			writer.Write(this.GenericType.Name.ToString());
			ITypeCollection genericArguments = this.GenericArguments;
			// With no arguments only the name is written; with arguments int and string the result
			// is "Name<int, string>".
			if (genericArguments.Count > 0)
			{
				writer.Write("<");
				for (int i = 0; i < genericArguments.Count; i++)
				{
					if (i != 0)
					{
						writer.Write(", ");
					}
					writer.Write(genericArguments[i].ToString());
				}
				writer.Write(">");
			}
			return writer.ToString();
		}

		/// <summary>
		/// Orders by generic type, then by argument count with fewer first, then by each argument
		/// in order; e.g. one argument sorts before two.
		/// </summary>
		internal static int CompareTo(ITypeReference left, ITypeReference right)
		{
			int num = left.GenericType.CompareTo(right.GenericType);
			if (num != 0)
			{
				return num;
			}
			if (left.GenericArguments.Count != right.GenericArguments.Count)
			{
				if (left.GenericArguments.Count < right.GenericArguments.Count)
				{
					return -1;
				}
				return 1;
			}
			for (int i = 0; i < left.GenericArguments.Count; i++)
			{
				int num3 = left.GenericArguments[i].CompareTo(right.GenericArguments[i]);
				if (num3 != 0)
				{
					return num3;
				}
			}
			return 0;
		}

		/// <summary>
		/// Equal only when TypeEquals accepts the pair and both argument lists match element by
		/// element.
		/// </summary>
		internal static bool Equals(ITypeReference left, ITypeReference right)
		{
			if (!AssemblyUtilities.TypeEquals(left, right))
			{
				return false;
			}
			if (left.GenericArguments.Count != right.GenericArguments.Count)
			{
				return false;
			}
			for (int i = 0; i < left.GenericArguments.Count; i++)
			{
				if (!left.GenericArguments[i].Equals(right.GenericArguments[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
