/*
 * Static rules that compare, order, print and look up code model items by their content rather
 * than by object identity, so that loader objects and model objects can be mixed freely.
 * TypeEquals and CompareTypes walk a type recursively and branch on its kind. References are
 * judged by name, namespace, owner and generic arguments, and placeholders by position. Arrays,
 * pointers, by-reference types and modifiers are judged by their element types. The method, field,
 * property and event rules build on these two, taking the name first and then the declaring type
 * and signature. ResolveType turns a reference into a declaration through the private FindType
 * searches.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace App.Metadata
{
	#region Class AssemblyUtilities
	/// <summary>
	/// Equality, ordering, display and look-up rules shared by the code model classes and the
	/// loader's classes, so that a reference and a declaration of the same item compare equal
	/// whatever class holds them.
	/// </summary>
	internal sealed class AssemblyUtilities
	{
		#region Constructor
		public AssemblyUtilities()
		{
		}
		#endregion

		/// <summary>
		/// Types are equal when they are of the same kind and their parts are equal. Type
		/// references match by namespace, name, declaring type or owning assembly, generic type
		/// and generic arguments; generic placeholders match by position and by whether a type or
		/// a method owns them.
		/// </summary>
		public static bool TypeEquals(IType left, IType right)
		{
			// The same object, or two nulls, are equal; exactly one null is not.
			if (left == right)
			{
				return true;
			}
			if ((left == null) || (right == null))
			{
				return false;
			}

			IGenericArgument leftArgument = left as IGenericArgument;
			IGenericArgument rightArgument = right as IGenericArgument;
			// A placeholder never equals a non-placeholder. Two placeholders match on position and
			// owner kind only: the first parameter of a generic type differs from the first
			// parameter of a generic method, while the first parameters of two different generic
			// types match.
			if ((leftArgument != null) || (rightArgument != null))
			{
				return (leftArgument != null) && (rightArgument != null) && (leftArgument.Position == rightArgument.Position) && ((leftArgument.Owner is IMethodReference) == (rightArgument.Owner is IMethodReference));
			}

			ITypeReference leftReference = left as ITypeReference;
			if (leftReference != null)
			{
				ITypeReference rightReference = right as ITypeReference;
				// An instantiation such as List<Int32> never equals a plain reference such as
				// List, because exactly one of the two has a GenericType.
				if ((rightReference == null) || ((leftReference.GenericType == null) != (rightReference.GenericType == null)))
				{
					return false;
				}
				if (leftReference.GenericType != null)
				{
					// Instantiations are compared through their generic definitions, which carry
					// the name and owner, and then through their arguments below.
					if (!TypeEquals(leftReference.GenericType, rightReference.GenericType))
					{
						return false;
					}
				}
				else if ((leftReference.Name != rightReference.Name) || ((leftReference.Namespace ?? string.Empty) != (rightReference.Namespace ?? string.Empty)) || !OwnersEqual(leftReference.Owner, rightReference.Owner))
				{
					// A null namespace counts as empty. Names and namespaces are compared
					// ordinally and with case, and owners must pass OwnersEqual.
					return false;
				}
				// Argument lists must agree in count and pair by pair, so List<Int32> and
				// List<String> differ only here.
				return TypeEquals(leftReference.GenericArguments, rightReference.GenericArguments);
			}

			IArrayType leftArray = left as IArrayType;
			if (leftArray != null)
			{
				IArrayType rightArray = right as IArrayType;
				// GetRank counts zero dimension entries as rank 1, so an array with no dimension
				// entries equals one with a single unbounded dimension.
				if ((rightArray == null) || (GetRank(leftArray) != GetRank(rightArray)) || !TypeEquals(leftArray.ElementType, rightArray.ElementType))
				{
					return false;
				}
				// Bounds are compared only as far as both dimension lists reach.
				for (int i = 0; (i < leftArray.Dimensions.Count) && (i < rightArray.Dimensions.Count); i++)
				{
					if ((leftArray.Dimensions[i].LowerBound != rightArray.Dimensions[i].LowerBound) || (leftArray.Dimensions[i].UpperBound != rightArray.Dimensions[i].UpperBound))
					{
						return false;
					}
				}
				return true;
			}

			IPointerType leftPointer = left as IPointerType;
			if (leftPointer != null)
			{
				IPointerType rightPointer = right as IPointerType;
				return (rightPointer != null) && TypeEquals(leftPointer.ElementType, rightPointer.ElementType);
			}

			IReferenceType leftByReference = left as IReferenceType;
			if (leftByReference != null)
			{
				IReferenceType rightByReference = right as IReferenceType;
				return (rightByReference != null) && TypeEquals(leftByReference.ElementType, rightByReference.ElementType);
			}

			IOptionalModifier leftOptional = left as IOptionalModifier;
			if (leftOptional != null)
			{
				IOptionalModifier rightOptional = right as IOptionalModifier;
				return (rightOptional != null) && TypeEquals(leftOptional.ElementType, rightOptional.ElementType) && TypeEquals(leftOptional.Modifier, rightOptional.Modifier);
			}

			IRequiredModifier leftRequired = left as IRequiredModifier;
			if (leftRequired != null)
			{
				IRequiredModifier rightRequired = right as IRequiredModifier;
				return (rightRequired != null) && TypeEquals(leftRequired.ElementType, rightRequired.ElementType) && TypeEquals(leftRequired.Modifier, rightRequired.Modifier);
			}

			IFunctionPointer leftFunction = left as IFunctionPointer;
			if (leftFunction != null)
			{
				IFunctionPointer rightFunction = right as IFunctionPointer;
				// Function pointers must agree on calling convention and both this flags before
				// their return and parameter types are compared.
				return (rightFunction != null) && (leftFunction.CallingConvention == rightFunction.CallingConvention) && (leftFunction.HasThis == rightFunction.HasThis) && (leftFunction.ExplicitThis == rightFunction.ExplicitThis) && SignaturesEqual(leftFunction, rightFunction);
			}

			// The constraints carry no parts, so their kind decides.
			return left.GetType() == right.GetType();
		}

		/// <summary>
		/// Orders types by kind, then by namespace, name, declaring type and generic arguments
		/// for references, and by element type and rank for the composite kinds.
		/// </summary>
		public static int CompareTypes(IType left, IType right)
		{
			if (left == right)
			{
				return 0;
			}
			if (left == null)
			{
				return -1;
			}
			if (right == null)
			{
				return 1;
			}
			// Kind comes first, in GetKind order: any type reference sorts before any placeholder,
			// and any placeholder before any array. For example, Int32 (kind 0) sorts before
			// Int32[] (kind 2).
			int result = GetKind(left).CompareTo(GetKind(right));
			if (result != 0)
			{
				return result;
			}

			ITypeReference leftReference = left as ITypeReference;
			if (leftReference != null)
			{
				// Equal kinds mean the right side is the same kind as the left, so this cast and
				// the casts below hold.
				ITypeReference rightReference = (ITypeReference) right;
				// Generic definitions are compared only when both sides are instantiations;
				// otherwise namespace, name and declaring type decide.
				if ((leftReference.GenericType != null) && (rightReference.GenericType != null))
				{
					result = CompareTypes(leftReference.GenericType, rightReference.GenericType);
				}
				else
				{
					result = string.CompareOrdinal(leftReference.Namespace ?? string.Empty, rightReference.Namespace ?? string.Empty);
					if (result == 0)
					{
						result = string.CompareOrdinal(leftReference.Name, rightReference.Name);
					}
					if (result == 0)
					{
						// Top-level types give null here, and null sorts before any declaring
						// type.
						result = CompareTypes(leftReference.Owner as ITypeReference, rightReference.Owner as ITypeReference);
					}
				}
				// Generic arguments break the last tie, with the shorter list first.
				return (result != 0) ? result : CompareTypes(leftReference.GenericArguments, rightReference.GenericArguments);
			}

			IGenericArgument leftArgument = left as IGenericArgument;
			if (leftArgument != null)
			{
				// Placeholders are ordered by position alone.
				return leftArgument.Position.CompareTo(((IGenericArgument) right).Position);
			}

			IArrayType leftArray = left as IArrayType;
			if (leftArray != null)
			{
				result = CompareTypes(leftArray.ElementType, ((IArrayType) right).ElementType);
				// Rank matters only between arrays with equal element types.
				return (result != 0) ? result : GetRank(leftArray).CompareTo(GetRank((IArrayType) right));
			}

			IPointerType leftPointer = left as IPointerType;
			if (leftPointer != null)
			{
				return CompareTypes(leftPointer.ElementType, ((IPointerType) right).ElementType);
			}

			IReferenceType leftByReference = left as IReferenceType;
			if (leftByReference != null)
			{
				return CompareTypes(leftByReference.ElementType, ((IReferenceType) right).ElementType);
			}

			IOptionalModifier leftOptional = left as IOptionalModifier;
			if (leftOptional != null)
			{
				result = CompareTypes(leftOptional.ElementType, ((IOptionalModifier) right).ElementType);
				return (result != 0) ? result : CompareTypes(leftOptional.Modifier, ((IOptionalModifier) right).Modifier);
			}

			IRequiredModifier leftRequired = left as IRequiredModifier;
			if (leftRequired != null)
			{
				result = CompareTypes(leftRequired.ElementType, ((IRequiredModifier) right).ElementType);
				return (result != 0) ? result : CompareTypes(leftRequired.Modifier, ((IRequiredModifier) right).Modifier);
			}

			// Function pointers and every remaining kind fall back to the type's own CompareTo.
			return left.CompareTo(right);
		}

		/// <summary>
		/// Methods are equal when they have the same name, declaring type, generic arity and
		/// signature.
		/// </summary>
		public static bool MethodReferenceEquals(IMethodReference left, IMethodReference right)
		{
			if (left == right)
			{
				return true;
			}
			// The declaring types must be equal here; MatchesDeclaration checks everything else.
			return (left != null) && (right != null) && TypeEquals(left.DeclaringType, right.DeclaringType) && MatchesDeclaration(left, right);
		}

		/// <summary>
		/// Orders methods by name, then declaring type, then parameter count and types, then return
		/// type.
		/// </summary>
		public static int CompareMethodReferences(IMethodReference left, IMethodReference right)
		{
			// Both arguments must be non-null because their names are read directly; the same
			// holds for CompareFields, CompareProperties, CompareEvents and CompareTo.
			int result = string.CompareOrdinal(left.Name, right.Name);
			if (result == 0)
			{
				result = CompareTypes(left.DeclaringType, right.DeclaringType);
			}
			if (result == 0)
			{
				result = CompareSignatures(left, right);
			}
			return result;
		}

		/// <summary>
		/// Whether a method of the declaring type fits the reference: the same name, generic arity
		/// and signature. The declaring type is not compared, since the caller looks in it.
		/// </summary>
		public static bool MatchesDeclaration(IMethodReference reference, IMethodReference declaration)
		{
			// HasThis is compared as well, so a static method and an instance method of the same
			// shape differ. Generic arity is compared by count only.
			return (reference.Name == declaration.Name) && (reference.GenericArguments.Count == declaration.GenericArguments.Count) && (reference.HasThis == declaration.HasThis) && SignaturesEqual(reference, declaration);
		}

		/// <summary>
		/// The method as "DeclaringType::Name&lt;Arguments&gt;(ParameterTypes) : ReturnType".
		/// </summary>
		public static string GetMethodReferenceText(IMethodReference value)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				if (value.DeclaringType != null)
				{
					// A method with no declaring type prints without the prefix.
					writer.Write(value.DeclaringType.ToString() + "::");
				}
				writer.Write(value.Name);
				// Generic arguments are written only for generic methods, for example
				// Foo::Bar<T>(T).
				if (value.GenericArguments.Count > 0)
				{
					writer.Write("<");
					for (int i = 0; i < value.GenericArguments.Count; i++)
					{
						if (i != 0)
						{
							writer.Write(", ");
						}
						writer.Write(value.GenericArguments[i].ToString());
					}
					writer.Write(">");
				}
				writer.Write("(");
				for (int i = 0; i < value.Parameters.Count; i++)
				{
					if (i != 0)
					{
						writer.Write(", ");
					}
					writer.Write(value.Parameters[i].ParameterType.ToString());
				}
				// Variable arguments add an ellipsis: Bar(Int32, ...) when there are parameters
				// and Bar(...) when there are none.
				if (value.CallingConvention == MethodCallingConvention.VariableArguments)
				{
					writer.Write((value.Parameters.Count > 0) ? ", ..." : "...");
				}
				writer.Write(")");
				// The return part is left out when no return type is known.
				if ((value.ReturnType != null) && (value.ReturnType.Type != null))
				{
					writer.Write(" : ");
					writer.Write(value.ReturnType.Type.ToString());
				}
				return writer.ToString();
			}
		}

		public static bool FieldEquals(IFieldReference left, IFieldReference right)
		{
			if (left == right)
			{
				return true;
			}
			// Fields match on name, declaring type and field type.
			return (left != null) && (right != null) && (left.Name == right.Name) && TypeEquals(left.DeclaringType, right.DeclaringType) && TypeEquals(left.FieldType, right.FieldType);
		}

		/// <summary>
		/// Orders fields by name, then declaring type, then field type.
		/// </summary>
		public static int CompareFields(IFieldReference left, IFieldReference right)
		{
			int result = string.CompareOrdinal(left.Name, right.Name);
			if (result == 0)
			{
				result = CompareTypes(left.DeclaringType, right.DeclaringType);
			}
			if (result == 0)
			{
				result = CompareTypes(left.FieldType, right.FieldType);
			}
			return result;
		}

		public static bool PropertyEquals(IPropertyReference left, IPropertyReference right)
		{
			if (left == right)
			{
				return true;
			}
			// Index parameters count, so two indexers whose parameter types differ are different
			// properties.
			return (left != null) && (right != null) && (left.Name == right.Name) && TypeEquals(left.DeclaringType, right.DeclaringType) && TypeEquals(left.PropertyType, right.PropertyType) && ParametersEqual(left.Parameters, right.Parameters);
		}

		public static int CompareProperties(IPropertyReference left, IPropertyReference right)
		{
			int result = string.CompareOrdinal(left.Name, right.Name);
			if (result == 0)
			{
				result = CompareTypes(left.DeclaringType, right.DeclaringType);
			}
			if (result == 0)
			{
				// Parameters decide before the property type.
				result = CompareParameters(left.Parameters, right.Parameters);
			}
			if (result == 0)
			{
				result = CompareTypes(left.PropertyType, right.PropertyType);
			}
			return result;
		}

		/// <summary>
		/// Events are equal when they have the same name and declaring type.
		/// </summary>
		public static bool EventEquals(IEventReference left, IEventReference right)
		{
			if (left == right)
			{
				return true;
			}
			return (left != null) && (right != null) && (left.Name == right.Name) && TypeEquals(left.DeclaringType, right.DeclaringType);
		}

		/// <summary>
		/// Orders events by name, then declaring type.
		/// </summary>
		public static int CompareEvents(IEventReference left, IEventReference right)
		{
			int result = string.CompareOrdinal(left.Name, right.Name);
			return (result != 0) ? result : CompareTypes(left.DeclaringType, right.DeclaringType);
		}

		/// <summary>
		/// Assembly references are equal when name (ignoring case), version, culture and public key
		/// token agree; a missing version, culture or token on either side matches any.
		/// </summary>
		public static bool Equals(IAssemblyReference left, IAssemblyReference right)
		{
			if (left == right)
			{
				return true;
			}
			// Names are compared ignoring case, so Foo and FOO are the same assembly.
			if ((left == null) || (right == null) || (string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase) != 0))
			{
				return false;
			}
			if ((left.Version != null) && (right.Version != null) && !left.Version.Equals(right.Version))
			{
				return false;
			}
			// Cultures are compared ignoring case, so en-US equals EN-us. An empty culture on
			// either side matches any culture.
			if (!string.IsNullOrEmpty(left.Culture) && !string.IsNullOrEmpty(right.Culture) && (string.Compare(left.Culture, right.Culture, StringComparison.OrdinalIgnoreCase) != 0))
			{
				return false;
			}
			byte[] leftToken = left.PublicKeyToken;
			byte[] rightToken = right.PublicKeyToken;
			// Tokens count only when both are non-empty; then they must agree in length and in
			// every byte.
			if ((leftToken != null) && (rightToken != null) && (leftToken.Length != 0) && (rightToken.Length != 0))
			{
				if (leftToken.Length != rightToken.Length)
				{
					return false;
				}
				for (int i = 0; i < leftToken.Length; i++)
				{
					if (leftToken[i] != rightToken[i])
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Orders assembly references by name (ignoring case), then version.
		/// </summary>
		public static int CompareTo(IAssemblyReference left, IAssemblyReference right)
		{
			// When either version is missing, equal names give 0, so the version plays no part in
			// the order.
			int result = string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase);
			if ((result == 0) && (left.Version != null) && (right.Version != null))
			{
				result = left.Version.CompareTo(right.Version);
			}
			return result;
		}

		/// <summary>
		/// The display name of an assembly reference:
		/// "Name, Version=1.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089".
		/// </summary>
		public static string ToString(IAssemblyReference value)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(value.Name);
				// Only the version part is optional. Culture and token are always written, so a
				// bare name Foo prints as Foo, Culture=neutral, PublicKeyToken=null.
				if (value.Version != null)
				{
					writer.Write(", Version=");
					writer.Write(value.Version.ToString());
				}
				writer.Write(", Culture=");
				writer.Write(string.IsNullOrEmpty(value.Culture) ? "neutral" : value.Culture);
				writer.Write(", PublicKeyToken=");
				byte[] token = value.PublicKeyToken;
				if ((token == null) || (token.Length == 0))
				{
					writer.Write("null");
				}
				else
				{
					for (int i = 0; i < token.Length; i++)
					{
						// Each byte is written as two lowercase hex digits, so the byte 0x0A
						// prints as 0a.
						writer.Write(token[i].ToString("x2", CultureInfo.InvariantCulture));
					}
				}
				return writer.ToString();
			}
		}

		/// <summary>
		/// Finds the declaration of a type reference: among the nested types of its declaring
		/// type, among the types of its module, or in the assembly that its owner refers to.
		/// Returns null when it can't be found.
		/// </summary>
		public static ITypeDeclaration ResolveType(ITypeReference value)
		{
			object owner = value.Owner;

			ITypeReference declaringType = owner as ITypeReference;
			if (declaringType != null)
			{
				// A nested type is searched for among the nested types of its resolved declaring
				// type. If the declaring type doesn't resolve, the result is null.
				ITypeDeclaration declaration = declaringType.Resolve();
				return (declaration != null) ? FindType(declaration.NestedTypes, value) : null;
			}

			IModule module = owner as IModule;
			if (module != null)
			{
				ITypeDeclaration declaration = FindType(module.Types, value);
				// A type found in the module itself wins; otherwise the search widens to every
				// module of that module's assembly.
				if ((declaration != null) || (module.Assembly == null))
				{
					return declaration;
				}
				return FindType(module.Assembly, value);
			}

			IAssemblyReference assemblyReference = owner as IAssemblyReference;
			if (assemblyReference != null)
			{
				// Resolve may give null, and FindType answers null in that case.
				return FindType(assemblyReference.Resolve(), value);
			}

			IModuleReference moduleReference = owner as IModuleReference;
			// A module reference is searched through the assembly of its context module, when it
			// has one.
			if ((moduleReference != null) && (moduleReference.Context != null))
			{
				return FindType(moduleReference.Context.Assembly, value);
			}
			// Any other owner, including null, finds nothing.
			return null;
		}

		/// <summary>
		/// The array type as its element type followed by brackets, with a comma between
		/// dimensions and the bounds where they are given: "Int32[]", "Int32[,]", "Int32[0...3]".
		/// </summary>
		public static string GetBrackets(IArrayType value)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(value.ElementType.ToString());
				writer.Write("[");
				for (int i = 0; i < value.Dimensions.Count; i++)
				{
					if (i != 0)
					{
						writer.Write(",");
					}
					// A bound of -1 is not given; a dimension with neither bound writes nothing.
					IArrayDimension dimension = value.Dimensions[i];
					if ((dimension.LowerBound != -1) || (dimension.UpperBound != -1))
					{
						if (dimension.LowerBound != -1)
						{
							writer.Write(dimension.LowerBound.ToString(CultureInfo.InvariantCulture));
						}
						// Only the bounds that are given appear around the dots: lower 0 and upper
						// 3 give 0...3, and lower 2 alone gives 2.... Two dimensions without
						// bounds give [,].
						writer.Write("...");
						if (dimension.UpperBound != -1)
						{
							writer.Write(dimension.UpperBound.ToString(CultureInfo.InvariantCulture));
						}
					}
				}
				writer.Write("]");
				return writer.ToString();
			}
		}

		private static ITypeDeclaration FindType(IAssembly assembly, ITypeReference value)
		{
			if (assembly != null)
			{
				// Modules are searched in collection order, and the first match wins.
				foreach (IModule module in assembly.Modules)
				{
					ITypeDeclaration declaration = FindType(module.Types, value);
					if (declaration != null)
					{
						return declaration;
					}
				}
			}
			return null;
		}

		private static ITypeDeclaration FindType(ITypeDeclarationCollection types, ITypeReference value)
		{
			string typeNamespace = value.Namespace ?? string.Empty;
			foreach (ITypeDeclaration type in types)
			{
				// A type matches on name, namespace and generic arity; its owner is not compared,
				// and the first fitting type in the list is returned.
				if ((type.Name == value.Name) && ((type.Namespace ?? string.Empty) == typeNamespace) && (type.GenericArguments.Count == value.GenericArguments.Count))
				{
					return type;
				}
			}
			return null;
		}

		/// <summary>
		/// Owners match when both are the same declaring type, or when both stand outside any type
		/// and their assemblies, where known, have the same name.
		/// </summary>
		private static bool OwnersEqual(object left, object right)
		{
			ITypeReference leftType = left as ITypeReference;
			ITypeReference rightType = right as ITypeReference;
			if ((leftType != null) || (rightType != null))
			{
				// If only one side is a type, TypeEquals receives a null and answers false.
				return TypeEquals(leftType, rightType);
			}
			string leftName = GetAssemblyName(left);
			string rightName = GetAssemblyName(right);
			// An assembly name that is unknown on either side matches any name. For example, a
			// module with no assembly matches an assembly reference named Foo.
			return (leftName == null) || (rightName == null) || (string.Compare(leftName, rightName, StringComparison.OrdinalIgnoreCase) == 0);
		}

		private static string GetAssemblyName(object owner)
		{
			IModule module = owner as IModule;
			if (module != null)
			{
				return (module.Assembly != null) ? module.Assembly.Name : null;
			}
			IAssemblyReference assemblyReference = owner as IAssemblyReference;
			if (assemblyReference != null)
			{
				return assemblyReference.Name;
			}
			return null;
		}

		private static int GetRank(IArrayType value)
		{
			// Zero dimension entries count as rank 1; two entries give rank 2.
			return Math.Max(1, value.Dimensions.Count);
		}

		private static int GetKind(IType value)
		{
			if (value is ITypeReference) return 0;
			if (value is IGenericArgument) return 1;
			if (value is IArrayType) return 2;
			if (value is IPointerType) return 3;
			if (value is IReferenceType) return 4;
			if (value is IOptionalModifier) return 5;
			if (value is IRequiredModifier) return 6;
			if (value is IFunctionPointer) return 7;
			// Every other kind gets 8 and sorts last.
			return 8;
		}

		private static bool TypeEquals(ITypeCollection left, ITypeCollection right)
		{
			if (left.Count != right.Count)
			{
				return false;
			}
			for (int i = 0; i < left.Count; i++)
			{
				if (!TypeEquals(left[i], right[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static int CompareTypes(ITypeCollection left, ITypeCollection right)
		{
			// A shorter list sorts first, so (Int32) comes before (Int32, Int32). Lists of equal
			// length are compared item by item until a pair differs.
			int result = left.Count.CompareTo(right.Count);
			for (int i = 0; (result == 0) && (i < left.Count); i++)
			{
				result = CompareTypes(left[i], right[i]);
			}
			return result;
		}

		private static bool SignaturesEqual(IMethodSignature left, IMethodSignature right)
		{
			// When neither side has a return type, both give null, and TypeEquals treats two nulls
			// as equal.
			return TypeEquals(GetReturnType(left), GetReturnType(right)) && ParametersEqual(left.Parameters, right.Parameters);
		}

		private static int CompareSignatures(IMethodSignature left, IMethodSignature right)
		{
			int result = CompareParameters(left.Parameters, right.Parameters);
			// Parameters decide before the return type.
			return (result != 0) ? result : CompareTypes(GetReturnType(left), GetReturnType(right));
		}

		private static IType GetReturnType(IMethodSignature value)
		{
			return (value.ReturnType != null) ? value.ReturnType.Type : null;
		}

		private static bool ParametersEqual(IParameterDeclarationCollection left, IParameterDeclarationCollection right)
		{
			if (left.Count != right.Count)
			{
				return false;
			}
			for (int i = 0; i < left.Count; i++)
			{
				// Parameter names are ignored; only the types at matching positions count.
				if (!TypeEquals(left[i].ParameterType, right[i].ParameterType))
				{
					return false;
				}
			}
			return true;
		}

		private static int CompareParameters(IParameterDeclarationCollection left, IParameterDeclarationCollection right)
		{
			int result = left.Count.CompareTo(right.Count);
			for (int i = 0; (result == 0) && (i < left.Count); i++)
			{
				result = CompareTypes(left[i].ParameterType, right[i].ParameterType);
			}
			return result;
		}
	}
	#endregion
}
