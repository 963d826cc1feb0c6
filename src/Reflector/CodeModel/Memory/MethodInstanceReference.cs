/*
 * Represents a generic method bound to specific type arguments. Signature members such as the
 * name, token, calling convention and flags are read through from the underlying generic method,
 * and their setters throw, so the instance is shaped only through GenericMethod, DeclaringType and
 * GenericArguments. ReturnType and Parameters are rebuilt on every read, with each type passed
 * through TypeSubstitutor together with the declaring type and this instance. Resolve builds a
 * matching declaration and caches it weakly.
 */
using System;
using System.Globalization;
using System.IO;
using Internal;
using App.Metadata;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class MethodInstanceReference : IMethodReference, IMemberReference, IMetadataItem, IMethodSignature, IGenericArgumentProvider, IComparable
	{
		/// <summary>
		/// Held weakly so a resolved declaration can be collected; Resolve rebuilds it when the
		/// target is gone.
		/// </summary>
		private WeakReference resolvedMethod;
		private IType declaringType;
		private IMethodReference genericMethod;
		private ITypeCollection genericArguments;

		public IMethodReference GenericMethod
		{
			get
			{
				return this.genericMethod;
			}
			set
			{
				this.genericMethod = value;
			}
		}

		public ITypeCollection GenericArguments
		{
			get
			{
				// Created on first read, so callers can add arguments without setting a
				// collection.
				if (this.genericArguments == null)
				{
					this.genericArguments = new TypeCollection();
				}
				return this.genericArguments;
			}
		}

		public IType DeclaringType
		{
			get
			{
				return this.declaringType;
			}
			set
			{
				this.declaringType = value;
			}
		}

		public bool ExplicitThis
		{
			get
			{
				return this.genericMethod.ExplicitThis;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool HasThis
		{
			get
			{
				return this.genericMethod.HasThis;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public MethodCallingConvention CallingConvention
		{
			get
			{
				return this.genericMethod.CallingConvention;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IMethodReturnType ReturnType
		{
			get
			{
				// A new object is returned on each read, so changes made to it reach neither this
				// instance nor the generic method.
				IMethodReturnType methodReturnType = new MethodReturnType();
				methodReturnType.Attributes.AddRange(this.genericMethod.ReturnType.Attributes);
				methodReturnType.Type = TypeSubstitutor.Substitute(this.genericMethod.ReturnType.Type, this.DeclaringType as ITypeReference, this);
				return methodReturnType;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IParameterDeclarationCollection Parameters
		{
			get
			{
				// Names and attributes are copied as they are, and only each parameter type goes
				// through substitution. Every read builds a fresh collection.
				IParameterDeclarationCollection parameterDeclarationCollection = new ParameterDeclarationCollection();
				for (int i = 0; i < this.genericMethod.Parameters.Count; i++)
				{
					IParameterDeclaration parameterDeclaration = new ParameterDeclaration();
					parameterDeclaration.Name = this.genericMethod.Parameters[i].Name;
					parameterDeclaration.ParameterType = TypeSubstitutor.Substitute(this.genericMethod.Parameters[i].ParameterType, this.DeclaringType as ITypeReference, this);
					parameterDeclaration.Attributes.AddRange(this.genericMethod.Parameters[i].Attributes);
					parameterDeclarationCollection.Add(parameterDeclaration);
				}
				return parameterDeclarationCollection;
			}
		}

		public int Token
		{
			get
			{
				return this.genericMethod.Token;
			}
		}

		public string Name
		{
			get
			{
				return this.genericMethod.Name;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IMethodDeclaration Resolve()
		{
			// A null field means Resolve has not run yet, and a null Target means the cached
			// declaration was collected. In either case a new one is built.
			IMethodDeclaration methodDeclaration2 = (this.resolvedMethod == null) ? null : (IMethodDeclaration)this.resolvedMethod.Target;
			if (methodDeclaration2 == null)
			{
				IMethodDeclaration methodDeclaration = this.GenericMethod.Resolve();
				if (methodDeclaration == null)
				{
					// An unresolvable generic method leaves the cache untouched, so later calls
					// try again.
					return null;
				}
				methodDeclaration2 = new MethodInstanceDeclaration();
				((IMethodReference)methodDeclaration2).GenericMethod = methodDeclaration;
				((IGenericArgumentProvider)methodDeclaration2).GenericArguments.AddRange(this.genericArguments);
				// A declaring type that is not a type reference leaves the declaration's declaring
				// type unset.
				ITypeReference typeReference = this.DeclaringType as ITypeReference;
				if (typeReference != null)
				{
					((IMemberReference)methodDeclaration2).DeclaringType = typeReference.Resolve();
				}
				this.resolvedMethod = new WeakReference(methodDeclaration2);
			}
			// The local variable holds the declaration strongly, so it cannot be collected before
			// it is returned.
			return methodDeclaration2;
		}

		public override bool Equals(object obj)
		{
			IMethodReference methodReference = obj as IMethodReference;
			if (methodReference != null)
			{
				if (!AssemblyUtilities.MethodReferenceEquals(this, methodReference))
				{
					return false;
				}
				// After the shared method check, arguments are compared pairwise by position,
				// counting along this instance's list.
				for (int i = 0; i < this.GenericArguments.Count; i++)
				{
					if (!this.GenericArguments[i].Equals(methodReference.GenericArguments[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Only the name is hashed, so instances of one generic method with different arguments
			// hash alike.
			return this.Name.GetHashCode();
		}

		public override string ToString()
		{
			// Produces text like 'Type::Name<A, B>(P1, P2, ...) : R'. The angle-bracket list
			// appears only when arguments exist, and '...' only for variable-argument methods.
			using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
			{
				stringWriter.Write(this.DeclaringType.ToString() + "::");
				stringWriter.Write(this.Name.ToString());
				ITypeCollection typeCollection = this.GenericArguments;
				if (typeCollection.Count > 0)
				{
					stringWriter.Write("<");
					for (int i = 0; i < typeCollection.Count; i++)
					{
						if (i != 0)
						{
							stringWriter.Write(", ");
						}
						stringWriter.Write(typeCollection[i].ToString());
					}
					stringWriter.Write(">");
				}
				stringWriter.Write("(");
				// Parameters builds a new collection, and the variable-argument check below builds
				// another.
				IParameterDeclarationCollection parameterDeclarationCollection = this.Parameters;
				for (int j = 0; j < parameterDeclarationCollection.Count; j++)
				{
					if (j != 0)
					{
						stringWriter.Write(", ");
					}
					stringWriter.Write(parameterDeclarationCollection[j].ParameterType.ToString());
				}
				if (this.CallingConvention == MethodCallingConvention.VariableArguments)
				{
					if (this.Parameters.Count > 0)
					{
						stringWriter.Write(", ");
					}
					stringWriter.Write("...");
				}
				stringWriter.Write(")");
				stringWriter.Write(" : ");
				stringWriter.Write(this.ReturnType.Type);
				return stringWriter.ToString();
			}
		}

		public int CompareTo(object obj)
		{
			if (this == obj)
			{
				return 0;
			}
			IMethodReference methodReference = obj as IMethodReference;
			if (methodReference != null)
			{
				return AssemblyUtilities.CompareMethodReferences(this, methodReference);
			}
			throw new ArgumentException("NotMethodReference", "obj");
		}
	}
}
