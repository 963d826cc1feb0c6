/*
 * Represents a generic type filled in with concrete type arguments. The resolved generic
 * definition lives in genericType and the arguments in genericArguments. Name, namespace, token,
 * flags, visibility and attributes are read straight from the definition. The base type,
 * interfaces, methods, fields, properties and events are rebuilt on every read, with each type
 * passed to TypeSubstitutor.Substitute and this instance supplying the type arguments. Set
 * GenericType and fill GenericArguments before reading anything else. The nested WrappedMethodBody
 * applies the same substitution to a method body's locals, exception handlers and instruction
 * operands.
 */
using System;
using System.Globalization;
using Diagnostics;
using Internal;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
   /// <summary>
   /// A read-only instantiated type declaration. Most setters throw NotSupportedException, so its
   /// shape comes only from GenericType and GenericArguments.
   /// </summary>
   [TypeId(945)]
   public sealed class TypeInstanceDeclaration : ITypeDeclaration, ITypeReference, IType, IMetadataItem,
                                                 ICustomAttributeProvider, IGenericArgumentProvider, IComparable,
                                                 IDocumentationProvider
   {
      /// <summary>
      /// Holds the declaration returned by Resolve, never a bare reference. Until GenericType is
      /// assigned it is null, and every forwarding getter then fails with NullReferenceException,
      /// which is reported and rethrown.
      /// </summary>
      private ITypeDeclaration genericType;
      /// <summary>
      /// Created lazily by the GenericArguments getter; no setter replaces it.
      /// </summary>
      private ITypeCollection genericArguments;

      /// <summary>
      /// Any ITypeReference, including a plain reference or another instance, is ordered by
      /// TypeInstanceReference.CompareTo. A null or non-type argument fails the "as" cast and gets
      /// -1, so this instance sorts before it.
      /// </summary>
      public int CompareTo(object obj)
      {
         ITypeReference reference = null;

         try
         {
            reference = obj as ITypeReference;
            if (reference != null)
            {
               return TypeInstanceReference.CompareTo(this, reference);
            }
            return -1;
         }
         catch (Exception _Exception)
         {
            // This pattern recurs in nearly every member: Report receives the exception, a fixed
            // id for the member and the current local values. The bare "throw;" then rethrows the
            // same exception with its original stack trace.
            ExceptionReporter.Report(_Exception, 8814, reference, this, obj);
            throw;
         }
      }

      /// <summary>
      /// Read-only view over another IMethodBody. Scalar values are forwarded and setters throw.
      /// Each collection getter builds brand-new copies whose type references go through
      /// TypeSubstitutor with the two argument providers. Because the copies are new on each read,
      /// changing them does not change the wrapped body.
      /// </summary>
      [TypeId(946)]
      private sealed class WrappedMethodBody : IMethodBody
      {
         /// <summary>
         /// The body whose contents are copied and substituted on every read.
         /// </summary>
         private IMethodBody body;
         /// <summary>
         /// Supplies the type's generic arguments when substituting types inside the body.
         /// </summary>
         private IGenericArgumentProvider typeArgumentProvider;
         /// <summary>
         /// Supplies the method's own generic arguments when substituting types inside the body.
         /// </summary>
         private IGenericArgumentProvider methodArgumentProvider;

         public int MaxStack
         {
            get
            {
               try
               {
                  return this.body.MaxStack;
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8857, this);
                  throw;
               }
            }
            set
            {
               try
               {
                  // The throw sits inside the try so that the rejected write is reported before it
                  // propagates, like every other failure in this file.
                  throw new NotSupportedException();
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8858, this, value);
                  throw;
               }
            }
         }

         public bool InitializeLocalVariables
         {
            get
            {
               try
               {
                  return this.body.InitializeLocalVariables;
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8859, this);
                  throw;
               }
            }
            set
            {
               try
               {
                  throw new NotSupportedException();
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8860, this, value);
                  throw;
               }
            }
         }

         /// <summary>
         /// Each source local becomes a fresh VariableDeclaration. Name, identifier, pinned flag
         /// and token are copied, and the variable type is substituted. Two reads return two
         /// separate collections with separate variable objects.
         /// </summary>
         public IVariableDeclarationCollection LocalVariables
         {
            get
            {
               IVariableDeclarationCollection variables = null;
               IVariableDeclaration source = null;
               VariableDeclaration copy = null;
               IDynamicVariableDeclaration dynamicSource = null;
               System.Collections.IEnumerator enumerator = null;
               IDisposable disposable = null;

               try
               {
                  variables = new VariableDeclarationCollection();
                  // The enumerator is walked by hand. The finally below disposes it when it is
                  // IDisposable, as foreach would, even if copying one variable throws.
                  enumerator = this.body.LocalVariables.GetEnumerator();
                  try
                  {
                     while (enumerator.MoveNext())
                     {
                        source = (IVariableDeclaration)enumerator.Current;
                        copy = new VariableDeclaration();
                        copy.Name = source.Name;
                        copy.Identifier = source.Identifier;
                        copy.Pinned = source.Pinned;
                        copy.Token = source.Token;
                        copy.VariableType = TypeSubstitutor.Substitute(source.VariableType, typeArgumentProvider, methodArgumentProvider);
                        dynamicSource = source as IDynamicVariableDeclaration;
                        // The dynamic flag exists only on IDynamicVariableDeclaration. A source
                        // without that interface yields false rather than failing the cast.
                        copy.Dynamic = dynamicSource != null && dynamicSource.Dynamic;
                        variables.Add(copy);
                     }
                  }
                  finally
                  {
                     disposable = enumerator as IDisposable;
                     if (disposable != null)
                     {
                        disposable.Dispose();
                     }
                  }
                  return variables;
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8861, variables, source, copy, dynamicSource, enumerator, disposable, this);
                  throw;
               }
            }
         }

         /// <summary>
         /// Handler kind, try and handler ranges, and filter offset are copied as they are. Only
         /// CatchType is passed through substitution, so the offsets stay aligned with the original
         /// instruction stream.
         /// </summary>
         public IExceptionHandlerCollection ExceptionHandlers
         {
            get
            {
               IExceptionHandlerCollection handlers = null;
               IExceptionHandler source = null;
               IExceptionHandler copy = null;
               System.Collections.IEnumerator enumerator = null;
               IDisposable disposable = null;

               try
               {
                  handlers = new ExceptionHandlerCollection();
                  enumerator = this.body.ExceptionHandlers.GetEnumerator();
                  try
                  {
                     while (enumerator.MoveNext())
                     {
                        source = (IExceptionHandler)enumerator.Current;
                        copy = new ExceptionHandler();
                        copy.Type = source.Type;
                        copy.TryOffset = source.TryOffset;
                        copy.TryLength = source.TryLength;
                        copy.HandlerOffset = source.HandlerOffset;
                        copy.HandlerLength = source.HandlerLength;
                        copy.FilterOffset = source.FilterOffset;
                        copy.CatchType = TypeSubstitutor.Substitute(source.CatchType, typeArgumentProvider, methodArgumentProvider);
                        handlers.Add(copy);
                     }
                  }
                  finally
                  {
                     disposable = enumerator as IDisposable;
                     if (disposable != null)
                     {
                        disposable.Dispose();
                     }
                  }
                  return handlers;
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8862, handlers, source, copy, enumerator, disposable, this);
                  throw;
               }
            }
         }

         /// <summary>
         /// Offset and opcode are copied unchanged. The operand is substituted only when it is an
         /// IType; any other operand, including null, is copied as is.
         /// </summary>
         public IInstructionCollection Instructions
         {
            get
            {
               IInstructionCollection instructions = null;
               IInstruction source = null;
               IInstruction copy = null;
               object value = null;
               System.Collections.IEnumerator enumerator = null;
               IDisposable disposable = null;

               try
               {
                  instructions = new InstructionCollection();
                  enumerator = this.body.Instructions.GetEnumerator();
                  try
                  {
                     while (enumerator.MoveNext())
                     {
                        source = (IInstruction)enumerator.Current;
                        copy = new Instruction();
                        copy.Offset = source.Offset;
                        copy.Code = source.Code;
                        value = source.Value;
                        // The "is" test also guards the cast below: a null operand fails the test
                        // and is never cast.
                        if (value is IType)
                        {
                           value = TypeSubstitutor.Substitute((IType)value, typeArgumentProvider, methodArgumentProvider);
                        }
                        copy.Value = value;
                        instructions.Add(copy);
                     }
                  }
                  finally
                  {
                     disposable = enumerator as IDisposable;
                     if (disposable != null)
                     {
                        disposable.Dispose();
                     }
                  }
                  return instructions;
               }
               catch (Exception _Exception)
               {
                  ExceptionReporter.Report(_Exception, 8863, instructions, source, copy, value, enumerator, disposable, this);
                  throw;
               }
            }
         }
      }

      /// <summary>
      /// Delegates to TypeInstanceReference.Equals for any ITypeReference. A null or non-type
      /// object gives false without further checks.
      /// </summary>
      public override bool Equals(object obj)
      {
         ITypeReference reference = null;

         try
         {
            reference = obj as ITypeReference;
            if (reference != null)
            {
               return TypeInstanceReference.Equals(this, reference);
            }
            return false;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8815, reference, this, obj);
            throw;
         }
      }

      /// <summary>
      /// The hash depends only on the definition's name read through Name. Instances of one
      /// definition with different arguments therefore share a hash and are told apart by Equals.
      /// </summary>
      public override int GetHashCode()
      {
         try
         {
            return Name.GetHashCode();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8816, this);
            throw;
         }
      }

      #region ITypeDeclaration Members

      /// <summary>
      /// Returns the stored declaration typed as a reference, so callers see the definition itself.
      /// </summary>
      public ITypeReference GenericType
      {
         get
         {
            try
            {
               return this.genericType;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8817, this);
               throw;
            }
         }
         set
         {
            try
            {
               // Resolving here means every forwarding member reads from a declaration. A null
               // value throws NullReferenceException, which is reported and rethrown.
               this.genericType = value.Resolve();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8818, this, value);
               throw;
            }
         }
      }

      /// <summary>
      /// The first read creates an empty collection, and later reads return that same object.
      /// Callers add type arguments to it directly, in the same order as the definition's
      /// parameters.
      /// </summary>
      public ITypeCollection GenericArguments
      {
         get
         {
            try
            {
               if (this.genericArguments == null)
               {
                  this.genericArguments = new TypeCollection();
               }
               return this.genericArguments;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8819, this);
               throw;
            }
         }
      }

      #endregion

      #region ITypeReference Members

      /// <summary>
      /// Owner, Namespace, Name, Token and the flag properties below return the definition's values
      /// unchanged. Their setters throw, so the instance cannot diverge from its definition.
      /// </summary>
      public object Owner
      {
         get
         {
            try
            {
               return this.genericType.Owner;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8820, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8821, this, value);
               throw;
            }
         }
      }

      #endregion

      #region ITypeReference Members

      public string Namespace
      {
         get
         {
            try
            {
               return this.genericType.Namespace;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8822, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8823, this, value);
               throw;
            }
         }
      }

      #endregion

      #region IMetadataItem Members

      /// <summary>
      /// The instance reports the definition's metadata token; it has no token of its own.
      /// </summary>
      public int Token
      {
         get
         {
            try
            {
               return this.genericType.Token;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8824, this);
               throw;
            }
         }
      }

      #endregion

      #region ITypeReference Members

      public string Name
      {
         get
         {
            try
            {
               return this.genericType.Name;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8825, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8826, this, value);
               throw;
            }
         }
      }

      #endregion

      #region ITypeReference Members

      public bool ValueType
      {
         get
         {
            try
            {
               return this.genericType.ValueType;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8827, this);
               throw;
            }
         }
         set
         {
            try
            {
               // Same rejection as the other setters, but with a message taken from the string
               // table.
               throw new NotSupportedException(Resources2.StringTable.adu(62887));
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8828, this, value);
               throw;
            }
         }
      }

      #endregion

      #region ITypeReference Members

      /// <summary>
      /// An instance is already a declaration, so it resolves to itself. This member has no
      /// reporting wrapper.
      /// </summary>
      public ITypeDeclaration Resolve()
      {
         return this;
      }

      #endregion

      #region ICustomAttributeProvider Members

      /// <summary>
      /// Attributes come from the definition with no type substitution applied.
      /// </summary>
      public ICustomAttributeCollection Attributes
      {
         get
         {
            try
            {
               return this.genericType.Attributes;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8830, this);
               throw;
            }
         }
      }

      #endregion

      #region IDocumentationProvider Members

      public string Documentation
      {
         get
         {
            try
            {
               return this.genericType.Documentation;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8831, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8832, this, value);
               throw;
            }
         }
      }

      #endregion

      #region ITypeDeclaration Members

      /// <summary>
      /// A definition without a base type keeps null. Otherwise the base is substituted with this
      /// instance as the type-argument provider and no method provider, because a base type cannot
      /// refer to method parameters.
      /// </summary>
      public ITypeReference BaseType
      {
         get
         {
            ITypeReference baseType = null;

            try
            {
               baseType = this.genericType.BaseType;
               if (baseType != null)
               {
                  // Substitute returns IType, so the result is cast back to ITypeReference. A
                  // result of another kind would raise InvalidCastException, which the handler
                  // reports.
                  baseType = (ITypeReference)TypeSubstitutor.Substitute(baseType, this, null);
               }
               return baseType;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8833, baseType, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8834, this, value);
               throw;
            }
         }
      }

      /// <summary>
      /// Builds a new collection on each read with the same count and order as the definition's
      /// interfaces. Each entry is substituted like BaseType.
      /// </summary>
      public ITypeReferenceCollection Interfaces
      {
         get
         {
            ITypeReferenceCollection interfaces = null;
            ITypeReferenceCollection result = null;
            int index = 0;
            ITypeReference substituted = null;

            try
            {
               interfaces = this.genericType.Interfaces;
               result = new TypeReferenceCollection();
               for (index = 0; index < interfaces.Count; index++)
               {
                  substituted = (ITypeReference)TypeSubstitutor.Substitute(interfaces[index], this, null);
                  result.Add(substituted);
               }
               return result;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8835, interfaces, result, index, substituted, this);
               throw;
            }
         }
      }

      /// <summary>
      /// Nested types cannot be listed through an instance; any read throws.
      /// </summary>
      public ITypeDeclarationCollection NestedTypes
      {
         get
         {
            try
            {
               throw new NotSupportedException(Resources2.StringTable.adu(62960));
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8836, this);
               throw;
            }
         }
      }

      /// <summary>
      /// Each definition method becomes a new MethodInstanceDeclaration. Its DeclaringType is this
      /// instance and GenericMethod points at the original. A method with two generic arguments
      /// gets two substituted entries, in the same order.
      /// </summary>
      public IMethodDeclarationCollection Methods
      {
         get
         {
            IMethodDeclarationCollection result = null;
            IMethodDeclarationCollection methods = null;
            int index = 0;
            IMethodDeclaration method = null;
            int argumentIndex = 0;
            IType argument = null;

            try
            {
               result = new MethodDeclarationCollection();
               methods = this.genericType.Methods;
               for (index = 0; index < methods.Count; index++)
               {
                  method = new MethodInstanceDeclaration();
                  method.DeclaringType = this;
                  method.GenericMethod = methods[index];
                  // The bound is re-read from the definition's method on every pass, so it tracks
                  // that method's own argument count.
                  for (argumentIndex = 0; argumentIndex < methods[index].GenericArguments.Count; argumentIndex++)
                  {
                     argument = TypeSubstitutor.Substitute(methods[index].GenericArguments[argumentIndex], this, null);
                     method.GenericArguments.Add(argument);
                  }
                  result.Add(method);
               }
               return result;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8837, result, methods, index, method, argumentIndex, argument, this);
               throw;
            }
         }
      }

      /// <summary>
      /// Each field is copied into a new FieldDeclaration that links back through GenericField.
      /// Only FieldType is substituted. Name, initializer, visibility, flags and IL offset are
      /// copied unchanged, and the attributes are added to the new field's collection.
      /// </summary>
      public IFieldDeclarationCollection Fields
      {
         get
         {
            IFieldDeclarationCollection result = null;
            IFieldDeclarationCollection fields = null;
            int index = 0;
            IFieldDeclaration field = null;

            try
            {
               result = new FieldDeclarationCollection();
               fields = this.genericType.Fields;
               for (index = 0; index < fields.Count; index++)
               {
                  field = new FieldDeclaration();
                  field.DeclaringType = this;
                  field.GenericField = fields[index];
                  field.FieldType = TypeSubstitutor.Substitute(fields[index].FieldType, this, null);
                  field.Name = fields[index].Name;
                  field.Initializer = fields[index].Initializer;
                  field.Visibility = fields[index].Visibility;
                  field.Static = fields[index].Static;
                  field.ReadOnly = fields[index].ReadOnly;
                  field.Literal = fields[index].Literal;
                  field.SpecialName = fields[index].SpecialName;
                  field.RuntimeSpecialName = fields[index].RuntimeSpecialName;
                  field.ConstructionIlOffset = fields[index].ConstructionIlOffset;
                  field.Attributes.AddRange(fields[index].Attributes);
                  result.Add(field);
               }
               return result;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8838, result, fields, index, field, this);
               throw;
            }
         }
      }

      /// <summary>
      /// Each property is rebuilt with a substituted PropertyType. Its accessors are assigned the
      /// definition's own methods, not MethodInstanceDeclaration wrappers as in Methods. Indexer
      /// parameters are rebuilt one by one with substituted types and copied attributes.
      /// </summary>
      public IPropertyDeclarationCollection Properties
      {
         get
         {
            IPropertyDeclarationCollection result = null;
            IPropertyDeclarationCollection properties = null;
            int index = 0;
            IPropertyDeclaration property = null;
            int parameterIndex = 0;
            IParameterDeclaration parameter = null;

            try
            {
               result = new PropertyDeclarationCollection();
               properties = this.genericType.Properties;
               for (index = 0; index < properties.Count; index++)
               {
                  property = new PropertyDeclaration();
                  property.GenericProperty = properties[index];
                  property.DeclaringType = this;
                  property.PropertyType = TypeSubstitutor.Substitute(properties[index].PropertyType, this, null);
                  property.Name = properties[index].Name;
                  property.SetMethod = properties[index].SetMethod;
                  property.GetMethod = properties[index].GetMethod;
                  property.SpecialName = properties[index].SpecialName;
                  property.RuntimeSpecialName = properties[index].RuntimeSpecialName;
                  property.Attributes.AddRange(properties[index].Attributes);
                  for (parameterIndex = 0; parameterIndex < properties[index].Parameters.Count; parameterIndex++)
                  {
                     parameter = new ParameterDeclaration();
                     parameter.Name = properties[index].Parameters[parameterIndex].Name;
                     parameter.ParameterType = TypeSubstitutor.Substitute(properties[index].Parameters[parameterIndex].ParameterType, this, null);
                     parameter.Attributes.AddRange(properties[index].Parameters[parameterIndex].Attributes);
                     property.Parameters.Add(parameter);
                  }
                  result.Add(property);
               }
               return result;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8839, result, properties, index, property, parameterIndex, parameter, this);
               throw;
            }
         }
      }

      /// <summary>
      /// Each event is rebuilt with a substituted EventType, cast back to ITypeReference. The add,
      /// remove and invoke methods are the definition's own.
      /// </summary>
      public IEventDeclarationCollection Events
      {
         get
         {
            IEventDeclarationCollection result = null;
            IEventDeclarationCollection events = null;
            int index = 0;
            IEventDeclaration eventDeclaration = null;

            try
            {
               result = new EventDeclarationCollection();
               events = this.genericType.Events;
               for (index = 0; index < events.Count; index++)
               {
                  eventDeclaration = new EventDeclaration();
                  eventDeclaration.DeclaringType = this;
                  eventDeclaration.GenericEvent = events[index];
                  eventDeclaration.Name = events[index].Name;
                  eventDeclaration.EventType = (ITypeReference)TypeSubstitutor.Substitute(events[index].EventType, this, null);
                  eventDeclaration.AddMethod = events[index].AddMethod;
                  eventDeclaration.RemoveMethod = events[index].RemoveMethod;
                  eventDeclaration.InvokeMethod = events[index].InvokeMethod;
                  eventDeclaration.SpecialName = events[index].SpecialName;
                  eventDeclaration.RuntimeSpecialName = events[index].RuntimeSpecialName;
                  eventDeclaration.Attributes.AddRange(events[index].Attributes);
                  result.Add(eventDeclaration);
               }
               return result;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8840, result, events, index, eventDeclaration, this);
               throw;
            }
         }
      }

      /// <summary>
      /// The visibility and flag properties from here on mirror the definition and reject writes,
      /// like the members above.
      /// </summary>
      public TypeVisibility Visibility
      {
         get
         {
            try
            {
               return this.genericType.Visibility;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8841, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8842, this, value);
               throw;
            }
         }
      }

      public bool Interface
      {
         get
         {
            try
            {
               return this.genericType.Interface;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8843, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8844, this, value);
               throw;
            }
         }
      }

      public bool Abstract
      {
         get
         {
            try
            {
               return this.genericType.Abstract;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8845, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8846, this, value);
               throw;
            }
         }
      }

      public bool Sealed
      {
         get
         {
            try
            {
               return this.genericType.Sealed;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8847, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8848, this, value);
               throw;
            }
         }
      }

      public bool SpecialName
      {
         get
         {
            try
            {
               return this.genericType.SpecialName;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8849, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8850, this, value);
               throw;
            }
         }
      }

      public bool RuntimeSpecialName
      {
         get
         {
            try
            {
               return this.genericType.RuntimeSpecialName;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8851, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8852, this, value);
               throw;
            }
         }
      }

      public bool BeforeFieldInit
      {
         get
         {
            try
            {
               return this.genericType.BeforeFieldInit;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8853, this);
               throw;
            }
         }
         set
         {
            try
            {
               throw new NotSupportedException();
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8854, this, value);
               throw;
            }
         }
      }

      #endregion

      /// <summary>
      /// Writes the definition's name. When there are arguments, it writes an opening text from the
      /// string table, each argument's text separated by another table text, and a closing text.
      /// For two arguments that is name, opening, first, separator, second, closing; with none,
      /// only the name.
      /// </summary>
      public override string ToString()
      {
         System.IO.StringWriter writer = null;
         ITypeCollection arguments = null;
         int index = 0;
         string text = null;

         try
         {
            // An invariant-culture writer keeps the text the same whatever the current culture.
            writer = new System.IO.StringWriter(CultureInfo.InvariantCulture);
            try
            {
               writer.Write(this.GenericType.Name.ToString());
               arguments = this.GenericArguments;
               if (arguments.Count > 0)
               {
                  writer.Write(Resources2.StringTable.adu(23209));
                  for (index = 0; index < arguments.Count; index++)
                  {
                     // The separator is written before every argument except the first, so no
                     // separator trails the last one.
                     if (index != 0)
                     {
                        writer.Write(Resources2.StringTable.adu(25498));
                     }
                     writer.Write(arguments[index].ToString());
                  }
                  writer.Write(Resources2.StringTable.adu(23214));
               }
               text = writer.ToString();
            }
            finally
            {
               // The writer is disposed in finally, so it is released even when an argument's
               // ToString throws.
               if (writer != null)
               {
                  writer.Dispose();
               }
            }
            return text;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8855, writer, arguments, index, text, this);
            throw;
         }
      }

      /// <summary>
      /// Leaves both fields null; GenericType must be assigned before most members can be read.
      /// </summary>
      public TypeInstanceDeclaration()
      {
         try
         {
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8856, this);
            throw;
         }
      }
   }
}
