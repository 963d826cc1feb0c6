/*
 * Declares the code model as interfaces and enums only: assemblies and their references, member
 * declarations, statement and expression nodes, and a typed collection interface for each element
 * kind. Nodes link to one another through interface-typed properties, so a method body forms a
 * tree of statement and expression objects. Empty node interfaces such as IBreakStatement can only
 * be told apart by which interface a node implements. Resolve on IFieldReference or
 * IEventReference returns the matching declaration, and IFieldDeclaration, IEventDeclaration and
 * IConstructorDeclaration also extend reference interfaces, as IAssembly extends
 * IAssemblyReference. Every property typed as one of the collection interfaces is get-only and is
 * filled in place.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel
{
	/// <summary>
	/// Implicit values run 0 to 3 in declaration order, so None is also the default of an unset
	/// AssemblyType field; inserting a member renumbers every member after it.
	/// </summary>
	public enum AssemblyType
	{
		None,
		Console,
		Application,
		Library
	}

	/// <summary>
	/// Only compared and switched on, never stored as a number, so the order is free.
	/// </summary>
	public enum BinaryOperator
	{
		Add,
		Subtract,
		Multiply,
		Divide,
		Modulus,
		ShiftLeft,
		ShiftRight,
		IdentityEquality,
		IdentityInequality,
		ValueEquality,
		ValueInequality,
		BitwiseOr,
		BitwiseAnd,
		BitwiseExclusiveOr,
		BooleanOr,
		BooleanAnd,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual
	}

	/// <summary>
	/// Implicit values 0 to 3 follow declaration order and differ from the ECMA-335 clause kind
	/// flags, where Finally is 2 rather than 0, so going to or from raw metadata values needs a
	/// mapping rather than a cast.
	/// </summary>
	public enum ExceptionHandlerType
	{
		Finally,
		Catch,
		Filter,
		Fault
	}

	/// <summary>
	/// Implicit values 0 to 6 follow declaration order and equal the access values of
	/// System.Reflection.FieldAttributes, from PrivateScope 0 and Private 1 up to Public 6;
	/// reordering the members would break that match.
	/// </summary>
	public enum FieldVisibility
	{
		PrivateScope,
		Private,
		FamilyAndAssembly,
		Assembly,
		Family,
		FamilyOrAssembly,
		Public
	}

	/// <summary>
	/// NonVariant 0, Covariant 1 and Contravariant 2 equal the None, Covariant and Contravariant
	/// values of System.Reflection.GenericParameterAttributes.
	/// </summary>
	public enum GenericParameterVariance
	{
		NonVariant,
		Covariant,
		Contravariant
	}

	/// <summary>
	/// The only enum in the code model with explicit values: MD5 and SHA1 equal the same-named
	/// members of System.Configuration.Assemblies.AssemblyHashAlgorithm, and None is 0, the default
	/// of an unset field.
	/// </summary>
	public enum HashAlgorithm
	{
		None = 0x0,
		MD5 = 0x8003,
		SHA1 = 0x8004
	}

	/// <summary>
	/// The four Address* interfaces have the same single Expression operand and no other members,
	/// so a consumer tells them apart only by interface type; listing IHasIlOffset again beside
	/// IExpression adds nothing, since IExpression already extends it.
	/// </summary>
	public interface IAddressDereferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	public interface IAddressOfExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	public interface IAddressOutExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	public interface IAddressReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	/// <summary>
	/// Carries a whole signature and body in Parameters, ReturnType and Body, with DelegateType and
	/// CapturedMethodDeclaration as further settable slots. Parameters is get-only, so parameters
	/// are added to the existing collection rather than replaced by assignment.
	/// </summary>
	public interface IAnonymousMethodExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IType DelegateType { get; set; }

		Reflector.CodeModel.IParameterDeclarationCollection Parameters { get; }

		Reflector.CodeModel.IMethodReturnType ReturnType { get; set; }

		Reflector.CodeModel.IBlockStatement Body { get; set; }

		Reflector.CodeModel.IMethodDeclaration CapturedMethodDeclaration { get; set; }
	}

	/// <summary>
	/// Adds no members, so it is recognised only by its interface type.
	/// </summary>
	public interface IArgumentListExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
	}

	public interface IArgumentReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IParameterReference Parameter { get; set; }
	}

	/// <summary>
	/// Dimensions here is a list of expressions, whereas IArrayType.Dimensions holds
	/// IArrayDimension bounds as plain ints; Initializer is one IBlockExpression whose own
	/// Expressions collection holds its entries.
	/// </summary>
	public interface IArrayCreateExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IType Type { get; set; }

		Reflector.CodeModel.IExpressionCollection Dimensions { get; }

		Reflector.CodeModel.IBlockExpression Initializer { get; set; }
	}

	/// <summary>
	/// Both bounds are plain settable ints, so the type itself does not keep LowerBound at or below
	/// UpperBound.
	/// </summary>
	public interface IArrayDimension
	{
		int LowerBound { get; set; }

		int UpperBound { get; set; }
	}

	/// <summary>
	/// Mirrors System.Collections.IList with a typed Add, Insert, Remove, Contains, IndexOf and
	/// indexer; AddRange alone takes an untyped ICollection, so the compiler does not check the
	/// element type of what it adds. Most other collection interfaces in the code model repeat this
	/// shape.
	/// </summary>
	public interface IArrayDimensionCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IArrayDimension value);

		void AddRange(ICollection value);

		void Remove(Reflector.CodeModel.IArrayDimension value);

		void Insert(int index, Reflector.CodeModel.IArrayDimension value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IArrayDimension value);

		int IndexOf(Reflector.CodeModel.IArrayDimension value);

		Reflector.CodeModel.IArrayDimension this[int index] { get; set; }
	}

	/// <summary>
	/// Indices is a collection, so one node covers access with several indices.
	/// </summary>
	public interface IArrayIndexerExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		Reflector.CodeModel.IExpressionCollection Indices { get; }
	}

	/// <summary>
	/// ElementType is an IType, so it may itself be an IArrayType and array types can nest;
	/// Dimensions is get-only and edited in place.
	/// </summary>
	public interface IArrayType : Reflector.CodeModel.IType, IComparable
	{
		Reflector.CodeModel.IType ElementType { get; set; }

		Reflector.CodeModel.IArrayDimensionCollection Dimensions { get; }
	}

	/// <summary>
	/// Extends both IAssemblyLocation and IAssemblyReference, so an assembly can be passed wherever
	/// a reference or a location is expected; Modules, Resources and Status are read-only, while
	/// AssemblyManager, EntryPoint, HashAlgorithm and Type can be set.
	/// </summary>
	public interface IAssembly : Reflector.CodeModel.IAssemblyLocation, Reflector.CodeModel.IAssemblyReference, IComparable, Reflector.CodeModel.ICustomAttributeProvider
	{
		Reflector.CodeModel.IAssemblyManager AssemblyManager { get; set; }

		Reflector.CodeModel.HashAlgorithm HashAlgorithm { get; set; }

		Reflector.CodeModel.AssemblyType Type { get; set; }

		Reflector.CodeModel.IMethodDeclaration EntryPoint { get; set; }

		Reflector.CodeModel.IModuleCollection Modules { get; }

		Reflector.CodeModel.IResourceCollection Resources { get; }

		string Status { get; }
	}

	/// <summary>
	/// QueryLocation takes the same reference and localPath pair as IAssemblyManager.Load and
	/// IAssemblyResolver.Resolve but returns a location string instead of an IAssembly.
	/// </summary>
	public interface IAssemblyCache
	{
		string QueryLocation(Reflector.CodeModel.IAssemblyReference value, string localPath);

		Reflector.CodeModel.IAssemblyLocationCollection Assemblies { get; }

		IStringCollection Directories { get; }
	}

	/// <summary>
	/// Same shape as the other typed lists except that there is no AddRange, so assemblies go in
	/// one at a time.
	/// </summary>
	public interface IAssemblyCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IAssembly value);

		void Remove(Reflector.CodeModel.IAssembly value);

		void Insert(int index, Reflector.CodeModel.IAssembly value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IAssembly value);

		int IndexOf(Reflector.CodeModel.IAssembly value);

		Reflector.CodeModel.IAssembly this[int index] { get; set; }
	}

	/// <summary>
	/// The two-argument Equals is an overload separate from object.Equals(object), so an
	/// implementing class has both; IAssemblyManager exposes a settable Comparer of this type.
	/// </summary>
	public interface IAssemblyComparer
	{
		bool Equals(Reflector.CodeModel.IAssemblyReference assemblyReference1, Reflector.CodeModel.IAssemblyReference assemblyReference2);
	}

	public interface IAssemblyLocation : Reflector.CodeModel.IAssemblyReference, IComparable
	{
		string Location { get; set; }
	}

	/// <summary>
	/// Read-only: beyond ICollection it offers only a get indexer.
	/// </summary>
	public interface IAssemblyLocationCollection : ICollection, IEnumerable
	{
		Reflector.CodeModel.IAssemblyLocation this[int index] { get; }
	}

	/// <summary>
	/// Offers two ways to load: LoadFile takes a path, while Load takes a reference plus localPath
	/// with the same parameters as IAssemblyResolver.Resolve. Resolver and Comparer are settable,
	/// so those objects can be swapped. AssemblyLoaded and AssemblyUnloaded are plain EventHandler
	/// events, whose signature passes only EventArgs.
	/// </summary>
	public interface IAssemblyManager
	{
		event EventHandler AssemblyLoaded;

		event EventHandler AssemblyUnloaded;

		Reflector.CodeModel.IAssembly LoadFile(string location);

		void SaveFile(Reflector.CodeModel.IAssembly value, string location);

		Reflector.CodeModel.IAssembly Load(Reflector.CodeModel.IAssemblyReference value, string localPath);

		void Unload(Reflector.CodeModel.IAssembly value);

		Reflector.CodeModel.IAssemblyCollection Assemblies { get; }

		Reflector.CodeModel.IAssemblyComparer Comparer { get; set; }

		Reflector.CodeModel.IAssemblyResolver Resolver { get; set; }

		bool Symbols { get; set; }
	}

	/// <summary>
	/// Context ties the reference to an IModule, and Resolve returns an IAssembly; each identity
	/// part, from Name and Version to PublicKeyToken, is its own settable property.
	/// </summary>
	public interface IAssemblyReference : IComparable
	{
		Reflector.CodeModel.IModule Context { get; set; }

		Reflector.CodeModel.IAssembly Resolve();

		string Name { get; set; }

		Version Version { get; set; }

		string Culture { get; set; }

		byte[] PublicKey { get; set; }

		byte[] PublicKeyToken { get; set; }

		byte[] HashValue { get; set; }

		bool Retargetable { get; set; }
	}

	public interface IAssemblyReferenceCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IAssemblyReference value);

		void AddRange(ICollection value);

		void Remove(Reflector.CodeModel.IAssemblyReference value);

		void Insert(int index, Reflector.CodeModel.IAssemblyReference value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IAssemblyReference value);

		int IndexOf(Reflector.CodeModel.IAssemblyReference value);

		Reflector.CodeModel.IAssemblyReference this[int index] { get; set; }
	}

	/// <summary>
	/// Takes the same reference and localPath arguments as IAssemblyManager.Load and returns the
	/// same IAssembly type; IAssemblyManager.Resolver holds an object of this type.
	/// </summary>
	public interface IAssemblyResolver
	{
		Reflector.CodeModel.IAssembly Resolve(Reflector.CodeModel.IAssemblyReference value, string localPath);
	}

	public interface IAssignExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	/// <summary>
	/// Event is narrowed to IEventReferenceExpression rather than any IExpression, so only an event
	/// reference fits that slot, while Listener may be any expression.
	/// </summary>
	public interface IAttachEventStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IEventReferenceExpression Event { get; set; }

		Reflector.CodeModel.IExpression Listener { get; set; }
	}

	public interface IBaseReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
	}

	/// <summary>
	/// Operator is a BinaryOperator, the same enum IDynamicBinaryExpression uses; declaring Right
	/// before Left changes nothing for implementers.
	/// </summary>
	public interface IBinaryExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Right { get; set; }

		Reflector.CodeModel.IExpression Left { get; set; }

		BinaryOperator Operator { get; set; }
	}

	/// <summary>
	/// Holds its parts in one get-only list; IArrayCreateExpression uses this type for its
	/// Initializer.
	/// </summary>
	public interface IBlockExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpressionCollection Expressions { get; }
	}

	public interface IBlockStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IStatementCollection Statements { get; }
	}

	public interface IBreakStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
	}

	/// <summary>
	/// Has exactly the members of ICastExpression, so the two node kinds differ only by interface
	/// type.
	/// </summary>
	public interface ICanCastExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IType TargetType { get; set; }

		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	public interface ICastExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IType TargetType { get; set; }

		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	public interface ICatchClause
	{
		Reflector.CodeModel.IVariableDeclaration Variable { get; set; }

		Reflector.CodeModel.IExpression Condition { get; set; }

		Reflector.CodeModel.IBlockStatement Body { get; set; }
	}

	public interface ICatchClauseCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.ICatchClause value);

		void AddRange(ICollection value);

		void Remove(Reflector.CodeModel.ICatchClause value);

		void Insert(int index, Reflector.CodeModel.ICatchClause value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.ICatchClause value);

		int IndexOf(Reflector.CodeModel.ICatchClause value);

		Reflector.CodeModel.ICatchClause this[int index] { get; set; }
	}

	public interface IComment
	{
		string Text { get; set; }
	}

	public interface ICommentStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IComment Comment { get; set; }
	}

	/// <summary>
	/// IConditionCase and IDefaultCase both extend ISwitchCase; the default case adds no members
	/// and is recognised by type, while a condition case carries one Condition expression.
	/// </summary>
	public interface IConditionCase : Reflector.CodeModel.ISwitchCase
	{
		Reflector.CodeModel.IExpression Condition { get; set; }
	}

	/// <summary>
	/// Then and Else are expressions here but IBlockStatement in IConditionStatement, so this form
	/// nests inside other expressions while the statement form holds blocks.
	/// </summary>
	public interface IConditionExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Condition { get; set; }

		Reflector.CodeModel.IExpression Then { get; set; }

		Reflector.CodeModel.IExpression Else { get; set; }
	}

	public interface IConditionStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Condition { get; set; }

		Reflector.CodeModel.IBlockStatement Then { get; set; }

		Reflector.CodeModel.IBlockStatement Else { get; set; }
	}

	/// <summary>
	/// Adds one member to the interfaces it extends: Initializer, typed as IMethodInvokeExpression
	/// rather than any IExpression.
	/// </summary>
	public interface IConstructorDeclaration : Reflector.CodeModel.IMethodDeclaration, Reflector.CodeModel.IMethodReference, Reflector.CodeModel.IMetadataItem, Reflector.CodeModel.IMethodSignature, Reflector.CodeModel.IMemberDeclaration, Reflector.CodeModel.IMemberReference, Reflector.CodeModel.ICustomAttributeProvider, Reflector.CodeModel.IDocumentationProvider, IGenericArgumentProvider, IComparable
	{
		Reflector.CodeModel.IMethodInvokeExpression Initializer { get; set; }
	}

	public interface IContinueStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
	}

	/// <summary>
	/// Constructor is a method reference and Arguments a get-only list of expressions.
	/// </summary>
	public interface ICustomAttribute
	{
		Reflector.CodeModel.IMethodReference Constructor { get; set; }

		Reflector.CodeModel.IExpressionCollection Arguments { get; }
	}

	public interface ICustomAttributeCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.ICustomAttribute value);

		void AddRange(ICollection value);

		void Remove(Reflector.CodeModel.ICustomAttribute value);

		void Insert(int index, Reflector.CodeModel.ICustomAttribute value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.ICustomAttribute value);

		int IndexOf(Reflector.CodeModel.ICustomAttribute value);

		Reflector.CodeModel.ICustomAttribute this[int index] { get; set; }
	}

	public interface ICustomAttributeProvider
	{
		Reflector.CodeModel.ICustomAttributeCollection Attributes { get; }
	}

	public interface IDebugBreakStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
	}

	public interface IDefaultCase : Reflector.CodeModel.ISwitchCase
	{
	}

	/// <summary>
	/// An IType with no members of its own, so it fits wherever a type goes and is recognised by
	/// its interface.
	/// </summary>
	public interface IDefaultConstructorConstraint : Reflector.CodeModel.IType, IComparable
	{
	}

	/// <summary>
	/// DelegateType is an ITypeReference, narrower than the IType used for
	/// IAnonymousMethodExpression.DelegateType.
	/// </summary>
	public interface IDelegateCreateExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.ITypeReference DelegateType { get; set; }

		Reflector.CodeModel.IExpression Target { get; set; }

		Reflector.CodeModel.IMethodReference Method { get; set; }
	}

	public interface IDelegateInvokeExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		Reflector.CodeModel.IExpressionCollection Arguments { get; }
	}

	public interface IDoStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Condition { get; set; }

		Reflector.CodeModel.IBlockStatement Body { get; set; }
	}

	public interface IDocumentationProvider
	{
		string Documentation { get; set; }
	}

	/// <summary>
	/// Same operands and BinaryOperator as IBinaryExpression plus CompileTimeTypePositions; the
	/// four Dynamic* expressions with that member each hold it as a settable int[], and
	/// IDynamicPropertyIndexerExpression has none.
	/// </summary>
	public interface IDynamicBinaryExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Right { get; set; }

		Reflector.CodeModel.IExpression Left { get; set; }

		BinaryOperator Operator { get; set; }

		int[] CompileTimeTypePositions { get; set; }
	}

	public interface IDynamicMethodReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		string MethodName { get; set; }

		int[] CompileTimeTypePositions { get; set; }
	}

	/// <summary>
	/// Target is typed IDynamicPropertyReferenceExpression, not IExpression, so the compiler only
	/// lets a dynamic property reference be indexed here.
	/// </summary>
	public interface IDynamicPropertyIndexerExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IDynamicPropertyReferenceExpression Target { get; set; }

		Reflector.CodeModel.IExpressionCollection Indices { get; }
	}

	public interface IDynamicPropertyReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		string PropertyName { get; set; }

		int[] CompileTimeTypePositions { get; set; }
	}

	public interface IDynamicUnaryExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		UnaryOperator Operator { get; set; }

		Reflector.CodeModel.IExpression Expression { get; set; }

		int[] CompileTimeTypePositions { get; set; }
	}

	public interface IDynamicVariableDeclaration
	{
		bool Dynamic { get; set; }
	}

	/// <summary>
	/// Offsets go in one at a time and come out together as an array; CopyElidedOffsets takes
	/// another IElidedOffsetInfo as its source, so offsets can pass from one object to another
	/// without going through that array.
	/// </summary>
	public interface IElidedOffsetInfo
	{
		void AddElidedOffset(int offset);

		int[] GetElidedOffsets();

		void CopyElidedOffsets(Reflector.CodeModel.IElidedOffsetInfo from);
	}

	/// <summary>
	/// Holds its bytes in Value, whereas IFileResource carries Location, Offset and HashValue
	/// instead; both extend IResource.
	/// </summary>
	public interface IEmbeddedResource : Reflector.CodeModel.IResource, IComparable
	{
		byte[] Value { get; set; }
	}

	/// <summary>
	/// Extends IEventReference, so a declaration can stand where a reference is expected;
	/// AddMethod, RemoveMethod and InvokeMethod are method references, not declarations.
	/// </summary>
	public interface IEventDeclaration : Reflector.CodeModel.IMemberDeclaration, Reflector.CodeModel.ICustomAttributeProvider, Reflector.CodeModel.IDocumentationProvider, Reflector.CodeModel.IEventReference, Reflector.CodeModel.IMemberReference, IComparable
	{
		Reflector.CodeModel.IMethodReference AddMethod { get; set; }

		Reflector.CodeModel.IMethodReference RemoveMethod { get; set; }

		Reflector.CodeModel.IMethodReference InvokeMethod { get; set; }

		bool SpecialName { get; set; }

		bool RuntimeSpecialName { get; set; }
	}

	public interface IEventDeclarationCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IEventDeclaration value);

		void AddRange(ICollection value);

		void Remove(Reflector.CodeModel.IEventDeclaration value);

		void Insert(int index, Reflector.CodeModel.IEventDeclaration value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IEventDeclaration value);

		int IndexOf(Reflector.CodeModel.IEventDeclaration value);

		Reflector.CodeModel.IEventDeclaration this[int index] { get; set; }
	}

	/// <summary>
	/// Resolve maps the reference to its IEventDeclaration, and GenericEvent has the reference's
	/// own type, so references can chain; IFieldReference repeats this pattern with Resolve and
	/// GenericField.
	/// </summary>
	public interface IEventReference : Reflector.CodeModel.IMemberReference, IComparable
	{
		Reflector.CodeModel.ITypeReference EventType { get; set; }

		Reflector.CodeModel.IEventDeclaration Resolve();

		Reflector.CodeModel.IEventReference GenericEvent { get; set; }
	}

	public interface IEventReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		Reflector.CodeModel.IEventReference Event { get; set; }
	}

	/// <summary>
	/// Regions are offset and length pairs, not start and end: TryOffset 4 with TryLength 10 gives
	/// the span from 4 up to 14. FilterOffset is a single start with no length, and CatchType is an
	/// IType.
	/// </summary>
	public interface IExceptionHandler
	{
		Reflector.CodeModel.ExceptionHandlerType Type { get; set; }

		int TryOffset { get; set; }

		int TryLength { get; set; }

		int HandlerOffset { get; set; }

		int HandlerLength { get; set; }

		int FilterOffset { get; set; }

		Reflector.CodeModel.IType CatchType { get; set; }
	}

	public interface IExceptionHandlerCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IExceptionHandler value);

		void AddRange(ICollection values);

		void Remove(Reflector.CodeModel.IExceptionHandler value);

		void Insert(int index, Reflector.CodeModel.IExceptionHandler value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IExceptionHandler value);

		int IndexOf(Reflector.CodeModel.IExceptionHandler value);

		Reflector.CodeModel.IExceptionHandler this[int index] { get; set; }
	}

	/// <summary>
	/// Root of every expression node; the IL offset members come from IHasIlOffset.
	/// </summary>
	public interface IExpression : Reflector.CodeModel.IHasIlOffset
	{
	}

	/// <summary>
	/// The list type behind Dimensions, Indices, Arguments and Expressions on the node interfaces.
	/// </summary>
	public interface IExpressionCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IExpression value);

		void AddRange(ICollection value);

		void Remove(Reflector.CodeModel.IExpression value);

		void Insert(int index, Reflector.CodeModel.IExpression value);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IExpression value);

		int IndexOf(Reflector.CodeModel.IExpression value);

		Reflector.CodeModel.IExpression this[int index] { get; set; }
	}

	public interface IExpressionStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Expression { get; set; }
	}

	/// <summary>
	/// Extends IFieldReference, so a declaration can be used where a reference is expected.
	/// ConstructionIlOffset is a non-generic Hashtable, so the interface fixes neither its key nor
	/// its value type and readers must cast what they take out.
	/// </summary>
	public interface IFieldDeclaration : Reflector.CodeModel.IFieldReference, Reflector.CodeModel.IMemberDeclaration, Reflector.CodeModel.IMemberReference, IComparable, Reflector.CodeModel.ICustomAttributeProvider, Reflector.CodeModel.IDocumentationProvider
	{
		FieldVisibility Visibility { get; set; }

		Reflector.CodeModel.IExpression Initializer { get; set; }

		bool Static { get; set; }

		bool Literal { get; set; }

		bool ReadOnly { get; set; }

		bool SpecialName { get; set; }

		bool RuntimeSpecialName { get; set; }

		Hashtable ConstructionIlOffset { get; set; }
	}

	public interface IFieldDeclarationCollection : ICollection, IEnumerable
	{
		void Clear();

		void Add(Reflector.CodeModel.IFieldDeclaration fieldDeclaration);

		void AddRange(ICollection fieldDeclarations);

		void Remove(Reflector.CodeModel.IFieldDeclaration fieldDeclaration);

		void Insert(int index, Reflector.CodeModel.IFieldDeclaration fieldDeclaration);

		void RemoveAt(int index);

		bool Contains(Reflector.CodeModel.IFieldDeclaration fieldDeclaration);

		int IndexOf(Reflector.CodeModel.IFieldDeclaration fieldDeclaration);

		Reflector.CodeModel.IFieldDeclaration this[int index] { get; set; }
	}

	public interface IFieldOfExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IFieldReference Field { get; set; }

		Reflector.CodeModel.ITypeReference Type { get; set; }
	}

	public interface IFieldReference : Reflector.CodeModel.IMemberReference, IComparable
	{
		Reflector.CodeModel.IFieldDeclaration Resolve();

		Reflector.CodeModel.IType FieldType { get; set; }

		Reflector.CodeModel.IFieldReference GenericField { get; set; }
	}

	public interface IFieldReferenceExpression : Reflector.CodeModel.IExpression, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IExpression Target { get; set; }

		Reflector.CodeModel.IFieldReference Field { get; set; }
	}

	public interface IFileResource : Reflector.CodeModel.IResource, IComparable
	{
		string Location { get; set; }

		int Offset { get; set; }

		byte[] HashValue { get; set; }
	}

	/// <summary>
	/// IFixedStatement and IForEachStatement have the same Variable, Expression and Body members
	/// and differ only by interface type.
	/// </summary>
	public interface IFixedStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IVariableDeclaration Variable { get; set; }

		Reflector.CodeModel.IExpression Expression { get; set; }

		Reflector.CodeModel.IBlockStatement Body { get; set; }
	}

	public interface IForEachStatement : Reflector.CodeModel.IStatement, Reflector.CodeModel.IHasIlOffset
	{
		Reflector.CodeModel.IVariableDeclaration Variable { get; set; }

		Reflector.CodeModel.IExpression Expression { get; set; }

		Reflector.CodeModel.IBlockStatement Body { get; set; }
	}
}
