using System;
using System.Collections;
using System.Globalization;
using App.Metadata;
using Reflector.CodeModel;

namespace Configuration2
{
	/// <summary>
	/// Names, kinds, visibility and visible member lists of the code model's types and members,
	/// as the views and the language writers show them.
	/// </summary>
	internal static class MemberNameFormatter
	{
		/// <summary>
		/// The namespace-qualified name of a type: nested types follow their owner after '+', and
		/// a type that adds generic parameters of its own gets '`' and their count.
		/// </summary>
		public static string GetFullName(ITypeReference value)
		{
			ITypeReference owner = value.Owner as ITypeReference;
			string name = GetSimpleName(value);
			int count = value.GenericArguments.Count - ((owner != null) ? owner.GenericArguments.Count : 0);
			if (count > 0)
			{
				name = name + "`" + count.ToString(CultureInfo.InvariantCulture);
			}
			if (owner != null)
			{
				return GetFullName(owner) + "+" + name;
			}
			if (value.Namespace != null && value.Namespace.Length != 0)
			{
				return value.Namespace + "." + name;
			}
			return name;
		}

		/// <summary>
		/// The type's own name, without namespace, owner or generic arity.
		/// </summary>
		public static string GetSimpleName(ITypeReference value)
		{
			string name = value.Name;
			int index = name.IndexOf('`');
			return (index != -1) ? name.Substring(0, index) : name;
		}

		/// <summary>
		/// The name of a type as the tree shows it: its own name and, for a generic type, the
		/// generic arguments it adds to its owner's, as in "List<T>".
		/// </summary>
		public static string GetTypeName(ITypeReference value)
		{
			ITypeReference owner = value.Owner as ITypeReference;
			int start = (owner != null) ? owner.GenericArguments.Count : 0;
			return GetSimpleName(value) + GetGenericArgumentText(value.GenericArguments, start);
		}

		/// <summary>
		/// The name of a method with its generic arguments, parameter types and return type, as
		/// in "Add(Int32, Int32) : Int32".
		/// </summary>
		public static string GetMethodName(IMethodReference value)
		{
			string text = value.Name + GetGenericArgumentText(value.GenericArguments, 0) + "(";
			for (int i = 0; i < value.Parameters.Count; i++)
			{
				text += ((i > 0) ? ", " : string.Empty) + GetTypeText(value.Parameters[i].ParameterType);
			}
			return text + ") : " + GetTypeText(value.ReturnType.Type);
		}

		/// <summary>
		/// The name of a field, property or event with its type, as in "Count : Int32"; an
		/// indexer shows its parameter types, and a method its whole signature.
		/// </summary>
		public static string GetMemberName(IMemberReference value)
		{
			IMethodReference methodReference = value as IMethodReference;
			if (methodReference != null)
			{
				return GetMethodName(methodReference);
			}
			IFieldReference fieldReference = value as IFieldReference;
			if (fieldReference != null)
			{
				return value.Name + " : " + GetTypeText(fieldReference.FieldType);
			}
			IPropertyReference propertyReference = value as IPropertyReference;
			if (propertyReference != null)
			{
				string text = value.Name;
				if (propertyReference.Parameters.Count > 0)
				{
					text += "[";
					for (int i = 0; i < propertyReference.Parameters.Count; i++)
					{
						text += ((i > 0) ? ", " : string.Empty) + GetTypeText(propertyReference.Parameters[i].ParameterType);
					}
					text += "]";
				}
				return text + " : " + GetTypeText(propertyReference.PropertyType);
			}
			IEventReference eventReference = value as IEventReference;
			if (eventReference != null)
			{
				return value.Name + " : " + GetTypeText(eventReference.EventType);
			}
			return value.Name;
		}

		private static string GetGenericArgumentText(ITypeCollection arguments, int start)
		{
			if (arguments.Count <= start)
			{
				return string.Empty;
			}
			string text = "<";
			for (int i = start; i < arguments.Count; i++)
			{
				text += ((i > start) ? ", " : string.Empty) + GetTypeText(arguments[i]);
			}
			return text + ">";
		}

		private static string GetTypeText(IType value)
		{
			if (value is ITypeReference)
			{
				return GetTypeName((ITypeReference)value);
			}
			if (value is IGenericParameter)
			{
				return ((IGenericParameter)value).Name;
			}
			if (value is IArrayType)
			{
				return GetTypeText(((IArrayType)value).ElementType) + "[]";
			}
			if (value is IReferenceType)
			{
				return GetTypeText(((IReferenceType)value).ElementType) + "&";
			}
			if (value is IPointerType)
			{
				return GetTypeText(((IPointerType)value).ElementType) + "*";
			}
			return (value != null) ? value.ToString() : string.Empty;
		}

		/// <summary>
		/// The namespace of a type, which for a nested type is its outermost owner's.
		/// </summary>
		public static string GetNamespace(ITypeReference value)
		{
			ITypeReference owner = value.Owner as ITypeReference;
			return (owner != null) ? GetNamespace(owner) : value.Namespace;
		}

		/// <summary>
		/// The short name of a type or member as lists show it: a type's or method's name with its
		/// generic arguments, any other member's name.
		/// </summary>
		public static string GetDisplayName(object value)
		{
			if (value is ITypeReference)
			{
				return GetTypeName((ITypeReference)value);
			}
			if (value is IMethodReference)
			{
				IMethodReference method = (IMethodReference)value;
				return method.Name + GetGenericArgumentText(method.GenericArguments, 0);
			}
			return ((IMemberReference)value).Name;
		}

		/// <summary>
		/// A type or member named in full: a type by its full name, a member by its declaring
		/// type's full name and its own name and type.
		/// </summary>
		public static string GetSignature(object value)
		{
			ITypeReference typeReference = value as ITypeReference;
			if (typeReference != null)
			{
				return GetFullName(typeReference);
			}
			IMemberReference member = (IMemberReference)value;
			return GetFullName((ITypeReference)member.DeclaringType) + "." + GetMemberName(member);
		}

		/// <summary>
		/// The module that declares a type, through the owners of a nested type.
		/// </summary>
		public static IModule GetModule(ITypeReference value)
		{
			ITypeReference owner = value.Owner as ITypeReference;
			return (owner != null) ? GetModule(owner) : value.Owner as IModule;
		}

		/// <summary>
		/// The assembly that holds a type: the owner chain is followed through nested types and
		/// modules; arrays, pointers and modifiers give their element type's assembly.
		/// </summary>
		public static IAssemblyReference GetAssemblyReference(IType value)
		{
			ITypeReference typeReference = value as ITypeReference;
			if (typeReference != null)
			{
				object owner = typeReference.Owner;
				if (owner is ITypeReference)
				{
					return GetAssemblyReference((ITypeReference)owner);
				}
				if (owner is IModule)
				{
					return ((IModule)owner).Assembly;
				}
				if (owner is IModuleReference)
				{
					return GetAssemblyReference(((IModuleReference)owner).Resolve());
				}
				return owner as IAssemblyReference;
			}
			if (value is IArrayType)
			{
				return GetAssemblyReference(((IArrayType)value).ElementType);
			}
			if (value is IPointerType)
			{
				return GetAssemblyReference(((IPointerType)value).ElementType);
			}
			if (value is IReferenceType)
			{
				return GetAssemblyReference(((IReferenceType)value).ElementType);
			}
			if (value is IOptionalModifier)
			{
				return GetAssemblyReference(((IOptionalModifier)value).ElementType);
			}
			if (value is IRequiredModifier)
			{
				return GetAssemblyReference(((IRequiredModifier)value).ElementType);
			}
			return null;
		}

		private static IAssemblyReference GetAssemblyReference(IModule module)
		{
			return (module != null) ? module.Assembly : null;
		}

		public static bool IsDelegate(ITypeDeclaration value)
		{
			return IsBaseType(value, "MulticastDelegate") && !IsSystemType(value, "MulticastDelegate");
		}

		public static bool IsEnumeration(ITypeDeclaration value)
		{
			return IsBaseType(value, "Enum");
		}

		/// <summary>
		/// Value types are those derived from System.ValueType or System.Enum, except System.Enum
		/// itself.
		/// </summary>
		public static bool IsValueType(ITypeDeclaration value)
		{
			return (IsBaseType(value, "ValueType") && !IsSystemType(value, "Enum")) || IsBaseType(value, "Enum");
		}

		private static bool IsBaseType(ITypeDeclaration value, string name)
		{
			return value.BaseType != null && IsSystemType(value.BaseType, name);
		}

		private static bool IsSystemType(ITypeReference value, string name)
		{
			return value.Name == name && value.Namespace == "System";
		}

		/// <summary>
		/// The first method of the type with the given name, or null.
		/// </summary>
		public static IMethodDeclaration GetMethod(ITypeDeclaration value, string methodName)
		{
			foreach (IMethodDeclaration method in value.Methods)
			{
				if (method.Name == methodName)
				{
					return method;
				}
			}
			return null;
		}

		/// <summary>
		/// Whether a method reference that is not equal to the method still names it: a call
		/// through a generic type instance or a derived type resolves to the method.
		/// </summary>
		public static bool MatchesMethod(IMethodReference method, IMethodReference reference)
		{
			return (method.Name == reference.Name) && method.Equals(reference.Resolve());
		}

		public static IMethodDeclaration GetAddMethod(IEventDeclaration value)
		{
			return (value.AddMethod != null) ? value.AddMethod.Resolve() : null;
		}

		public static IMethodDeclaration GetRemoveMethod(IEventDeclaration value)
		{
			return (value.RemoveMethod != null) ? value.RemoveMethod.Resolve() : null;
		}

		public static IMethodDeclaration GetInvokeMethod(IEventDeclaration value)
		{
			return (value.InvokeMethod != null) ? value.InvokeMethod.Resolve() : null;
		}

		/// <summary>
		/// An event is static when one of its accessors is.
		/// </summary>
		public static bool IsStatic(IEventDeclaration value)
		{
			foreach (IMethodDeclaration method in GetAccessors(value))
			{
				if (method.Static)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Properties and events have no visibility of their own: theirs is the widest of their
		/// accessors'. A member without resolvable accessors counts as public.
		/// </summary>
		public static MethodVisibility GetVisibility(IMemberReference value)
		{
			ArrayList accessors = GetAccessors(value);
			if (accessors.Count == 0)
			{
				return MethodVisibility.Public;
			}
			MethodVisibility visibility = MethodVisibility.PrivateScope;
			foreach (IMethodDeclaration method in accessors)
			{
				if (method.Visibility > visibility)
				{
					visibility = method.Visibility;
				}
			}
			return visibility;
		}

		private static ArrayList GetAccessors(IMemberReference value)
		{
			ArrayList accessors = new ArrayList();
			IPropertyReference propertyReference = value as IPropertyReference;
			if (propertyReference != null)
			{
				IPropertyDeclaration property = propertyReference.Resolve();
				if (property != null)
				{
					AddAccessor(accessors, property.GetMethod);
					AddAccessor(accessors, property.SetMethod);
				}
			}
			IEventReference eventReference = value as IEventReference;
			if (eventReference != null)
			{
				IEventDeclaration eventDeclaration = eventReference.Resolve();
				if (eventDeclaration != null)
				{
					AddAccessor(accessors, eventDeclaration.AddMethod);
					AddAccessor(accessors, eventDeclaration.RemoveMethod);
					AddAccessor(accessors, eventDeclaration.InvokeMethod);
				}
			}
			return accessors;
		}

		private static void AddAccessor(ArrayList accessors, IMethodReference value)
		{
			IMethodDeclaration method = (value != null) ? value.Resolve() : null;
			if (method != null)
			{
				accessors.Add(method);
			}
		}

		/// <summary>
		/// Whether a type or member is shown under the visibility configuration. A nested type is
		/// shown only when its declaring type is.
		/// </summary>
		public static bool IsVisible(object value, IVisibilityConfiguration visibility)
		{
			ITypeDeclaration typeDeclaration = value as ITypeDeclaration;
			if (typeDeclaration != null)
			{
				ITypeDeclaration owner = typeDeclaration.Owner as ITypeDeclaration;
				if (owner != null && !IsVisible(owner, visibility))
				{
					return false;
				}
				switch (typeDeclaration.Visibility)
				{
					case TypeVisibility.Public:
					case TypeVisibility.NestedPublic:
						return visibility.Public;
					case TypeVisibility.Private:
					case TypeVisibility.NestedAssembly:
						return visibility.Assembly;
					case TypeVisibility.NestedPrivate:
						return visibility.Private;
					case TypeVisibility.NestedFamily:
						return visibility.Family;
					case TypeVisibility.NestedFamilyAndAssembly:
						return visibility.FamilyAndAssembly;
					case TypeVisibility.NestedFamilyOrAssembly:
						return visibility.FamilyOrAssembly;
				}
				return false;
			}
			IMethodDeclaration methodDeclaration = value as IMethodDeclaration;
			if (methodDeclaration != null)
			{
				return IsVisible(methodDeclaration.Visibility, visibility);
			}
			IFieldDeclaration fieldDeclaration = value as IFieldDeclaration;
			if (fieldDeclaration != null)
			{
				return IsVisible((MethodVisibility)(int)fieldDeclaration.Visibility, visibility);
			}
			return IsVisible(GetVisibility((IMemberReference)value), visibility);
		}

		private static bool IsVisible(MethodVisibility value, IVisibilityConfiguration visibility)
		{
			switch (value)
			{
				case MethodVisibility.Public:
					return visibility.Public;
				case MethodVisibility.Family:
					return visibility.Family;
				case MethodVisibility.Assembly:
					return visibility.Assembly;
				case MethodVisibility.FamilyAndAssembly:
					return visibility.FamilyAndAssembly;
				case MethodVisibility.FamilyOrAssembly:
					return visibility.FamilyOrAssembly;
			}
			return visibility.Private;
		}

		public static ICollection GetNestedTypes(ITypeDeclaration value, IVisibilityConfiguration visibility)
		{
			return GetVisible(value.NestedTypes, visibility);
		}

		public static ICollection GetFields(ITypeDeclaration value, IVisibilityConfiguration visibility)
		{
			return GetVisible(value.Fields, visibility);
		}

		public static ICollection GetMethods(ITypeDeclaration value, IVisibilityConfiguration visibility)
		{
			return GetVisible(value.Methods, visibility);
		}

		public static ICollection GetProperties(ITypeDeclaration value, IVisibilityConfiguration visibility)
		{
			return GetVisible(value.Properties, visibility);
		}

		public static ICollection GetEvents(ITypeDeclaration value, IVisibilityConfiguration visibility)
		{
			return GetVisible(value.Events, visibility);
		}

		/// <summary>
		/// The visible items of a member list, sorted.
		/// </summary>
		private static ICollection GetVisible(ICollection values, IVisibilityConfiguration visibility)
		{
			ArrayList list = new ArrayList(values.Count);
			foreach (object value in values)
			{
				if (IsVisible(value, visibility))
				{
					list.Add(value);
				}
			}
			list.Sort();
			return list;
		}
	}
}
