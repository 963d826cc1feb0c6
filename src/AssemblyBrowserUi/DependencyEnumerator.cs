/*
 * Walks the dependencies of a method, type, namespace, module or assembly and flags each one that
 * lies outside that item. The constructor picks the source: a method's own flat list from
 * DependencyCollector, or a TypeListEnumerator that builds and walks each type's list only when it
 * is reached. DependencyCollector flattens signatures, attributes, base types, interfaces, nested
 * types, fields and method bodies into type, method and field references, keeping duplicates.
 * DependencyEnumerator.MoveNext passes each new item to OwnershipTester, which checks it against
 * the starting item, and remembers it in a shared table so the check runs once per distinct item.
 */
using System;
using System.Collections;
using Reflector.CodeModel;
using Configuration2;

namespace AssemblyBrowserUi
{
/// <summary>
/// Call MoveNext, then read Current and IsForeign for that step; Current is forwarded from the
/// inner enumerator, so duplicates are still yielded, and only the first appearance of an item can
/// report true from IsForeign.
/// </summary>
internal sealed class DependencyEnumerator : IEnumerator, IItemCounter
{

/// <summary>
/// Chains the per-type dependency lists of a fixed array of types, so callers see one flat sequence
/// and GetCount can report how far through the array the walk is.
/// </summary>
private sealed class TypeListEnumerator : IEnumerator, IItemCounter
{
	public TypeListEnumerator(ITypeDeclaration typeDeclaration)
	{
		ITypeDeclaration[] typeArray = new ITypeDeclaration[1];
		typeArray[0] = typeDeclaration;
		this.types = typeArray;
		this.Reset();
	}

	public TypeListEnumerator(INamespace namespaceItem)
	{
		// The array is sized from Count before CopyTo, so the collection must not change between
		// the two calls.
		this.types = new ITypeDeclaration[checked((uint)namespaceItem.Types.Count)];
		namespaceItem.Types.CopyTo(this.types, 0);
		this.Reset();
	}

	public TypeListEnumerator(IModule module)
	{
		this.types = new ITypeDeclaration[checked((uint)module.Types.Count)];
		module.Types.CopyTo(this.types, 0);
		this.Reset();
	}

	public TypeListEnumerator(IAssembly assembly)
	{
		ArrayList arrayList;
		IModule module;
		IEnumerator enumerator;
		IDisposable disposable;
		// Flattens the types of every module into one list, so an assembly is walked as a single
		// array of types.
		arrayList = new ArrayList(0);
		enumerator = assembly.Modules.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				module = (IModule)enumerator.Current;
				arrayList.AddRange(module.Types);
			}
		}
		finally
		{
			// Disposes the enumerator if it supports it, as foreach would; the same pattern closes
			// every manual enumeration in this file.
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		this.types = new ITypeDeclaration[checked((uint)arrayList.Count)];
		arrayList.CopyTo(this.types, 0);
		this.Reset();
	}
	public void Reset()
	{
		// An index of -1 means no type has been opened yet; a null current forces MoveNext to open
		// the first type.
		this.index = -1;
		this.current = null;
	}

	public bool MoveNext()
	{
		// Moves on to the next type whenever the current list is missing or used up, so types with
		// empty lists are skipped. With two types, the first giving two items and the second none,
		// the calls return true, true, then false once index has passed the end.
		while (this.current == null || !this.current.MoveNext())
		{
			// Once the walk has ended, index sits at Length, and this check stops later calls from
			// pushing it further.
			if (this.index >= this.types.Length)
			{
				return false;
			}
			this.index++;
			if (this.index >= this.types.Length)
			{
				return false;
			}
			// Each type's list is built only when the walk reaches it, not in the constructor.
			this.current = DependencyCollector.CollectTypeMembers(this.types[this.index]).GetEnumerator();
		}
		return true;
	}

	public object Current
	{
		get
		{
			// Valid only after MoveNext has returned true; before that current is null.
			return this.current.Current;
		}
	}

	/// <summary>
	/// The share of the types walked so far, in percent.
	/// </summary>
	public int GetCount()
	{
		// Counts only types already left behind: with four types and the third being walked (index
		// 2), the result is 50; before the first MoveNext index is -1, which Math.Max turns into
		// 0; after the end it is 100.
		return (this.types.Length == 0) ? 100 : Math.Max(this.index, 0) * 100 / this.types.Length;
	}
	private ITypeDeclaration[] types;

	private int index;

	private IEnumerator current;
}
/// <summary>
/// Static helpers that turn code-model items into flat ArrayLists of type, method and field
/// references. Lists are joined with AddRange, so the same reference can appear many times.
/// </summary>
private sealed class DependencyCollector
{
	private DependencyCollector()
	{
	}

	/// <summary>
	/// Gathers, in this order, attribute constructors, the base type, interfaces, nested types,
	/// methods and fields.
	/// </summary>
	public static ICollection CollectTypeMembers(ITypeDeclaration typeDeclaration)
	{
		ArrayList arrayList;
		ITypeReference iTypeReference;
		ITypeDeclaration iTypeDeclaration;
		IMethodDeclaration iMethodDeclaration;
		IFieldDeclaration iFieldDeclaration;
		IEnumerator enumerator;
		IDisposable disposable;
		arrayList = new ArrayList(0);
		arrayList.AddRange(DependencyCollector.CollectAttributes(typeDeclaration));
		if (typeDeclaration.BaseType != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(typeDeclaration.BaseType));
		}
		enumerator = typeDeclaration.Interfaces.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				iTypeReference = (ITypeReference)enumerator.Current;
				arrayList.AddRange(DependencyCollector.CollectType(iTypeReference));
			}
		}
		finally
		{
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		enumerator = typeDeclaration.NestedTypes.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				iTypeDeclaration = (ITypeDeclaration)enumerator.Current;
				// Nested types are gathered in full by recursion, so their dependencies show up
				// under the enclosing type.
				arrayList.AddRange(DependencyCollector.CollectTypeMembers(iTypeDeclaration));
			}
		}
		finally
		{
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		enumerator = typeDeclaration.Methods.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				iMethodDeclaration = (IMethodDeclaration)enumerator.Current;
				// Each method adds its attributes, signature types and, when it has one, the
				// dependencies of its body.
				arrayList.AddRange(DependencyCollector.CollectMethodMembers(iMethodDeclaration));
			}
		}
		finally
		{
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		enumerator = typeDeclaration.Fields.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				iFieldDeclaration = (IFieldDeclaration)enumerator.Current;
				arrayList.AddRange(DependencyCollector.CollectFieldMembers(iFieldDeclaration));
			}
		}
		finally
		{
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		return arrayList;
	}

	public static ICollection CollectMethodMembers(IMethodDeclaration methodDeclaration)
	{
		ArrayList arrayList;
		IMethodBody iMethodBody;
		IVariableDeclaration iVariableDeclaration;
		IExceptionHandler iExceptionHandler;
		IInstruction iInstruction;
		IFieldReference iFieldReference;
		IMethodReference iMethodReference;
		IMethodReference genericMethod;
		ITypeReference iTypeReference;
		IType iType;
		IEnumerator enumerator;
		IDisposable disposable;
		arrayList = new ArrayList(0);
		arrayList.AddRange(DependencyCollector.CollectAttributes(methodDeclaration));
		arrayList.AddRange(DependencyCollector.CollectSignature(methodDeclaration));
		// Without an IMethodBody only attributes and the signature are gathered.
		iMethodBody = (methodDeclaration.Body as IMethodBody);
		if (iMethodBody != null)
		{
			enumerator = iMethodBody.LocalVariables.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					iVariableDeclaration = (IVariableDeclaration)enumerator.Current;
					arrayList.AddRange(DependencyCollector.CollectType(iVariableDeclaration.VariableType));
				}
			}
			finally
			{
				disposable = (enumerator as IDisposable);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			enumerator = iMethodBody.ExceptionHandlers.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					iExceptionHandler = (IExceptionHandler)enumerator.Current;
					arrayList.AddRange(DependencyCollector.CollectType(iExceptionHandler.CatchType));
				}
			}
			finally
			{
				disposable = (enumerator as IDisposable);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			enumerator = iMethodBody.Instructions.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					iInstruction = (IInstruction)enumerator.Current;
					// The operand is tested against field, method and type in turn, each with its
					// own cast.
					iFieldReference = (iInstruction.Value as IFieldReference);
					if (iFieldReference != null)
					{
						arrayList.AddRange(DependencyCollector.CollectFieldReference(iFieldReference));
						// The field's type is added before the field reference itself.
						arrayList.Add(iFieldReference);
					}
					iMethodReference = (iInstruction.Value as IMethodReference);
					if (iMethodReference != null)
					{
						// The signature is taken from the reference as used in the call, before a
						// generic instance is swapped for its generic method.
						arrayList.AddRange(DependencyCollector.CollectSignature(iMethodReference));
						genericMethod = iMethodReference.GenericMethod;
						if (genericMethod != null)
						{
							iMethodReference = genericMethod;
						}
						// The method itself is added only when its declaring type is a type
						// reference; for other declaring types, such as arrays, only the signature
						// types are added.
						iTypeReference = (iMethodReference.DeclaringType as ITypeReference);
						if (iTypeReference != null)
						{
							arrayList.Add(iMethodReference);
						}
					}
					iType = (iInstruction.Value as IType);
					if (iType != null)
					{
						arrayList.AddRange(DependencyCollector.CollectType(iType));
					}
				}
			}
			finally
			{
				disposable = (enumerator as IDisposable);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		return arrayList;
	}

	/// <summary>
	/// A field adds its attribute constructors and the types reached from its field type.
	/// </summary>
	private static ICollection CollectFieldMembers(IFieldDeclaration fieldDeclaration)
	{
		ArrayList arrayList;
		arrayList = new ArrayList(0);
		arrayList.AddRange(DependencyCollector.CollectAttributes(fieldDeclaration));
		arrayList.AddRange(DependencyCollector.CollectType(fieldDeclaration.FieldType));
		return arrayList;
	}

	private static ICollection CollectSignature(IMethodReference methodReference)
	{
		ArrayList arrayList;
		IParameterDeclaration iParameterDeclaration;
		IEnumerator enumerator;
		IDisposable disposable;
		arrayList = new ArrayList(0);
		// A null return type is skipped here; CollectType would return an empty list for it
		// anyway.
		if (methodReference.ReturnType.Type != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(methodReference.ReturnType.Type));
		}
		enumerator = methodReference.Parameters.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				iParameterDeclaration = (IParameterDeclaration)enumerator.Current;
				arrayList.AddRange(DependencyCollector.CollectType(iParameterDeclaration.ParameterType));
			}
		}
		finally
		{
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		return arrayList;
	}

	private static ICollection CollectFieldReference(IFieldReference fieldReference)
	{
		ArrayList arrayList;
		arrayList = new ArrayList(0);
		arrayList.AddRange(DependencyCollector.CollectType(fieldReference.FieldType));
		return arrayList;
	}

	private static ICollection CollectAttributes(ICustomAttributeProvider provider)
	{
		ArrayList arrayList;
		ICustomAttribute iCustomAttribute;
		IEnumerator enumerator;
		IDisposable disposable;
		arrayList = new ArrayList(0);
		enumerator = provider.Attributes.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				iCustomAttribute = (ICustomAttribute)enumerator.Current;
				// Adds the attribute constructor as a method reference; its declaring type is not
				// added on its own.
				arrayList.Add(iCustomAttribute.Constructor);
			}
		}
		finally
		{
			disposable = (enumerator as IDisposable);
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		return arrayList;
	}

	/// <summary>
	/// Breaks a type down to the type references it is built from. A null type yields an empty
	/// list, since every cast below then fails; kinds matched by none of the casts also yield
	/// nothing.
	/// </summary>
	private static ICollection CollectType(IType type)
	{
		ArrayList arrayList;
		ITypeReference iTypeReference;
		ITypeReference genericType;
		IArrayType iArrayType;
		IPointerType iPointerType;
		IReferenceType iReferenceType;
		IOptionalModifier iOptionalModifier;
		IRequiredModifier iRequiredModifier;
		IFunctionPointer iFunctionPointer;
		int index;
		arrayList = new ArrayList(0);
		iTypeReference = (type as ITypeReference);
		if (iTypeReference != null)
		{
			// A generic instance is replaced by its generic type, and its type arguments are not
			// gathered.
			genericType = iTypeReference.GenericType;
			if (genericType != null)
			{
				iTypeReference = genericType;
			}
			arrayList.Add(iTypeReference);
		}
		iArrayType = (type as IArrayType);
		if (iArrayType != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(iArrayType.ElementType));
		}
		iPointerType = (type as IPointerType);
		if (iPointerType != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(iPointerType.ElementType));
		}
		iReferenceType = (type as IReferenceType);
		if (iReferenceType != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(iReferenceType.ElementType));
		}
		iOptionalModifier = (type as IOptionalModifier);
		if (iOptionalModifier != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(iOptionalModifier.ElementType));
			arrayList.AddRange(DependencyCollector.CollectType(iOptionalModifier.Modifier));
		}
		iRequiredModifier = (type as IRequiredModifier);
		if (iRequiredModifier != null)
		{
			arrayList.AddRange(DependencyCollector.CollectType(iRequiredModifier.ElementType));
			arrayList.AddRange(DependencyCollector.CollectType(iRequiredModifier.Modifier));
		}
		iFunctionPointer = (type as IFunctionPointer);
		if (iFunctionPointer != null)
		{
			// A function pointer adds the types of its return value and of each parameter.
			arrayList.AddRange(DependencyCollector.CollectType(iFunctionPointer.ReturnType.Type));
			index = 0;
			while (index < iFunctionPointer.Parameters.Count)
			{
				arrayList.AddRange(DependencyCollector.CollectType(iFunctionPointer.Parameters[index].ParameterType));
				index++;
			}
		}
		return arrayList;
	}
}
	/// <summary>
	/// Decides whether a dependency lies inside the item being walked, with one overload per kind
	/// of container.
	/// </summary>
	private sealed class OwnershipTester
	{
		private OwnershipTester()
		{
		}

		/// <summary>
		/// Chooses the overload from the container's runtime kind. A module is checked as its whole
		/// assembly, so a type from another module of the same assembly counts as inside. Any other
		/// container gives false.
		/// </summary>
		public static bool Contains(object container, object item)
		{
			IAssembly iAssembly;
			IModule iModule;
			INamespace iNamespace;
			ITypeReference iTypeReference;
			IMethodReference iMethodReference;
			iAssembly = (container as IAssembly);
			if (iAssembly != null)
			{
				return OwnershipTester.Contains((IAssemblyReference)iAssembly, item);
			}
			iModule = (container as IModule);
			if (iModule != null)
			{
				return OwnershipTester.Contains((IAssemblyReference)iModule.Assembly, item);
			}
			iNamespace = (container as INamespace);
			if (iNamespace != null)
			{
				return OwnershipTester.Contains(iNamespace, item);
			}
			iTypeReference = (container as ITypeReference);
			if (iTypeReference != null)
			{
				return OwnershipTester.Contains(iTypeReference, item);
			}
			iMethodReference = (container as IMethodReference);
			if (iMethodReference != null)
			{
				return OwnershipTester.Contains(iMethodReference, item);
			}
			return false;
		}

		/// <summary>
		/// A member is judged by its declaring type, and a nested type by the outermost type
		/// reached through Owner. That type is inside when its assembly reference equals the
		/// container.
		/// </summary>
		public static bool Contains(IAssemblyReference container, object item)
		{
			IMemberReference iMemberReference;
			ITypeReference iTypeReference;
			ITypeReference iTypeReference2;
			ITypeReference iTypeReference3;
			iMemberReference = (item as IMemberReference);
			if (iMemberReference != null)
			{
				iTypeReference = (iMemberReference.DeclaringType as ITypeReference);
				if (iTypeReference != null)
				{
					// The static type of container picks this same overload, so the recursion
					// stays at assembly level.
					return OwnershipTester.Contains(container, (object)iTypeReference);
				}
			}
			else
			{
				iTypeReference2 = (item as ITypeReference);
				if (iTypeReference2 != null)
				{
					iTypeReference3 = (iTypeReference2.Owner as ITypeReference);
					if (iTypeReference3 != null)
					{
						return OwnershipTester.Contains(container, (object)iTypeReference3);
					}
					return container.Equals(MemberNameFormatter.GetAssemblyReference(iTypeReference2));
				}
			}
			// Reached by a member whose declaring type is not a type reference, or by an item that
			// is neither a member nor a type.
			return false;
		}

		/// <summary>
		/// Members and nested types are reduced to their outermost type, as in the assembly
		/// overload.
		/// </summary>
		public static bool Contains(INamespace container, object item)
		{
			IMemberReference iMemberReference;
			ITypeReference iTypeReference;
			ITypeReference iTypeReference2;
			ITypeReference iTypeReference3;
			ITypeDeclaration iTypeDeclaration;
			IEnumerator enumerator;
			IDisposable disposable;
			iMemberReference = (item as IMemberReference);
			if (iMemberReference != null)
			{
				iTypeReference = (iMemberReference.DeclaringType as ITypeReference);
				if (iTypeReference != null)
				{
					return OwnershipTester.Contains(container, (object)iTypeReference);
				}
			}
			else
			{
				iTypeReference2 = (item as ITypeReference);
				if (iTypeReference2 != null)
				{
					iTypeReference3 = (iTypeReference2.Owner as ITypeReference);
					if (iTypeReference3 != null)
					{
						return OwnershipTester.Contains(container, (object)iTypeReference3);
					}
					// Only when the namespace name matches is the container's type list searched
					// for a declaration equal to the reference.
					if (iTypeReference2.Namespace == container.Name)
					{
						enumerator = container.Types.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								iTypeDeclaration = (ITypeDeclaration)enumerator.Current;
								if (iTypeReference2.Equals(iTypeDeclaration))
								{
									return true;
								}
							}
						}
						finally
						{
							disposable = (enumerator as IDisposable);
							if (disposable != null)
							{
								disposable.Dispose();
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A type counts as inside when it is the container or is nested at any depth within it; a
		/// member counts as inside when its declaring type does.
		/// </summary>
		public static bool Contains(ITypeReference container, object item)
		{
			IMemberReference iMemberReference;
			ITypeReference iTypeReference;
			ITypeReference iTypeReference2;
			ITypeReference iTypeReference3;
			iMemberReference = (item as IMemberReference);
			if (iMemberReference != null)
			{
				iTypeReference = (iMemberReference.DeclaringType as ITypeReference);
				if (iTypeReference != null)
				{
					return OwnershipTester.Contains(container, (object)iTypeReference);
				}
			}
			else
			{
				iTypeReference2 = (item as ITypeReference);
				if (iTypeReference2 != null)
				{
					if (container.Equals(iTypeReference2))
					{
						return true;
					}
					iTypeReference3 = (iTypeReference2.Owner as ITypeReference);
					if (iTypeReference3 != null)
					{
						return OwnershipTester.Contains(container, (object)iTypeReference3);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Only the method itself counts as inside; every type and field it uses is reported as
		/// foreign.
		/// </summary>
		public static bool Contains(IMethodReference container, object item)
		{
			IMethodReference iMethodReference;
			iMethodReference = (item as IMethodReference);
			if (iMethodReference != null)
			{
				return container.Equals(iMethodReference);
			}
			return false;
		}
	}

	/// <summary>
	/// The item must be a method, type, namespace, module or assembly, or inner stays null. The
	/// tests are separate ifs, so an item that matches several kinds ends with the last match.
	/// </summary>
	public DependencyEnumerator(object item)
	{
		IMethodDeclaration iMethodDeclaration;
		ITypeDeclaration iTypeDeclaration;
		INamespace iNamespace;
		IModule iModule;
		IAssembly iAssembly;
		this.owner = item;
		iMethodDeclaration = (item as IMethodDeclaration);
		if (iMethodDeclaration != null)
		{
			this.inner = DependencyEnumerator.DependencyCollector.CollectMethodMembers(iMethodDeclaration).GetEnumerator();
		}
		iTypeDeclaration = (item as ITypeDeclaration);
		if (iTypeDeclaration != null)
		{
			this.inner = new DependencyEnumerator.TypeListEnumerator(iTypeDeclaration);
		}
		iNamespace = (item as INamespace);
		if (iNamespace != null)
		{
			this.inner = new DependencyEnumerator.TypeListEnumerator(iNamespace);
		}
		iModule = (item as IModule);
		if (iModule != null)
		{
			this.inner = new DependencyEnumerator.TypeListEnumerator(iModule);
		}
		iAssembly = (item as IAssembly);
		if (iAssembly != null)
		{
			this.inner = new DependencyEnumerator.TypeListEnumerator(iAssembly);
		}
	}
	/// <summary>
	/// Clearing seen makes a second walk report foreign items again.
	/// </summary>
	public void Reset()
	{
		this.inner.Reset();
		this.seen.Clear();
	}

	public bool MoveNext()
	{
		bool result;
		object current;
		result = this.inner.MoveNext();
		if (result)
		{
			current = this.inner.Current;
			// A repeat of an item already seen reports false, so each foreign dependency is
			// flagged once.
			if (this.seen.Contains(current))
			{
				this.isForeign = false;
			}
			else
			{
				this.seen.Add(current, true);
				// The ownership test runs only for the first appearance of each item.
				this.isForeign = !DependencyEnumerator.OwnershipTester.Contains(this.owner, current);
			}
		}
		return result;
	}

	public object Current
	{
		get
		{
			return this.inner.Current;
		}
	}

	/// <summary>
	/// Refers to the item most recently returned by MoveNext.
	/// </summary>
	public bool IsForeign()
	{
		return this.isForeign;
	}

	/// <summary>
	/// The progress in percent of a walk over types; a method's list gives none.
	/// </summary>
	public int GetCount()
	{
		IItemCounter counter = this.inner as IItemCounter;
		return (counter != null) ? counter.GetCount() : 0;
	}

	private object owner;

	/// <summary>
	/// Keys are the dependency objects, so repeats are spotted through their Equals and
	/// GetHashCode.
	/// </summary>
	private IDictionary seen = new Hashtable();

	private IEnumerator inner;

	private bool isForeign;
}
}
