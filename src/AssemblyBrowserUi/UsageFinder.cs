using System.Collections;
using Configuration2;
using Reflector.CodeModel;

namespace AssemblyBrowserUi
{
	internal sealed partial class UsageFinder : IEnumerator
	{
		private object member;
		private TypeMemberEnumerator typeMembers;
		private IEnumerator containers;
		private object current;
		/// <summary>
		/// 0 walks the containers, 1 walks the type members, 2 means finished.
		/// </summary>
		private int state = 0;

		// <summary>
		// Initializes a new instance of the <see cref="UsageFinder"/> class.
		// </summary>
		// <param name="member">Member referenced by an assembly.</param>
		// <param name="assemblies">Assemblies to be analized.</param>
		public UsageFinder(object member, IAssembly[] assemblies)
		{
			this.member = member;
			// Every given assembly and its modules are yielded regardless of whether they can
			// reference the member.
			ArrayList objects = new ArrayList();
			foreach (IAssembly assembly in assemblies)
			{
				objects.Add(assembly);
				foreach (IModule module in assembly.Modules)
				{
					objects.Add(module);
				}
			}
			this.containers = objects.GetEnumerator();

			// A private field or method can only be used inside its declaring type, so the search
			// narrows to the types GetContainingTypes returns for it.
			IFieldDeclaration field = member as IFieldDeclaration;
			if (field != null && field.Visibility == FieldVisibility.Private)
			{
				// If the declaring type is not an ITypeReference, typeMembers stays null and the
				// assembly-wide search below is used instead.
				ITypeReference declaringTypeField = ((IMemberReference)field).DeclaringType as ITypeReference;
				if (declaringTypeField != null)
				{
					this.typeMembers = new TypeMemberEnumerator(GetContainingTypes(declaringTypeField.Resolve()));
				}
			}

			IMethodDeclaration method = member as IMethodDeclaration;
			if (method != null && method.Visibility == MethodVisibility.Private)
			{
				ITypeReference declaringTypeMethod = ((IMemberReference)method).DeclaringType as ITypeReference;
				if (declaringTypeMethod != null)
				{
					this.typeMembers = new TypeMemberEnumerator(GetContainingTypes(declaringTypeMethod.Resolve()));
				}
			}

			// Reached for non-private members, or when the declaring type could not be resolved.
			if (this.typeMembers == null)
			{
				ArrayList assembliesInDeclaringType = new ArrayList();
				IAssemblyReference assemblyReference = GetAssemblyReference(member);
				foreach (IAssembly assemblyInDeclaringType in assemblies)
				{
					// Only assemblies that reference the member's assembly are scanned, so two
					// loaded assemblies with one referencing the other yield just that one.
					if (ReferencesAssembly(assemblyInDeclaringType, assemblyReference))
					{
						assembliesInDeclaringType.Add(assemblyInDeclaringType);
					}
				}
				// The parameter is overwritten with the filtered array; the unfiltered list is
				// already captured in containers.
				assemblies = new IAssembly[assembliesInDeclaringType.Count];
				assembliesInDeclaringType.CopyTo(assemblies, 0);
				this.typeMembers = new TypeMemberEnumerator(assemblies);
			}
		}

		// <summary>
		// Restata el enumerador a su posición inicial.
		// </summary>
		public void Reset()
		{
			this.state = 0;
			// Both enumerators are rewound so a reset walk repeats the containers before the
			// members.
			this.typeMembers.Reset();
			this.containers.Reset();
		}

		// <summary>
		// Avanza el enumerador al siguiente elemento de la colección.
		// </summary>
		public bool MoveNext()
		{
			// Each state falls through to the next once exhausted, so a single call can move from
			// containers to members without returning false.
			if (this.state == 0)
			{
				if (this.containers.MoveNext())
				{
					this.current = this.containers.Current;
					return true;
				}
				this.state = 1;
			}

			if (this.state == 1)
			{
				if (this.typeMembers.MoveNext())
				{
					this.current = this.typeMembers.Current;
					return true;
				}
				this.state = 2;
			}

			// Current is null after the end, and further calls keep returning false.
			this.current = null;
			return false;
		}

		public object Current
		{
			get
			{
				return this.current;
			}
		}

		// <summary>
		// Determines whether the current object references the member.
		// </summary>
		// <returns>
		// true if the current object references the member; otherwise, false.
		// </returns>
		public bool HasReference()
		{
			// Order matters only when member implements several of these interfaces; the first
			// match decides which check runs.
			if (this.member is ITypeReference)
			{
				return this.ReferencesType(this.current);
			}
			if (this.member is IMethodReference)
			{
				return this.ReferencesMethod(this.current);
			}
			if (this.member is IFieldReference)
			{
				return this.ReferencesField(this.current);
			}
			// Members that are not a type, method or field reference never report a reference.
			return false;
		}

		// <summary>
		// Determines whether the object references the type.
		// </summary>
		// <param name="item">Object to be analized.</param>
		// <returns>
		// true if the object references the type; otherwise, false.
		// </returns>
		private bool ReferencesType(object item)
		{
			// Signature checks and their attributes come before the body scan, so cheap checks
			// return early.
			IMethodDeclaration method = item as IMethodDeclaration;
			if (method != null)
			{
				if (this.MatchesType(((IMethodSignature)method).ReturnType.Type))
				{
					return true;
				}
				foreach (IParameterDeclaration parameter in ((IMethodSignature)method).Parameters)
				{
					if (this.MatchesType(parameter.ParameterType))
					{
						return true;
					}
				}
				if (this.AttributesReferenceType(((IMethodSignature)method).ReturnType))
				{
					return true;
				}
				foreach (IParameterDeclaration parameter in ((IMethodSignature)method).Parameters)
				{
					if (this.AttributesReferenceType(parameter))
					{
						return true;
					}
				}
			}

			IFieldDeclaration field = item as IFieldDeclaration;
			if (field != null && this.MatchesType(((IFieldReference)field).FieldType))
			{
				return true;
			}

			IPropertyDeclaration property = item as IPropertyDeclaration;
			if (property != null && this.MatchesType(((IPropertyReference)property).PropertyType))
			{
				return true;
			}

			IEventDeclaration eventDeclaration = item as IEventDeclaration;
			if (eventDeclaration != null && this.MatchesType(((IEventReference)eventDeclaration).EventType))
			{
				return true;
			}

			ITypeDeclaration typeDeclaration = item as ITypeDeclaration;
			if (typeDeclaration != null)
			{
				if (this.MatchesType(typeDeclaration.BaseType))
				{
					return true;
				}
				foreach (IType interfaceType in typeDeclaration.Interfaces)
				{
					if (this.MatchesType(interfaceType))
					{
						return true;
					}
				}
			}

			// Body scan: operands that are types, members declared on the type, or member
			// signatures mentioning the type all count.
			if (method != null)
			{
				IMethodBody body = method.Body as IMethodBody;
				if (body != null)
				{
					foreach (IInstruction instruction in body.Instructions)
					{
						IType type = instruction.Value as IType;
						if (type != null && this.MatchesType(type))
						{
							return true;
						}

						IMemberReference memberReference = instruction.Value as IMemberReference;
						if (memberReference != null)
						{
							if (this.MatchesType(memberReference.DeclaringType))
							{
								return true;
							}

							IMethodReference methodMember = memberReference as IMethodReference;
							if (methodMember != null)
							{
								if (this.MatchesType(((IMethodSignature)methodMember).ReturnType.Type))
								{
									return true;
								}
								foreach (IParameterDeclaration parameter in ((IMethodSignature)methodMember).Parameters)
								{
									if (this.MatchesType(parameter.ParameterType))
									{
										return true;
									}
								}
							}

							IFieldReference fieldMember = memberReference as IFieldReference;
							if (fieldMember != null && this.MatchesType(fieldMember.FieldType))
							{
								return true;
							}
						}
					}

					foreach (IVariableDeclaration variable in body.LocalVariables)
					{
						if (this.MatchesType(variable.VariableType))
						{
							return true;
						}
					}

					foreach (IExceptionHandler handler in body.ExceptionHandlers)
					{
						if (this.MatchesType(handler.CatchType))
						{
							return true;
						}
					}
				}
			}

			// Applies to every kind of item, including types, after all other checks.
			ICustomAttributeProvider provider = item as ICustomAttributeProvider;
			if (provider != null && this.AttributesReferenceType(provider))
			{
				return true;
			}

			return false;
		}

		// <summary>
		// Determines whether the specified type refers to the searched type.
		// </summary>
		// <param name="type">A <see cref="IType"/> value.</param>
		// <returns>
		// true if the type refers to the searched type; otherwise, false.
		// </returns>
		private bool MatchesType(IType type)
		{
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				// Generic instances are compared through their generic definition, so List of int
				// matches List of T.
				if (typeReference.GenericType != null)
				{
					typeReference = typeReference.GenericType;
				}
				if (this.member.Equals(typeReference))
				{
					return true;
				}
			}

			// Arrays, pointers, by-ref types and modifiers are unwrapped recursively until a plain
			// type reference is reached.
			IArrayType arrayType = type as IArrayType;
			if (arrayType != null)
			{
				return this.MatchesType(arrayType.ElementType);
			}

			IPointerType pointerType = type as IPointerType;
			if (pointerType != null)
			{
				return this.MatchesType(pointerType.ElementType);
			}

			IReferenceType referenceType = type as IReferenceType;
			if (referenceType != null)
			{
				return this.MatchesType(referenceType.ElementType);
			}

			IOptionalModifier optionalModifier = type as IOptionalModifier;
			if (optionalModifier != null)
			{
				if (this.MatchesType(optionalModifier.ElementType))
				{
					return true;
				}
				return this.MatchesType(optionalModifier.Modifier);
			}

			IRequiredModifier requiredModifier = type as IRequiredModifier;
			if (requiredModifier != null)
			{
				if (this.MatchesType(requiredModifier.ElementType))
				{
					return true;
				}
				return this.MatchesType(requiredModifier.Modifier);
			}

			IFunctionPointer functionPointer = type as IFunctionPointer;
			if (functionPointer != null)
			{
				if (this.MatchesType(((IMethodSignature)functionPointer).ReturnType.Type))
				{
					return true;
				}
				foreach (IParameterDeclaration parameter in ((IMethodSignature)functionPointer).Parameters)
				{
					if (this.MatchesType(parameter.ParameterType))
					{
						return true;
					}
				}
			}

			return false;
		}

		// <summary>
		// Determines whether the object references the method.
		// </summary>
		// <param name="item">Object to be analized.</param>
		// <returns>
		// true if the object references the method; otherwise, false.
		// </returns>
		private bool ReferencesMethod(object item)
		{
			IMethodDeclaration method = item as IMethodDeclaration;
			if (method != null)
			{
				IMethodBody body = method.Body as IMethodBody;
				if (body != null)
				{
					foreach (IInstruction instruction in body.Instructions)
					{
						IMethodReference methodReference = instruction.Value as IMethodReference;
						if (methodReference != null)
						{
							// Calls to generic method instances are compared by their generic
							// definition.
							IMethodReference genericMethod = methodReference.GenericMethod;
							if (genericMethod != null)
							{
								methodReference = genericMethod;
							}
							if (this.member.Equals(methodReference))
							{
								return true;
							}
							// Falls back to MemberNameFormatter.MatchesMethod when the references
							// are not equal.
							if (MemberNameFormatter.MatchesMethod((IMethodReference)this.member, methodReference))
							{
								return true;
							}
						}
					}
				}
			}

			ICustomAttributeProvider provider = item as ICustomAttributeProvider;
			if (provider != null && this.AttributesReferenceMethod(provider))
			{
				return true;
			}

			// Attributes on the return value and parameters count as uses of an attribute
			// constructor.
			if (method != null)
			{
				if (this.AttributesReferenceMethod(((IMethodSignature)method).ReturnType))
				{
					return true;
				}
				foreach (IParameterDeclaration parameter in ((IMethodSignature)method).Parameters)
				{
					if (this.AttributesReferenceMethod(parameter))
					{
						return true;
					}
				}
			}

			return false;
		}

		// <summary>
		// Determines whether the object references the field.
		// </summary>
		// <param name="item">Object to be analized.</param>
		// <returns>
		// true if the object references the field; otherwise, false.
		// </returns>
		private bool ReferencesField(object item)
		{
			IMethodDeclaration method = item as IMethodDeclaration;
			if (method != null)
			{
				IMethodBody body = method.Body as IMethodBody;
				if (body != null)
				{
					foreach (IInstruction instruction in body.Instructions)
					{
						IFieldReference field = instruction.Value as IFieldReference;
						if (field != null)
						{
							// Fields of generic type instances are compared by the field of the
							// generic definition.
							if (field.GenericField != null)
							{
								field = field.GenericField;
							}
							if (this.member.Equals(field))
							{
								return true;
							}
						}
					}
				}
			}

			ICustomAttributeProvider provider = item as ICustomAttributeProvider;
			if (provider != null && this.AttributesReferenceField(provider))
			{
				return true;
			}

			// Parameters and return type are scanned through the attribute path, since their
			// declarations have no body.
			if (method != null)
			{
				foreach (IParameterDeclaration parameter in ((IMethodSignature)method).Parameters)
				{
					if (this.ReferencesField(parameter))
					{
						return true;
					}
				}

				if (this.ReferencesField(((IMethodSignature)method).ReturnType))
				{
					return true;
				}
			}

			return false;
		}

		// <summary>
		// Determines a custom attribute provider referencing the type.
		// </summary>
		// <param name="owner">Custom attribute provider.</param>
		// <returns>
		// true if the custom attribute provider references the type; otherwise, false.
		// </returns>
		private bool AttributesReferenceType(ICustomAttributeProvider owner)
		{
			foreach (ICustomAttribute customAttribute in owner.Attributes)
			{
				// An attribute uses a type when its constructor is declared on that type.
				if (this.member.Equals(((IMemberReference)customAttribute.Constructor).DeclaringType))
				{
					return true;
				}
			}
			return false;
		}

		// <summary>
		// Determines a custom attribute provider referencing the method.
		// </summary>
		// <param name="owner">Custom attribute provider.</param>
		// <returns>
		// true if the custom attribute provider references the method; otherwise, false.
		// </returns>
		private bool AttributesReferenceMethod(ICustomAttributeProvider owner)
		{
			foreach (ICustomAttribute customAttribute in owner.Attributes)
			{
				if (this.member.Equals(customAttribute.Constructor))
				{
					return true;
				}
			}
			return false;
		}

		// <summary>
		// Determines a custom attribute provider referencing the field.
		// </summary>
		// <param name="owner">Custom attribute provider.</param>
		// <returns>
		// true if the custom attribute provider references the field; otherwise, false.
		// </returns>
		private bool AttributesReferenceField(ICustomAttributeProvider owner)
		{
			foreach (ICustomAttribute customAttribute in owner.Attributes)
			{
				foreach (IExpression argument in customAttribute.Arguments)
				{
					// Only named field initializers in attribute arguments are inspected.
					IMemberInitializerExpression initialiser = argument as IMemberInitializerExpression;
					if (initialiser != null)
					{
						IFieldReference field = initialiser.Member as IFieldReference;
						if (field != null && this.member.Equals(field))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The type and all the types nested in it, at any depth: the code that can reach the
		/// type's private members.
		/// </summary>
		private static ITypeDeclaration[] GetContainingTypes(ITypeDeclaration type)
		{
			ArrayList types = new ArrayList();
			types.Add(type);
			foreach (ITypeDeclaration nestedType in type.NestedTypes)
			{
				types.AddRange(GetContainingTypes(nestedType));
			}
			return (ITypeDeclaration[])types.ToArray(typeof(ITypeDeclaration));
		}

		/// <summary>
		/// The assembly of a type, or of a member's declaring type.
		/// </summary>
		private static IAssemblyReference GetAssemblyReference(object member)
		{
			IMemberReference memberReference = member as IMemberReference;
			return MemberNameFormatter.GetAssemblyReference((memberReference != null) ? memberReference.DeclaringType : (IType)member);
		}

		/// <summary>
		/// Whether the assembly is the given one or one of its modules references it.
		/// </summary>
		private static bool ReferencesAssembly(IAssembly assembly, IAssemblyReference assemblyReference)
		{
			if (assembly.Equals(assemblyReference))
			{
				return true;
			}
			foreach (IModule module in assembly.Modules)
			{
				foreach (IAssemblyReference reference in module.AssemblyReferences)
				{
					if (reference.Equals(assemblyReference))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
