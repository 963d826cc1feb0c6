/*
 * Represents one method read from module metadata and decodes its signature blob lazily, on first
 * use. The constructor keeps the token, name, blob position and the incoming attribute bits.
 * EnsureSignatureLoaded reads the header, creates empty parameter objects and generic slots, and
 * notes whether the return is Void. EnsureGenericArgumentsLoaded reads the blob again and resolves
 * the return and parameter types through the module. The loader fills the rest from other tables
 * through SetParameterIndex, SetParameterAttributes, SetGenericArgument, AddOverride and
 * AddCustomAttribute, and the nested collections give read-only views over the arrays.
 */
using System;
using System.Collections;
using Reflector.CodeModel;
using Reflector.CodeModel.Assembly;

namespace App.Metadata {
	internal sealed class MethodDefinition : IMethodDeclaration, IMethodReference, IMetadataItem, IMethodSignature, IMemberDeclaration, IMemberReference, ICustomAttributeProvider, IDocumentationProvider, IGenericArgumentProvider, IComparable {
		public MethodDefinition(TypeDefinition declaringType, int token, ushort flags, string name, int signature, object body) {
			this.token = token;
			this.name = name;
			this.signature = signature;
			// 7671 keeps the bits that Visibility through RuntimeSpecialName read and clears 512,
			// 8192, 16384 and 32768, which this class reuses as its own state. 32768 marks the
			// signature as decoded, 512 marks the types as resolved, and 8192 and 16384 hold
			// HasThis and ExplicitThis from the header. If incoming bits were left in those
			// positions, the lazy loads would be skipped.
			this.flags = (ushort)(flags & 7671);
			this.declaringType = declaringType;
			this.body = body;
		}

		public IMethodDeclaration Resolve() {
			return this;
		}

		public IMethodReference GenericMethod {
			get {
				return null;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public IMethodReferenceCollection Overrides {
			get {
				// The wrapper shares the current array, and AddOverride replaces that array, so a
				// collection taken earlier keeps its old contents.
				if (this.overrides == null) {
					return MethodReferenceCollection2.GetEmptyCollection();
				}
				return new MethodReferenceCollection2(this.overrides);
			}
		}

		public object Body {
			get {
				// A new adapter wraps the stored raw body on each read; a method built with a null
				// body reports no body.
				if (this.body != null) {
					return new MethodBodyAdapter(this, this.body);
				}
				return null;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public ITypeCollection GenericArguments {
			get {
				// Resolving types also runs the signature decode, which sizes the array. Slots
				// stay null until SetGenericArgument fills them, so the list can hold nulls.
				EnsureGenericArgumentsLoaded();
				if (this.genericArguments == null) {
					return TypeList.GetEmpty();
				}
				return new TypeList(this.genericArguments);
			}
		}

		public IMethodReturnType ReturnType {
			get {
				EnsureSignatureLoaded();
				// Decoding leaves returnType null when the return element is Void, so void methods
				// use the module's void return type instead of owning one.
				if (this.returnType == null) {
					return declaringType.GetModule().GetVoidReturnType();
				}
				return this.returnType;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public IParameterDeclarationCollection Parameters {
			get {
				EnsureSignatureLoaded();
				if (this.parameters == null) {
					return ParameterDefinitionCollection.GetEmptyCollection();
				}
				return new ParameterDefinitionCollection(this.parameters);
			}
		}

		public MethodCallingConvention CallingConvention {
			get {
				EnsureSignatureLoaded();
				return this.callingConvention;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public bool HasThis {
			get {
				// Decoding is forced here because bit 8192 is only set from the header; a value
				// written through the setter before the first decode is overwritten by it.
				EnsureSignatureLoaded();
				return (this.flags & 8192) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -8193 | (value ? 8192 : 0));
			}
		}

		public bool ExplicitThis {
			get {
				EnsureSignatureLoaded();
				return (this.flags & 16384) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -16385 | (value ? 16384 : 0));
			}
		}

		public IType DeclaringType {
			get {
				return this.declaringType;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public string Name {
			get {
				return this.name;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public MethodVisibility Visibility {
			get {
				// The low three bits hold visibility, and the constructor's mask keeps them.
				return (MethodVisibility)((int)this.flags & 7);
			}
			set {
				throw new NotSupportedException();
			}
		}

		public bool Static {
			get {
				return (this.flags & 16) != 0;
			}
			set {
				// -17 is every bit except 16: flags 0x31 set to false become 0x21, and setting
				// true ORs 16 back in.
				this.flags = (ushort)((int)this.flags & -17 | (value ? 16 : 0));
			}
		}

		public bool Final {
			get {
				return (this.flags & 32) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -33 | (value ? 32 : 0));
			}
		}

		public bool Virtual {
			get {
				return (this.flags & 64) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -65 | (value ? 64 : 0));
			}
		}

		public bool HideBySignature {
			get {
				return (this.flags & 128) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -129 | (value ? 128 : 0));
			}
		}

		public bool NewSlot {
			get {
				return (this.flags & 256) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -257 | (value ? 256 : 0));
			}
		}

		public bool Abstract {
			get {
				return (this.flags & 1024) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -1025 | (value ? 1024 : 0));
			}
		}

		public bool SpecialName {
			get {
				return (this.flags & 2048) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -2049 | (value ? 2048 : 0));
			}
		}

		public bool RuntimeSpecialName {
			get {
				return (this.flags & 4096) != 0;
			}
			set {
				this.flags = (ushort)((int)this.flags & -4097 | (value ? 4096 : 0));
			}
		}

		public int Token {
			get {
				return this.token;
			}
		}

		public ICustomAttributeCollection Attributes {
			get {
				// The module's custom attribute load runs on every read, before the array is
				// checked; this array only grows through AddCustomAttribute.
				this.declaringType.GetModule().LoadCustomAttributes();
				if (this.customAttributes == null) {
					return CustomAttributeCollection2.GetEmpty();
				}
				return new CustomAttributeCollection2(this.customAttributes);
			}
		}

		public string Documentation {
			get {
				return this.GetMetadataReader().FormatValue(this);
			}
			set {
				throw new NotSupportedException();
			}
		}

		internal ModuleLoader GetMetadataReader() {
			return this.declaringType.GetModule();
		}

		internal int GetParameterCount() {
			EnsureSignatureLoaded();
			if (this.parameters != null) {
				return this.parameters.Length;
			}
			return 0;
		}

		internal IParameterDeclaration GetParameter(int index) {
			EnsureSignatureLoaded();
			// Only an index past the end, or a method with no parameters, gets this
			// ArgumentException.
			if (this.parameters == null || index >= this.parameters.Length) {
				throw new ArgumentException(Resources2.StringTable.GetString(23626));
			}
			return this.parameters[index];
		}

		internal void SetParameterIndex(int sequence, int nameIndex) {
			EnsureSignatureLoaded();
			// sequence arrives 1-based, because 0 stands for the return value, which has no entry
			// here; callers must pass 1 up to the parameter count.
			sequence--;
			this.parameters[sequence].SetIndex(nameIndex);
		}

		internal void AddOverride(IMethodReference method) {
			if (this.overrides == null) {
				this.overrides = new IMethodReference[] {
					method
				};
			} else {
				// Grows by one with a full copy, so each add costs the current length, and earlier
				// wrappers keep their snapshot.
				IMethodReference[] array = this.overrides;
				this.overrides = new IMethodReference[array.Length + 1];
				array.CopyTo(this.overrides, 0);
				this.overrides[array.Length] = method;
			}
		}

		internal void SetParameterAttributes(int sequence, ushort parameterAttributes) {
			EnsureSignatureLoaded();
			// Bit 16 is folded into bit 4 so it survives the mask to three bits, which is all that
			// ParameterDefinition stores above bit 29; for example 17 becomes 21 and then 5.
			if ((parameterAttributes & 16) != 0) {
				parameterAttributes |= 4;
			}
			parameterAttributes &= 7;
			// Sequence 0 is the return value. Its flags are not stored but turned at once into
			// attributes on the return type, which is created from the module's void type when
			// decoding found Void.
			if (sequence != 0) {
				this.parameters[sequence - 1].SetFlags(parameterAttributes);
			} else {
				if (this.returnType == null) {
					this.returnType = new MethodReturnType2(this.declaringType.GetModule().GetVoidReturnType().Type);
				}
				ICustomAttribute[] array = this.declaringType.GetModule().GetParameterCustomAttributes(null, (int)parameterAttributes);
				if (array != null) {
					for (int i = 0; i < array.Length; i++) {
						this.returnType.AddAttribute(array[i]);
					}
				}
			}
		}

		/// <summary>
		/// Fills the generic argument slot that the signature made for the parameter at this
		/// position.
		/// </summary>
		internal void SetGenericArgument(int position, GenericParameterType value) {
			// Positions at or past the signature's generic count are ignored without an error, and
			// so is every position when no generics were declared.
			EnsureSignatureLoaded();
			if (this.genericArguments != null && position < this.genericArguments.Length) {
				this.genericArguments[position] = value;
			}
		}

		internal void AddCustomAttribute(ICustomAttribute attribute) {
			if (this.customAttributes == null) {
				this.customAttributes = new ICustomAttribute[] {
					attribute
				};
			} else {
				// Same copy-on-grow as AddOverride.
				ICustomAttribute[] array = this.customAttributes;
				this.customAttributes = new ICustomAttribute[array.Length + 1];
				array.CopyTo(this.customAttributes, 0);
				this.customAttributes[array.Length] = attribute;
			}
		}

		/// <summary>
		/// Only the first attribute whose constructor matches is removed. Removing the last one
		/// leaves an empty array rather than null, so Attributes then wraps that empty array.
		/// </summary>
		internal bool RemoveCustomAttribute(IMethodReference constructor) {
			if (this.customAttributes != null) {
				for (int i = 0; i < this.customAttributes.Length; i++) {
					if (constructor.Equals(this.customAttributes[i].Constructor)) {
						ICustomAttribute[] array = new ICustomAttribute[this.customAttributes.Length - 1];
						Array.Copy(this.customAttributes, 0, array, 0, i);
						Array.Copy(this.customAttributes, i + 1, array, i, this.customAttributes.Length - i - 1);
						this.customAttributes = array;
						return true;
					}
				}
			}
			return false;
		}

		private void EnsureSignatureLoaded() {
			// Bit 32768 makes the decode run once; the constructor's mask ensures it starts clear.
			if ((this.flags & 32768) == 0) {
				ModuleLoader module = this.declaringType.GetModule();
				ByteReader reader = module.AcquireBlobReader(this.signature);
				// In the header, the low four bits are the calling convention, 16 means a generic
				// count follows, and 32 and 64 give HasThis and ExplicitThis.
				int header = (int)reader.ReadCompressedInt();
				this.callingConvention = (MethodCallingConvention)(header & 15);
				this.HasThis = ((header & 32) != 0);
				this.ExplicitThis = ((header & 64) != 0);
				int genericCount = ((header & 16) == 0) ? 0 : ((int)reader.ReadCompressedInt());
				int parameterCount = (int)reader.ReadCompressedInt();
				// With zero parameters the array stays null, which Parameters and
				// GetParameterCount treat as empty.
				this.parameters = ((parameterCount == 0) ? null : new ParameterDefinition[parameterCount]);
				for (int i = 0; i < parameterCount; i++) {
					this.parameters[i] = new ParameterDefinition(this);
				}
				this.genericArguments = ((genericCount == 0) ? null : new GenericParameterType[genericCount]);
				// Only the first return element is read, which is enough to tell Void from the
				// rest; the full type is resolved later by reading the blob again from the start.
				ElementType elementType = (ElementType)reader.ReadCompressedInt();
				if (elementType != ElementType.Void) {
					this.returnType = new MethodReturnType2(this);
				}
				module.ReleaseBlobReader(reader);
				this.flags |= 32768;
			}
		}

		internal void EnsureGenericArgumentsLoaded() {
			// Bit 512 marks the types as resolved. The signature is decoded first so that
			// parameters and returnType exist to receive the types.
			if ((this.flags & 512) == 0) {
				this.EnsureSignatureLoaded();
				ModuleLoader module = this.declaringType.GetModule();
				ByteReader reader = module.AcquireBlobReader(this.signature);
				int header = (int)reader.ReadCompressedInt();
				// A calling convention above 5 is rejected before any type is read.
				if ((header & 15) > 5) {
					throw new InvalidOperationException(Resources2.StringTable.GetString(57668));
				}
				if ((header & 16) != 0) {
					reader.ReadCompressedInt();
				}
				int parameterCount = (int)reader.ReadCompressedInt();
				// With no return object the single Void byte is skipped so the reader reaches the
				// parameters.
				if (this.returnType != null) {
					this.returnType.Type = module.ReadType(reader, this.declaringType, this);
				} else {
					reader.ReadByte();
				}
				for (int i = 0; i < parameterCount; i++) {
					IType type = module.ReadType(reader, this.declaringType, this);
					// A null type stops the loop. The remaining parameters keep a null type, and
					// because bit 512 is set afterwards, reading them does not retry.
					if (type == null) {
						break;
					}
					this.parameters[i].SetParameterType(type);
				}
				module.ReleaseBlobReader(reader);
				this.flags |= 512;
			}
		}

		public override bool Equals(object obj) {
			if (this == obj) {
				return true;
			}
			IMethodReference methodReference = obj as IMethodReference;
			return methodReference != null && AssemblyUtilities.MethodReferenceEquals(this, methodReference);
		}

		public override int GetHashCode() {
			// Only the name feeds the hash, so overloads that share a name fall into the same
			// bucket.
			return this.name.GetHashCode();
		}

		public override string ToString() {
			return AssemblyUtilities.GetMethodReferenceText(this);
		}

		public int CompareTo(object obj) {
			if (this == obj) {
				return 0;
			}
			// Anything that is not an IMethodReference, null included, gets an ArgumentException
			// instead of an ordering.
			IMethodReference methodReference = obj as IMethodReference;
			if (methodReference != null) {
				return AssemblyUtilities.CompareMethodReferences(this, methodReference);
			}
			throw new ArgumentException(Resources2.StringTable.GetString(57705), Resources2.StringTable.GetString(53055));
		}

		private int token;

		private string name;

		/// <summary>
		/// Blob position handed to AcquireBlobReader by both lazy loaders.
		/// </summary>
		private int signature;

		/// <summary>
		/// The low bits are method attributes from metadata; 512, 8192, 16384 and 32768 are this
		/// class's own state bits.
		/// </summary>
		private ushort flags;

		private TypeDefinition declaringType;

		private ICustomAttribute[] customAttributes;

		private MethodCallingConvention callingConvention;

		/// <summary>
		/// Null for a Void return until SetParameterAttributes creates one to carry return-value
		/// attributes.
		/// </summary>
		private MethodReturnType2 returnType;

		private IMethodReference[] overrides;

		private ParameterDefinition[] parameters;

		/// <summary>
		/// Sized by the signature's generic count; null when the signature declares none.
		/// </summary>
		private GenericParameterType[] genericArguments;

		private object body;

		/// <summary>
		/// The signature decode creates these empty. EnsureGenericArgumentsLoaded later sets the
		/// type, SetIndex the name index and SetFlags the flags.
		/// </summary>
		private sealed class ParameterDefinition : IParameterDeclaration, IParameterReference, ICustomAttributeProvider {
			public ParameterDefinition(MethodDefinition method) {
				this.method = method;
			}

			public IParameterDeclaration Resolve() {
				return this;
			}

			public string Name {
				get {
					// 536870911 is the all-ones 29-bit value that means no name; any other value
					// in the low bits indexes the module's string heap.
					if ((this.data & 536870911u) != 536870911u) {
						return this.method.GetMetadataReader().GetHeapString((int)(this.data & 536870911u));
					}
					return string.Empty;
				}
				set {
					throw new NotSupportedException();
				}
			}

			public IType ParameterType {
				get {
					if (this.parameterType == null) {
						// A missing type triggers the owning method's resolution, which sets every
						// parameter's type in one pass.
						this.method.EnsureGenericArgumentsLoaded();
					}
					return this.parameterType;
				}
				set {
					this.parameterType = value;
				}
			}

			public ICustomAttributeCollection Attributes {
				get {
					ICustomAttribute[] array = this.method.GetMetadataReader().GetParameterCustomAttributes(this);
					// The module turns the three flag bits above bit 29 into attributes, and these
					// come before the attributes found for the parameter itself.
					ICustomAttribute[] array2 = this.method.GetMetadataReader().GetParameterCustomAttributes(this, (int)(this.data >> 29));
					if (array == null && array2 == null) {
						return CustomAttributeCollection2.GetEmpty();
					}
					if (array2 == null) {
						return new CustomAttributeCollection2(array);
					}
					if (array == null) {
						return new CustomAttributeCollection2(array2);
					}
					ICustomAttribute[] array3 = new ICustomAttribute[array.Length + array2.Length];
					array2.CopyTo(array3, 0);
					array.CopyTo(array3, array2.Length);
					return new CustomAttributeCollection2(array3);
				}
			}

			internal void SetParameterType(IType type) {
				this.parameterType = type;
			}

			internal void SetIndex(int nameIndex) {
				// -1 restores the no-name marker. Any other index needing more than 29 bits,
				// negatives included, is refused so it cannot spill into the flag bits; 0x20000000
				// throws. 3758096384 keeps only the flag bits before the new index is ORed in.
				if (nameIndex == -1) {
					this.data |= 536870911u;
				} else {
					if ((nameIndex & -536870912) != 0) {
						throw new NotSupportedException(Resources2.StringTable.GetString(57754));
					}
					this.data &= 3758096384u;
					this.data |= (uint)nameIndex;
				}
			}

			internal void SetFlags(ushort parameterFlags) {
				// Keeps the name index and replaces the top three bits; SetParameterAttributes
				// narrows the flags to three bits first.
				this.data &= 536870911u;
				this.data |= (uint)parameterFlags << 29;
			}

			private MethodDefinition method;

			private IType parameterType;

			/// <summary>
			/// Starts with no name and zero flags.
			/// </summary>
			private uint data = 536870911u;
		}

		private sealed class ParameterDefinitionCollection : IParameterDeclarationCollection, ICollection, IEnumerable {
			public ParameterDefinitionCollection(IParameterDeclaration[] items) {
				this.items = items;
			}

			public IEnumerator GetEnumerator() {
				if (this.items == null) {
					return EmptyEnumerator.GetInstance();
				}
				return this.items.GetEnumerator();
			}

			public void Clear() {
				// Empties only this wrapper; the method's parameter array is untouched.
				this.items = null;
			}

			public void Add(IParameterDeclaration value) {
				throw new NotSupportedException();
			}

			public void AddRange(ICollection value) {
				throw new NotSupportedException();
			}

			public void Remove(IParameterDeclaration value) {
				throw new NotSupportedException();
			}

			public void Insert(int index, IParameterDeclaration value) {
				throw new NotSupportedException();
			}

			public void RemoveAt(int index) {
				throw new NotSupportedException();
			}

			public bool Contains(IParameterDeclaration value) {
				// Array.IndexOf uses the elements' Equals, and ParameterDefinition does not
				// override it, so matching is by reference.
				return this.items != null && Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
			}

			public int IndexOf(IParameterDeclaration value) {
				if (this.items == null) {
					return -1;
				}
				return Array.IndexOf(this.items, value, 0, this.items.Length);
			}

			public int Count {
				get {
					if (this.items == null) {
						return 0;
					}
					return this.items.Length;
				}
			}

			public IParameterDeclaration this[int index] {
				get {
					return this.items[index];
				}
				set {
					throw new NotSupportedException();
				}
			}

			public bool IsSynchronized {
				get {
					return this.items != null && this.items.IsSynchronized;
				}
			}

			public object SyncRoot {
				get {
					if (this.items != null) {
						return this.items.SyncRoot;
					}
					return null;
				}
			}

			public void CopyTo(Array array, int index) {
				if (this.items != null) {
					this.items.CopyTo(array, index);
				}
			}

			public static IParameterDeclarationCollection GetEmptyCollection() {
				return ParameterDefinitionCollection.empty;
			}

			static ParameterDefinitionCollection() {
				// One shared empty wrapper; Clear on it changes nothing because its items are
				// already null.
				ParameterDefinitionCollection.empty = new ParameterDefinitionCollection(null);
			}

			private static readonly IParameterDeclarationCollection empty;

			private IParameterDeclaration[] items;
		}

		/// <summary>
		/// Read-only view over the overrides array; unlike the parameter collection, Clear also
		/// throws here.
		/// </summary>
		private sealed class MethodReferenceCollection2 : IMethodReferenceCollection, ICollection, IEnumerable {
			public MethodReferenceCollection2(IMethodReference[] items) {
				this.items = items;
			}

			public IEnumerator GetEnumerator() {
				if (this.items == null) {
					return EmptyEnumerator.GetInstance();
				}
				return this.items.GetEnumerator();
			}

			public void Clear() {
				throw new NotSupportedException();
			}

			public void Add(IMethodReference value) {
				throw new NotSupportedException();
			}

			public void AddRange(ICollection value) {
				throw new NotSupportedException();
			}

			public void Remove(IMethodReference value) {
				throw new NotSupportedException();
			}

			public void Insert(int index, IMethodReference value) {
				throw new NotSupportedException();
			}

			public void RemoveAt(int index) {
				throw new NotSupportedException();
			}

			public bool Contains(IMethodReference value) {
				return this.items != null && Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
			}

			public int IndexOf(IMethodReference value) {
				if (this.items == null) {
					return -1;
				}
				return Array.IndexOf(this.items, value, 0, this.items.Length);
			}

			public IMethodReference this[int index] {
				get {
					return this.items[index];
				}
				set {
					throw new NotSupportedException();
				}
			}

			public int Count {
				get {
					if (this.items == null) {
						return 0;
					}
					return this.items.Length;
				}
			}

			public bool IsSynchronized {
				get {
					return this.items != null && this.items.IsSynchronized;
				}
			}

			public object SyncRoot {
				get {
					if (this.items != null) {
						return this.items.SyncRoot;
					}
					return null;
				}
			}

			public void CopyTo(Array array, int index) {
				if (this.items != null) {
					this.items.CopyTo(array, index);
				}
			}

			public static IMethodReferenceCollection GetEmptyCollection() {
				return MethodReferenceCollection2.empty;
			}

			static MethodReferenceCollection2() {
				// Shared instance returned by Overrides when AddOverride has never run.
				MethodReferenceCollection2.empty = new MethodReferenceCollection2(null);
			}

			private static readonly IMethodReferenceCollection empty;

			private IMethodReference[] items;
		}
	}
}
