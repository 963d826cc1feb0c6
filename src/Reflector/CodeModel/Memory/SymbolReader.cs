/*
 * Holds a plain exception-handler record and a static helper that reads the names of one method's
 * local variables from the .pdb beside an assembly. GetLocalNames checks for the sibling .pdb,
 * hands portable files to SymbolBinderBase, and otherwise opens a native symbol reader through
 * COM, trying a side-by-side binder first and a fallback binder on one error code. It then looks
 * the method up by metadata token and has GetLocalVariableNames walk the scope tree, filling a
 * Hashtable from slot number to name. COM objects are released with Marshal as soon as their use
 * ends.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;

namespace Reflector.CodeModel.Memory
{
    /// <summary>
    /// Mutable record of one exception-handling clause; every property stores and returns its value
    /// unchecked, so offsets, lengths and CatchType hold whatever the creator assigned.
    /// </summary>
    public sealed class ExceptionHandler : IExceptionHandler
    {
        private ExceptionHandlerType type;
        private int tryOffset;
        private int tryLength;
        private int handlerOffset;
        private int handlerLength;
        private int filterOffset;
        private IType catchType;
        public ExceptionHandlerType Type
        {
            get { return this.type; } set { this.type = value; }
        }
        public int TryOffset
        {
            get
            {
                return this.tryOffset;
            }
            set
            {
                this.tryOffset = value;
            }
        }
        public int TryLength
        {
            get
            {
                return this.tryLength;
            }
            set
            {
                this.tryLength = value;
            }
        }
        public int HandlerOffset
        {
            get
            {
                return this.handlerOffset;
            }
            set
            {
                this.handlerOffset = value;
            }
        }
        public int HandlerLength
        {
            get
            {
                return this.handlerLength;
            }
            set
            {
                this.handlerLength = value;
            }
        }
        public int FilterOffset
        {
            get
            {
                return this.filterOffset;
            }
            set
            {
                this.filterOffset = value;
            }
        }
        public IType CatchType
        {
            get
            {
                return this.catchType;
            }
            set
            {
                this.catchType = value;
            }
        }
    }
}

namespace App.Metadata
{
    #region class Util
    internal sealed partial class SymbolReader
    {
        #region Constructor
        /// <summary>
        /// Private, so no instance can be created outside the class and its members are reached
        /// statically.
        /// </summary>
        private SymbolReader()
        {
        }
        #endregion
        #region Methods
        #region GetLocalNames
        /// <summary>
        /// Returns a table from each local's slot number to its name for the method with the given
        /// token, or null when filename is null, no sibling .pdb exists, no reader opens, the token
        /// has no method symbol, or the method has no root scope.
        /// </summary>
        public static IDictionary GetLocalNames( string filename, int methodToken )
        {
            IDictionary temp = null;
            string pdbpath = null;
            ISymbolReader reader = null;
            CorSymBinder fallbackBinder = null;
            CorSymBinderSxS binder = null;
            
            if( filename != null ) {
                filename = PathUtilities.ExpandPath( filename );
                // ChangeExtension swaps the last extension, so C:\bin\Lib.dll gives
                // C:\bin\Lib.pdb; the COM binders below still receive the assembly path, with no
                // search path.
                pdbpath = Path.ChangeExtension( filename, ".pdb" );
                if (File.Exists(pdbpath) && SymbolBinderBase.IsPortable(pdbpath))
                    return SymbolBinderBase.GetLocalNames(pdbpath, methodToken);
                if (File.Exists(pdbpath)) {
                    try {
                        // An instance of the empty SymbolBinder subclass serves as the importer
                        // argument for whichever binder opens the reader.
                        object importer = new SymbolBinder();
                        uint hr = 0;
                        try {
                            // The side-by-side binder is tried first; the finally block releases
                            // it whether or not opening succeeds, while the reader it yields is
                            // released separately below.
                            binder = new CorSymBinderSxS();
                            ISymbolBinder2 binder2 = (ISymbolBinder2)(object)binder;
                            hr = (uint)((ISymbolBinder)binder2).OpenReaderFromFile( importer, filename, null, out reader );
                        } catch( COMException ex ) {
                            // Only this one error code switches to the fallback binder; any other
                            // COMException is absorbed here, leaving reader null and hr at 0, so
                            // the method returns null.
                            if( (uint)ex.ErrorCode == 0x80040111 ) {
                                fallbackBinder = new CorSymBinder();
                                ISymbolBinder binder1 = (ISymbolBinder)(object)fallbackBinder;
                                hr = (uint)binder1.OpenReaderFromFile( importer, filename, null, out reader );
                            }
                        }
                        // hr holds the status the binder call returned; this value becomes an
                        // InvalidOperationException whose message is formatted with filename.
                        if( hr == 0x806D0014 && File.Exists( Path.ChangeExtension( filename, ".pdb" ) ) )
                            throw new InvalidOperationException( string.Format( CultureInfo.InvariantCulture, Resources2.StringTable.adu( 61614 ), filename ) );
                        // Besides 0, one further status passes without an exception; reader is
                        // still checked for null afterwards.
                        if( (hr != 0) && (hr != 0x806D0005) )
                            throw new COMException( string.Format( CultureInfo.InvariantCulture, Resources2.StringTable.adu( 61683 ), hr.ToString( "X8", CultureInfo.InvariantCulture ) ) );
                    } finally {
                        // Both binders are released here, before the reader is used, and also when
                        // one of the checks above throws.
                        if( fallbackBinder != null ) {
                            Marshal.ReleaseComObject( fallbackBinder );
                            fallbackBinder = null;
                        }
                        if( binder != null ) {
                            Marshal.ReleaseComObject( binder );
                            binder = null;
                        }
                    }
                    // Objects obtained below are released innermost first: scope, then method
                    // symbol, then reader.
                    if( reader != null ) {
                        ISymbolMethod methodSymbol = null;
                        // GetMethodByToken is declared with PreserveSig, so a failed lookup
                        // returns an ignored status instead of throwing; methodSymbol then stays
                        // null and so does temp.
                        reader.GetMethodByToken( (uint)methodToken, ref methodSymbol );
                        if( methodSymbol != null ) {
                            ISymbolScope scopeSymbol = methodSymbol.GetRootScope();
                            if( scopeSymbol != null ) {
                                // The table is created once a root scope exists, so a method whose
                                // scopes hold no locals yields an empty Hashtable, not null.
                                temp = new Hashtable();
                                GetLocalVariableNames( scopeSymbol, temp );
                                Marshal.ReleaseComObject( scopeSymbol );
                            }
                            Marshal.ReleaseComObject( methodSymbol );
                            methodSymbol = null;
                        }
                        Marshal.ReleaseComObject( reader );
                        reader = null;
                    }
                }
            }
            return temp;
        }
        /// <summary>
        /// Adds the locals of scope and then, depth first, of every child scope to table. Keys are
        /// slots, so a later name overwrites an earlier one: root slot 0 named i and child slot 0
        /// named j leave table[0] as j.
        /// </summary>
        private static void GetLocalVariableNames( ISymbolScope scope, IDictionary table )
        {
            uint count = scope.GetLocalCount();
            IntPtr[] pointers = new IntPtr[ count ];
            // count is overwritten by GetLocals, so the loop visits only the entries actually
            // written.
            scope.GetLocals( (uint)pointers.Length, out count, pointers );
            for( int i = 0 ; i < count ; i++ ) {
                ISymbolVariable variable = (ISymbolVariable)Marshal.GetTypedObjectForIUnknown( pointers[i], typeof( ISymbolVariable ) );
                if( variable != null ) {
                    uint length = 0;
                    // Two-call pattern: the first call, with size 0 and no buffer, only reports
                    // the needed length; the second fills a buffer of that size.
                    variable.GetName( 0, out length, null );
                    char[] buffer = new char[length];
                    variable.GetName( (uint)buffer.Length, out length, buffer );
                    // Trim drops NUL characters at both ends, such as a terminator counted in
                    // length, so a buffer holding 'x' then '\0' becomes "x".
                    string name = (new string( buffer )).Trim( new char[] { '\0' } );
                    int address = (int)variable.GetAddressField1();
                    table[address] = name;
                    Marshal.ReleaseComObject( variable );
                }
                // The wrapper from GetTypedObjectForIUnknown holds its own reference, so the raw
                // pointer from GetLocals is released here whether or not variable was null.
                Marshal.Release( pointers[i] );
            }
            count = 0;
            // Same size-query pattern as for names: the first call reports how many child scopes
            // exist, the second fills the array.
            scope.GetChildScopes( 0, out count, null );
            pointers = new IntPtr[ count ];
            scope.GetChildScopes( count, out count, pointers );
            for( int i = 0 ; i < count ; i++ ) {
                ISymbolScope child = (ISymbolScope)Marshal.GetTypedObjectForIUnknown( pointers[i], typeof( ISymbolScope ) );
                if( child != null ) {
                    GetLocalVariableNames( child, table );
                    Marshal.ReleaseComObject( child );
                }
                Marshal.Release( pointers[i] );
            }
        }
        /// <summary>
        /// Adds nothing to SymbolBinderBase; instances only serve as the importer object passed to
        /// the native binders.
        /// </summary>
        private sealed class SymbolBinder : SymbolBinderBase
        {
            public SymbolBinder()
            {
            }
        }
        /// <summary>
        /// ComImport interfaces using InterfaceIsIUnknown map methods to vtable slots in
        /// declaration order, so members here and in the interfaces below must not be reordered,
        /// removed or inserted, or calls would reach the wrong native method.
        /// </summary>
        [ComImport, Guid( "AA544D42-28CB-11d3-BD22-0000F80849BD" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
        private interface ISymbolBinder
        {
			int OpenReaderFromFile( [MarshalAs(UnmanagedType.IUnknown)] object importer, string filename, string searchPath, out ISymbolReader reader );
			int OpenReaderFromStream( [MarshalAs(UnmanagedType.IUnknown)] object importer, [MarshalAs(UnmanagedType.IUnknown)] object stream, out ISymbolReader reader );
		}
		[ComImport, ComVisible( false ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
		[Guid("ACCEE350-89AF-4ccb-8B40-1C2C4C6F9434")]
		private interface ISymbolBinder2 : ISymbolBinder
		{
			void OpenReaderFromFileHandle(IntPtr importer, [MarshalAs(UnmanagedType.LPWStr)] string filename,
								  [MarshalAs(UnmanagedType.LPWStr)] string SearchPath,
							      [MarshalAs(UnmanagedType.Interface)] out ISymbolReader retVal);
			void OpenReaderFromStreamHandle(IntPtr importer, IntPtr stream,
							         [MarshalAs(UnmanagedType.Interface)] out ISymbolReader retVal);
			/// <summary>
			/// PreserveSig returns the native status as int instead of turning a failure into an
			/// exception.
			/// </summary>
			[PreserveSig]
			int OpenReaderFromFileWithPolicy([MarshalAs(UnmanagedType.IUnknown)] object importer, [MarshalAs(UnmanagedType.LPWStr)] string fileName, 
								 [MarshalAs(UnmanagedType.LPWStr)] string searchPath, int searchPolicy, 
								 [MarshalAs(UnmanagedType.Interface)] out ISymbolReader pRetVal);
		}
        /// <summary>
        /// Only GetMethodByToken is called in this file; the other members still hold their vtable
        /// slots around it.
        /// </summary>
        [ComImport, InterfaceType( ComInterfaceType.InterfaceIsIUnknown ), Guid( "B4CE6286-2A6B-3712-A3B7-1EE1DAD467B5" )]
        private interface ISymbolReader
        {
            ISymbolDocument GetDocument( String url, ref Guid language, ref Guid languageVendor, ref Guid documentType );
            void GetDocuments( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] ISymbolDocument[] docs );
            uint GetUserEntryPoint();
            [PreserveSig]
            int GetMethodByToken( uint token, ref ISymbolMethod method );
            ISymbolMethod GetMethodByVersion( uint token, int version );
            void GetVariablesOfParent( uint parent, uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 1 )] ISymbolVariable[] vars );
            void GetGlobalVariables( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] ISymbolVariable[] vars );
            ISymbolMethod GetMethodFromDocumentPosition( ISymbolDocument document, uint line, uint column );
            void GetSymAttribute( uint parent, string name, ulong size, ref uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2 )] byte[] buffer );
            void GetNamespaces( uint size, out uint length,  [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] namespaces );
            void InitializeWithImporter( [MarshalAs( UnmanagedType.IUnknown )] object importer, String filename, String searchPath, [MarshalAs( UnmanagedType.IUnknown )] object stream );
            void UpdateSymbolStore( String filename, [MarshalAs( UnmanagedType.IUnknown )] object stream );
            void InitializeFromPath( String filename, [MarshalAs( UnmanagedType.IUnknown )] object stream );
            void GetSourceName( uint size, out uint length, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] char[] name );
            void GetMethodsFromDocumentPosition( ISymbolDocument document, uint line, uint column, uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 3 )] ISymbolMethod[] retval );
            void GetDocumentVersion( ISymbolDocument doc, out int version, out bool isLatest );
            void GetMethodVersion( ISymbolMethod method, out int version );
        }

        [ComImport, Guid( "B62B923C-B500-3158-A543-24F307A8B7E1" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
        private interface ISymbolMethod
        {
            uint GetToken(); // MethodToken
            uint GetVersion();
            ISymbolScope GetRootScope();
            ISymbolScope GetScopeFromOffset( uint offset );
            uint GetOffset( ISymbolDocument document, uint line, uint column );
            void GetRanges( ISymbolDocument document, uint line, uint column, uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 3 )] uint[] ranges );
            void GetParameters( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] ISymbolVariable[] parms );
            IntPtr GetNamespace();
            Boolean TryGetLocation( [MarshalAs( UnmanagedType.LPArray, SizeConst = 2 )] ISymbolDocument[] docs, [MarshalAs( UnmanagedType.LPArray )] uint[] lines, [MarshalAs( UnmanagedType.LPArray )] uint[] columns );
            void GetSequencePoints( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] uint[] offsets, [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 0 )] IntPtr[] documents, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] uint[] lines, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] uint[] columns, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] uint[] endLines, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] uint[] endColumns );
        }
        [ComImport, InterfaceType( ComInterfaceType.InterfaceIsIUnknown ), Guid( "40DE4037-7C81-3E1E-B022-AE1ABFF2CA08" )]
        private interface ISymbolDocument
        {
            void GetUrl( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] char[] url );
            void GetLanguage( out Guid retval );
            void GetLanguageVendor( out Guid retval );
            void GetDocumentType( out Guid retval );
            void GetChecksumAlgorithm( out Guid retval );
            void GetChecksum( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] byte[] data );
            uint FindClosestLine( uint line );
            Boolean HasEmbeddedSource();
            uint GetSourceLength();
            void GetSourceRange( uint startLine, uint startColumn, uint endLine, uint endColumn, uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 4 )] byte[] source );
        }
        [ComImport, InterfaceType( ComInterfaceType.InterfaceIsIUnknown ), Guid( "9F60EEBE-2D9A-3F7C-BF58-80BC991C60BB" )]
        private interface ISymbolVariable
        {
            void GetName( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] char[] name );
            uint GetAttributes();
            void GetSignature( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] byte[] name );
            uint GetAddressKind();
            /// <summary>
            /// GetLocalVariableNames uses this value as each local's key in the result table.
            /// </summary>
            uint GetAddressField1();
            uint GetAddressField2();
            uint GetAddressField3();
            uint GetStartOffset();
            uint GetEndOffset();
        }
        [ComImport, Guid( "68005D0F-B8E0-3B01-84D5-A11A94154942" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
        private interface ISymbolScope
        {
            ISymbolMethod GetOwningMethod();
            ISymbolScope GetParentScope();
            /// <summary>
            /// Children, like locals below, come back as raw IUnknown pointers, which is why
            /// callers wrap each one with GetTypedObjectForIUnknown and release the pointer
            /// themselves.
            /// </summary>
            void GetChildScopes( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] IntPtr[] children );
            uint GetScopeStart();
            uint GetScopeEnd();
            uint GetLocalCount();
            void GetLocals( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] IntPtr[] locals );
            void GetScopeNamespaces( uint size, out uint length, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] IntPtr[] namespaces );
        }
        #endregion
        #endregion
    }
    #endregion
}
