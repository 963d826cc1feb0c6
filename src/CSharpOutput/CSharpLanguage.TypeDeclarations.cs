/*
 * Writes C# source text for a type declaration and for single fields through the shared formatter.
 * WriteTypeDeclaration saves the current type and the enclosing-type list, then writes
 * documentation, filtered attributes, a visibility keyword and a header. The header is chosen by
 * the checks for delegate, enumeration, value type, interface or other type. When a configuration
 * option allows, it then writes a body. For explicit or sequential layouts the body follows
 * metadata order; otherwise members are grouped by kind and filtered by visibility, and nested
 * types recurse into the same method. WriteFieldDeclaration writes one field, swapping
 * currentDeclaringType around the write, and the private helpers feed both writers.
 */
using System;
using Reflector.CodeModel;
using System.Collections;
using System.Globalization;
using Configuration2;

namespace CSharpOutput
{
	internal sealed partial class CSharpLanguage : ILanguage
	{
		private sealed partial class CSharpLanguageWriter : ILanguageWriter
		{
			public void WriteTypeDeclaration(ITypeDeclaration type)
			{
				// The null check runs before any shared state is touched, so a failed call leaves
				// currentType and enclosingTypes unchanged.
				if (type == null)
				{
					throw new ArgumentNullException(Resources2.StringTable.adu(21607));
				}
				// A type with an empty namespace and this one fixed name produces no output at
				// all. Because this returns before the state swap, nothing needs restoring.
				if (type.Namespace.Length == 0 && type.Name == Resources2.StringTable.adu(25173))
				{
					return;
				}
				// currentType and enclosingTypes are saved here and restored at the end. That lets
				// the recursive call for nested types change them and still leave the outer type's
				// values in place afterwards.
				ITypeDeclaration typeDeclaration = currentType;
				currentType = type;
				ArrayList list = enclosingTypes;
				enclosingTypes = dlw(type);
				// The scope from constituentOffsets.StartType is disposed when the using block
				// ends, so the whole header and body are recorded inside it.
				using (IDisposable typeScope = constituentOffsets.StartType(type))
				{
					WriteDocumentation(type, formatter);
					bool flag = true;
					// Attributes are written only when this configuration option equals the fixed
					// value and the type has at least one. A copy is filtered so that
					// type.Attributes itself is not modified.
					if (configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733) && type.Attributes.Count > 0)
					{
						ArrayList arrayList = new ArrayList();
						arrayList.AddRange(type.Attributes);
						int i = 0;
						// The index advances only when nothing was removed. After RemoveAt the
						// next attribute shifts into slot i, so it is checked without being
						// skipped.
						while (i < arrayList.Count)
						{
							ICustomAttribute customAttribute = (ICustomAttribute)arrayList[i];
							bool removed = false;
							// An attribute of this named type is dropped when its first argument
							// is a literal equal to the name of a property that takes parameters.
							// For example, an argument equal to the name of such a property
							// removes the attribute from the written list.
							if (IsTypeNamed(customAttribute.Constructor.DeclaringType, Resources2.StringTable.adu(30767), Resources2.StringTable.adu(30792)))
							{
								foreach (IPropertyDeclaration item in type.Properties)
								{
									if (item.Parameters.Count > 0)
									{
										ILiteralExpression literalExpression = customAttribute.Arguments[0] as ILiteralExpression;
										if (literalExpression != null && item.Name.Equals(literalExpression.Value))
										{
											arrayList.RemoveAt(i);
											removed = true;
											break;
										}
									}
								}
							}
							// flag is never changed, so any attribute of this second named type
							// that survived the first test is always dropped.
							if (!removed && flag && IsTypeNamed(customAttribute.Constructor.DeclaringType, Resources2.StringTable.adu(25276), Resources2.StringTable.adu(30825)))
							{
								arrayList.RemoveAt(i);
								removed = true;
							}
							if (!removed)
							{
								i++;
							}
						}
						// All remaining attributes share one bracketed group on a single line,
						// with the separator written before every entry except the first.
						if (arrayList.Count > 0)
						{
							formatter.Write(Resources2.StringTable.adu(21303));
							for (int j = 0; j < arrayList.Count; j++)
							{
								if (j != 0)
								{
									formatter.Write(Resources2.StringTable.adu(25498));
								}
								WriteAttribute((ICustomAttribute)arrayList[j], formatter);
							}
							formatter.Write(Resources2.StringTable.adu(13301));
							formatter.WriteLine();
						}
					}
					// Private and NestedAssembly write the same keyword. Any visibility not listed
					// throws NotSupportedException before anything else of the header is written.
					switch (type.Visibility)
					{
						case TypeVisibility.Public:
						case TypeVisibility.NestedPublic:
							formatter.WriteKeyword(Resources2.StringTable.adu(28185));
							break;
						case TypeVisibility.Private:
						case TypeVisibility.NestedAssembly:
							formatter.WriteKeyword(Resources2.StringTable.adu(30556));
							break;
						case TypeVisibility.NestedPrivate:
							formatter.WriteKeyword(Resources2.StringTable.adu(28194));
							break;
						case TypeVisibility.NestedFamily:
							formatter.WriteKeyword(Resources2.StringTable.adu(28638));
							break;
						case TypeVisibility.NestedFamilyAndAssembly:
							formatter.WriteKeyword(Resources2.StringTable.adu(30875));
							break;
						case TypeVisibility.NestedFamilyOrAssembly:
							formatter.WriteKeyword(Resources2.StringTable.adu(30850));
							break;
						default:
							throw new NotSupportedException();
					}
					formatter.Write(Resources2.StringTable.adu(186));
					// flag2 records whether an entry has already been written after the name, so
					// later entries use the list separator instead of the opening one.
					bool flag2 = false;
					bool flag3 = MemberNameFormatter.IsEnumeration(type);
					if (MemberNameFormatter.IsDelegate(type))
					{
						// The delegate's signature comes from its method with this fixed name. If
						// that method is absent, a comment is written in place of both the return
						// type and the parameter list.
						IMethodDeclaration methodSignature = MemberNameFormatter.GetMethod(type, Resources2.StringTable.adu(21509));
						// dla looks for pointer types in the signature method; when one is found,
						// an extra keyword is written before the delegate keyword.
						if (dla(methodSignature))
						{
							formatter.WriteKeyword(Resources2.StringTable.adu(30421));
							formatter.Write(Resources2.StringTable.adu(186));
						}
						formatter.WriteKeyword(Resources2.StringTable.adu(28404));
						formatter.Write(Resources2.StringTable.adu(186));
						if (methodSignature != null)
						{
							WriteType(methodSignature.ReturnType.Type, formatter);
						}
						else
						{
							formatter.WriteComment(Resources2.StringTable.adu(25503));
						}
						formatter.Write(Resources2.StringTable.adu(186));
						WriteDeclaration(type.Name, type, formatter);
						// dlu passes only the generic parameters this type adds to its owner's, so
						// a nested type does not repeat its outer type's parameters.
						WriteGenericParameters(dlu(type), formatter);
						formatter.Write(Resources2.StringTable.adu(21201));
						if (methodSignature != null)
						{
							WriteParameters(methodSignature.Parameters, formatter, configuration);
						}
						else
						{
							formatter.WriteComment(Resources2.StringTable.adu(25503));
						}
						formatter.Write(Resources2.StringTable.adu(3103));
						WriteGenericConstraints(dlu(type), formatter);
					}
					else if (flag3)
					{
						formatter.WriteKeyword(Resources2.StringTable.adu(28431));
						formatter.Write(Resources2.StringTable.adu(186));
						WriteDeclaration(type.Name, type, formatter);
						// The underlying type is taken from the first field that has both
						// special-name flags and whose type is neither the enumeration itself nor
						// this named type. The loop stops at the first match, and nothing is
						// written when no field matches.
						for (int k = 0; k < type.Fields.Count; k++)
						{
							IFieldDeclaration fieldDeclaration = type.Fields[k];
							if (fieldDeclaration.SpecialName && fieldDeclaration.RuntimeSpecialName && !Equals(fieldDeclaration.FieldType, type) && !IsTypeNamed(fieldDeclaration.FieldType, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23362)))
							{
								formatter.Write(Resources2.StringTable.adu(25493));
								WriteType(fieldDeclaration.FieldType, formatter);
								flag2 = true;
								break;
							}
						}
					}
					else
					{
						// A value type counts here only when it is not abstract; an abstract value
						// type falls through to the interface and class checks.
						if (MemberNameFormatter.IsValueType(type) && !type.Abstract)
						{
							formatter.WriteKeyword(Resources2.StringTable.adu(30403));
							formatter.Write(Resources2.StringTable.adu(186));
							WriteDeclaration(type.Name, type, formatter);
							WriteGenericParameters(dlu(type), formatter);
						}
						else if (type.Interface)
						{
							formatter.WriteKeyword(Resources2.StringTable.adu(28242));
							formatter.Write(Resources2.StringTable.adu(186));
							WriteDeclaration(type.Name, type, formatter);
							WriteGenericParameters(dlu(type), formatter);
						}
						else
						{
							// Abstract together with sealed writes a single keyword, the same one
							// the field writer uses for static fields, instead of the two separate
							// keywords below.
							if (type.Abstract && type.Sealed)
							{
								formatter.WriteKeyword(Resources2.StringTable.adu(30394));
								formatter.Write(Resources2.StringTable.adu(186));
							}
							else
							{
								if (type.Abstract)
								{
									formatter.WriteKeyword(Resources2.StringTable.adu(30504));
									formatter.Write(Resources2.StringTable.adu(186));
								}
								if (type.Sealed)
								{
									formatter.WriteKeyword(Resources2.StringTable.adu(28467));
									formatter.Write(Resources2.StringTable.adu(186));
								}
							}
							formatter.WriteKeyword(Resources2.StringTable.adu(28489));
							formatter.Write(Resources2.StringTable.adu(186));
							WriteDeclaration(type.Name, type, formatter);
							WriteGenericParameters(dlu(type), formatter);
							ITypeReference baseType = type.BaseType;
							// The base type is written only when it exists and is not this named
							// type. Either way the interfaces follow with the correct separator,
							// because flag2 tells them whether a base type came first.
							if (baseType != null && !IsTypeNamed(baseType, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(1210)))
							{
								formatter.Write(Resources2.StringTable.adu(25493));
								WriteType(baseType, formatter);
								flag2 = true;
							}
						}
						foreach (ITypeReference @interface in type.Interfaces)
						{
							formatter.Write(flag2 ? Resources2.StringTable.adu(25498) : Resources2.StringTable.adu(25493));
							WriteType(@interface, formatter);
							flag2 = true;
						}
						WriteGenericConstraints(dlu(type), formatter);
					}
					// The full name and assembly are attached as formatter properties, not as
					// written text.
					formatter.WriteProperty(Resources2.StringTable.adu(1346), MemberNameFormatter.GetFullName(type));
					dkg(MemberNameFormatter.GetAssemblyReference(type), formatter);
					// Without this option only the header line is produced. With it, delegates get
					// a terminator, and every other type gets a braced, indented body.
					if (configuration[Resources2.StringTable.adu(11518)] == Resources2.StringTable.adu(12733))
					{
						if (MemberNameFormatter.IsDelegate(type))
						{
							formatter.Write(Resources2.StringTable.adu(28237));
							formatter.WriteLine();
						}
						else
						{
							// flag4 marks that a section has already been written, so each later
							// section is preceded by a blank line.
							bool flag4 = false;
							formatter.WriteLine();
							formatter.Write(Resources2.StringTable.adu(300));
							formatter.WriteLine();
							formatter.WriteIndent();
							// For types whose layout attribute is explicit or sequential, members
							// keep metadata order so their layout can be read from the output.
							// This path ignores configuration.Visibility and writes no section
							// comments.
							if (dlf(type) || dlg(type))
							{
								ArrayList arrayList2 = new ArrayList();
								arrayList2.AddRange(type.Fields);
								arrayList2.AddRange(type.Methods);
								arrayList2.AddRange(type.Properties);
								arrayList2.AddRange(type.Events);
								// Each property replaces its accessor methods in the list. With a
								// setter, it moves into the setter's slot; with a getter, it then
								// moves again into the getter's slot, so both accessor entries
								// disappear and the property ends up at the getter's position.
								foreach (IPropertyDeclaration item2 in type.Properties)
								{
									IMethodDeclaration methodDeclaration = null;
									if (item2.GetMethod != null)
									{
										methodDeclaration = item2.GetMethod.Resolve();
									}
									IMethodDeclaration methodDeclaration2 = null;
									if (item2.SetMethod != null)
									{
										methodDeclaration2 = item2.SetMethod.Resolve();
									}
									// The property is removed before the index is read again,
									// because its removal may shift the setter's position by one.
									int num = arrayList2.IndexOf(methodDeclaration2);
									if (num != -1)
									{
										arrayList2.Remove(item2);
										num = arrayList2.IndexOf(methodDeclaration2);
										arrayList2[num] = item2;
									}
									int num2 = arrayList2.IndexOf(methodDeclaration);
									if (num2 != -1)
									{
										arrayList2.Remove(item2);
										num2 = arrayList2.IndexOf(methodDeclaration);
										arrayList2[num2] = item2;
									}
								}
								// Event accessors are only removed and not replaced, so each event
								// keeps the position it was given when the list was built.
								foreach (IEventDeclaration item3 in type.Events)
								{
									IMethodDeclaration methodDeclaration3 = null;
									if (item3.AddMethod != null)
									{
										methodDeclaration3 = item3.AddMethod.Resolve();
									}
									IMethodDeclaration methodDeclaration4 = null;
									if (item3.RemoveMethod != null)
									{
										methodDeclaration4 = item3.RemoveMethod.Resolve();
									}
									IMethodDeclaration methodDeclaration5 = null;
									if (item3.InvokeMethod != null)
									{
										methodDeclaration5 = item3.InvokeMethod.Resolve();
									}
									arrayList2.Remove(methodDeclaration3);
									arrayList2.Remove(methodDeclaration4);
									arrayList2.Remove(methodDeclaration5);
								}
								int num3 = 0;
								foreach (IMemberDeclaration item4 in arrayList2)
								{
									IFieldDeclaration fieldDeclaration2 = item4 as IFieldDeclaration;
									if (fieldDeclaration2 != null)
									{
										WriteFieldDeclaration(fieldDeclaration2);
										formatter.WriteLine();
									}
									IMethodDeclaration methodDeclaration6 = item4 as IMethodDeclaration;
									if (methodDeclaration6 != null)
									{
										WriteMethodDeclaration(methodDeclaration6);
										// After the last member, the extra line is skipped when
										// dln reports that the method ends its own last line.
										if (num3 != arrayList2.Count - 1 || !dln(methodDeclaration6))
										{
											formatter.WriteLine();
										}
									}
									IPropertyDeclaration propertyDeclaration = item4 as IPropertyDeclaration;
									if (propertyDeclaration != null)
									{
										WritePropertyDeclaration(propertyDeclaration);
										formatter.WriteLine();
									}
									IEventDeclaration eventDeclaration = item4 as IEventDeclaration;
									if (eventDeclaration != null)
									{
										WriteEventDeclaration(eventDeclaration);
										formatter.WriteLine();
									}
									num3++;
								}
							}
							else
							{
								// Backing fields of events are collected first so that they are
								// not written a second time as ordinary fields.
								ArrayList arrayList3 = new ArrayList();
								foreach (IEventDeclaration item5 in type.Events)
								{
									IFieldReference fieldReference = FindEventBackingField(item5);
									if (fieldReference != null)
									{
										arrayList3.Add(fieldReference);
									}
								}
								ArrayList arrayList4 = new ArrayList();
								foreach (IFieldDeclaration item6 in MemberNameFormatter.GetFields(type, configuration.Visibility))
								{
									// Fields with both special-name flags are hidden unless their
									// type is the declaring type itself. Event backing fields are
									// hidden as well.
									if ((!item6.SpecialName || !item6.RuntimeSpecialName || Equals(item6.FieldType, type)) && !arrayList3.Contains(item6))
									{
										arrayList4.Add(item6);
									}
								}
								if (arrayList4.Count > 0)
								{
									if (flag4)
									{
										formatter.WriteLine();
									}
									flag4 = true;
									IFieldDeclaration[] array = null;
									// Enumeration members go through dlr to be ordered by value
									// and are written by name only, with a separator after every
									// member except the last.
									if (flag3)
									{
										array = dlr(arrayList4);
									}
									else if (configuration[Resources2.StringTable.adu(11401)] != Resources2.StringTable.adu(12733))
									{
										formatter.WriteComment(Resources2.StringTable.adu(30900));
										formatter.WriteLine();
									}
									if (array != null)
									{
										for (int l = 0; l < array.Length; l++)
										{
											IFieldDeclaration fieldDeclaration3 = array[l];
											formatter.WriteDeclaration(fieldDeclaration3.Name, fieldDeclaration3);
											if (l != array.Length - 1)
											{
												formatter.Write(Resources2.StringTable.adu(10017));
											}
											formatter.WriteLine();
										}
									}
									else
									{
										for (int m = 0; m < arrayList4.Count; m++)
										{
											IFieldDeclaration fieldDeclaration4 = (IFieldDeclaration)arrayList4[m];
											WriteFieldDeclaration(fieldDeclaration4);
											if (flag3 && m != arrayList4.Count - 1)
											{
												formatter.Write(Resources2.StringTable.adu(10017));
											}
											formatter.WriteLine();
										}
									}
								}
								ICollection collection = MemberNameFormatter.GetEvents(type, configuration.Visibility);
								if (collection.Count > 0)
								{
									if (flag4)
									{
										formatter.WriteLine();
									}
									flag4 = true;
									if (configuration[Resources2.StringTable.adu(11401)] != Resources2.StringTable.adu(12733))
									{
										formatter.WriteComment(Resources2.StringTable.adu(30913));
										formatter.WriteLine();
									}
									int num4 = 0;
									foreach (IEventDeclaration item7 in collection)
									{
										WriteEventDeclaration(item7);
										formatter.WriteLine();
										// When this option equals the fixed value, a blank line
										// separates consecutive events, but none follows the last
										// one.
										if (configuration[Resources2.StringTable.adu(11551)] == Resources2.StringTable.adu(12733) && num4 != collection.Count - 1)
										{
											formatter.WriteLine();
										}
										num4++;
									}
								}
								ArrayList arrayList5 = new ArrayList();
								arrayList5.AddRange(MemberNameFormatter.GetMethods(type, configuration.Visibility));
								// Accessor methods are removed here because their property or
								// event writes them. n is decremented after each removal so the
								// element shifted into slot n is still checked.
								for (int n = 0; n < arrayList5.Count; n++)
								{
									IMethodDeclaration methodDeclaration7 = (IMethodDeclaration)arrayList5[n];
									if (dlb(methodDeclaration7, type))
									{
										arrayList5.RemoveAt(n);
										n--;
									}
								}
								if (arrayList5.Count > 0)
								{
									if (flag4)
									{
										formatter.WriteLine();
									}
									flag4 = true;
									if (configuration[Resources2.StringTable.adu(11401)] != Resources2.StringTable.adu(12733))
									{
										formatter.WriteComment(Resources2.StringTable.adu(30926));
										formatter.WriteLine();
									}
									int num5 = 0;
									foreach (IMethodDeclaration item8 in arrayList5)
									{
										WriteMethodDeclaration(item8);
										if (num5 != arrayList5.Count - 1 || !dln(item8))
										{
											formatter.WriteLine();
										}
										num5++;
									}
								}
								ICollection collection2 = MemberNameFormatter.GetProperties(type, configuration.Visibility);
								if (collection2.Count > 0)
								{
									if (flag4)
									{
										formatter.WriteLine();
									}
									flag4 = true;
									if (configuration[Resources2.StringTable.adu(11401)] != Resources2.StringTable.adu(12733))
									{
										formatter.WriteComment(Resources2.StringTable.adu(30943));
										formatter.WriteLine();
									}
									int num6 = 0;
									foreach (IPropertyDeclaration item9 in collection2)
									{
										WritePropertyDeclaration(item9);
										formatter.WriteLine();
										if (configuration[Resources2.StringTable.adu(11551)] == Resources2.StringTable.adu(12733) && num6 != collection2.Count - 1)
										{
											formatter.WriteLine();
										}
										num6++;
									}
								}
							}
							// Nested types are written in both layout paths, after all other
							// members, and each one recurses into WriteTypeDeclaration with its
							// own state swap.
							ICollection collection3 = MemberNameFormatter.GetNestedTypes(type, configuration.Visibility);
							if (collection3.Count > 0)
							{
								if (flag4)
								{
									formatter.WriteLine();
								}
								flag4 = true;
								if (configuration[Resources2.StringTable.adu(11401)] != Resources2.StringTable.adu(12733))
								{
									formatter.WriteComment(Resources2.StringTable.adu(30964));
									formatter.WriteLine();
								}
								int num7 = 0;
								foreach (ITypeDeclaration item10 in collection3)
								{
									if (num7 != 0)
									{
										formatter.WriteLine();
									}
									WriteTypeDeclaration(item10);
									num7++;
								}
							}
							// The outdent and closing text balance the indent written after the
							// opening text, so they must stay paired with it.
							formatter.WriteOutdent();
							formatter.Write(Resources2.StringTable.adu(1313));
							formatter.WriteLine();
						}
					}
					else
					{
						formatter.WriteLine();
					}
				}
				// The restore happens after the using block, so the offset scope closes before
				// currentType and enclosingTypes revert.
				currentType = typeDeclaration;
				enclosingTypes = list;
			}

			public void WriteFieldDeclaration(IFieldDeclaration field)
			{
				if (field == null)
				{
					throw new ArgumentNullException(Resources2.StringTable.adu(21607));
				}
				// currentDeclaringType is swapped for the field's declaring type during the write
				// and put back at the end, so a nested call sees the field's own type.
				IType type = currentDeclaringType;
				currentDeclaringType = field.DeclaringType;
				WriteDocumentation(field, formatter);
				// Field attributes go on their own line, and only when the same option as for type
				// attributes equals the fixed value.
				if (configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733) && field.Attributes.Count > 0)
				{
					WriteAttributes(field, formatter);
					formatter.WriteLine();
				}
				using (IDisposable fieldScope = constituentOffsets.StartField(field))
				{
					// Enumeration members skip the visibility, modifier and type; they are written
					// as name and initializer only, without the terminator.
					if (!dlt(field))
					{
						switch (field.Visibility)
						{
							case FieldVisibility.Public:
								formatter.WriteKeyword(Resources2.StringTable.adu(28185));
								break;
							case FieldVisibility.Private:
								formatter.WriteKeyword(Resources2.StringTable.adu(28194));
								break;
							// A private-scope field has no matching keyword, so a comment is
							// written in its place.
							case FieldVisibility.PrivateScope:
								formatter.WriteComment(Resources2.StringTable.adu(30985));
								break;
							case FieldVisibility.Assembly:
								formatter.WriteKeyword(Resources2.StringTable.adu(30556));
								break;
							case FieldVisibility.Family:
								formatter.WriteKeyword(Resources2.StringTable.adu(28638));
								break;
							case FieldVisibility.FamilyOrAssembly:
								formatter.WriteKeyword(Resources2.StringTable.adu(30850));
								break;
							case FieldVisibility.FamilyAndAssembly:
								formatter.WriteKeyword(Resources2.StringTable.adu(30875));
								break;
							default:
								throw new NotSupportedException();
						}
						formatter.Write(Resources2.StringTable.adu(186));
						if (dla(field))
						{
							formatter.WriteKeyword(Resources2.StringTable.adu(30421));
							formatter.Write(Resources2.StringTable.adu(186));
						}
						// Static together with literal writes one keyword; only otherwise are the
						// separate static and read-only keywords considered.
						if (field.Static && field.Literal)
						{
							formatter.WriteKeyword(Resources2.StringTable.adu(28726));
							formatter.Write(Resources2.StringTable.adu(186));
						}
						else
						{
							if (field.Static)
							{
								formatter.WriteKeyword(Resources2.StringTable.adu(30394));
								formatter.Write(Resources2.StringTable.adu(186));
							}
							if (field.ReadOnly)
							{
								formatter.WriteKeyword(Resources2.StringTable.adu(30582));
								formatter.Write(Resources2.StringTable.adu(186));
							}
						}
						WriteType(field.FieldType, formatter);
						formatter.Write(Resources2.StringTable.adu(186));
					}
					WriteDeclaration(field.Name, field, formatter);
					byte[] array = null;
					IExpression initializer = field.Initializer;
					if (initializer != null)
					{
						ILiteralExpression literalExpression = initializer as ILiteralExpression;
						// A byte-array literal is not written inline. After the terminator, a
						// comment reports its length instead, e.g. a 16-element array gives a
						// comment built around the number 16.
						if (literalExpression != null && literalExpression.Value != null && literalExpression.Value is byte[])
						{
							array = (byte[])literalExpression.Value;
						}
						else
						{
							formatter.Write(Resources2.StringTable.adu(21244));
							WriteExpression(initializer, formatter);
						}
					}
					if (!dlt(field))
					{
						formatter.Write(Resources2.StringTable.adu(28237));
					}
					if (array != null)
					{
						formatter.WriteComment(Resources2.StringTable.adu(31014) + array.Length.ToString(CultureInfo.InvariantCulture) + Resources2.StringTable.adu(30749));
					}
					// The declaring type and its assembly are attached as properties only when the
					// declaring type is a type reference.
					dkf(field.DeclaringType as ITypeReference, formatter);
				}
				currentDeclaringType = type;
			}

			/// <summary>
			/// The types that enclose a type, innermost first.
			/// </summary>
			private ArrayList dlw(ITypeDeclaration type)
			{
				ArrayList list = new ArrayList();
				// The walk follows Owner while it is a type reference. For C nested in B nested in
				// A, the result is [B, A]; a top-level type gives an empty list.
				for (ITypeReference owner = type.Owner as ITypeReference; owner != null; owner = owner.Owner as ITypeReference)
				{
					list.Add(owner);
				}
				return list;
			}

			/// <summary>
			/// A member whose signature or body uses a pointer type is unsafe.
			/// </summary>
			private bool dla(object member)
			{
				// Only methods and fields are visited; for any other object, the result comes from
				// a detector that visited nothing.
				PointerTypeDetector detector = new PointerTypeDetector();
				if (member is IMethodDeclaration)
				{
					detector.VisitMethodDeclaration((IMethodDeclaration)member);
				}
				else if (member is IFieldDeclaration)
				{
					detector.VisitFieldDeclaration((IFieldDeclaration)member);
				}
				return detector.HasPointerType();
			}

			/// <summary>
			/// The generic parameters a type adds to those of its owner.
			/// </summary>
			private ICollection dlu(ITypeDeclaration type)
			{
				ITypeReference owner = type.Owner as ITypeReference;
				ArrayList list = new ArrayList();
				// Generic arguments of a nested type begin with its owner's. With two on the owner
				// and three on the type, i starts at 2 and only the third is returned, so a type
				// whose count equals its owner's returns none.
				for (int i = (owner != null) ? owner.GenericArguments.Count : 0; i < type.GenericArguments.Count; i++)
				{
					list.Add(type.GenericArguments[i]);
				}
				return list;
			}

			/// <summary>
			/// The assembly of a type or member, as a property.
			/// </summary>
			private void dkg(IAssemblyReference assembly, IFormatter formatter)
			{
				if (assembly != null)
				{
					// The assembly is written through its ToString form, and a null reference
					// writes nothing.
					formatter.WriteProperty("Assembly", assembly.ToString());
				}
			}

			/// <summary>
			/// Every member ends with its declaring type and that type's assembly as properties.
			/// </summary>
			private void dkf(ITypeReference declaringType, IFormatter formatter)
			{
				if (declaringType != null)
				{
					formatter.WriteProperty("Declaring Type", MemberNameFormatter.GetFullName(declaringType));
					dkg(MemberNameFormatter.GetAssemblyReference(declaringType), formatter);
				}
			}

			/// <summary>
			/// The layout kind named by a type's layout attribute, as an enum member or its
			/// number; null without one.
			/// </summary>
			private static string GetLayoutKind(ITypeDeclaration type)
			{
				// The first argument may be a field reference, whose field name is returned, or a
				// numeric literal, which is mapped through LayoutKind.
				ICustomAttribute attribute = FindCustomAttribute(type, "System.Runtime.InteropServices", "StructLayoutAttribute");
				if (attribute == null || attribute.Arguments.Count == 0)
				{
					return null;
				}
				IFieldReferenceExpression fieldReferenceExpression = attribute.Arguments[0] as IFieldReferenceExpression;
				if (fieldReferenceExpression != null)
				{
					return fieldReferenceExpression.Field.Name;
				}
				ILiteralExpression literalExpression = attribute.Arguments[0] as ILiteralExpression;
				if (literalExpression != null && literalExpression.Value is IConvertible)
				{
					// With a literal 2, Enum.GetName returns "Explicit". A number with no
					// LayoutKind member returns null, and a value outside the int range makes
					// Convert.ToInt32 throw.
					return Enum.GetName(typeof(System.Runtime.InteropServices.LayoutKind), Convert.ToInt32(literalExpression.Value, CultureInfo.InvariantCulture));
				}
				return null;
			}

			/// <summary>
			/// Explicit layout.
			/// </summary>
			private bool dlf(ITypeDeclaration type)
			{
				return GetLayoutKind(type) == "Explicit";
			}

			/// <summary>
			/// Sequential layout.
			/// </summary>
			private bool dlg(ITypeDeclaration type)
			{
				return GetLayoutKind(type) == "Sequential";
			}

			/// <summary>
			/// A method whose body is written ends its own last line.
			/// </summary>
			private bool dln(IMethodDeclaration method)
			{
				// dln is used to drop the trailing blank line after the last method, since that
				// method's block already closes its line.
				return configuration[Resources2.StringTable.adu(11551)] == Resources2.StringTable.adu(12733) && method.Body is IBlockStatement;
			}

			/// <summary>
			/// The members of an enumeration in the order of their values; members whose value is
			/// not a number keep their place relative to each other.
			/// </summary>
			private IFieldDeclaration[] dlr(ArrayList fields)
			{
				// The sort is an insertion sort that shifts only while the comparison is strictly
				// positive, so equal values keep their order. A member that compares as 0 stops a
				// later member from moving past it: [3, X, 1] with X non-numeric stays unchanged.
				IFieldDeclaration[] array = (IFieldDeclaration[])fields.ToArray(typeof(IFieldDeclaration));
				for (int i = 1; i < array.Length; i++)
				{
					IFieldDeclaration field = array[i];
					int j = i - 1;
					while (j >= 0 && CompareEnumValues(array[j], field) > 0)
					{
						array[j + 1] = array[j];
						j--;
					}
					array[j + 1] = field;
				}
				return array;
			}

			private static int CompareEnumValues(IFieldDeclaration left, IFieldDeclaration right)
			{
				ILiteralExpression leftValue = left.Initializer as ILiteralExpression;
				ILiteralExpression rightValue = right.Initializer as ILiteralExpression;
				// Strings are excluded although they implement IConvertible, because converting
				// them would parse text. Any pair with a non-literal or non-convertible value
				// compares as equal.
				if (leftValue == null || rightValue == null || !(leftValue.Value is IConvertible) || !(rightValue.Value is IConvertible) || leftValue.Value is string || rightValue.Value is string)
				{
					return 0;
				}
				// Converting to decimal lets signed and unsigned 64-bit values compare correctly,
				// e.g. -1 sorts before 18446744073709551615.
				return Convert.ToDecimal(leftValue.Value, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(rightValue.Value, CultureInfo.InvariantCulture));
			}

			/// <summary>
			/// Accessors are written with their property or event, not as methods of their own.
			/// </summary>
			private bool dlb(IMethodDeclaration method, ITypeDeclaration type)
			{
				// Every accessor of every property and event is resolved and compared for each
				// method, so the cost grows with members times accessors.
				foreach (IPropertyDeclaration property in type.Properties)
				{
					if (IsMethod(property.GetMethod, method) || IsMethod(property.SetMethod, method))
					{
						return true;
					}
				}
				foreach (IEventDeclaration eventDeclaration in type.Events)
				{
					if (IsMethod(eventDeclaration.AddMethod, method) || IsMethod(eventDeclaration.RemoveMethod, method) || IsMethod(eventDeclaration.InvokeMethod, method))
					{
						return true;
					}
				}
				return false;
			}

			private static bool IsMethod(IMethodReference reference, IMethodDeclaration method)
			{
				// A null accessor reference never matches. Otherwise the resolved declaration is
				// compared with Equals.
				return reference != null && method.Equals(reference.Resolve());
			}

			/// <summary>
			/// A member of an enumeration is written as its name and value only.
			/// </summary>
			private bool dlt(IFieldDeclaration field)
			{
				ITypeReference declaringType = field.DeclaringType as ITypeReference;
				// A declaring type that is not a type reference, or that does not resolve, yields
				// false, and the field is written in full.
				ITypeDeclaration type = (declaringType != null) ? declaringType.Resolve() : null;
				return type != null && MemberNameFormatter.IsEnumeration(type);
			}
		}
	}
}
