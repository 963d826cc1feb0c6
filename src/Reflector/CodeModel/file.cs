/*
 * Declares code-model interfaces for variables, while loops, where clauses and visibility
 * settings, plus enums for calling conventions, visibility, ordering and unary operators. Further
 * namespaces declare COM interop types for the assembly cache, and interfaces for add-in setup,
 * configuration and a progress dialog. The one method with a body is StatusCodes.goj. On its first
 * call it fills a static table from the public fields of System.Reflection.Emit.OpCodes, mapping
 * each opcode value to its operand type. That call and every later call then look the code up in
 * this table.
 */
namespace Reflector.CodeModel
{
	using System;
	using System.Collections;
	
	/// <summary>
	/// Extends IVariableReference, so a declaration can be passed wherever a reference is expected
	/// and still offers the inherited Resolve.
	/// </summary>
	public interface IVariableDeclaration  : IVariableReference, IMetadataItem
	{
		int Identifier
		{
			get;
			set;
		}
		
		string Name
		{
			get;
			set;
		}
		
		IType VariableType
		{
			get;
			set;
		}
		
		bool Pinned
		{
			get;
			set;
		}
		
		bool Symbol
		{
			get;
			set;
		}
		
		bool IntroducedViaAnonymousMethod
		{
			get;
			set;
		}
	}
	
	/// <summary>
	/// AddRange takes an untyped ICollection, so its signature does not check that the elements are
	/// IVariableDeclaration values.
	/// </summary>
	public interface IVariableDeclarationCollection : ICollection
	{
		void Clear();
		
		void Add(IVariableDeclaration value);
		
		void AddRange(ICollection values);
		
		void Remove(IVariableDeclaration value);
		
		void Insert(int index, IVariableDeclaration value);
		
		void RemoveAt(int index);
		
		bool Contains(IVariableDeclaration value);
		
		int IndexOf(IVariableDeclaration value);
		
		IVariableDeclaration this[int index]
		{
			get;
			set;
		}
	}
	
	public interface IVariableDeclarationExpression : IExpression, IHasIlOffset
	{
		IVariableDeclaration Variable
		{
			get;
			set;
		}
	}
	
	/// <summary>
	/// Resolve maps a reference to the declaration it names.
	/// </summary>
	public interface IVariableReference
	{
		IVariableDeclaration Resolve();
	}
	
	/// <summary>
	/// Variable holds a reference, not a declaration, so reading the name or type goes through
	/// Resolve.
	/// </summary>
	public interface IVariableReferenceExpression : IExpression, IHasIlOffset
	{
		IVariableReference Variable
		{
			get;
			set;
		}
	}
	
	/// <summary>
	/// The read-only flags match MethodVisibility by name, one per access level, with no flag for
	/// PrivateScope.
	/// </summary>
	public interface IVisibilityConfiguration
    {
        bool Public
        { 
            get; 
        }
        
        bool Private
        { 
            get; 
        }
        
        bool Family
        { 
            get; 
        }
        
        bool Assembly
        { 
            get; 
        }
        
        bool FamilyAndAssembly
        { 
            get; 
        }
        bool FamilyOrAssembly
        { 
            get; 
        }
    }
    
    public interface IWhereClause : IQueryClause
    {
		IExpression Expression
		{
			get;
			set;
		}
    }
	
	public interface IWhileStatement : IStatement, IHasIlOffset
	{
		IExpression Condition
		{
			get;
			set;
		}
		
		IBlockStatement Body
		{
			get;
			set;
		}
	}
	
	public enum MethodCallingConvention
	{
		Default = 0x00,
		C = 0x01,
		StandardCall = 0x02,
		ThisCall = 0x03,
		FastCall = 0x04,
		VariableArguments = 0x05,
	}
	
	/// <summary>
	/// The values 0 to 6 are the access values of the method flags (masked with 7), and they
	/// order from least to most visible after PrivateScope.
	/// </summary>
	public enum MethodVisibility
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
	/// Ascending is 0, so it is the value of a zero-initialized OrderDirection field.
	/// </summary>
	public enum OrderDirection
	{
		Ascending = 0x00,
		Descending = 0x01,
	}
	
	/// <summary>
	/// Public is 0, so it is the value of a zero-initialized ResourceVisibility field.
	/// </summary>
	public enum ResourceVisibility
	{
		Public = 0x00,
		Private = 0x01,
	}
	
	/// <summary>
	/// The values 0 to 7 are the visibility values of the type flags (masked with 7).
	/// </summary>
	public enum TypeVisibility
	{
		Private,
		Public,
		NestedPublic,
		NestedPrivate,
		NestedFamily,
		NestedAssembly,
		NestedFamilyAndAssembly,
		NestedFamilyOrAssembly
	}
	
	/// <summary>
	/// Only compared and switched on, never stored as a number, so the order is free.
	/// </summary>
	public enum UnaryOperator
	{
		Negate,
		BooleanNot,
		BitwiseNot,
		PreIncrement,
		PreDecrement,
		PostIncrement,
		PostDecrement
	}
}
namespace Fusion
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Text;

	internal interface IAssemblyLocator
	{
	    string ResolvePath(string name, ProcessorArchitecture architecture);
	    IEnumerable Assemblies { get; }
	}

	internal enum InstallScope
	{
	    Machine,
	    User,
	    Default
	}

	/// <summary>
	/// The field order and types set the marshalled layout, so reordering them changes what the
	/// unmanaged side reads; both strings marshal as pointers to wide-character strings.
	/// </summary>
	internal struct InstallReference
	{
	    private int size;
	    private int flags;
	    private Guid scheme;
	    [MarshalAs(UnmanagedType.LPWStr)]
	    private string identifier;
	    [MarshalAs(UnmanagedType.LPWStr)]
	    private string description;
	}

	/// <summary>
	/// Passed by ref to QueryAssemblyInfo, so the call can write results back into these fields.
	/// </summary>
	internal struct AssemblyInfo
	{
	    public int InfoSize;
	    public int AssemblyFlags;
	    public long AssemblySizeKb;
	    [MarshalAs(UnmanagedType.LPWStr)]
	    public string CurrentAssemblyPath;
	    public int BufferLength;
	}

	/// <summary>
	/// Each method uses PreserveSig, so it returns the COM status code as an int instead of
	/// throwing, and callers must check it; the method order must follow the COM interface's
	/// vtable.
	/// </summary>
	[Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	internal interface IAssemblyCache2
	{
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int UninstallAssembly(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, InstallReference refData, out int disposition);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int QueryAssemblyInfo(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, ref AssemblyInfo assemblyInfo);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int CreateAssemblyCacheItem(int flags, IntPtr pvReserved, out object ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int CreateAssemblyScavenger(out object ppAsmScavenger);

	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int InstallAssembly(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyFilePath, InstallReference refData);
	}

	/// <summary>
	/// Full is 0xa7, the OR of the other five flags: 0x01 | 0x02 | 0x04 | 0x20 | 0x80.
	/// </summary>
	[Flags]
	internal enum AssemblyDisplayFlags
	{
	    Version = 1,
	    Culture = 2,
	    PublicKeyToken = 4,
	    ProcessorArchitecture = 0x20,
	    RetargetableFlag = 0x80,
	    Full = 0xa7
	}

	[Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyName
	{
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int SetProperty(int PropertyId, IntPtr pvProperty, int cbProperty);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int GetProperty(int PropertyId, IntPtr pvProperty, ref int pcbProperty);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int Finalize();
	    /// <summary>
	    /// The caller passes the StringBuilder's capacity in characters through pccDisplayName, and
	    /// the callee can change that value by ref.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int GetDisplayName(StringBuilder pDisplayName, ref int pccDisplayName, AssemblyDisplayFlags displayFlags);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int Reserve(ref Guid guid, object obj1, object obj2, string string1, long llFlags, IntPtr pvReserved, int cbReserved, out IntPtr ppv);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int GetName(ref int pccBuffer, StringBuilder pwzName);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int GetVersion(out int versionHi, out int versionLow);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int IsEqual(IAssemblyName pAsmName, int cmpFlags);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int Clone(out IAssemblyName pAsmName);
	}

	[ComImport, Guid("21b8916c-f28e-11d2-a473-00c04f8ef448"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyEnum
	{
	    /// <summary>
	    /// The next name comes back through ppName; the int result is the status code, not a count.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int GetNextAssembly(IntPtr pvReserved, out IAssemblyName ppName, int flags);
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int Reset();
	    [MethodImpl(MethodImplOptions.PreserveSig)]
	    int Clone(out IAssemblyEnum ppEnum);
	}

	[Flags]
	internal enum AssemblyNameFlags
	{
	    Strict = 2
	}

	/// <summary>
	/// Implicit values run from None = 0 to Amd64 = 4.
	/// </summary>
	internal enum ProcessorArchitecture
	{
	    None,
	    MSIL,
	    X86,
	    IA64,
	    Amd64
	}
}
namespace VisualStudioAddinSetup
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;

	internal interface IVisualStudioSetup
	{
	    [SpecialName]
	    bool IsRegistered();
	    void Install();
	    void InstallFor(Reflector.AddinInstallation.VisualStudioVersion version);
	    [SpecialName]
	    IDictionary GetSettings();
	    [SpecialName]
	    int GetInstallCount();
	    void UninstallFor(Reflector.AddinInstallation.VisualStudioVersion version);
	    void Commit();
	    bool Validate();
	}
}
namespace Configuration2
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;

	internal interface IItemCounter
	{
	    [SpecialName]
	    int GetCount();
	}

	/// <summary>
	/// Takes TargetCancelEventArgs in place of a plain EventArgs.
	/// </summary>
	internal delegate void ItemChangedHandler(object sender, TargetCancelEventArgs e);

	internal interface IPathRegistry
	{
	    void RegisterPath(string path);
	    bool IsPathRegistered(string path);
	}

	internal interface ILogWriter
	{
	    void AddName(string name);
	    void RemoveName(string name);
	    [SpecialName]
	    void SetLimit(int value);
	}

	internal interface IAddinHandle : IDisposable
	{
	    string Location { get; }
	    string Name { get; }
	}

	internal interface IListNotifier
	{
	    [SpecialName]
	    IStringCollection2 GetItems();
	    [SpecialName, MethodImpl(MethodImplOptions.Synchronized)]
	    void AddListChangedHandler(EventHandler handler);
	    [MethodImpl(MethodImplOptions.Synchronized), SpecialName]
	    void RemoveListChangedHandler(EventHandler handler);
	    void AddItemAddedHandler(EventHandler handler);
	    void RemoveItemAddedHandler(EventHandler handler);
	}

	internal interface IStringCollection2 : ICollection, IEnumerable
	{
	    string this[int index] { get; }
	    void Add(string value);
	    bool Contains(string value);
	    void Remove(string value);
	}

	internal interface IPackageCollection : ICollection, IEnumerable
	{
	    Reflector.IPackage this[int index] { get; }
	}

	/// <summary>
	/// Adds the ability to add and remove other IPathRegistry instances on top of RegisterPath and
	/// IsPathRegistered.
	/// </summary>
	internal interface IComposablePathRegistry : IPathRegistry
	{
	    void AddRegistry(IPathRegistry registry);
	    void RemoveRegistry(IPathRegistry registry);
	}

	internal interface IAddinManager
	{
	    void Load(string[] fileNames);
	    [SpecialName]
	    IAddinCollection GetAddins();
	    void Unload(IAddinHandle addin);
	}

	internal interface IAddinCollection : ICollection, IEnumerable
	{
	    IAddinHandle this[int index] { get; }
	}
}
namespace Ui
{
	using Dialogs;
	using Reflector.CodeModel;
	using System;
	using System.Drawing;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// The dialog is set up through Set methods and a write-only Font, and AddAction pairs a label
	/// with the handler that runs it.
	/// </summary>
	internal interface IProgressDialog : IFormatter
	{
	    [MethodImpl(MethodImplOptions.Synchronized)]
	    [SpecialName]
	    void SetCompletedHandler(Configuration2.ItemChangedHandler handler);
	    [SpecialName]
	    void SetShowProgress(bool value);
	    [SpecialName]
	    void SetMaximum(int value);
	    void Reset();
	    void Start();
	    Font Font { set; }
	    [SpecialName]
	    void SetCancelable(bool value);
	    void AddAction(string text, EventHandler handler);
	}

	internal delegate void ProgressChangedHandler(object sender, TextEventArgs e);

	internal delegate void ValidatedHandler(object sender, LinkClickedArgs e);
}
namespace App.Metadata
{
	/// <summary>
	/// Each constant's name matches its value; a name tells nothing beyond the number.
	/// </summary>
	internal struct StatusCodes
	{
	    public const int Status0 = 0;
	    public const int Status15 = 15;
	    public const int Status1 = 1;
	    public const int Status2 = 2;
	    public const int Status3 = 3;
	    public const int Status4 = 4;
	    public const int Status5 = 5;
	    public const int Status6 = 6;
	    public const int Status7 = 7;
	    public const int Status9 = 9;
	    public const int Status10 = 10;
	    public const int Status11 = 11;
	    public const int Status12 = 12;
	    public const int Status13 = 13;
	    public const int Status14 = 14;
	    public const int Status16 = 0x10;
	    public const int Status17 = 0x11;
	    public const int Status18 = 0x12;
	    public const int Status19 = 0x13;

	    /// <summary>
	    /// Null until the first goj call, then shared by all later calls; the keys are opcode
	    /// values masked to 16 bits and boxed as int.
	    /// </summary>
	    private static System.Collections.Hashtable operandTypes;

	    /// <summary>
	    /// The operand type (System.Reflection.Emit.OperandType) of an opcode, two-byte opcodes
	    /// given as 0xFExx; InlineNone for an unknown opcode.
	    /// </summary>
	    public static int goj(int code)
	    {
	        // The table is built fully in a local and assigned only afterwards, so the field goes
	        // straight from null to a filled table.
	        if (operandTypes == null)
	        {
	            System.Collections.Hashtable table = new System.Collections.Hashtable();
	            // Every public field of OpCodes is a static OpCode, so GetValue(null) and the cast
	            // hold for each one.
	            foreach (System.Reflection.FieldInfo field in typeof(System.Reflection.Emit.OpCodes).GetFields())
	            {
	                System.Reflection.Emit.OpCode opCode = (System.Reflection.Emit.OpCode) field.GetValue(null);
	                // OpCode.Value is a short, so two-byte opcodes are negative; ceq is
	                // (short)0xFE01 = -511, and -511 & 0xFFFF gives 0xFE01, the key a caller
	                // passes.
	                table[opCode.Value & 0xFFFF] = (int) opCode.OperandType;
	            }
	            operandTypes = table;
	        }
	        // Masking the argument too means 0xFE01 and a sign-extended -511 find the same entry;
	        // a key not in the Hashtable yields null.
	        object operandType = operandTypes[code & 0xFFFF];
	        // A missing code maps to InlineNone; otherwise the boxed int stored in the table is
	        // unboxed.
	        return (operandType == null) ? (int) System.Reflection.Emit.OperandType.InlineNone : (int) operandType;
	    }
	}
}
