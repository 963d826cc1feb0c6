/*
 * Rewrites a type so that generic parameters and generic arguments point at the arguments of a
 * given declaring type or method. It recurses through generic instances, arrays, pointers,
 * references and optional or required modifiers, building a new node for each wrapper around the
 * substituted inner type. A generic parameter is replaced by the argument at its Position, taken
 * from declaringType when the parameter's owner is a type reference and from declaringMethod when
 * the owner is a method reference. A null provider leaves that parameter untouched. Function
 * pointers and any unhandled kind of type throw NotSupportedException.
 */
using System;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace Internal
{
	/// <summary>
	/// Holds only the static Substitute method, and the private constructor stops instances being
	/// made.
	/// </summary>
	internal sealed class TypeSubstitutor
	{
		private TypeSubstitutor()
		{
		}

		public static IType Substitute(IType elementType, IGenericArgumentProvider declaringType, IGenericArgumentProvider declaringMethod)
		{
			ITypeReference reference = elementType as ITypeReference;
			if (reference != null)
			{
				if (reference.GenericType != null)
				{
					IType[] typeArguments = new IType[reference.GenericArguments.Count];

					for (int i = 0; i < typeArguments.Length; i++)
					{
						// Each argument is substituted on its own, so nested arguments such as the
						// T in List<List<T>> are replaced as well.
						typeArguments[i] = TypeSubstitutor.Substitute(reference.GenericArguments[i], declaringType, declaringMethod);
					}

					// A new instance reference is built instead of changing the input, because the
					// input can be a shared metadata node. For example, List<T> with declaringType
					// arguments [int] becomes a new List<int>.
					ITypeReference result = new TypeInstanceReference();
					result.GenericType = reference.GenericType;
					result.GenericArguments.AddRange(typeArguments);

					return result;
				}
				else
				{
					// A non-generic reference has nothing to substitute, so the same object is
					// returned.
					return reference;
				}
			}

			IArrayType arrayType = elementType as IArrayType;
			if (arrayType != null)
			{
				IArrayType array = new ArrayType();
				array.ElementType = TypeSubstitutor.Substitute(arrayType.ElementType, declaringType, declaringMethod);
				array.Dimensions.AddRange(arrayType.Dimensions);

				return array;
			}

			IPointerType pointerType = elementType as IPointerType;
			if (pointerType != null)
			{
				IPointerType pointer = new PointerType();
				pointer.ElementType = TypeSubstitutor.Substitute(pointerType.ElementType, declaringType, declaringMethod);

				return pointer;
			}

			IReferenceType referenceType = elementType as IReferenceType;
			if (referenceType != null)
			{
				IReferenceType newReference = new ReferenceType();
				newReference.ElementType = TypeSubstitutor.Substitute(referenceType.ElementType, declaringType, declaringMethod);

				return newReference;
			}

			IOptionalModifier optionalModifier = elementType as IOptionalModifier;
			if (optionalModifier != null)
			{
				IOptionalModifier modifier = new OptionalModifier();
				// A type reference passed in comes back as a type reference from both branches of
				// the reference case above, which is what this cast relies on.
				modifier.Modifier = (ITypeReference)TypeSubstitutor.Substitute(optionalModifier.Modifier, declaringType, declaringMethod);
				modifier.ElementType = TypeSubstitutor.Substitute(optionalModifier.ElementType, declaringType, declaringMethod);

				return modifier;
			}

			IRequiredModifier requiredModifier = elementType as IRequiredModifier;
			if (requiredModifier != null)
			{
				IRequiredModifier modifier = new RequiredModifier();
				modifier.Modifier = (ITypeReference)TypeSubstitutor.Substitute(requiredModifier.Modifier, declaringType, declaringMethod);
				modifier.ElementType = TypeSubstitutor.Substitute(requiredModifier.ElementType, declaringType, declaringMethod);

				return modifier;
			}

			IFunctionPointer functionPointer = elementType as IFunctionPointer;
			if (functionPointer != null)
			{
				throw new NotSupportedException("Function pointers are not supported.");
			}

			IGenericParameter genericParameter = elementType as IGenericParameter;
			if (genericParameter != null)
			{
				ITypeReference typeReference = genericParameter.Owner as ITypeReference;
				if (typeReference != null)
				{
					if (declaringType == null)
						return genericParameter;

					// The parameter's Position indexes straight into the provider's arguments. For
					// example, the second type parameter (Position 1) of Dictionary<K,V> with
					// arguments [string, int] becomes int.
					return declaringType.GenericArguments[genericParameter.Position];
				}

				IMethodReference methodReference = genericParameter.Owner as IMethodReference;
				if (methodReference != null)
				{
					if (declaringMethod == null)
						return genericParameter;

					return declaringMethod.GenericArguments[genericParameter.Position];
				}

				throw new NotSupportedException("Unknown GenericArgumentProvider");
			}

			IGenericArgument genericArgument = elementType as IGenericArgument;
			if (genericArgument != null)
			{
				// Resolve may lead to another generic argument. Only when it does, and that
				// argument is not a generic parameter, does the code recurse on it. Otherwise the
				// argument is rebound by position.
				IType type = genericArgument.Resolve();
				if (type != null && type is IGenericArgument && !(type is IGenericParameter))
				{
					return TypeSubstitutor.Substitute(type, declaringType, declaringMethod);
				}
				else
				{
					ITypeReference typeReference = genericArgument.Owner as ITypeReference;
					if (typeReference != null)
					{
						if (declaringType == null)
							return genericArgument;

						// A new argument is built, keeping the Position, but with declaringType as
						// its owner so that later resolution goes through the new provider.
						IGenericArgument genericArgument2 = new GenericArgument();
						genericArgument2.Owner = declaringType;
						genericArgument2.Position = genericArgument.Position;

						return genericArgument2;
					}

					IMethodReference methodReference = genericArgument.Owner as IMethodReference;
					if (methodReference != null)
					{
						if (declaringMethod == null)
							return genericArgument;

						IGenericArgument genericArgument2 = new GenericArgument();
						genericArgument2.Owner = declaringMethod;
						genericArgument2.Position = genericArgument.Position;

						return genericArgument2;
					}

					throw new NotSupportedException("Unknown GenericArgumentProvider");
				}

			}

			// Reached by any input that matches none of the kinds above, including null.
			throw new NotSupportedException("Unknown generic argument type");
		}
	}
}
