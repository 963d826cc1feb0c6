/*
 * Writes a method's body as text through a formatter, or writes a single replacement string when
 * the configuration check fails or there is no body. Before the body is written, an
 * OutVariableCollector may walk it and copy selected variables into itemCache; the body is then
 * written with a parameter-name filter and compact mode swapped in and restored afterwards. The
 * nested helpers buffer indented text, look up attributes by namespace and name, and collect
 * parameter names or pointer usage by walking the code model. NamespaceNameEnumerator yields type
 * names that occur more than once across the listed namespaces of the referenced assemblies.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;
using CodeModelCopying;
using Configuration2;
using StringTable = Resources2.StringTable;

namespace CSharpOutput
{
	internal sealed partial class CSharpLanguage : ILanguage
	{
		private sealed partial class CSharpLanguageWriter : ILanguageWriter
		{
			private void WriteMethodBody(IBlockStatement body, IMethodDeclaration method)
			{
				// Both the configuration match and a non-null body are needed; otherwise the else
				// branch writes one string and no line break.
				if (this.configuration[StringTable.adu(11551)] == StringTable.adu(12733) && body != null)
				{
					if (this.SupportsOptionalParameters())
					{
						// The walk runs before WriteStatement, so the copied itemCache entries
						// already exist while the body is written.
						OutVariableCollector collector = new OutVariableCollector();
						collector.VisitBlockStatement(body);
						collector.CopyOutVariables(this.itemCache);
					}
					this.formatter.WriteLine();
					// This is true for an empty body or when the first statement does not start at
					// offset 0; then the opening text is marked with a weak offset 0. When the
					// first statement does start at 0, no marker is made.
					bool startsWithoutOffset = (((ICollection)body.Statements).Count == 0 || body.Statements[0].StartIlOffset != 0);
					IDisposable disposable = (startsWithoutOffset ? this.constituentOffsets.IlOffsetWeak(0) : null);
					// The try/finally ends the offset scope even if Write throws.
					try
					{
						this.formatter.Write(StringTable.adu(300));
					}
					finally
					{
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
					this.formatter.WriteLine();
					this.formatter.WriteIndent();
					// The filter holds this method's parameter names, and both values are put back
					// right after the body is written, so later writes see the earlier state.
					MemberNameFilter previousFilter = this.currentFilter;
					this.currentFilter = new MemberNameFilter(method);
					bool previousCompactMode = this.compactMode;
					this.compactMode = true;
					this.WriteStatement(body, this.formatter);
					this.currentFilter = previousFilter;
					this.compactMode = previousCompactMode;
					// This undoes the WriteIndent above, so the closing text goes back to the
					// outer level.
					this.formatter.WriteOutdent();
					// StartDefinitionEnd may return null, which the finally checks before
					// disposing.
					disposable = this.constituentOffsets.StartDefinitionEnd();
					try
					{
						this.formatter.Write(StringTable.adu(1313));
					}
					finally
					{
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
					this.formatter.WriteLine();
				}
				else
				{
					this.formatter.Write(StringTable.adu(28237));
				}
			}

			/// <summary>
			/// ITypeReference compares name and namespace; required and optional modifiers are
			/// unwrapped recursively, so a modified type matches like its element type. Any other
			/// IType kind returns false.
			/// </summary>
			private static bool IsTypeNamed(IType type, string typeNamespace, string name)
			{
				ITypeReference typeReference = (type as ITypeReference);
				if (typeReference != null)
				{
					return typeReference.Name == name && typeReference.Namespace == typeNamespace;
				}
				IRequiredModifier requiredModifier = (type as IRequiredModifier);
				if (requiredModifier != null)
				{
					return CSharpLanguage.CSharpLanguageWriter.IsTypeNamed(requiredModifier.ElementType, typeNamespace, name);
				}
				IOptionalModifier optionalModifier = (type as IOptionalModifier);
				if (optionalModifier != null)
				{
					return CSharpLanguage.CSharpLanguageWriter.IsTypeNamed(optionalModifier.ElementType, typeNamespace, name);
				}
				return false;
			}

			/// <summary>
			/// Returns the first attribute whose constructor's declaring type matches, or null when
			/// none matches or the provider has no attributes. The manual enumerator and
			/// IDisposable check behave like a foreach.
			/// </summary>
			private static ICustomAttribute FindCustomAttribute(ICustomAttributeProvider provider, string typeNamespace, string name)
			{
				IEnumerator enumerator = ((IEnumerable)provider.Attributes).GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ICustomAttribute attribute = (ICustomAttribute)enumerator.Current;
						IType type = attribute.Constructor.DeclaringType;
						if (CSharpLanguage.CSharpLanguageWriter.IsTypeNamed(type, typeNamespace, name))
						{
							return attribute;
						}
					}
				}
				finally
				{
					IDisposable disposable = (enumerator as IDisposable);
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				return null;
			}

			/// <summary>
			/// True when the name equals either of the two table strings.
			/// </summary>
			private bool IsConstructorName(IMethodReference method)
			{
				if (!(method.Name == StringTable.adu(9699)))
				{
					return method.Name == StringTable.adu(21538);
				}
				return true;
			}

			/// <summary>
			/// Only the address of a variable passed to a method whose declaring type carries the
			/// marker attribute gets recorded; all other calls are walked by the base class.
			/// </summary>
			internal sealed class OutVariableCollector : CodeModelWalker
			{
				private readonly Hashtable candidateValues = new Hashtable();

				private readonly Hashtable excludedVariables = new Hashtable();

				private readonly Hashtable outVariables = new Hashtable();

				public override void VisitMethodInvokeExpression(IMethodInvokeExpression value)
				{
					IMethodReferenceExpression methodReference = value.Method as IMethodReferenceExpression;
					if (methodReference != null)
					{
						// A declaring type that is only a reference, not an ITypeDeclaration,
						// falls through to the base walk.
						ITypeDeclaration declaringType = methodReference.Method.DeclaringType as ITypeDeclaration;
						if (declaringType != null)
						{
							bool hasMarkerAttribute = false;
							foreach (ICustomAttribute attribute in declaringType.Attributes)
							{
								ITypeReference attributeType = attribute.Constructor.DeclaringType as ITypeReference;
								// Only the attribute type's name is compared, not its namespace.
								if (attributeType != null && attributeType.Name == StringTable.adu(31774))
								{
									hasMarkerAttribute = true;
									break;
								}
							}
							if (hasMarkerAttribute)
							{
								foreach (IExpression argument in value.Arguments)
								{
									IAddressReferenceExpression addressReference = argument as IAddressReferenceExpression;
									if (addressReference != null)
									{
										IVariableReferenceExpression variableReference = addressReference.Expression as IVariableReferenceExpression;
										if (variableReference != null)
										{
											IVariableDeclaration variable = variableReference.Variable.Resolve();
											// The resolved declaration is the key, so passing the
											// same variable twice leaves one entry.
											this.outVariables[variable] = true;
											// Skipping VisitExpression means the address-of
											// expression and its variable are not walked.
											continue;
										}
									}
									this.VisitExpression(argument);
								}
								// Returning here keeps the base walker from visiting the arguments
								// a second time.
								this.VisitExpression(value.Method);
								return;
							}
						}
					}
					base.VisitMethodInvokeExpression(value);
				}

				/// <summary>
				/// A variable is copied only if it was passed by address, has a candidate value and
				/// is not excluded. Hashtable.Add throws if the target already holds that variable
				/// as a key.
				/// </summary>
				public void CopyOutVariables(Hashtable target)
				{
					foreach (IVariableDeclaration variable in this.outVariables.Keys)
					{
						if (this.candidateValues.ContainsKey(variable) && !this.excludedVariables.ContainsKey(variable))
						{
							target.Add(variable, this.candidateValues[variable]);
						}
					}
				}
			}

			/// <summary>
			/// Text accumulates in an invariant-culture StringWriter that ToString returns.
			/// Indentation is lazy: WriteIndent and WriteOutdent only change the level, and the
			/// indent string is written level times before the first text after WriteLine. For
			/// example, at level 2 after WriteLine, Write("x") emits the indent string twice and
			/// then x.
			/// </summary>
			internal sealed class CodeFormatter : IFormatter
			{
				private StringWriter buffer = new StringWriter(CultureInfo.InvariantCulture);

				/// <summary>
				/// This starts false, so text written before the first WriteLine gets no indent.
				/// </summary>
				private bool atLineStart;

				private int indentLevel = 0;

				public override string ToString()
				{
					return this.buffer.ToString();
				}

				public void Write(string value)
				{
					this.WriteIndentIfNeeded();
					this.buffer.Write(value);
				}

				public void WriteDeclaration(string value)
				{
					this.WriteIndentedText(value);
				}

				public void WriteDeclaration(string value, object target)
				{
					this.WriteIndentedText(value);
				}

				public void WriteComment(string value)
				{
					this.WriteStyledText(value, 8421504);
				}

				public void WriteLiteral(string value)
				{
					this.WriteStyledText(value, 8388608);
				}

				public void WriteKeyword(string value)
				{
					this.WriteStyledText(value, 128);
				}

				public void WriteIndent()
				{
					this.indentLevel++;
				}

				public void WriteLine()
				{
					this.buffer.WriteLine();
					this.atLineStart = true;
				}

				public void WriteOutdent()
				{
					// At a level of zero or below, the loop in WriteIndentIfNeeded writes no
					// indent.
					this.indentLevel--;
				}

				public void WriteReference(string value, string description, object target)
				{
					this.WriteIndentIfNeeded();
					this.buffer.Write(value);
				}

				public void WriteProperty(string name, string value)
				{
				}

				private void WriteIndentedText(string value)
				{
					this.WriteIndentIfNeeded();
					this.buffer.Write(value);
				}

				private void WriteStyledText(string value, int color)
				{
					this.WriteIndentIfNeeded();
					this.buffer.Write(value);
				}

				private void WriteIndentIfNeeded()
				{
					if (this.atLineStart)
					{
						for (int i = 0; i < this.indentLevel; i++)
						{
							this.buffer.Write(StringTable.adu(25424));
						}
						this.atLineStart = false;
					}
				}
			}

			internal sealed class VariableSlotMap : CodeModelWalker
			{
				private Hashtable slotByName = new Hashtable();

				/// <summary>
				/// The lookup uses the variable's name, so two variables with the same name share
				/// one slot. Unknown names give 0.
				/// </summary>
				public int GetSlot(IVariableDeclaration variable)
				{
					if (this.slotByName.Contains(variable.Name))
					{
						return (int)this.slotByName[variable.Name];
					}
					return 0;
				}
			}

			internal sealed class MemberNameFilter : CodeModelWalker
			{
				private ArrayList parameterNames = new ArrayList();

				/// <summary>
				/// Walking the method in the constructor fills the list, so IsNameAvailable works
				/// right away.
				/// </summary>
				public MemberNameFilter(IMethodDeclaration method)
				{
					this.VisitMethodDeclaration(method);
				}

				public bool IsNameAvailable(string name)
				{
					return !this.parameterNames.Contains(name);
				}

				public override void VisitMethodDeclaration(IMethodDeclaration value)
				{
					for (int i = 0; i < ((ICollection)value.Parameters).Count; i++)
					{
						IParameterDeclaration parameter = value.Parameters[i];
						// Null or empty parameter names are not recorded, so they never block a
						// name.
						if (parameter != null && parameter.Name != null && parameter.Name.Length > 0)
						{
							this.parameterNames.Add(parameter.Name);
						}
					}
					base.VisitMethodDeclaration(value);
				}
			}

			internal sealed class PointerTypeDetector : CodeModelWalker
			{
				private bool isPointer = false;

				public bool HasPointerType()
				{
					return this.isPointer;
				}

				/// <summary>
				/// The flag is never cleared, so once any walk sees a pointer type, HasPointerType
				/// stays true. The base method is not called, so the pointer's element type is not
				/// walked.
				/// </summary>
				public override void VisitPointerType(IPointerType type)
				{
					this.isPointer = true;
				}
			}

			internal sealed class NamespaceNameEnumerator : IEnumerable
			{
				private ArrayList namespaces = new ArrayList();

				private ArrayList seenNames = new ArrayList();

				private ArrayList duplicateNames = new ArrayList();

				/// <summary>
				/// Collects the modules owning the namespace's types, then their assembly
				/// references plus their own assemblies, without repeats. It then scans every type
				/// in every module of those assemblies.
				/// </summary>
				public NamespaceNameEnumerator(ICollection namespaceNames, INamespace namespaceValue)
				{
					this.namespaces.AddRange(namespaceNames);
					ArrayList modules = new ArrayList();
					ArrayList assemblies = new ArrayList();
					foreach (ITypeDeclaration typeDeclaration in namespaceValue.Types)
					{
						IModule module = typeDeclaration.Owner as IModule;
						if (module != null && !modules.Contains(module))
						{
							modules.Add(module);
							foreach (IAssemblyReference assemblyReference in module.AssemblyReferences)
							{
								if (!assemblies.Contains(assemblyReference))
								{
									assemblies.Add(assemblyReference);
								}
							}
							if (!assemblies.Contains(module.Assembly))
							{
								assemblies.Add(module.Assembly);
							}
						}
					}
					foreach (IAssemblyReference assemblyReference in assemblies)
					{
						IAssembly assembly = assemblyReference.Resolve();
						// If any assembly fails to resolve, the duplicates found so far are
						// dropped and scanning stops, so the enumerator yields nothing.
						if (assembly == null)
						{
							this.duplicateNames.Clear();
							break;
						}
						foreach (IModule assemblyModule in assembly.Modules)
						{
							foreach (ITypeDeclaration typeDeclaration in assemblyModule.Types)
							{
								this.CollectTypeNames(typeDeclaration);
							}
						}
					}
				}

				public IEnumerator GetEnumerator()
				{
					return this.duplicateNames.GetEnumerator();
				}

				private void CollectTypeNames(ITypeDeclaration typeDeclaration)
				{
					if (this.IsInListedNamespace(typeDeclaration))
					{
						string name = typeDeclaration.Name;
						// Generic types get a separator and their argument count added, so a type
						// with two generic arguments is named name + separator + "2" and does not
						// clash with a non-generic type of the same name.
						if (((ICollection)typeDeclaration.GenericArguments).Count != 0)
						{
							int count = ((ICollection)typeDeclaration.GenericArguments).Count;
							name = name + StringTable.adu(31489) + count.ToString(CultureInfo.InvariantCulture);
						}
						if (this.seenNames.Contains(name))
						{
							// A name seen three times is still listed once.
							if (!this.duplicateNames.Contains(name))
							{
								this.duplicateNames.Add(name);
							}
						}
						else
						{
							this.seenNames.Add(name);
						}
					}
					// Nested types are scanned whether or not the outer type matched; their
					// namespace is judged through their owners.
					foreach (ITypeDeclaration nestedType in typeDeclaration.NestedTypes)
					{
						this.CollectTypeNames(nestedType);
					}
				}

				/// <summary>
				/// A nested type resolves its owning type and recurses until it reaches a top-level
				/// type, whose namespace is checked against the list.
				/// </summary>
				private bool IsInListedNamespace(ITypeDeclaration typeDeclaration)
				{
					ITypeReference ownerType = typeDeclaration.Owner as ITypeReference;
					if (ownerType != null)
					{
						return this.IsInListedNamespace(ownerType.Resolve());
					}
					return this.namespaces.Contains(typeDeclaration.Namespace);
				}
			}

			internal enum NumberFormatStyle
			{
				/// <summary>
				/// Default is 0, which is also the value of default(NumberFormatStyle).
				/// </summary>
				Default = 0,
				Decimal = 1,
				Hexadecimal = 2
			}
		}
	}
}
