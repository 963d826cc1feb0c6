/*
 * Presents one type-definition row read from a module as a read-only type declaration. The loader
 * constructs it from the raw token, flags, name, namespace and base-type token. It then fills in
 * members, attributes, interfaces, nested types and generic parameters through the internal
 * Set/Add methods. Public getters derive their answers from that stored state. The base type is
 * resolved through the owning module, and attributes are loaded through it, on each request.
 * Public setters throw NotSupportedException, so the object changes only through the internal
 * methods.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
namespace App.Metadata {
 internal sealed class TypeDefinition : ITypeDeclaration, ITypeReference, IType, IMetadataItem, ICustomAttributeProvider, IGenericArgumentProvider, IComparable, IDocumentationProvider {
  /// <summary>
  /// Owning module; it resolves the base-type token, loads custom attributes and supplies
  /// documentation text.
  /// </summary>
  private ModuleLoader module;
  private ICustomAttribute[] attributes;
  /// <summary>
  /// The member arrays stay null until their setter runs; getters substitute an empty array for
  /// null.
  /// </summary>
  private IMethodDeclaration[] methods = null;
  private IFieldDeclaration[] fields = null;
  private IPropertyDeclaration[] properties = null;
  private IEventDeclaration[] events = null;
  /// <summary>
  /// Null for top-level types; Owner falls back to the module when this is unset.
  /// </summary>
  private ITypeDeclaration declaringType;
  private ITypeDeclarationCollection nestedTypes;
  private ITypeReferenceCollection interfaces = null;
  private IGenericParameter[] genericParameters = null;
  /// <summary>
  /// Raw attribute bits; the Visibility, Interface, Abstract and similar getters each test one mask
  /// against this value.
  /// </summary>
  private UInt32 flags;
  private String name;
  private String namespaceName;
  /// <summary>
  /// Kept as a token and resolved on every BaseType read rather than cached.
  /// </summary>
  private Int32 baseTypeToken;
  private Int32 token;
  public TypeDefinition (ModuleLoader module, Int32 token, UInt32 flags, String name, String namespaceName, Int32 baseTypeToken) {
   this.module = module;
   this.declaringType = null;
   this.nestedTypes = null;
   this.flags = flags;
   this.token = token;
   this.name = name;
   this.namespaceName = namespaceName;
   this.baseTypeToken = baseTypeToken;
  }
  public ITypeDeclaration Resolve() {
   return this;
  }
  public Int32 Token {
   get {
    return this.token;
   }
  }
  internal ModuleLoader GetModule() {
   return this.module;
  }
  /// <summary>
  /// A nested type reports its enclosing type as owner, and any other type reports its module.
  /// </summary>
  public Object Owner {
   get {
    if (this.declaringType != null) {
     return this.declaringType;
    }
    return this.module;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public String Namespace {
   get {
    return this.namespaceName;
   }
   set {
    throw new NotSupportedException();
   }
  }
  /// <summary>
  /// Strips the generic arity suffix only for types that have generic parameters. For example,
  /// "Dictionary`2" finds '`' at index 10, "2" parses, and the getter returns "Dictionary". A
  /// suffix that is not a number, such as "Foo`x", raises FormatException, which is swallowed, so
  /// the full stored name is returned.
  /// </summary>
  public String Name {
   get {
    Int32 index;
    if (this.genericParameters != null && this.genericParameters.Length > 0) {
     index = this.name.LastIndexOf('`');
     if (index == -1) {
      // The '!' marker is tried only when no backtick is present.
      index = this.name.LastIndexOf('!');
     }
     if (index != -1) {
      try {
       Int32.Parse(this.name.Substring(index + 1), CultureInfo.InvariantCulture);
       return this.name.Substring(0, index);
      } catch (FormatException) {
      }
     }
    }
    return this.name;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean ValueType {
   get {
    ITypeReference baseType = this.BaseType;
    // A base type of System.ValueType, or of System.Enum, with no generic arguments marks this
    // type as a value type.
    if (baseType != null && (baseType.Name == "Enum" || baseType.Name == "ValueType") && baseType.Namespace == "System" && ((ICollection)baseType.GenericArguments).Count == 0) {
     // System.Enum itself derives from System.ValueType but is not a value type, so it is
     // excluded here.
     if (this.Name == "Enum" && this.Namespace == "System" && ((ICollection)this.GenericArguments).Count == 0) {
      return false;
     } else {
      return true;
     }
    } else {
     return false;
    }
   }
   set {
   }
  }
  public ITypeReference GenericType {
   get {
    return null;
   }
   set {
    throw new NotSupportedException();
   }
  }
  /// <summary>
  /// Builds a new TypeList over the stored parameters on each call; with no parameters set, the
  /// shared empty list is returned.
  /// </summary>
  public ITypeCollection GenericArguments {
   get {
    if (this.genericParameters == null) {
     return TypeList.GetEmpty();
    } else {
     return new TypeList(this.genericParameters);
    }
   }
  }
  public ITypeReference BaseType {
   get {
    // Passes this type as the generic context, so a base type that refers to this type's
    // parameters resolves against them.
    return (ITypeReference)this.module.ResolveGenericType(this.baseTypeToken, this, null);
   }
   set {
    throw new NotSupportedException();
   }
  }
  public ITypeReferenceCollection Interfaces {
   get {
    // When no interface was added, a fresh empty collection is returned on each call rather than
    // stored, so it does not become this type's list.
    if (this.interfaces == null) {
     return new TypeReferenceCollection();
    }
    return this.interfaces;
   }
  }
  public ITypeDeclarationCollection NestedTypes {
   get {
    if (this.nestedTypes == null) {
     return new TypeDeclarationCollection();
    }
    return this.nestedTypes;
   }
  }
  public IMethodDeclarationCollection Methods {
   get {
    // The collection wraps the stored array itself without copying it; a null array becomes a new
    // zero-length array.
    return new MethodCollection(this.methods == null ? new IMethodDeclaration[0] : this.methods);
   }
  }
  public IFieldDeclarationCollection Fields {
   get {
    return new FieldCollection(this.fields == null ? new IFieldDeclaration[0] : this.fields);
   }
  }
  public IPropertyDeclarationCollection Properties {
   get {
    return new PropertyCollection(this.properties == null ? new IPropertyDeclaration[0] : this.properties);
   }
  }
  public IEventDeclarationCollection Events {
   get {
    return new EventCollection(this.events == null ? new IEventDeclaration[0] : this.events);
   }
  }
  public TypeVisibility Visibility {
   get {
    // The mask keeps the low three bits, which hold the visibility value cast to TypeVisibility.
    return (TypeVisibility)(this.flags & 0x00000007);
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean Interface {
   get {
    return (this.flags & 0x00000020) != 0;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean Abstract {
   get {
    return (this.flags & 0x00000080) != 0;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean Sealed {
   get {
    return (this.flags & 0x00000100) != 0;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean SpecialName {
   get {
    return (this.flags & 0x00000400) != 0;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean RuntimeSpecialName {
   get {
    return (this.flags & 0x00000800) != 0;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public Boolean BeforeFieldInit {
   get {
    return (this.flags & 0x00100000) != 0;
   }
   set {
    throw new NotSupportedException();
   }
  }
  public ICustomAttributeCollection Attributes {
   get {
    // The module is asked to load custom attributes before the field is read, so the field is
    // checked only after that load has run.
    this.GetModule().LoadCustomAttributes();
    if (this.attributes == null) {
     return CustomAttributeCollection2.GetEmpty();
    }
    return new CustomAttributeCollection2(this.attributes);
   }
  }
  public String Documentation {
   get {
    return this.GetModule().FormatValue(this);
   }
   set {
    throw new NotSupportedException();
   }
  }
  /// <summary>
  /// Each member kind can be assigned once. A second call throws InvalidOperationException while
  /// the field is non-null. Passing null leaves the field unset, so a later call is still accepted.
  /// </summary>
  internal void SetFields(IFieldDeclaration[] value) {
   if (this.fields != null) {
    throw new InvalidOperationException();
   }
   this.fields = value;
  }
  internal void SetMethods(IMethodDeclaration[] value) {
   if (this.methods != null) {
    throw new InvalidOperationException();
   }
   this.methods = value;
  }
  internal void SetProperties(IPropertyDeclaration[] value) {
   if (this.properties != null) {
    throw new InvalidOperationException();
   }
   this.properties = value;
  }
  internal void SetEvents(IEventDeclaration[] value) {
   if (this.events != null) {
    throw new InvalidOperationException();
   }
   this.events = value;
  }
  /// <summary>
  /// Grows the array by exactly one slot per call and keeps insertion order. With two attributes
  /// stored, a new array of three is made, both are copied, and the new one goes at index 2. Many
  /// attributes therefore cost a copy each time.
  /// </summary>
  internal void AddAttribute(ICustomAttribute attribute) {
   ICustomAttribute[] temp_attributes;
   if (this.attributes == null) {
    this.attributes = new ICustomAttribute[1];
    this.attributes[0] = attribute;
   } else {
    temp_attributes = this.attributes;
    this.attributes = new ICustomAttribute[checked(temp_attributes.Length + 1)];
    temp_attributes.CopyTo(this.attributes, 0);
    this.attributes[temp_attributes.Length] = attribute;
   }
  }
  internal void SetDeclaringType(ITypeDeclaration value) {
   this.declaringType = value;
  }
  internal void AddNestedType(ITypeDeclaration value) {
   if (this.nestedTypes == null) {
    this.nestedTypes = new TypeDeclarationCollection();
   }
   this.nestedTypes.Add(value);
  }
  /// <summary>
  /// Setting parameters changes what Name, GenericArguments and ToString return, because all three
  /// check this array.
  /// </summary>
  internal void SetGenericParameters(IGenericParameter[] value) {
   this.genericParameters = value;
  }
  internal void AddInterface(ITypeReference value) {
   if (this.interfaces == null) {
    this.interfaces = new TypeReferenceCollection();
   }
   this.interfaces.Add(value);
  }
  /// <summary>
  /// Same-instance comparison short-circuits. Otherwise any IType is compared structurally through
  /// AssemblyUtilities.TypeEquals, and a non-type or null gives false.
  /// </summary>
  public override Boolean Equals(Object obj) {
   IType type;
   if (this == obj) {
    return true;
   }
   type = obj as IType;
   if (type != null) {
    return AssemblyUtilities.TypeEquals(this, type);
   } else {
    return false;
   }
  }
  /// <summary>
  /// Hashes the arity-stripped Name, so distinct types that share a simple name fall into the same
  /// bucket.
  /// </summary>
  public override Int32 GetHashCode() {
   return this.Name.GetHashCode();
  }
  /// <summary>
  /// Appends the argument list in angle brackets, joining each argument's own ToString text with ",
  /// ". With no generic parameters, the plain Name is returned.
  /// </summary>
  public override String ToString() {
   ITypeCollection generic_arguments;
   StringWriter string_writer;
   Int32 num;
   generic_arguments = this.GenericArguments;
   if (((ICollection)generic_arguments).Count > 0) {
    string_writer = new StringWriter(CultureInfo.InvariantCulture);
    num = 0;
    while (num < ((ICollection)generic_arguments).Count) {
     if (num != 0) {
      string_writer.Write(", ");
     }
     string_writer.Write(((Object)generic_arguments[num]).ToString());
     num = checked(num + 1);
    }
    return String.Concat(this.Name, "<", string_writer.ToString(), ">");
   }
   return this.Name;
  }
  /// <summary>
  /// Returns -1 for null or any object that is not an ITypeReference, so such objects sort after
  /// this type.
  /// </summary>
  public Int32 CompareTo(Object obj) {
   ITypeReference type_reference;
   if (this == obj) {
    return 0;
   }
   type_reference = obj as ITypeReference;
   if (type_reference != null) {
    return AssemblyUtilities.CompareTypes(this, type_reference);
   } else {
    return -1;
   }
  }
  /// <summary>
  /// Read-only view over a field array: indexed read, Count, enumeration and CopyTo pass through to
  /// the array, and every mutating or search member throws.
  /// </summary>
  internal sealed class FieldCollection : IFieldDeclarationCollection, ICollection, IEnumerable {
   private IFieldDeclaration[] items;
   public FieldCollection (IFieldDeclaration[] items) {
    this.items = items;
   }
   public IEnumerator GetEnumerator() {
    return this.items.GetEnumerator();
   }
   public void Clear() {
    throw new NotSupportedException();
   }
   public void Add(IFieldDeclaration value) {
    throw new NotSupportedException();
   }
   public void AddRange(ICollection value) {
    throw new NotSupportedException();
   }
   public void Insert(Int32 index, IFieldDeclaration value) {
    throw new NotSupportedException();
   }
   public void Remove(IFieldDeclaration value) {
    throw new NotSupportedException();
   }
   public void RemoveAt(Int32 index) {
    throw new NotSupportedException();
   }
   public Boolean Contains(IFieldDeclaration value) {
    throw new NotSupportedException();
   }
   public Int32 IndexOf(IFieldDeclaration value) {
    throw new NotSupportedException();
   }
   public IFieldDeclaration this[Int32 index] {
    get {
     return this.items[index];
    }
    set {
     throw new NotSupportedException();
    }
   }
   public Int32 Count {
    get {
     return this.items.Length;
    }
   }
   public void CopyTo(Array array, Int32 index) {
    this.items.CopyTo(array, index);
   }
   public Boolean IsSynchronized {
    get {
     return this.items.IsSynchronized;
    }
   }
   public Object SyncRoot {
    get {
     return this.items.SyncRoot;
    }
   }
  }
  /// <summary>
  /// Unlike the other three views, this one supports Contains and IndexOf through Array.IndexOf,
  /// which compares with each element's Equals.
  /// </summary>
  internal sealed class MethodCollection : IMethodDeclarationCollection, ICollection, IEnumerable {
   private IMethodDeclaration[] items;
   public MethodCollection (IMethodDeclaration[] items) {
    this.items = items;
   }
   public IEnumerator GetEnumerator() {
    return this.items.GetEnumerator();
   }
   public void Clear() {
    throw new NotSupportedException();
   }
   public void Add(IMethodDeclaration value) {
    throw new NotSupportedException();
   }
   public void AddRange(ICollection value) {
    throw new NotSupportedException();
   }
   public void Remove(IMethodDeclaration value) {
    throw new NotSupportedException();
   }
   public void Insert(Int32 index, IMethodDeclaration value) {
    throw new NotSupportedException();
   }
   public void RemoveAt(Int32 index) {
    throw new NotSupportedException();
   }
   public Boolean Contains(IMethodDeclaration value) {
    // Searches the whole array from index 0 and reports false when Array.IndexOf returns -1.
    return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
   }
   public Int32 IndexOf(IMethodDeclaration value) {
    return Array.IndexOf(this.items, value, 0, this.items.Length);
   }
   public IMethodDeclaration this[Int32 index] {
    get {
     return this.items[index];
    }
    set {
     throw new NotSupportedException();
    }
   }
   public Int32 Count {
    get {
     return this.items.Length;
    }
   }
   public void CopyTo(Array array, Int32 index) {
    this.items.CopyTo(array, index);
   }
   public Boolean IsSynchronized {
    get {
     return this.items.IsSynchronized;
    }
   }
   public Object SyncRoot {
    get {
     return this.items.SyncRoot;
    }
   }
  }
  /// <summary>
  /// Read-only property view with the same pass-through members as the field view; Contains and
  /// IndexOf throw.
  /// </summary>
  internal sealed class PropertyCollection : IPropertyDeclarationCollection, ICollection, IEnumerable {
   private IPropertyDeclaration[] items;
   public PropertyCollection (IPropertyDeclaration[] items) {
    this.items = items;
   }
   public IEnumerator GetEnumerator() {
    return this.items.GetEnumerator();
   }
   public void Clear() {
    throw new NotSupportedException();
   }
   public void Add(IPropertyDeclaration value) {
    throw new NotSupportedException();
   }
   public void AddRange(ICollection value) {
    throw new NotSupportedException();
   }
   public void Remove(IPropertyDeclaration value) {
    throw new NotSupportedException();
   }
   public void Insert(Int32 index, IPropertyDeclaration value) {
    throw new NotSupportedException();
   }
   public void RemoveAt(Int32 index) {
    throw new NotSupportedException();
   }
   public Boolean Contains(IPropertyDeclaration value) {
    throw new NotSupportedException();
   }
   public Int32 IndexOf(IPropertyDeclaration value) {
    throw new NotSupportedException();
   }
   public IPropertyDeclaration this[Int32 index] {
    get {
     return this.items[index];
    }
    set {
     throw new NotSupportedException();
    }
   }
   public Int32 Count {
    get {
     return this.items.Length;
    }
   }
   public void CopyTo(Array array, Int32 index) {
    this.items.CopyTo(array, index);
   }
   public Boolean IsSynchronized {
    get {
     return this.items.IsSynchronized;
    }
   }
   public Object SyncRoot {
    get {
     return this.items.SyncRoot;
    }
   }
  }
  /// <summary>
  /// Read-only event view with the same pass-through members as the field view; Contains and
  /// IndexOf throw.
  /// </summary>
  internal sealed class EventCollection : IEventDeclarationCollection, ICollection, IEnumerable {
   private IEventDeclaration[] items;
   public EventCollection (IEventDeclaration[] items) {
    this.items = items;
   }
   public IEnumerator GetEnumerator() {
    return this.items.GetEnumerator();
   }
   public void Clear() {
    throw new NotSupportedException();
   }
   public void Add(IEventDeclaration value) {
    throw new NotSupportedException();
   }
   public void AddRange(ICollection value) {
    throw new NotSupportedException();
   }
   public void Remove(IEventDeclaration value) {
    throw new NotSupportedException();
   }
   public void Insert(Int32 index, IEventDeclaration value) {
    throw new NotSupportedException();
   }
   public void RemoveAt(Int32 index) {
    throw new NotSupportedException();
   }
   public Boolean Contains(IEventDeclaration value) {
    throw new NotSupportedException();
   }
   public Int32 IndexOf(IEventDeclaration value) {
    throw new NotSupportedException();
   }
   public IEventDeclaration this[Int32 index] {
    get {
     return this.items[index];
    }
    set {
     throw new NotSupportedException();
    }
   }
   public Int32 Count {
    get {
     return this.items.Length;
    }
   }
   /// <summary>
   /// Copies the backing array into the target starting at the given index, so the usual
   /// Array.CopyTo range and type checks apply.
   /// </summary>
   public void CopyTo(Array array, Int32 index) {
    this.items.CopyTo(array, index);
   }
   public Boolean IsSynchronized {
    get {
     return this.items.IsSynchronized;
    }
   }
   public Object SyncRoot {
    get {
     return this.items.SyncRoot;
    }
   }
  }
 }
}
