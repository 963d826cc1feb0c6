/*
 * Turns integer literals that are given an enum-like type into references to that type's static
 * fields. ConvertLiteral is the entry point: it may first re-read a byte-array literal through the
 * type's underlying type. It then tries, in order, an exact field, the complement of a field, or
 * an OR of fields chosen greedily from highest value down, and otherwise wraps the literal in a
 * cast. Values are matched through their string form and through a long widening of all eight
 * integral types, so literals and fields of different integer widths still line up. Smaller
 * helpers check type names, build static field references and resolve types from the current
 * scope.
 */
using System;
using System.Collections;
using System.IO;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using CodeModelCopying;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class EnumLiteralRewriter : CodeModelTransformer
		{
			/// <summary>
			/// Returns a field expression, a complemented or OR-ed field expression, or a cast of
			/// the literal; when the type cannot be resolved it goes straight to the cast.
			/// </summary>
			private IExpression ConvertLiteral(ILiteralExpression le, ITypeReference type)
			{
				ITypeDeclaration td = type.Resolve();

				if (td != null)
				{
					// A byte-array literal is decoded only when the target exposes an underlying
					// type; if PatternMatcher.hku yields null, the byte-array literal is kept and
					// flows into the matching below.
					if (le.Value != null && le.Value is byte[])
					{
						byte[] bytes = (byte[])le.Value;
						IType underlyingType = GetEnumUnderlyingType(td);
						if (underlyingType != null)
						{
							BinaryReader reader = new BinaryReader(new System.IO.MemoryStream(bytes));
							
							// Disposing the BinaryReader in the finally block also closes the
							// MemoryStream it wraps, even if reading throws.
							try
							{
								ILiteralExpression lexp = PatternMatcher.hku(reader, underlyingType);
								if (lexp != null)
								{
									le = lexp;
								}
							}
							finally
							{
								if (reader != null)
								{
									reader.Dispose();
								}
							}
						}
					}
					// With HasTypeAttribute true, only flags composition is tried, and an
					// unmatched value comes back as the bare literal rather than the cast at the
					// end.
					if (HasTypeAttribute(td))
					{
						return TryMatchFlags(le, td);
					}
					
					// A single field or its complement is preferred over a flags combination; each
					// helper signals no match by returning the same literal instance, hence the
					// reference comparisons.
					IExpression ex = MatchFieldOrBitwiseNot(le, td);
					if (ex != le)
					{
						return ex;
					}
					
					IExpression ex2 = TryMatchFlags(le, td);
					if (ex2 != le)
					{
						return ex2;
					}
				}
				return PatternMatcher.CreateCastExpression(type, le);
			}
			
			/// <summary>
			/// Looks for a field equal to the value, then for one equal to its bitwise complement.
			/// Example: literal -5 with field B = 4: no field equals -5, ~(-5) is 4, so the result
			/// is ~B.
			/// </summary>
			private static IExpression MatchFieldOrBitwiseNot(ILiteralExpression le, ITypeDeclaration td)
			{
				IFieldDeclaration fld = FindFieldByValue(td, le.Value);
				
				if (fld != null)
				{
					return CreateFieldReference(td, fld, le.IlOffset);
				}
				if (IsIntegralValue(le.Value))
				{
					long i = ToInt64Value(le.Value);
					long tmp = ~i;
					
					fld = FindFieldByValue(td, tmp);
					if (fld != null)
					{
						UnaryExpression ue = new UnaryExpression();
						
						ue.Operator = UnaryOperator.BitwiseNot;
						ue.Expression = CreateFieldReference(td, fld, le.IlOffset);
						ue.IlOffset = -2;
						return ue;
					}
				}
				return le;
			}

			/// <summary>
			/// Composes the value from fields, or failing that composes its complement and wraps it
			/// in ~. Example: fields A = 1, B = 4, value -6: neither bit 0 nor bit 2 is set, so
			/// BuildFlags returns null; ~(-6) is 5, which gives B | A, so the result is ~(B | A).
			/// </summary>
			private static IExpression TryMatchFlags(ILiteralExpression le, ITypeDeclaration td)
			{
				if (IsIntegralValue(le.Value))
				{
					long value = ToInt64Value(le.Value);
					IExpression ex = BuildFlags(value, td, le.IlOffset);
					
					if (ex != null)
					{
						return ex;
					}
					else
					{
						value = ~value;
						ex = BuildFlags(value, td, le.IlOffset);
						if (ex != null)
						{
							UnaryExpression ue = new UnaryExpression();
							
							ue.Operator = UnaryOperator.BitwiseNot;
							ue.Expression = ex;
							ue.IlOffset = -2;
							return ue;
						}
					}
				}
				return le;
			}

			/// <summary>
			/// Greedily takes fields whose bits are all still set in value and clears those bits.
			/// It succeeds only if no bits remain and at least one field was taken; otherwise it
			/// returns null. Example: fields B = 4, A = 1, C = 0 and value 5: B leaves 1, A leaves
			/// 0, and C is skipped, giving B | A.
			/// </summary>
			private static IExpression BuildFlags(long value, ITypeDeclaration td, int ilOffset)
			{
				ArrayList expressions = new ArrayList();
				IFieldDeclarationCollection fields = td.Fields;
				IFieldDeclaration[] sortedFields = new IFieldDeclaration[fields.Count];
				fields.CopyTo(sortedFields, 0);
				// Sorting puts larger values first, so a combined field is chosen before the
				// single bits it contains; the comparer reads only int initializers, so other
				// widths sort as 0.
				Array.Sort(sortedFields, FieldValueComparer.Comparer);
				for (int i = 0; i < sortedFields.Length; i++)
				{
					IFieldDeclaration fld = sortedFields[i];
						
					if (fld.Static && fld.FieldType.Equals(td))
					{
						ILiteralExpression le2 = fld.Initializer as ILiteralExpression;
						
						if (le2 != null && IsIntegralValue(le2.Value))
						{
							long mask = ToInt64Value(le2.Value);
							
							// A zero mask matches any value, so it is accepted only while the list
							// is empty; with value 0 this yields that field alone.
							if ((mask != 0 || expressions.Count == 0) && (value & mask) == mask)
							{
								expressions.Add(CreateFieldReference(td, fld, ilOffset));
								value &= ~mask;
							}
						}
					}
				}
				if (value == 0 && expressions.Count > 0)
				{
					// The list is folded right to left, so [B, A, X] becomes B | (A | X); inner OR
					// nodes get -2 and only the outermost node receives the literal's offset.
					IExpression rootExpression = (IExpression)expressions[expressions.Count - 1];
					
					for (int i = expressions.Count - 2; i >= 0; i--)
					{
						BinaryExpression be = new BinaryExpression();

						be.Operator = BinaryOperator.BitwiseOr;
						be.Left = (IExpression)expressions[i];
						be.Right = rootExpression;
						be.IlOffset = -2;
						rootExpression = be;
					}
					rootExpression.IlOffset = ilOffset;
					return rootExpression;
				}
				return null;
			}
			
			/// <summary>
			/// A by-reference type is compared by its element type.
			/// </summary>
			private static bool IsTypeNamed(IType type, string ns, string name)
			{
				IReferenceType refType = type as IReferenceType;
				
				if (refType != null)
				{
					return PatternMatcher.MatchTypeName(refType.ElementType, ns, name);
				}
				return PatternMatcher.MatchTypeName(type, ns, name);
			}

			/// <summary>
			/// True only for types PatternMatcher.IsGenericEnumerable accepts whose first generic
			/// argument has the given name; the cast assumes such a type is an ITypeReference.
			/// </summary>
			private static bool IsFirstGenericArgumentNamed(IType type, string ns, string name)
			{
				if (PatternMatcher.IsGenericEnumerable(type))
				{
					ITypeReference typeReference = (ITypeReference)type;

					if (IsTypeNamed(typeReference.GenericArguments[0], ns, name))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Builds a static access TypeName.FieldName whose field type is the declaring type
			/// itself, with the type resolved from the current scope.
			/// </summary>
			private IExpression CreateStaticFieldReference(string ns, string typeName, string fieldName)
			{
				ITypeReference typeReference = ResolveTypeReference(ns, typeName);

				IFieldReference field = new FieldReference();
				field.DeclaringType = typeReference;
				field.FieldType = typeReference;
				field.Name = fieldName;

				ITypeReferenceExpression target = new TypeReferenceExpression();
				target.Type = typeReference;

				IFieldReferenceExpression fieldReference = new FieldReferenceExpression();
				fieldReference.Field = field;
				fieldReference.Target = target;
				fieldReference.IlOffset = -2;
				return fieldReference;
			}

			private static IType UnwrapReferenceType(IType type)
			{
				IReferenceType refType = type as IReferenceType;

				if (refType != null)
				{
					return refType.ElementType;
				}
				return type;
			}

			/// <summary>
			/// Matches an attribute by the name and namespace of its constructor's declaring type,
			/// both taken from the string table.
			/// </summary>
			private static bool HasTypeAttribute(ITypeDeclaration td)
			{
				foreach (ICustomAttribute attribute in td.Attributes)
				{
					IMethodReference constructor = attribute.Constructor;
					ITypeReference attributeType = constructor.DeclaringType as ITypeReference;

					if (attributeType.Name == Resources2.StringTable.adu(28324) && attributeType.Namespace == Resources2.StringTable.adu(16598))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// The first static field typed as the declaration itself, with an equal literal
			/// initializer, wins. Values are compared by ToString, so a long 4 matches an int field
			/// 4; value.ToString() requires a non-null value.
			/// </summary>
			private static IFieldDeclaration FindFieldByValue(ITypeDeclaration td, object value)
			{
				for (int i = 0; i < td.Fields.Count; i++)
				{
					IFieldDeclaration fld = td.Fields[i];

					if (fld.Static && fld.FieldType.Equals(td))
					{
						ILiteralExpression le = fld.Initializer as ILiteralExpression;

						if (le != null && le.Value != null && value.ToString() == le.Value.ToString())
						{
							return fld;
						}
					}
				}
				return null;
			}

			private static bool IsIntegralValue(object value)
			{
				return (value is byte) ||
					(value is sbyte) ||
					(value is short) ||
					(value is ushort) ||
					(value is int) ||
					(value is uint) ||
					(value is long) ||
					(value is ulong);
			}

			/// <summary>
			/// Widens each integral type to long; a ulong above long.MaxValue wraps to a negative
			/// long with the same bits, and any other type gives 0.
			/// </summary>
			private static long ToInt64Value(object value)
			{
				if (value is byte)
				{
					return (byte)value;
				}
				if (value is sbyte)
				{
					return (sbyte)value;
				}
				if (value is short)
				{
					return (short)value;
				}
				if (value is ushort)
				{
					return (ushort)value;
				}
				if (value is int)
				{
					return (int)value;
				}
				if (value is uint)
				{
					return (uint)value;
				}
				if (value is long)
				{
					return (long)value;
				}
				if (value is ulong)
				{
					return (long)(ulong)value;
				}
				return 0L;
			}

			/// <summary>
			/// Only for types PatternMatcher.IsStructType accepts, returns the type of the first
			/// special-name field whose type differs from the declaration; returns null otherwise.
			/// </summary>
			private static IType GetEnumUnderlyingType(IType type)
			{
				ITypeReference iTargetType = type as ITypeReference;

				if (iTargetType != null)
				{
					ITypeDeclaration etd = iTargetType.Resolve();

					if (etd != null && PatternMatcher.IsStructType(etd))
					{
						IFieldDeclarationCollection fields = etd.Fields;
						for (int i = 0; i < fields.Count; i++)
						{
							if (fields[i].SpecialName && !fields[i].FieldType.Equals(etd))
							{
								return fields[i].FieldType;
							}
						}
					}
				}
				return null;
			}

			/// <summary>
			/// The type target is marked -2 while the field node carries the given offset.
			/// </summary>
			private static IFieldReferenceExpression CreateFieldReference(ITypeDeclaration td, IFieldDeclaration fld, int ilOffset)
			{
				ITypeReferenceExpression target = new TypeReferenceExpression();
				target.Type = td;
				target.IlOffset = -2;

				IFieldReferenceExpression fieldReference = new FieldReferenceExpression();
				fieldReference.Field = fld;
				fieldReference.Target = target;
				fieldReference.IlOffset = ilOffset;
				return fieldReference;
			}

			/// <summary>
			/// Descends only through || nodes, rewriting both sides in place, and passes every
			/// other operand to hwe with the same type.
			/// </summary>
			private IExpression RewriteCondition(IExpression expression, IType type)
			{
				IBinaryExpression be = expression as IBinaryExpression;
				
				if (be != null && be.Operator == BinaryOperator.BooleanOr)
				{
					be.Left = RewriteCondition(be.Left, type);
					be.Right = RewriteCondition(be.Right, type);
					return be;
				}
				return hwe(expression, type);
			}

			/// <summary>
			/// Uses the scope from hwg, falling back to declaringType when that is null.
			/// </summary>
			protected ITypeReference ResolveTypeReference(string ns, string name)
			{
				ITypeDeclaration scope = hwg();

				if (scope == null)
				{
					scope = declaringType;
				}
				return PatternMatcher.FindType(scope, ns, name);
			}

			private IType TargetType
			{
				get
				{
					return expectedType;
				}
			}

			/// <summary>
			/// Orders fields by descending int initializer value, because Compare checks y against
			/// x; a field without an int literal initializer counts as 0. Example: values 1, 4, 0
			/// sort as 4, 1, 0.
			/// </summary>
			internal sealed class FieldValueComparer : IComparer
			{
				private static readonly IComparer Instance = new FieldValueComparer();

				public static IComparer Comparer
				{
					get
					{
						return Instance;
					}
				}

				public int Compare(object x, object y)
				{
					int value = GetFieldValue(y);
					return value.CompareTo(GetFieldValue(x));
				}

				private int GetFieldValue(object value)
				{
					IFieldDeclaration fld = (IFieldDeclaration)value;

					if (fld.Initializer != null)
					{
						ILiteralExpression le = fld.Initializer as ILiteralExpression;

						if (le != null && le.Value != null && le.Value is int)
						{
							return (int)le.Value;
						}
					}
					return 0;
				}
			}
		}
	}
}
