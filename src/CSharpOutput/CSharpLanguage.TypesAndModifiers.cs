/*
 * Renders type signatures, array dimensions, method visibility and modifiers, parameters, custom
 * attributes and generic parameter lists as C#-style text through an IFormatter. WriteType is the
 * central dispatcher: array, parameter, attribute, constraint and generic-list writers all funnel
 * element types back into it, and it recurses into itself for wrapped types. Every writer appends
 * directly to the formatter it is given, so callers control where the text lands. Unrecognised
 * type kinds and method visibilities throw NotSupportedException rather than writing partial
 * output.
 */
using System;
using System.Collections;
using System.Globalization;
using Reflector.CodeModel;

namespace CSharpOutput {
  sealed internal partial class CSharpLanguage : ILanguage {
    private sealed partial class CSharpLanguageWriter : ILanguageWriter {
      /// <summary>
      /// Tests the type against each known shape in a fixed order and handles the first one that
      /// matches, so an object satisfying several of these interfaces is written by the earliest
      /// branch. Wrapped shapes (pointer, ref, modifiers, function pointers, resolved generic
      /// arguments) recurse into this same method for their inner types.
      /// </summary>
      private void WriteType(IType type, IFormatter formatter) {
        ITypeReference typeReference;
        string typeName;
        IArrayType arrayType;
        IPointerType pointerType;
        IReferenceType referenceType;
        IOptionalModifier optionalModifier;
        IRequiredModifier requiredModifier;
        ITypeReference modifier;
        IFunctionPointer functionPointer;
        int index;
        IGenericParameter genericParameter;
        IGenericArgument genericArgument;
        IType resolvedType;
        IGenericParameter resolvedParameter;
        string description;
        // Named types print the full name that Configuration2.MemberNameFormatter returns, and
        // that name is also passed on to WriteTypeReference.
        typeReference = (type as ITypeReference);
        if (typeReference != null) {
          typeName = Configuration2.MemberNameFormatter.GetFullName(typeReference);
          WriteTypeReference(typeReference, formatter, typeName, typeReference);

          return;
        }
        arrayType = (type as IArrayType);
        if (arrayType != null) {
          WriteArrayType(arrayType, formatter);

          return;
        }
        pointerType = (type as IPointerType);
        if (pointerType != null) {
          // The element type is written first and the star follows, so a pointer to a pointer to
          // Int32 recurses twice and prints "Int32**".
          WriteType(pointerType.ElementType, formatter);
          formatter.Write("*");

          return;
        }
        referenceType = (type as IReferenceType);
        if (referenceType != null) {
          formatter.WriteKeyword("ref");
          formatter.Write(" ");
          WriteType(referenceType.ElementType, formatter);

          return;
        }
        // Optional modifiers come out as a suffix after the element type, for example "Int32
        // modopt(SomeModifier)".
        optionalModifier = (type as IOptionalModifier);
        if (optionalModifier != null) {
          WriteType(optionalModifier.ElementType, formatter);
          formatter.Write(" ");
          formatter.WriteKeyword("modopt");
          formatter.Write("(");
          WriteType(optionalModifier.Modifier, formatter);
          formatter.Write(")");

          return;
        }
        requiredModifier = (type as IRequiredModifier);
        if (requiredModifier != null) {
          modifier = requiredModifier.Modifier;
          // A required modifier whose type is System.Runtime.CompilerServices.IsVolatile becomes a
          // leading "volatile" keyword. Any other required modifier falls through to the generic
          // "modreq(...)" suffix below.
          if (modifier != null && IsTypeNamed(modifier, "System.Runtime.CompilerServices", "IsVolatile")) {
            formatter.WriteKeyword("volatile");
            formatter.Write(" ");
            WriteType(requiredModifier.ElementType, formatter);

            return;
          }
          WriteType(requiredModifier.ElementType, formatter);
          formatter.Write(" ");
          formatter.WriteKeyword("modreq");
          formatter.Write("(");
          WriteType(requiredModifier.Modifier, formatter);
          formatter.Write(")");

          return;
        }
        functionPointer = (type as IFunctionPointer);
        if (functionPointer != null) {
          // The return type comes first, then the " __FUNCPTR" marker, then each parameter type
          // with ", " between them but not before the first.
          WriteType(functionPointer.ReturnType.Type, formatter);
          formatter.Write(" __FUNCPTR");
          for (index = 0; (index < functionPointer.Parameters.Count); index++) {
            if ((index != 0)) {
              formatter.Write(", ");
            }

            WriteType(functionPointer.Parameters[index].ParameterType, formatter);
          }

          formatter.Write(")");

          return;
        }
        genericParameter = (type as IGenericParameter);
        if (genericParameter != null) {
          formatter.WriteDeclaration(genericParameter.Name);

          return;
        }
        // A generic argument is resolved before printing. A result that is itself a generic
        // parameter is written as a reference described as "T as type" for a parameter named T;
        // any other resolved type recurses, and a null result writes an "unknown" comment.
        genericArgument = (type as IGenericArgument);
        if (genericArgument != null) {
          resolvedType = genericArgument.Resolve();
          resolvedParameter = (resolvedType as IGenericParameter);
          if (resolvedParameter != null) {
            description = (resolvedParameter.Name + " as type");
            formatter.WriteReference(resolvedParameter.Name, description, null);

            return;
          }
          if (resolvedType != null) {
            WriteType(resolvedType, formatter);

            return;
          }
          formatter.WriteComment("unknown");

          return;
        }
        // Reached only when none of the recognised shapes matched; the message uses the invariant
        // culture so it reads the same on every locale.
        throw (new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Unknown type {0}", type)));
      }
      /// <summary>
      /// Prints the innermost non-array element type once, then walks the nested arrays from the
      /// outside in, writing one bracket group per level. For an outer array with one dimension
      /// whose element is a two-dimensional array of Int32, both with default bounds, the output is
      /// "Int32[][, ]".
      /// </summary>
      private void WriteArrayType(IArrayType arrayType, IFormatter formatter) {
        IType elementType;
        IArrayType nestedArrayType;
        elementType = arrayType.ElementType;
        // Unwraps every level of nesting to reach the element type, so the bracket groups are not
        // mixed in between element names.
        while (true) {
          nestedArrayType = (elementType as IArrayType);
          if ((nestedArrayType == null)) {
            break;
          }
          elementType = nestedArrayType.ElementType;
        }
        this.WriteType(elementType, formatter);
        while ((arrayType != null)) {
          this.WriteArrayDimensions(arrayType.Dimensions, formatter);
          arrayType = (arrayType.ElementType as IArrayType);
        }
      }
      /// <summary>
      /// Writes one bracket pair for a single array level, with ", " between dimensions, so a
      /// three-dimensional array with default bounds gives "[, , ]".
      /// </summary>
      private void WriteArrayDimensions(IArrayDimensionCollection dimensions, IFormatter formatter) {
        IArrayDimensionCollection collection;
        int index;
        formatter.Write("[");
        collection = dimensions;
        for (index = 0; (index < collection.Count); index++) {
          if ((index > 0)) {
            formatter.Write(", ");
          }

          // Bounds text is written only when the lower bound is not 0 and the upper bound is not
          // -1. A dimension with lower 0 and upper 5 adds nothing, lower 1 and upper 5 gives "1 to
          // 5", and lower -1 with upper 5 gives "... to 5".
          if ((((collection[index].LowerBound != 0) && (collection[index].UpperBound != -1)) && ((collection[index].LowerBound != -1) || (collection[index].UpperBound != -1)))) {
            formatter.Write(((collection[index].LowerBound == -1) ? "..." : collection[index].LowerBound.ToString(CultureInfo.InvariantCulture)));
            formatter.Write(" to ");
            formatter.Write(((collection[index].UpperBound == -1) ? "..." : collection[index].UpperBound.ToString(CultureInfo.InvariantCulture)));
          }
        }
        formatter.Write("]");
      }
      /// <summary>
      /// Writes nothing for members of interfaces or for explicit interface implementations.
      /// Otherwise it writes one visibility keyword or comment followed by a single space, using
      /// the metadata-style names such as "family" and "famorassem" rather than C# keywords.
      /// </summary>
      private void WriteMethodVisibility(IMethodDeclaration method, IFormatter formatter) {
        ITypeDeclaration declaringType;
        MethodVisibility visibility;
        // The declaring type must be a type reference that resolves; the result is dereferenced
        // immediately without a null check.
        declaringType = ((method.DeclaringType as ITypeReference)).Resolve();
        if (!declaringType.Interface) {
          if (!IsExplicitInterfaceImplementation(method)) {
            // Special-name ".cctor" methods get no visibility text at all.
            if ((method.SpecialName && (method.Name == ".cctor"))) {
              return;
            }
            visibility = method.Visibility;
            switch (visibility) {
              case MethodVisibility.Public:
                formatter.WriteKeyword("public");

                break;
              case MethodVisibility.Private:
                formatter.WriteKeyword("private");

                break;
              case MethodVisibility.PrivateScope:
                // Private-scope methods have no keyword form, so a comment is written in place of
                // the keyword.
                formatter.WriteComment("compiler controlled");

                break;
              case MethodVisibility.Family:
                formatter.WriteKeyword("family");

                break;
              case MethodVisibility.Assembly:
                formatter.WriteKeyword("assembly");

                break;
              case MethodVisibility.FamilyOrAssembly:
                formatter.WriteKeyword("famorassem");

                break;
              case MethodVisibility.FamilyAndAssembly:
                formatter.WriteKeyword("famandassem");

                break;
              default:
                // Any visibility value outside the seven listed cases aborts the whole write
                // instead of printing text with no visibility.
                throw (new NotSupportedException());
            }	//switch

            formatter.Write(" ");
          }
        }
      }
      /// <summary>
      /// Writes static, final, abstract, virtual and override keywords, each followed by a space,
      /// skipping interface members and explicit interface implementations just as
      /// WriteMethodVisibility does. Examples: a NewSlot virtual method gives "virtual ", a
      /// non-NewSlot virtual gives "override ", a Final non-NewSlot virtual gives "final override
      /// ", and an abstract non-NewSlot method gives "abstract override ".
      /// </summary>
      private void WriteMethodModifiers(IMethodDeclaration method, IFormatter formatter) {
        ITypeDeclaration declaringType;
        declaringType = ((method.DeclaringType as ITypeReference)).Resolve();
        if (!declaringType.Interface) {
          if (!IsExplicitInterfaceImplementation(method)) {
            if (method.Static) {
              formatter.WriteKeyword("static");
              formatter.Write(" ");
            }
            // Final without NewSlot marks a sealed override. Final together with NewSlot writes
            // neither "final" nor "virtual".
            if ((!method.NewSlot && method.Final)) {
              formatter.WriteKeyword("final");
              formatter.Write(" ");
            }
            // Private virtual methods get none of the virtual-family keywords even though the
            // metadata flags them as virtual.
            if (((method.Visibility != MethodVisibility.Private) && method.Virtual)) {
              if (method.Abstract) {
                formatter.WriteKeyword("abstract");
                formatter.Write(" ");
              }
              else if ((method.NewSlot && !method.Final)) {
                formatter.WriteKeyword("virtual");
                formatter.Write(" ");
              }
              if (!method.NewSlot) {
                formatter.WriteKeyword("override");
                formatter.Write(" ");
              }
            }
          }
        }
      }
      [System.Runtime.CompilerServices.SpecialName()]
      private bool SupportsOptionalParameters() {
        if (configuration != null) {
          return configuration["CallOperatorMethods"].CompareTo("Implicit") >= 0;
        }

        return false;
      }
      /// <summary>
      /// Writes one parameter: optional bracketed attributes, then "params" or "out" where
      /// applicable, then the type, the name and, for optional parameters, a default value. It
      /// works on a copy of the attribute list so that attributes expressed as keywords or defaults
      /// can be removed from the printed set without touching the parameter itself.
      /// </summary>
      private void WriteParameter(IParameterDeclaration parameter, IFormatter formatter, ILanguageWriterConfiguration configuration) {
        ArrayList attributes;
        ICustomAttribute inAttribute, optionalAttribute;
        bool isOptional;
        ICustomAttribute outAttribute, interopParamArrayAttribute, paramArrayAttribute;
        bool isOut;
        IReferenceType referenceType;
        int index;
        ICustomAttribute attribute;
        IReferenceType outType;
        IType parameterType;
        string name;
        IExpression defaultValue;
        ILiteralExpression literal;
        attributes = new ArrayList();
        attributes.AddRange(parameter.Attributes);
        inAttribute = FindCustomAttribute(parameter, "System.Runtime.InteropServices", "InAttribute");
        optionalAttribute = FindCustomAttribute(parameter, "System.Runtime.InteropServices", "OptionalAttribute");
        // A parameter counts as optional only when it carries both InAttribute and
        // OptionalAttribute and SupportsOptionalParameters agrees. Both attributes are then
        // dropped from the printed list because the "= default" form replaces them.
        isOptional = ((inAttribute != null) && ((optionalAttribute != null) && this.SupportsOptionalParameters()));
        if (isOptional) {
          attributes.Remove(inAttribute);
          attributes.Remove(optionalAttribute);
        }
        outAttribute = FindCustomAttribute(parameter, "System.Runtime.InteropServices", "OutAttribute");
        interopParamArrayAttribute = FindCustomAttribute(parameter, "System.Runtime.InteropServices", "ParamArrayAttribute");
        paramArrayAttribute = FindCustomAttribute(parameter, "System", "ParamArrayAttribute");
        isOut = false;
        // When an OutAttribute is found, neither ParamArrayAttribute is removed from the printed
        // list. Without one, an InteropServices ParamArrayAttribute on a by-reference parameter
        // switches the parameter to the "out" form, and a System.ParamArrayAttribute is removed
        // because it is written as "params" further down.
        if ((outAttribute == null)) {
          if ((interopParamArrayAttribute != null)) {
            referenceType = (parameter.ParameterType as IReferenceType);
            if ((referenceType != null)) {
              attributes.Remove(interopParamArrayAttribute);
              isOut = true;
            }
          }
          if ((paramArrayAttribute != null)) {
            attributes.Remove(paramArrayAttribute);
          }
        }
        // Attributes are printed only when the configuration value "AttributeOnParameter" is
        // exactly "yes" and at least one attribute survived the removals above.
        if (((configuration != null) && ((configuration["AttributeOnParameter"] == "yes") && (attributes.Count > 0)))) {
          formatter.Write("[");
          for (index = 0; index < attributes.Count; index++) {
            if (index != 0) {
              formatter.Write(", ");
            }
            attribute = (attributes[index] as ICustomAttribute);
            WriteAttribute(attribute, formatter);
          }
          formatter.Write("]");
          formatter.Write(" ");
        }
        // Keyed on the attribute lookup rather than on the filtered list, so "params" is written
        // even when an OutAttribute kept the attribute in the list.
        if ((paramArrayAttribute != null)) {
          formatter.WriteKeyword("params");
          formatter.Write(" ");
        }
        if (isOut) {
          // An out parameter is written using the element type of its by-reference type, so a
          // by-reference Int32 reads "out Int32".
          outType = (parameter.ParameterType as IReferenceType);
          formatter.WriteKeyword("out");
          formatter.Write(" ");
          this.WriteType(outType.ElementType, formatter);
        }
        else {
          parameterType = parameter.ParameterType;
          if ((parameterType != null)) {
            this.WriteType(parameter.ParameterType, formatter);
          }
          else {
            // A parameter without a type prints "___" in the type position so that the name still
            // has something in front of it.
            formatter.Write("___");
          }
        }
        name = parameter.Name;
        // Unnamed parameters print only their type, and in that case no default value is written
        // even for optional parameters.
        if (((name != null) && (name.Length > 0))) {
          formatter.Write(" ");
          this.WriteIdentifier(name, formatter);
          if (isOptional) {
            formatter.Write(" = ");
            // The default comes from the first argument of OptionalAttribute. A null literal
            // writes "(", the parameter type and "()" instead of the literal; any other expression
            // is written as an expression.
            defaultValue = optionalAttribute.Arguments[0];
            literal = (defaultValue as ILiteralExpression);
            if (((literal != null) && (literal.Value == null))) {
              formatter.Write("(");
              this.WriteType(parameter.ParameterType, formatter);
              formatter.Write("()");
            }
            else {
              this.WriteExpression(defaultValue, formatter);
            }
          }
        }
      }
      /// <summary>
      /// Joins the parameters with ", ". A parameter without a type is skipped only when it is the
      /// last one: with three parameters whose third has no type, only the first two are written.
      /// </summary>
      private void WriteParameters(IParameterDeclarationCollection parameters, IFormatter formatter, ILanguageWriterConfiguration configuration) {
        int index;
        IParameterDeclaration parameter;
        IType parameterType;
        for (index = 0; (index < parameters.Count); index++) {
          parameter = parameters[index];
          parameterType = parameter.ParameterType;
          if (((parameterType != null) || ((index + 1) != parameters.Count))) {
            if ((index != 0)) {
              formatter.Write(", ");
            }
            this.WriteParameter(parameter, formatter, configuration);
          }
        }
      }
      /// <summary>
      /// Writes the attribute name as a reference to its constructor, followed by its arguments in
      /// parentheses when there are any. The name is the short type name unless showAttributes is
      /// set or the name appears in conflictingNames; in those cases the full name is used, with
      /// every backtick replaced by "...".
      /// </summary>
      private void WriteAttribute(ICustomAttribute attribute, IFormatter formatter) {
        ITypeReference attributeType;
        string name;
        IExpressionCollection arguments;
        attributeType = (attribute.Constructor.DeclaringType as ITypeReference);
        name = attributeType.Name;
        if ((this.showAttributes || ((this.conflictingNames != null) && this.conflictingNames.Contains(name)))) {
          name = Configuration2.MemberNameFormatter.GetFullName(attributeType).Replace("`", "...");
        }
        // Strips the nine-character "Attribute" suffix, so "ObsoleteAttribute" becomes "Obsolete".
        // Names that do not end with the suffix are kept whole.
        if (name.EndsWith("Attribute")) {
          name = name.Substring(0, (name.Length - 9));
        }
        formatter.WriteReference(name, this.GetMethodSignature(attribute.Constructor), attribute.Constructor);
        arguments = attribute.Arguments;
        if ((arguments.Count != 0)) {
          formatter.Write("(");
          this.WriteExpressionList(arguments, formatter);
          formatter.Write(")");
        }
      }
      /// <summary>
      /// Convenience overload that passes no target keyword.
      /// </summary>
      private void WriteAttributes(ICustomAttributeProvider provider, IFormatter formatter) {
        this.WriteAttributes(provider, formatter, null);
      }
      /// <summary>
      /// Assembly and module attributes are written as separate bracket groups, each with the
      /// target keyword and a line break between groups but not after the last. For any other
      /// provider, all attributes share a single bracket group separated by ", ", so a provider
      /// with no attributes still writes "[]".
      /// </summary>
      private void WriteAttributes(ICustomAttributeProvider provider, IFormatter formatter, string target) {
        int index;
        int attributeIndex;
        if ((provider == null)) {
          throw (new ArgumentNullException("provider"));
        }
        if (((provider is IAssembly) || (provider is IModule))) {
          for (index = 0; (index < provider.Attributes.Count); index++) {
            formatter.Write("[");
            formatter.WriteKeyword(target);
            formatter.Write(" ");
            this.WriteAttribute(provider.Attributes[index], formatter);
            formatter.Write("]");
            if ((index != (provider.Attributes.Count - 1))) {
              formatter.WriteLine();
            }
          }

          return;
        }
        formatter.Write("[");
        if ((target != null)) {
          formatter.WriteKeyword(target);
          formatter.Write(" ");
        }
        for (attributeIndex = 0; (attributeIndex < provider.Attributes.Count); attributeIndex++) {
          if ((attributeIndex != 0)) {
            formatter.Write(", ");
          }

          this.WriteAttribute(provider.Attributes[attributeIndex], formatter);
        }

        formatter.Write("]");
      }
      /// <summary>
      /// Maps the special constraint kinds to "new()", "class" and "struct"; any other constraint
      /// is treated as a type and written through WriteType.
      /// </summary>
      private void WriteGenericConstraint(IType constraint, IFormatter formatter) {
        IDefaultConstructorConstraint defaultConstructorConstraint;
        IReferenceTypeConstraint referenceTypeConstraint;
        IValueTypeConstraint valueTypeConstraint;
        defaultConstructorConstraint = (constraint as IDefaultConstructorConstraint);
        if ((defaultConstructorConstraint != null)) {
          formatter.WriteKeyword("new");
          formatter.Write("()");

          return;
        }
        referenceTypeConstraint = (constraint as IReferenceTypeConstraint);
        if ((referenceTypeConstraint != null)) {
          formatter.WriteKeyword("class");

          return;
        }
        valueTypeConstraint = (constraint as IValueTypeConstraint);
        if ((valueTypeConstraint != null)) {
          formatter.WriteKeyword("struct");

          return;
        }
        this.WriteType(constraint, formatter);
      }
      /// <summary>
      /// For each generic parameter that has constraints left after filtering, writes " where T :
      /// " followed by the comma-separated constraints. An OptionalAttribute on the parameter
      /// appends "new()" after them, preceded by ", " only when constraints were written. Entries
      /// that are not generic parameters are skipped.
      /// </summary>
      private void WriteGenericConstraints(ICollection genericArguments, IFormatter formatter) {
        IType genericArgument;
        bool constraintsWritten;
        IGenericParameter genericParameter;
        bool isValueType;
        ArrayList constraints;
        IType constraint;
        int constraintIndex;
        IType writtenConstraint;
        int attributeIndex;
        ICustomAttribute attribute;
        IEnumerator argumentEnumerator, constraintEnumerator;
        IDisposable disposable;
        if ((genericArguments.Count > 0)) {
          argumentEnumerator = genericArguments.GetEnumerator();
          try {
            while (argumentEnumerator.MoveNext()) {
              genericArgument = ((IType)(argumentEnumerator.Current));
              constraintsWritten = false;
              genericParameter = (genericArgument as IGenericParameter);
              if ((genericParameter != null)) {
                isValueType = false;
                constraints = new ArrayList();
                constraintEnumerator = genericParameter.Constraints.GetEnumerator();
                try {
                  while (constraintEnumerator.MoveNext()) {
                    constraint = ((IType)(constraintEnumerator.Current));
                    // Once a value-type constraint has been seen, any default-constructor
                    // constraint that follows it is dropped, since "struct" already implies a
                    // constructor. A default-constructor constraint listed before the value-type
                    // constraint is kept, so the order of the constraint collection matters.
                    if ((constraint is IValueTypeConstraint)) {
                      isValueType = true;
                    }
                    if ((!isValueType || (!(constraint is IDefaultConstructorConstraint) && !IsTypeNamed(constraint, "System", "DefaultConstructorConstraint")))) {
                      // Constraints named System.IsUnmanaged are always dropped, whatever else the
                      // parameter has.
                      if (!IsTypeNamed(constraint, "System", "IsUnmanaged")) {
                        constraints.Add(constraint);
                      }
                    }
                  }
                }
                finally {
                  // The enumerator is disposed in a finally block when it supports IDisposable, so
                  // it is released even if writing a constraint throws.
                  disposable = (constraintEnumerator as IDisposable);
                  if ((disposable != null)) {
                    disposable.Dispose();
                  }
                }
                if ((constraints.Count > 0)) {
                  formatter.Write(" ");
                  formatter.WriteKeyword("where");
                  formatter.Write(" ");
                  formatter.Write(genericParameter.Name);
                  formatter.Write(" : ");
                  formatter.Write(" ");
                  for (constraintIndex = 0; (constraintIndex < constraints.Count); constraintIndex++) {
                    if ((constraintIndex != 0)) {
                      formatter.Write(", ");
                    }
                    writtenConstraint = ((IType)(constraints[constraintIndex]));
                    this.WriteGenericConstraint(writtenConstraint, formatter);
                  }
                  constraintsWritten = true;
                }
              }
              if (((genericParameter != null) && (genericParameter.Attributes.Count > 0))) {
                for (attributeIndex = 0; (attributeIndex < genericParameter.Attributes.Count); attributeIndex++) {
                  attribute = genericParameter.Attributes[attributeIndex];
                  if (IsTypeNamed(attribute.Constructor.DeclaringType, "System.Runtime.CompilerServices", "OptionalAttribute")) {
                    if (constraintsWritten) {
                      formatter.Write(", ");
                    }
                    formatter.WriteKeyword("new");
                    formatter.Write("()");
                  }
                }
              }
            }
          }
          finally {
            disposable = (argumentEnumerator as IDisposable);
            if ((disposable != null)) {
              disposable.Dispose();
            }
          }
        }
      }
      /// <summary>
      /// Writes "&lt;", the arguments separated by ", ", and "&gt;". An empty collection writes
      /// nothing at all, not even "&lt;&gt;".
      /// </summary>
      private void WriteGenericParameters(ICollection genericArguments, IFormatter formatter) {
        int count;
        IType genericArgument;
        IGenericParameter genericParameter;
        IEnumerator enumerator;
        GenericParameterVariance variance;
        IDisposable disposable;
        if ((genericArguments.Count > 0)) {
          formatter.Write("<");
          count = 0;
          enumerator = genericArguments.GetEnumerator();
          try {
            while (enumerator.MoveNext()) {
              genericArgument = ((IType)(enumerator.Current));
              if ((count != 0)) {
                formatter.Write(", ");
              }
              genericParameter = (genericArgument as IGenericParameter);
              if ((genericParameter != null)) {
                // Covariant parameters get an "out " prefix and contravariant ones an "in "
                // prefix; any other variance writes no prefix.
                variance = genericParameter.Variance;
                switch (variance) {
                  case GenericParameterVariance.Covariant:
                    formatter.Write("out ");

                    break;
                  case GenericParameterVariance.Contravariant:
                    formatter.Write("in ");

                    break;
                }
              }
              // A null entry writes an "unknown" comment in its place but still counts toward the
              // separator logic, so the commas stay aligned.
              if ((genericArgument != null)) {
                this.WriteType(genericArgument, formatter);
              }
              else {
                formatter.WriteComment("unknown");
              }
              count = (count + 1);
            }
          }
          finally {
            disposable = (enumerator as IDisposable);
            if ((disposable != null)) {
              disposable.Dispose();
            }
          }
          formatter.Write(">");
        }
      }
      /// <summary>
      /// Public entry point that writes the expression to the formatter stored on this writer
      /// instead of one passed in.
      /// </summary>
      public void WriteExpression(IExpression expression) {
        this.WriteExpression(expression, this.formatter);
      }
    }
  }
}
