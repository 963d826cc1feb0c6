/*
 * Presents one instantiation of a generic method as a method declaration. It wraps the generic
 * declaration and forwards names, flags, token, attributes and documentation to it, while
 * rebuilding the signature and body with types passed through TypeSubstitutor using DeclaringType
 * and this instance. GenericMethod must be set first because most members read it; DeclaringType
 * and the GenericArguments collection are the other state a caller supplies. Setters of forwarded
 * members throw NotSupportedException, and ReturnType, Parameters and Body build fresh objects on
 * every read, so changes to a returned copy never reach the generic declaration.
 */
using System;
using System.IO;
using System.Globalization;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class MethodInstanceDeclaration : IMethodDeclaration
	{
		private IType declaringType;

		/// <summary>
		/// The resolved generic declaration being instantiated; it is null until GenericMethod is
		/// set, and members that forward to it fail before then.
		/// </summary>
		private IMethodDeclaration genericMethod;

		private IMethodReferenceCollection overrides;

		private ITypeCollection genericArguments;

		/// <summary>
		/// Identity gives 0; any other method reference is ordered by
		/// AssemblyUtilities.CompareMethodReferences, and any other object, including null, raises
		/// ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
		 IMethodReference methodRef = null;
			if (this == obj)
			{
				return 0;
			}
			methodRef = obj as IMethodReference;
			if (methodRef != null)
			{
				return AssemblyUtilities.CompareMethodReferences(this, methodRef);
			}
			throw new ArgumentException(@"non-comparable type in compare", @"obj");
		}

		public IMethodReference GenericMethod
		{
			get
			{
				return this.genericMethod;
			}
			set
			{
				// Resolve turns a reference into its declaration before it is stored, so the value
				// passed in must be non-null.
				this.genericMethod = value.Resolve();
			}
		}

		/// <summary>
		/// Only the name is hashed, so all instantiations of one generic method share a hash and
		/// Equals has to tell them apart by their arguments.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
		 IMethodReference methodReference = null;
		 int argIndex = 0;
			methodReference = obj as IMethodReference;
			if (methodReference != null)
			{
				if (!AssemblyUtilities.MethodReferenceEquals(this, methodReference))
				{
					return false;
				}
				// Arguments are compared by position for as many as this instance holds, and with
				// none the result rests on MethodReferenceEquals alone. When there are arguments,
				// the other reference is cast to IGenericArgumentProvider, so it must implement
				// that interface.
				for (argIndex = 0; argIndex < GenericArguments.Count; argIndex++)
				{
					if (!GenericArguments[argIndex].Equals(((IGenericArgumentProvider)methodReference).GenericArguments[argIndex]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public IMethodReferenceCollection Overrides
		{
			get
			{
				// Starts empty and is not filled from the generic method's overrides.
				if (this.overrides == null)
				{
					this.overrides = new MethodReferenceCollection();
				}
				return this.overrides;
			}
		}

		/// <summary>
		/// The type arguments of this instantiation; the collection is created empty on first read,
		/// filled in place, and read by Equals and ToString.
		/// </summary>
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
		/// <summary>
		/// Signature flags come straight from the generic method; the setter throws because that
		/// method fixes the shape.
		/// </summary>
		public bool ExplicitThis
		{
			get
			{
				return ((IMethodSignature)this.genericMethod).ExplicitThis;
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
				return ((IMethodSignature)this.genericMethod).HasThis;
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
				return ((IMethodSignature)this.genericMethod).CallingConvention;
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
			 IMethodReturnType methodReturnType=null;
				// Built anew on each read: attributes are copied from the generic return type, and
				// the type goes through TypeSubstitutor with DeclaringType, which is null if it is
				// not an ITypeReference, and with this instance.
				methodReturnType = new MethodReturnType();
				methodReturnType.Attributes.AddRange(((IMethodSignature)this.genericMethod).ReturnType.Attributes);
				methodReturnType.Type = TypeSubstitutor.Substitute(((IMethodSignature)this.genericMethod).ReturnType.Type, this.DeclaringType as ITypeReference, this);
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
			 IParameterDeclarationCollection destination=null;
			 int parameterIndex=0;
			 IParameterDeclaration newParameter=null;
				// Each read yields a new collection with one new parameter per generic parameter,
				// keeping name and attributes and substituting only the type, so edits to the
				// result are lost on the next read.
				destination = new ParameterDeclarationCollection();
				for (parameterIndex = 0; parameterIndex < ((IMethodSignature)this.genericMethod).Parameters.Count; parameterIndex++)
				{
					newParameter = new ParameterDeclaration();
					newParameter.Name = ((IMethodSignature)this.genericMethod).Parameters[parameterIndex].Name;
					newParameter.ParameterType = TypeSubstitutor.Substitute(((IMethodSignature)this.genericMethod).Parameters[parameterIndex].ParameterType, this.DeclaringType as ITypeReference, this);
					newParameter.Attributes.AddRange(((IMethodSignature)this.genericMethod).Parameters[parameterIndex].Attributes);
					destination.Add(newParameter);
				}
				return destination;
			}
		}

		public int Token
		{
			get
			{
				// The token is the generic method's, so every instantiation reports the same
				// token.
				return ((IMetadataItem)this.genericMethod).Token;
			}
		}

		public string Name
		{
			get
			{
				return ((IMemberReference)this.genericMethod).Name;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IMethodDeclaration Resolve()
		{
			// Already a declaration, so resolving returns this instance rather than the generic
			// method.
			return this;
		}

		public object Body
		{
			get
			{
			 IMethodBody genericBody=null;
			 IMethodBody body=null;
			 IVariableDeclaration sourceVariable=null;
			 VariableDeclaration newVariable=null;
			 IDynamicVariableDeclaration sourceDynamicVariable=null;
			 IExceptionHandler sourceException=null;
			 IExceptionHandler newException=null;
			 IInstruction sourceInstruction=null;
			 IInstruction newInstruction=null;
			 System.Collections.IEnumerator enumerator =null;
			 System.IDisposable disposable =null;
				// A body that is not an IMethodBody yields null; otherwise a new body is assembled
				// from copies of locals, handlers and instructions, and this happens again on
				// every read.
				genericBody = this.genericMethod.Body as IMethodBody;
				if (genericBody != null)
				{
					body = new MethodBody();
					body.InitializeLocalVariables = genericBody.InitializeLocalVariables;
					body.MaxStack = genericBody.MaxStack;
					enumerator = genericBody.LocalVariables.GetEnumerator();
					    try 
					    {
					        while (enumerator.MoveNext()) 
					        {
								sourceVariable = ((IVariableDeclaration) enumerator.Current);
								newVariable = new VariableDeclaration();
								newVariable.Identifier = sourceVariable.Identifier;
								newVariable.Pinned = sourceVariable.Pinned;
								newVariable.Name = sourceVariable.Name;
								newVariable.Token = sourceVariable.Token;
								// Only the variable type is substituted; identifier, name,
								// pinning, token and symbol are copied as they are.
								newVariable.VariableType = TypeSubstitutor.Substitute(sourceVariable.VariableType, this.DeclaringType as ITypeReference, this);
								newVariable.Symbol = sourceVariable.Symbol;
								sourceDynamicVariable = sourceVariable as IDynamicVariableDeclaration;
								// Dynamic is true only when the source implements
								// IDynamicVariableDeclaration and reports Dynamic; plain
								// declarations give false.
								newVariable.Dynamic = ((sourceDynamicVariable != null) && sourceDynamicVariable.Dynamic);
								body.LocalVariables.Add(newVariable);
							}
					    } 
					    finally 
					    {
					         disposable = enumerator as System.IDisposable; 
					         if (disposable != null) {disposable.Dispose();}
					    }
				    
					enumerator = genericBody.ExceptionHandlers.GetEnumerator();
					    try 
					    {
					        while (enumerator.MoveNext()) 
					        {
								sourceException = ((IExceptionHandler) enumerator.Current);
								newException = new ExceptionHandler();
								newException.Type = sourceException.Type;
								newException.HandlerOffset = sourceException.HandlerOffset;
								newException.HandlerLength = sourceException.HandlerLength;
								newException.TryOffset = sourceException.TryOffset;
								newException.TryLength = sourceException.TryLength;            
								// Handlers without a catch type leave CatchType unset, and offsets
								// and lengths are copied unchanged so they still match the copied
								// instruction offsets.
								if (sourceException.CatchType != null)
								{
									newException.CatchType = TypeSubstitutor.Substitute(sourceException.CatchType, this.DeclaringType as ITypeReference, this);
								}
								body.ExceptionHandlers.Add(newException);
							}
					    } 
					    finally 
					    {
					         disposable = enumerator as System.IDisposable; 
					         if (disposable != null) {disposable.Dispose();}
					    }
				    
					enumerator = genericBody.Instructions.GetEnumerator();
					    try 
					    {
					        while (enumerator.MoveNext()) 
					        {
								sourceInstruction = ((IInstruction) enumerator.Current);
								newInstruction = new Instruction();
								newInstruction.Offset = sourceInstruction.Offset;
								newInstruction.Code = sourceInstruction.Code;
								// Field references, method references and operands of other kinds
								// are reused as they are; only type operands are substituted.
								if (sourceInstruction.Value is IFieldReference)
								{
									newInstruction.Value = sourceInstruction.Value;
								}
								else
								if (sourceInstruction.Value is IMethodReference)
								{
									newInstruction.Value = sourceInstruction.Value;
								}
								else
								if (sourceInstruction.Value is IType)
								{
									newInstruction.Value = TypeSubstitutor.Substitute((IType)sourceInstruction.Value, this.DeclaringType as ITypeReference, this);
								}
								else
								{
									newInstruction.Value = sourceInstruction.Value;
								}
								body.Instructions.Add(newInstruction);
							}
					    } 
					    finally 
					    {
					         disposable = enumerator as System.IDisposable; 
					         if (disposable != null) {disposable.Dispose();}
					    }
				    
					return body;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public ICustomAttributeCollection Attributes
		{
			get
			{
				return ((ICustomAttributeProvider)this.genericMethod).Attributes;
			}
		}

		public string Documentation
		{
			get
			{
				return ((IDocumentationProvider)this.genericMethod).Documentation;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public MethodVisibility Visibility
		{
			get
			{
				return this.genericMethod.Visibility;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool Static
		{
			get
			{
				return this.genericMethod.Static;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool Final
		{
			get
			{
				return this.genericMethod.Final;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool Virtual
		{
			get
			{
				return this.genericMethod.Virtual;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool NewSlot
		{
			get
			{
				return this.genericMethod.NewSlot;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool Abstract
		{
			get
			{
				return this.genericMethod.Abstract;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool SpecialName
		{
			get
			{
				return this.genericMethod.SpecialName;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool RuntimeSpecialName
		{
			get
			{
				return this.genericMethod.RuntimeSpecialName;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool HideBySignature
		{
			get
			{
				return this.genericMethod.HideBySignature;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Writes DeclaringType::Name, then &lt;A, B&gt; when there are generic arguments, then the
		/// parameter types in parentheses, adding ... for variable arguments, then the return type
		/// after a colon. For example, two arguments and one parameter give Type::Name&lt;A,
		/// B&gt;(P) : R.
		/// </summary>
		public override string ToString()
		{
		 StringWriter stringWriter=null;
		 ITypeCollection genericArgs=null;
		 int index=0;
		 IParameterDeclarationCollection parameters=null;
		 int parameterIndex=0;
		 string toString=null;
			stringWriter = new StringWriter(CultureInfo.InvariantCulture);
			try
			{
				stringWriter.Write(this.DeclaringType.ToString() + @"::");
				stringWriter.Write(this.Name.ToString());
				genericArgs = this.GenericArguments;
				if (genericArgs.Count > 0)
				{
					stringWriter.Write(@"<");
					for (index = 0; index < genericArgs.Count; index++)
					{
						if (index != 0)
						{
							stringWriter.Write(@", ");
						}
						stringWriter.Write(genericArgs[index].ToString());
					}
					stringWriter.Write(@">");
				}
				stringWriter.Write(@"(");
				parameters = this.Parameters;
				for (parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++)
				{
					if (parameterIndex != 0)
					{
						stringWriter.Write(@", ");
					}
					stringWriter.Write(parameters[parameterIndex].ParameterType.ToString());
				}
				if (this.CallingConvention == MethodCallingConvention.VariableArguments)
				{
					// Parameters is rebuilt here a second time, and a comma precedes the ellipsis
					// only when at least one parameter comes before it, giving (P, ...) versus
					// (...).
					if (this.Parameters.Count > 0)
					{
						stringWriter.Write(@", ");
					}
					stringWriter.Write(@"...");
				}
				stringWriter.Write(@")");
				stringWriter.Write(@" : ");
				// Write receives the type as an object, so its ToString supplies the text; the
				// invariant-culture writer keeps the output the same across locales.
				stringWriter.Write(this.ReturnType.Type);
				toString = stringWriter.ToString();
			}
			finally
			{
				if (stringWriter != null)
				{
					stringWriter.Dispose();
				}
			}
			return toString;
		}
	}
}
