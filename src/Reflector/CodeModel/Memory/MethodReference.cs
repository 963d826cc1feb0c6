/*
 * Describes a method by its declaring type, name, return type, parameters, generic data and
 * calling-convention flags. Resolve maps it to a concrete declaration by searching the declaring
 * type and then each base type, caching the hit weakly. Token takes its value from that
 * declaration on first use, and equality and ordering are delegated to AssemblyUtilities.
 */
using System;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(899)]
    public sealed class MethodReference : IMethodReference
	{
		/// <summary>
		/// Holds the last resolved declaration without keeping it alive; once it is collected, the
		/// next Resolve searches again.
		/// </summary>
		private WeakReference weakRef;

		public IMethodDeclaration Resolve()
		{
			if ((this.weakRef != null) && (this.weakRef.IsAlive))
			{
				return (IMethodDeclaration)this.weakRef.Target;
			}
			// Only type references can be searched; any other kind of declaring type resolves to
			// null.
			ITypeReference type = this.DeclaringType as ITypeReference;
			if (type == null)
			{
				return null;
			}
			// Walks up the inheritance chain through the declaring type, then its base, then that
			// base's base, until a matching method is found or the chain ends.
			for (; ; )
			{
				ITypeDeclaration declaringType = type.Resolve();
				// An unresolvable type anywhere in the chain ends the search with null rather than
				// moving on to its base.
				if (declaringType == null)
				{
					return null;
				}
				IMethodDeclarationCollection methods = declaringType.Methods;
				for (int i = 0; i < methods.Count; i++)
				{
					IMethodDeclaration methodDeclaration2 = methods[i];
					if (AssemblyUtilities.MatchesDeclaration(this, methodDeclaration2))
					{
						this.weakRef = new WeakReference(methodDeclaration2);
						return (IMethodDeclaration)this.weakRef.Target;
					}
				}
				type = declaringType.BaseType;
				if (type == null)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Minus one marks the token as not yet known, so the getter resolves the method and stores
		/// its token; setting minus one forces that lookup again.
		/// </summary>
		private int token = -1;
		public int Token
		{
			get
			{
				if (this.token == -1)
				{
					this.token = Resolve().Token;
				}
				return this.token;
			}
			set
			{
				this.token = value;
			}
		}

		/// <summary>
		/// The defaults describe an instance method with an implicit this and the default calling
		/// convention.
		/// </summary>
		private bool hasThis = true;
		private bool explicitThis = false;
		private MethodCallingConvention callingConvention = MethodCallingConvention.Default;

		private IMethodReference genericMethod;
		public IMethodReference GenericMethod
		{
			get { return this.genericMethod; }
			set { this.genericMethod = value; }
		}

		private ITypeCollection genericArguments;
		public ITypeCollection GenericArguments
		{
			get
			{
				// Collections are created on first access, so these getters never return null.
				if (this.genericArguments == null) this.genericArguments = new TypeCollection();
				return this.genericArguments;
			}
		}

		private IType declaringType;
		public IType DeclaringType
		{
			get { return this.declaringType; }
			set { this.declaringType = value; }
		}

		private IMethodReturnType returnType;
		public IMethodReturnType ReturnType
		{
			get { return this.returnType; }
			set { this.returnType = value; }
		}

		private IParameterDeclarationCollection parameters;
		public IParameterDeclarationCollection Parameters
		{
			get
			{
				if (this.parameters == null) this.parameters = new ParameterDeclarationCollection();
				return this.parameters;
			}
		}

		private string name;
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public MethodCallingConvention CallingConvention
		{
			get { return this.callingConvention; }
			set { this.callingConvention = value; }
		}

		public bool HasThis
		{
			get { return this.hasThis; }
			set
			{
				this.hasThis = value;
			}
		}

		public bool ExplicitThis
		{
			get { return this.explicitThis; }
			set { this.explicitThis = value; }
		}

		private ICustomAttributeCollection attributes;
        public ICustomAttributeCollection Attributes
        {
            get
            {
                if (this.attributes == null) this.attributes = new CustomAttributeCollection();
                return this.attributes;
            }
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            IMethodReference other = obj as IMethodReference;
            if (other != null)
            {
                return AssemblyUtilities.MethodReferenceEquals(this, other);
            }
            return false;
        }

		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}

        public int CompareTo(object obj)
        {
            if (this == obj) return 0;
            IMethodReference other = obj as IMethodReference;
            if (other != null)
            {
                return AssemblyUtilities.CompareMethodReferences(this, other);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
	}
}
