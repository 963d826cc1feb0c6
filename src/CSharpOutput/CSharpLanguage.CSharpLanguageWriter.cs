/*
 * Writes the C# source form of one method, property or event declaration through the shared
 * formatter, as three public entry points of a nested writer class declared partial. Each entry
 * point saves currentDeclaringType, points it at the member's declaring type while writing, and
 * puts the old value back at the end, so helpers called in between can see which type the member
 * belongs to. In all three, whether attributes are shown depends on one configuration entry
 * compared with a fixed string. Accessor and method bodies go to WriteMethodBody inside scopes
 * opened on constituentOffsets. The small private predicates at the end decide which signature
 * form a method gets and how an explicit interface implementation is detected.
 */
using System;
using System.Collections;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CSharpOutput
{
    internal sealed partial class CSharpLanguage : ILanguage
    {
        #region Nested type: CSharpLanguageWriter

        private sealed partial class CSharpLanguageWriter : ILanguageWriter
        {
            #region ILanguageWriter Members

            /// <summary>
            /// Writes one method declaration in this order: documentation, return-value attributes,
            /// then method attributes. After that comes either the full signature (visibility,
            /// modifiers, name, generic parameters, parameter list, constraints and any constructor
            /// initializer) followed by the body, or the short form chosen through dkv. A null
            /// method throws before any state changes, because currentDeclaringType is only read,
            /// not assigned, ahead of the check.
            /// </summary>
            public void WriteMethodDeclaration(IMethodDeclaration method)
            {
                IType old_typeDeclaring = currentDeclaringType;
                if (method == null)
                    throw new ArgumentNullException(Resources2.StringTable.adu(21607));

                currentDeclaringType = method.DeclaringType;

                // The object returned by StartMethod is disposed when this block ends. Everything
                // from the documentation through the body is therefore written while it is active,
                // and dkf runs after it has been disposed.
                using (constituentOffsets.StartMethod(method))
                {
                    writeHeaders = true;

                    // Attributes are written only when the configuration entry equals one fixed
                    // string exactly. Any other value hides every attribute this method would
                    // write, including return-value attributes.
                    bool showCustomAttributes = configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733);
                    bool checkExtension = true;

                    WriteDocumentation(method, formatter);

                    // Return-value attributes come first, each group on its own line. They are
                    // written with the same extra string argument that the property and event
                    // writers pass for return types.
                    if (showCustomAttributes && method.ReturnType.Attributes.Count != 0)
                    {
                        WriteAttributes(method.ReturnType, formatter, Resources2.StringTable.adu(31035));
                        formatter.WriteLine();
                    }

                    // isExtensionMethod is decided from the method's attributes by namespace and
                    // type name, independently of showCustomAttributes. The keyword in front of
                    // the first parameter is therefore written even when attributes are hidden.
                    bool isExtensionMethod = checkExtension && FindCustomAttribute(method, Resources2.StringTable.adu(25276), Resources2.StringTable.adu(30825)) != null;

                    if (showCustomAttributes && method.Attributes.Count != 0)
                    {
                        // The attributes are copied into a new list so that entries can be dropped
                        // without changing method.Attributes itself.
                        ArrayList attributes = new ArrayList();
                        attributes.AddRange(method.Attributes);

                        if (checkExtension)
                        {
                            for (int index = 0; index < attributes.Count; index++)
                            {
                                ICustomAttribute attribute = method.Attributes[index];
                                if (checkExtension && IsTypeNamed(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(25276), Resources2.StringTable.adu(30825)))
                                    attributes.RemoveAt(index);
                            }
                        }

                        // When nothing is left after filtering, no empty pair of delimiters is
                        // written. For example, a method whose single attribute matches the
                        // namespace and name pair ends with an empty copy and no attribute line.
                        if (attributes.Count > 0)
                        {
                            formatter.Write(Resources2.StringTable.adu(21303));

                            // All remaining attributes share one pair of delimiters, with a
                            // separator before each attribute after the first. Three attributes
                            // therefore produce two separators.
                            for (int index = 0; index < attributes.Count; index++)
                            {
                                if (index != 0)
                                    formatter.Write(Resources2.StringTable.adu(25498));

                                ICustomAttribute attribute = (ICustomAttribute)attributes[index];
                                WriteAttribute(attribute, formatter);
                            }

                            formatter.Write(Resources2.StringTable.adu(13301));
                            formatter.WriteLine();
                        }
                    }

                    // body is null when the method has no body or when its body is not a block
                    // statement. dkv either returns this same value or null.
                    IBlockStatement body = method.Body as IBlockStatement;
                    IBlockStatement replacementBody = dkv(body, method);

                    // A null replacement selects the full signature path. A non-null replacement
                    // selects the short form in the else branch, which writes no visibility,
                    // modifiers, return type or parameters.
                    if (replacementBody == null)
                    {
                        WriteMethodVisibility(method, formatter);
                        WriteMethodModifiers(method, formatter);

                        // Two kinds of method get one extra keyword after the modifiers: those
                        // carrying the native-import attribute, and those with no body that are
                        // not abstract. Methods declared on an interface or delegate are exempt,
                        // because dlc reports that their bodiless methods are normal.
                        if (dky(method) || dkz(method))
                        {
                            if (!dlc(method.DeclaringType))
                            {
                                formatter.WriteKeyword(Resources2.StringTable.adu(30367));
                                formatter.Write(Resources2.StringTable.adu(186));
                            }
                        }

                        if (dla(method))
                        {
                            formatter.WriteKeyword(Resources2.StringTable.adu(30421));
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        string name = method.Name;
                        // Constructors are written under their declaring type's name rather than
                        // their metadata name, and no return type is written in front of them.
                        if (IsConstructorName(method))
                        {
                            ITypeReference declaringType = method.DeclaringType as ITypeReference;
                            WriteDeclaration(declaringType.Name, method, formatter);
                        }
                        else if (method.SpecialName && dev.Contains(name))
                        {
                            name = (string)dev[name];

                            if (name == Resources2.StringTable.adu(30530) || name == Resources2.StringTable.adu(30543))
                            {
                                formatter.WriteDeclaration(name, method);
                                formatter.Write(Resources2.StringTable.adu(186));
                                formatter.WriteDeclaration(Resources2.StringTable.adu(28801));
                                formatter.Write(Resources2.StringTable.adu(186));
                                WriteType(method.ReturnType.Type, formatter);
                            }
                            else
                            {
                                WriteType(method.ReturnType.Type, formatter);
                                formatter.Write(Resources2.StringTable.adu(186));
                                formatter.WriteDeclaration(Resources2.StringTable.adu(28801));
                                formatter.Write(Resources2.StringTable.adu(186));
                                formatter.WriteDeclaration(name, method);
                            }
                        }
                        else
                        {
                            // Ordinary methods are written as the return type, a separator, and
                            // the name, possibly preceded by an explicit interface prefix.
                            WriteType(method.ReturnType.Type, formatter);
                            formatter.Write(Resources2.StringTable.adu(186));

                            if (IsExplicitInterfaceImplementation(method))
                            {
                                // An explicit implementation's metadata name carries the interface
                                // name before the last dot; only the part after it is kept and the
                                // interface type from the first override is written in front. For
                                // example, "IFoo.Bar" becomes "Bar". This assumes Overrides is not
                                // empty when IsExplicitInterfaceImplementation is true.
                                int dotIndex = name.LastIndexOf('.');
                                if (dotIndex != -1)
                                {
                                    name = name.Substring(dotIndex + 1);
                                    WriteType(method.Overrides[0].DeclaringType, formatter);
                                    formatter.Write(Resources2.StringTable.adu(22080));
                                }
                            }

                            WriteDeclaration(name, method, formatter);
                        }

                        // Generic parameters follow the name directly, while their constraints are
                        // written only after the parameter list closes. Both calls receive the
                        // same GenericArguments collection.
                        WriteGenericParameters(method.GenericArguments, formatter);

                        formatter.Write(Resources2.StringTable.adu(21201));

                        // An extension method gets a keyword in front of its first parameter. A
                        // method with zero parameters gets none, even when it carries the marker.
                        if (isExtensionMethod && method.Parameters.Count > 0)
                        {
                            formatter.WriteKeyword(Resources2.StringTable.adu(30277));
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        WriteParameters(method.Parameters, formatter, configuration);

                        // The variable-argument calling convention adds a trailing keyword inside
                        // the parameter list. A separator is written before it only when other
                        // parameters exist, so with no parameters the keyword stands alone.
                        if (method.CallingConvention == MethodCallingConvention.VariableArguments)
                        {
                            if (method.Parameters.Count > 0)
                                formatter.Write(Resources2.StringTable.adu(25498));

                            formatter.WriteKeyword(Resources2.StringTable.adu(29354));
                        }

                        formatter.Write(Resources2.StringTable.adu(3103));

                        WriteGenericConstraints(method.GenericArguments, formatter);

                        // A constructor gets an initializer clause only when it has an initializer
                        // whose Method is a method reference. A call on a base reference with no
                        // arguments is left out. A base call with arguments, or a call on any
                        // other target, is written after a separator string.
                        IConstructorDeclaration constructor = method as IConstructorDeclaration;
                        if (constructor != null && constructor.Initializer != null)
                        {
                            IMethodReferenceExpression initializerReference = constructor.Initializer.Method as IMethodReferenceExpression;
                            if (initializerReference != null)
                            {
                                IBaseReferenceExpression baseReference = initializerReference.Target as IBaseReferenceExpression;
                                if (baseReference == null || constructor.Initializer.Arguments.Count != 0)
                                {
                                    formatter.Write(Resources2.StringTable.adu(25493));

                                    // The keyword starts as a default string. It is replaced by
                                    // one string for an IBaseReferenceExpression target and by
                                    // another for an IThisReferenceExpression target, and any
                                    // other target keeps the default.
                                    string keyword = Resources2.StringTable.adu(11352);
                                    if (initializerReference.Target is IBaseReferenceExpression)
                                        keyword = Resources2.StringTable.adu(30223);
                                    if (initializerReference.Target is IThisReferenceExpression)
                                        keyword = Resources2.StringTable.adu(30277);

                                    // The keyword is written as a reference to the called
                                    // constructor, using the signature from GetMethodSignature,
                                    // and is followed by the argument list in delimiters.
                                    formatter.WriteReference(keyword, GetMethodSignature(initializerReference.Method), initializerReference.Method);
                                    formatter.Write(Resources2.StringTable.adu(21201));
                                    WriteExpressionList(constructor.Initializer.Arguments, formatter);
                                    formatter.Write(Resources2.StringTable.adu(3103));
                                }
                            }
                        }

                        // The original body is passed, not the replacement. On this path the
                        // replacement is null.
                        WriteMethodBody(body, method);
                    }
                    else
                    {
                        // The short form is a fixed prefix, the declaring type's name, an empty
                        // pair of delimiters, and then the replacement body, with no visibility,
                        // return type or parameters.
                        ITypeReference declaringType = (ITypeReference)method.DeclaringType;
                        formatter.Write(Resources2.StringTable.adu(30626));
                        WriteDeclaration(declaringType.Name, method, formatter);
                        formatter.Write(Resources2.StringTable.adu(21201));
                        formatter.Write(Resources2.StringTable.adu(3103));
                        WriteMethodBody(replacementBody, method);
                    }
                }

                dkf(method.DeclaringType as ITypeReference, formatter);
                // The saved value is put back so that the caller keeps the declaring type it had
                // before this declaration was written.
                currentDeclaringType = old_typeDeclaring;
            }

            /// <summary>
            /// Writes a property as one declaration with its getter and setter inside. It takes a
            /// one-line layout when neither accessor has a block body, and an indented block when
            /// either one does. Modifiers, visibility and attributes are written per accessor only
            /// where they differ from, or add to, what the property line already shows.
            /// </summary>
            public void WritePropertyDeclaration(IPropertyDeclaration property)
            {
                IType old_typeDeclaring = currentDeclaringType;
                if (property == null)
                    throw new ArgumentNullException(Resources2.StringTable.adu(21607));

                currentDeclaringType = property.DeclaringType;
                bool showCustomAttributes = configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733);

                WriteDocumentation(property, formatter);

                if (showCustomAttributes && property.Attributes.Count != 0)
                {
                    WriteAttributes(property, formatter);
                    formatter.WriteLine();
                }

                // Each accessor is resolved from its reference. A missing accessor stays null, and
                // every later step checks for that.
                IMethodDeclaration getMethod = null;
                if (property.GetMethod != null)
                    getMethod = property.GetMethod.Resolve();

                IMethodDeclaration setMethod = null;
                if (property.SetMethod != null)
                    setMethod = property.SetMethod.Resolve();

                // The property line's visibility is taken from the getter, or from the setter when
                // its Visibility value compares higher, or from the setter alone when there is no
                // getter. Each accessor whose own visibility differs from the chosen one writes it
                // again before its keyword. For example, if the setter's value is higher, the
                // property shows the setter's visibility and the getter writes its own.
                MethodVisibility visibility = MethodVisibility.Public;
                IMethodDeclaration visibilityMethod = null;
                if (getMethod != null)
                {
                    visibility = getMethod.Visibility;
                    visibilityMethod = getMethod;

                    if (setMethod != null && visibility < setMethod.Visibility)
                    {
                        visibility = setMethod.Visibility;
                        visibilityMethod = setMethod;
                    }
                }
                else if (setMethod != null)
                {
                    visibility = setMethod.Visibility;
                    visibilityMethod = setMethod;
                }

                // Five flags are compared between the accessors. If any of them differs, the
                // property line gets no modifiers and each accessor writes its own. With only one
                // accessor the flag stays true, so that accessor's modifiers go on the property
                // line.
                bool sameModifiers = true;
                if (getMethod != null && setMethod != null)
                {
                    sameModifiers &= getMethod.Static == setMethod.Static;
                    sameModifiers &= getMethod.Final == setMethod.Final;
                    sameModifiers &= getMethod.Virtual == setMethod.Virtual;
                    sameModifiers &= getMethod.Abstract == setMethod.Abstract;
                    sameModifiers &= getMethod.NewSlot == setMethod.NewSlot;
                }

                WriteMethodVisibility(visibilityMethod, formatter);

                if (sameModifiers)
                {
                    if (getMethod != null)
                        WriteMethodModifiers(getMethod, formatter);
                    else if (setMethod != null)
                        WriteMethodModifiers(setMethod, formatter);
                }

                // The getter is checked first, and the setter's override is used only when the
                // getter is missing or is not an explicit implementation. The as cast yields null
                // for a declaring type that is not an ITypeReference, which leaves the plain name.
                ITypeReference explicitInterface = null;
                if (getMethod != null && IsExplicitInterfaceImplementation(getMethod))
                    explicitInterface = getMethod.Overrides[0].DeclaringType as ITypeReference;
                else if (setMethod != null && IsExplicitInterfaceImplementation(setMethod))
                    explicitInterface = setMethod.Overrides[0].DeclaringType as ITypeReference;

                WriteType(property.PropertyType, formatter);
                formatter.Write(Resources2.StringTable.adu(186));

                string name = property.Name;
                if (explicitInterface != null)
                {
                    // The same trimming as for methods applies here. For example, "IList.Item" is
                    // written as the interface type, a separator, and then "Item".
                    int dotIndex = name.LastIndexOf('.');
                    if (dotIndex != -1)
                    {
                        name = name.Substring(dotIndex + 1);
                        WriteType(explicitInterface, formatter);
                        formatter.Write(Resources2.StringTable.adu(22080));
                    }
                }

                // A property with parameters is written in indexer form: a fixed declaration word
                // followed by its parameters in delimiters. In that case the name computed above
                // is not written, although any explicit interface prefix still is.
                IParameterDeclarationCollection parameters = property.Parameters;
                if (parameters.Count > 0)
                {
                    formatter.WriteDeclaration(Resources2.StringTable.adu(30277), property);
                    formatter.Write(Resources2.StringTable.adu(21303));
                    WriteParameters(parameters, formatter, configuration);
                    formatter.Write(Resources2.StringTable.adu(13301));
                }
                else
                    WriteDeclaration(name, property, formatter);

                if (property.Initializer != null)
                {
                    formatter.Write(Resources2.StringTable.adu(21244));
                    WriteExpression(property.Initializer, formatter);
                }

                // Because && binds tighter than ||, this is true when the getter has a block body
                // or when the setter has one. A bodiless getter paired with a block-bodied setter
                // still takes the multi-line form.
                bool hasBody = getMethod != null && getMethod.Body is IBlockStatement || setMethod != null && setMethod.Body as IBlockStatement != null;

                // The block form puts the opening delimiter on its own line and indents the
                // accessors. The one-line form keeps the opener on the property line after a
                // separator.
                if (hasBody)
                {
                    formatter.WriteLine();
                    formatter.Write(Resources2.StringTable.adu(300));
                    formatter.WriteLine();
                    formatter.WriteIndent();
                }
                else
                {
                    formatter.Write(Resources2.StringTable.adu(186));
                    formatter.Write(Resources2.StringTable.adu(300));
                }

                // In the one-line form each accessor is preceded by a separator. In the block
                // form, the separators written after its attributes become line breaks instead.
                if (getMethod != null)
                {
                    if (!hasBody)
                        formatter.Write(Resources2.StringTable.adu(186));

                    if (!sameModifiers)
                        WriteMethodModifiers(getMethod, formatter);

                    if (showCustomAttributes && getMethod.ReturnType.Attributes.Count != 0)
                    {
                        WriteAttributes(getMethod.ReturnType, formatter, Resources2.StringTable.adu(31035));
                        if (hasBody)
                            formatter.WriteLine();
                        else
                            formatter.Write(Resources2.StringTable.adu(186));
                    }

                    if (showCustomAttributes && getMethod.Attributes.Count != 0)
                    {
                        WriteAttributes(getMethod, formatter);
                        if (hasBody)
                            formatter.WriteLine();
                        else
                            formatter.Write(Resources2.StringTable.adu(186));
                    }

                    if (visibility != getMethod.Visibility)
                        WriteMethodVisibility(getMethod, formatter);

                    formatter.WriteKeyword(Resources2.StringTable.adu(31048));
                    using (constituentOffsets.StartProperty(getMethod))
                        WriteMethodBody(getMethod.Body as IBlockStatement, getMethod);
                }

                if (setMethod != null)
                {
                    // While the setter is written, currentParameter points at the setter's last
                    // parameter, and it is restored afterwards. For an indexer setter with
                    // parameters (index, value), Count is 2, so index 1 selects the value
                    // parameter.
                    IParameterDeclaration previousParameter = currentParameter;
                    currentParameter = setMethod.Parameters[setMethod.Parameters.Count - 1];

                    if (!hasBody)
                        formatter.Write(Resources2.StringTable.adu(186));

                    if (!sameModifiers)
                        WriteMethodModifiers(setMethod, formatter);

                    if (showCustomAttributes && setMethod.ReturnType.Attributes.Count != 0)
                    {
                        WriteAttributes(setMethod.ReturnType, formatter, Resources2.StringTable.adu(31035));
                        if (hasBody)
                            formatter.WriteLine();
                        else
                            formatter.Write(Resources2.StringTable.adu(186));
                    }

                    // The value parameter's attributes are written with their own target string.
                    // They come after the return-value attributes and before the setter's method
                    // attributes.
                    if (showCustomAttributes && currentParameter.Attributes.Count != 0)
                    {
                        WriteAttributes(currentParameter, formatter, Resources2.StringTable.adu(31053));
                        if (hasBody)
                            formatter.WriteLine();
                        else
                            formatter.Write(Resources2.StringTable.adu(186));
                    }

                    if (showCustomAttributes && setMethod.Attributes.Count != 0)
                    {
                        WriteAttributes(setMethod, formatter);
                        if (hasBody)
                            formatter.WriteLine();
                        else
                            formatter.Write(Resources2.StringTable.adu(186));
                    }

                    if (visibility != setMethod.Visibility)
                        WriteMethodVisibility(setMethod, formatter);

                    formatter.WriteKeyword(Resources2.StringTable.adu(31062));
                    using (constituentOffsets.StartProperty(setMethod))
                        WriteMethodBody(setMethod.Body as IBlockStatement, setMethod);

                    currentParameter = previousParameter;
                }

                // Both layouts end with the same closing string. The block form first outdents so
                // that the closer lines up with the property.
                if (hasBody)
                {
                    formatter.WriteOutdent();
                    formatter.Write(Resources2.StringTable.adu(1313));
                }
                else
                {
                    formatter.Write(Resources2.StringTable.adu(186));
                    formatter.Write(Resources2.StringTable.adu(1313));
                }

                dkf(property.DeclaringType as ITypeReference, formatter);
                currentDeclaringType = old_typeDeclaring;
            }

            /// <summary>
            /// Writes an event declaration. It writes the event's attributes and those of its
            /// backing field, visibility unless the event sits on an interface or is an explicit
            /// implementation, and a keyword when the event is static. Then come the event's
            /// keyword, its type and its name, followed either by an accessor block or by a single
            /// terminator.
            /// </summary>
            public void WriteEventDeclaration(IEventDeclaration eventDeclaration)
            {
                IType old_typeDeclaring = currentDeclaringType;
                if (eventDeclaration == null)
                    throw new ArgumentNullException(Resources2.StringTable.adu(21607));

                currentDeclaringType = eventDeclaration.DeclaringType;
                bool showCustomAttributes = configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733);

                WriteDocumentation(eventDeclaration, formatter);

                if (showCustomAttributes && eventDeclaration.Attributes.Count != 0)
                {
                    WriteAttributes(eventDeclaration, formatter);
                    formatter.WriteLine();
                }

                // Backing-field attributes are written with their own target string, and only when
                // the field reference resolves to a declaration.
                IFieldReference backingField = FindEventBackingField(eventDeclaration);
                if (backingField != null)
                {
                    IFieldDeclaration backingFieldDeclaration = backingField.Resolve();
                    if (backingFieldDeclaration != null)
                    {
                        if (showCustomAttributes && backingFieldDeclaration.Attributes.Count != 0)
                        {
                            WriteAttributes(backingFieldDeclaration, formatter, Resources2.StringTable.adu(31067));
                            formatter.WriteLine();
                        }
                    }
                }

                IMethodDeclaration addMethod = null;
                if (eventDeclaration.AddMethod != null)
                    addMethod = eventDeclaration.AddMethod.Resolve();

                IMethodDeclaration removeMethod = null;
                if (eventDeclaration.RemoveMethod != null)
                    removeMethod = eventDeclaration.RemoveMethod.Resolve();

                IMethodDeclaration invokeMethod = null;
                if (eventDeclaration.InvokeMethod != null)
                    invokeMethod = eventDeclaration.InvokeMethod.Resolve();

                // Explicit implementation is detected from the add, remove and invoke accessors in
                // that order. The first accessor that qualifies supplies the interface type.
                ITypeReference explicitInterface = null;
                if (addMethod != null && IsExplicitInterfaceImplementation(addMethod))
                    explicitInterface = addMethod.Overrides[0].DeclaringType as ITypeReference;
                else if (removeMethod != null && IsExplicitInterfaceImplementation(removeMethod))
                    explicitInterface = removeMethod.Overrides[0].DeclaringType as ITypeReference;
                else if (invokeMethod != null && IsExplicitInterfaceImplementation(invokeMethod))
                    explicitInterface = invokeMethod.Overrides[0].DeclaringType as ITypeReference;

                ITypeDeclaration declaringType = (eventDeclaration.DeclaringType as ITypeReference).Resolve();

                if (!declaringType.Interface && explicitInterface == null)
                {
                    // Visibility comes from MemberNameFormatter for the event itself, not from its
                    // accessors. Each listed value maps to a keyword, PrivateScope is written as a
                    // comment, and any other value throws NotSupportedException. One separator
                    // follows whichever was written.
                    MethodVisibility visibility = Configuration2.MemberNameFormatter.GetVisibility(eventDeclaration);
                    switch (visibility)
                    {
                        case MethodVisibility.Public:
                            formatter.WriteKeyword(Resources2.StringTable.adu(28185));
                            break;
                        case MethodVisibility.Private:
                            formatter.WriteKeyword(Resources2.StringTable.adu(28194));
                            break;
                        case MethodVisibility.PrivateScope:
                            formatter.WriteComment(Resources2.StringTable.adu(30985));
                            break;
                        case MethodVisibility.Family:
                            formatter.WriteKeyword(Resources2.StringTable.adu(28638));
                            break;
                        case MethodVisibility.Assembly:
                            formatter.WriteKeyword(Resources2.StringTable.adu(30556));
                            break;
                        case MethodVisibility.FamilyOrAssembly:
                            formatter.WriteKeyword(Resources2.StringTable.adu(30850));
                            break;
                        case MethodVisibility.FamilyAndAssembly:
                            formatter.WriteKeyword(Resources2.StringTable.adu(30875));
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                    formatter.Write(Resources2.StringTable.adu(186));
                }

                if (Configuration2.MemberNameFormatter.IsStatic(eventDeclaration))
                {
                    formatter.WriteKeyword(Resources2.StringTable.adu(31076));
                    formatter.Write(Resources2.StringTable.adu(186));
                }

                formatter.WriteKeyword(Resources2.StringTable.adu(28946));
                formatter.Write(Resources2.StringTable.adu(186));
                WriteType(eventDeclaration.EventType, formatter);
                formatter.Write(Resources2.StringTable.adu(186));

                string name = eventDeclaration.Name;

                if (explicitInterface != null)
                {
                    int dotIndex = name.LastIndexOf('.');
                    if (dotIndex != -1)
                    {
                        name = name.Substring(dotIndex + 1);
                        WriteType(explicitInterface, formatter);
                        formatter.Write(Resources2.StringTable.adu(22080));
                    }
                }

                WriteDeclaration(name, eventDeclaration, formatter);

                // As with properties, && binds tighter than ||, so any single accessor with a
                // block body makes this true.
                bool hasBody = addMethod != null && addMethod.Body is IBlockStatement || removeMethod != null && removeMethod.Body as IBlockStatement != null || invokeMethod != null && invokeMethod.Body as IBlockStatement != null;

                // The accessor block is written only when some accessor has a block body and no
                // backing field was found. An event with a backing field is written in the short
                // form even if its accessors have bodies.
                if (hasBody && backingField == null)
                {
                    formatter.WriteLine();
                    formatter.Write(Resources2.StringTable.adu(300));
                    formatter.WriteLine();
                    formatter.WriteIndent();

                    // Accessors are written in a fixed order: add, remove, invoke. Their
                    // attributes stay on the same line, followed by a separator, unlike the
                    // property block form, which breaks the line after attributes.
                    if (addMethod != null)
                    {
                        if (showCustomAttributes && addMethod.ReturnType.Attributes.Count != 0)
                        {
                            WriteAttributes(addMethod.ReturnType, formatter, Resources2.StringTable.adu(31035));
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        if (showCustomAttributes && addMethod.Attributes.Count != 0)
                        {
                            WriteAttributes(addMethod, formatter);
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        formatter.WriteKeyword(Resources2.StringTable.adu(31089));
                        using (constituentOffsets.StartEvent(addMethod))
                            WriteMethodBody(addMethod.Body as IBlockStatement, addMethod);
                    }

                    if (removeMethod != null)
                    {
                        if (showCustomAttributes && removeMethod.ReturnType.Attributes.Count != 0)
                        {
                            WriteAttributes(removeMethod.ReturnType, formatter, Resources2.StringTable.adu(31035));
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        if (showCustomAttributes && removeMethod.Attributes.Count != 0)
                        {
                            WriteAttributes(removeMethod, formatter);
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        formatter.WriteKeyword(Resources2.StringTable.adu(31094));
                        using (constituentOffsets.StartEvent(removeMethod))
                            WriteMethodBody(removeMethod.Body as IBlockStatement, removeMethod);
                    }

                    if (invokeMethod != null)
                    {
                        if (showCustomAttributes && invokeMethod.ReturnType.Attributes.Count != 0)
                        {
                            WriteAttributes(invokeMethod.ReturnType, formatter, Resources2.StringTable.adu(31035));
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        if (showCustomAttributes && invokeMethod.Attributes.Count != 0)
                        {
                            WriteAttributes(invokeMethod, formatter);
                            formatter.Write(Resources2.StringTable.adu(186));
                        }

                        formatter.WriteKeyword(Resources2.StringTable.adu(30013));
                        using (constituentOffsets.StartEvent(invokeMethod))
                            WriteMethodBody(invokeMethod.Body as IBlockStatement, invokeMethod);
                    }

                    formatter.WriteOutdent();
                    formatter.Write(Resources2.StringTable.adu(1313));
                }
                else
                {
                    // The short form ends the declaration with one terminator string instead of an
                    // accessor block.
                    formatter.Write(Resources2.StringTable.adu(28237));
                }

                dkf(eventDeclaration.DeclaringType as ITypeReference, formatter);
                currentDeclaringType = old_typeDeclaring;
            }

            /// <summary>
            /// A static constructor is written in its own short form, with its body.
            /// </summary>
            private IBlockStatement dkv(IBlockStatement body, IMethodDeclaration method)
            {
                // The result is non-null only when the method is static and its name equals one
                // fixed string. The same body object is returned, so a matching method whose body
                // is not a block statement still yields null and gets the full signature.
                return (method.Static && method.Name == Resources2.StringTable.adu(21538)) ? body : null;
            }

            /// <summary>
            /// A method imported from a native library.
            /// </summary>
            private bool dky(IMethodDeclaration method)
            {
                // The attribute is matched by namespace and type name through FindCustomAttribute,
                // so any attribute with that exact pair counts.
                return FindCustomAttribute(method, "System.Runtime.InteropServices", "DllImportAttribute") != null;
            }

            /// <summary>
            /// A method with no code of its own that is not abstract is implemented outside.
            /// </summary>
            private bool dkz(IMethodDeclaration method)
            {
                // Abstract methods also lack a body, which is why they are excluded. A method with
                // a null Body and Abstract false returns true.
                return method.Body == null && !method.Abstract;
            }

            /// <summary>
            /// Interfaces and delegates have bodiless methods without being external.
            /// </summary>
            private bool dlc(IType type)
            {
                // A type that is not an ITypeReference, or whose Resolve yields null, counts as
                // neither an interface nor a delegate, so its bodiless methods still get the extra
                // keyword.
                ITypeReference typeReference = type as ITypeReference;
                ITypeDeclaration typeDeclaration = (typeReference != null) ? typeReference.Resolve() : null;
                return typeDeclaration != null && (typeDeclaration.Interface || Configuration2.MemberNameFormatter.IsDelegate(typeDeclaration));
            }

            /// <summary>
            /// A private method that implements an interface method under that interface's name.
            /// </summary>
            private static bool IsExplicitInterfaceImplementation(IMethodDeclaration method)
            {
                // Both conditions are required, so a public method with overrides is not treated
                // as explicit. Because Count is greater than zero whenever this returns true,
                // callers can safely read Overrides[0].
                return method.Overrides.Count > 0 && method.Visibility == MethodVisibility.Private;
            }

            #endregion
        }
        #endregion
    }
}
