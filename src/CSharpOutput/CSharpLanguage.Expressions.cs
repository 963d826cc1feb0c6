/*
 * Turns an expression tree from the code model into C# source text through an IFormatter, with one
 * writer method per expression kind. WriteExpression is the entry point: it records the
 * expression's IL offset in constituentOffsets and dispatches on the expression's interface type
 * to a writer, which writes tokens and calls WriteExpression again for each subexpression. The
 * shared field inBinaryOperand carries context down that recursion: the writers for casts,
 * assignments, conditionals, coalescing, queries and binary forms wrap themselves in parentheses
 * when it is set, and each writer that changes it keeps the caller's value and puts it back.
 * Late-bound member access, indexers and operators use compile-time type positions to decide which
 * operands are wrapped as dynamic.
 */
using System;
using Reflector.CodeModel;

namespace CSharpOutput
{
	internal sealed partial class CSharpLanguage : ILanguage
	{
		private sealed partial class CSharpLanguageWriter : ILanguageWriter
		{
			/// <summary>
			/// Picks a writer by testing interfaces in a fixed order, and the first test that
			/// matches wins. An object that implements more than one of these interfaces is handled
			/// by the earlier branch, so reordering the tests can change the output.
			/// </summary>
			private void WriteExpression(IExpression expression, IFormatter formatter)
			{
				// A null expression throws before any offset is recorded or any text is written.
				if (expression == null)
					throw new ArgumentNullException(Resources.Expression);

				// The offset is recorded before any text of this expression is written. Casts,
				// unary and dynamic forms add their elided offsets later through AddElidedOffsets.
				this.constituentOffsets.AddConstituentExpressionStart(expression.IlOffset);

				if (expression is ILiteralExpression)
				{
					this.WriteLiteralExpression(expression as ILiteralExpression, formatter);
				}
				else if (expression is IAssignExpression)
				{
					this.WriteAssignExpression(expression as IAssignExpression, formatter);
				}
				else if (expression is ITypeOfExpression)
				{
					this.WriteTypeOf(expression as ITypeOfExpression, formatter);
				}
				else if (expression is IFieldOfExpression)
				{
					this.WriteFieldOf(expression as IFieldOfExpression, formatter);
				}
				else if (expression is IMethodOfExpression)
				{
					this.WriteMethodOf(expression as IMethodOfExpression, formatter);
				}
				else if (expression is IMemberInitializerExpression)
				{
					this.WriteMemberInitializer(expression as IMemberInitializerExpression, formatter);
				}
				else if (expression is ITypeReferenceExpression)
				{
					this.WriteTypeReferenceExpression(expression as ITypeReferenceExpression, formatter);
				}
				else if (expression is IFieldReferenceExpression)
				{
					this.WriteFieldReferenceExpression(expression as IFieldReferenceExpression, formatter);
				}
				else if (expression is IEventReferenceExpression)
				{
					this.WriteEventReferenceExpression(expression as IEventReferenceExpression, formatter);
				}
				else if (expression is IMethodReferenceExpression)
				{
					this.WriteMethodReferenceExpression(expression as IMethodReferenceExpression, formatter);
				}
				else if (expression is IArgumentListExpression)
				{
					this.WriteArgumentListExpression(expression as IArgumentListExpression, formatter);
				}
				else if (expression is IStackAllocateExpression)
				{
					this.WriteStackAllocateExpression(expression as IStackAllocateExpression, formatter);
				}
				else if (expression is IPropertyReferenceExpression)
				{
					this.WritePropertyReferenceExpression(expression as IPropertyReferenceExpression, formatter);
				}
				else if (expression is IArrayCreateExpression)
				{
					this.WriteArrayCreate(expression as IArrayCreateExpression, formatter);
				}
				else if (expression is IBlockExpression)
				{
					this.WriteBlock(expression as IBlockExpression, formatter);
				}
				else if (expression is IBaseReferenceExpression)
				{
					this.WriteBaseReference(expression as IBaseReferenceExpression, formatter);
				}
				else if (expression is IUnaryExpression)
				{
					this.WriteUnary(expression as IUnaryExpression, formatter);
				}
				else if (expression is IDynamicUnaryExpression)
				{
					this.WriteDynamicUnaryExpression(expression as IDynamicUnaryExpression, formatter);
				}
				else if (expression is IBinaryExpression)
				{
					this.WriteBinaryExpression(expression as IBinaryExpression, formatter);
				}
				else if (expression is IDynamicBinaryExpression)
				{
					this.WriteDynamicBinaryExpression(expression as IDynamicBinaryExpression, formatter);
				}
				else if (expression is ITryCastExpression)
				{
					this.WriteTryCast(expression as ITryCastExpression, formatter);
				}
				else if (expression is ICanCastExpression)
				{
					this.WriteCanCast(expression as ICanCastExpression, formatter);
				}
				else if (expression is ICastExpression)
				{
					this.WriteCast(expression as ICastExpression, formatter);
				}
				else if (expression is IConditionExpression)
				{
					this.WriteConditionExpression(expression as IConditionExpression, formatter);
				}
				else if (expression is INullCoalescingExpression)
				{
					this.WriteNullCoalescing(expression as INullCoalescingExpression, formatter);
				}
				else if (expression is IDelegateCreateExpression)
				{
					this.WriteDelegateCreateExpression(expression as IDelegateCreateExpression, formatter);
				}
				else if (expression is IAnonymousMethodExpression)
				{
					this.WriteAnonymousMethodExpression(expression as IAnonymousMethodExpression, formatter);
				}
				else if (expression is IArgumentReferenceExpression)
				{
					this.WriteArgumentReferenceExpression(expression as IArgumentReferenceExpression, formatter);
				}
				else if (expression is IVariableDeclarationExpression)
				{
					this.WriteVariableDeclarationExpression(expression as IVariableDeclarationExpression, formatter);
				}
				else if (expression is IVariableReferenceExpression)
				{
					this.WriteVariableReferenceExpression(expression as IVariableReferenceExpression, formatter);
				}
				else if (expression is IPropertyIndexerExpression)
				{
					this.WritePropertyIndexerExpression(expression as IPropertyIndexerExpression, formatter);
				}
				else if (expression is IArrayIndexerExpression)
				{
					this.WriteArrayIndexerExpression(expression as IArrayIndexerExpression, formatter);
				}
				else if (expression is IMethodInvokeExpression)
				{
					this.WriteMethodInvokeExpression(expression as IMethodInvokeExpression, formatter);
				}
				else if (expression is IDelegateInvokeExpression)
				{
					this.WriteDelegateInvokeExpression(expression as IDelegateInvokeExpression, formatter);
				}
				else if (expression is IObjectCreateExpression)
				{
					this.WriteObjectCreateExpression(expression as IObjectCreateExpression, formatter);
				}
				else if (expression is IThisReferenceExpression)
				{
					this.WriteThisReferenceExpression(expression as IThisReferenceExpression, formatter);
				}
				else if (expression is IAddressOfExpression)
				{
					this.WriteAddressOfExpression(expression as IAddressOfExpression, formatter);
				}
				else if (expression is IAddressOutExpression)
				{
					this.WriteAddressOutExpression(expression as IAddressOutExpression, formatter);
				}
				else if (expression is IAddressReferenceExpression)
				{
					this.WriteAddressReferenceExpression(expression as IAddressReferenceExpression, formatter);
				}
				else if (expression is IAddressDereferenceExpression)
				{
					this.WriteAddressDereferenceExpression(expression as IAddressDereferenceExpression, formatter);
				}
				else if (expression is ISizeOfExpression)
				{
					this.WriteSizeOfExpression(expression as ISizeOfExpression, formatter);
				}
				else if (expression is IGenericDefaultExpression)
				{
					this.WriteGenericDefaultExpression(expression as IGenericDefaultExpression, formatter);
				}
				else if (expression is ITypeOfTypedReferenceExpression)
				{
					this.WriteTypeOfTypedReference(expression as ITypeOfTypedReferenceExpression, formatter);
				}
				else if (expression is IValueOfTypedReferenceExpression)
				{
					this.WriteValueOfTypedReference(expression as IValueOfTypedReferenceExpression, formatter);
				}
				else if (expression is ITypedReferenceCreateExpression)
				{
					this.WriteTypedReferenceCreate(expression as ITypedReferenceCreateExpression, formatter);
				}
				else if (expression is IQueryExpression)
				{
					this.WriteQueryExpression(expression as IQueryExpression, formatter);
				}
				else if (expression is ILambdaExpression)
				{
					this.WriteLambdaExpression(expression as ILambdaExpression, formatter);
				}
				else if (expression is ISnippetExpression)
				{
					this.WriteSnippetExpression(expression as ISnippetExpression, formatter);
				}
				else if (expression is IDynamicMethodReferenceExpression)
				{
					this.WriteDynamicMethodReference(expression as IDynamicMethodReferenceExpression, formatter);
				}
				else if (expression is IDynamicPropertyReferenceExpression)
				{
					this.WriteDynamicPropertyReference(expression as IDynamicPropertyReferenceExpression, formatter);
				}
				else if (expression is IDynamicPropertyIndexerExpression)
				{
					this.WriteDynamicPropertyIndexer(expression as IDynamicPropertyIndexerExpression, formatter);
				}
				else
				{
					// A kind matched by none of the tests is rejected rather than skipped, so a
					// new expression kind needs its own branch above.
					throw new ArgumentException(Resources.UnknownExpressionType, Resources.ExpressionParameterName);
				}
			}

			/// <summary>
			/// Writes the items separated by the list separator; an empty collection writes
			/// nothing. Each item is written with inBinaryOperand cleared because the separators
			/// and the caller's brackets already delimit it, so a conditional used as an argument
			/// is not wrapped again. The caller's flag is restored after the last item.
			/// </summary>
			private void WriteExpressionList(IExpressionCollection expressions, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				for (int index = 0; index < expressions.Count; ++index)
				{
					if (index != 0)
					{
						formatter.Write(Resources.ListSeparator);
					}

					this.inBinaryOperand = false;
					this.WriteExpression(expressions[index], formatter);
				}

				this.inBinaryOperand = noparen;
			}

			private void WriteTypeOfTypedReference(ITypeOfTypedReferenceExpression expression, IFormatter formatter)
			{
				// Writes the RefType keyword with the single operand in parentheses.
				formatter.WriteKeyword(Keywords.RefType);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			private void WriteValueOfTypedReference(IValueOfTypedReferenceExpression expression, IFormatter formatter)
			{
				// The operand and the target type are written as a two-item list inside the
				// parentheses.
				formatter.WriteKeyword(Keywords.ValueOf);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(Resources.ListSeparator);
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			private void WriteTypedReferenceCreate(ITypedReferenceCreateExpression expression, IFormatter formatter)
			{
				// Same shape as the RefType form: keyword, then the operand alone in parentheses.
				formatter.WriteKeyword(Keywords.MakeRef);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			/// <summary>
			/// Writes one member = value entry of an initializer. Spaces go around the assignment
			/// operator only when compactMode is set.
			/// </summary>
			private void WriteMemberInitializer(IMemberInitializerExpression expression, IFormatter formatter)
			{
				bool noparen = false;

				this.WriteMemberReference(expression.Member, formatter);

				if (this.compactMode)
				{
					formatter.Write(Resources.Space);
				}

				formatter.Write(Resources.AssignmentOperator);

				if (this.compactMode)
				{
					formatter.Write(Resources.Space);
				}

				// The value is written with the flag cleared so it is not parenthesized, and the
				// caller's flag is put back afterwards.
				noparen = this.inBinaryOperand;
				this.inBinaryOperand = false;
				this.WriteExpression(expression.Value, formatter);
				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Each of the four casts is tested on its own rather than as an else chain. A
			/// reference that implements none of them writes nothing, and one that implements
			/// several is written once for each match.
			/// </summary>
			private void WriteMemberReference(IMemberReference expression, IFormatter formatter)
			{
				IFieldReference fieldReference = expression as IFieldReference;
				IMethodReference methodReference = expression as IMethodReference;
				IPropertyReference propertyReference = expression as IPropertyReference;
				IEventReference eventReference = expression as IEventReference;

				if (fieldReference != null)
				{
					this.WriteFieldReference(fieldReference, formatter);
				}

				if (methodReference != null)
				{
					this.WriteMethodReference(methodReference, formatter);
				}

				if (propertyReference != null)
				{
					this.WritePropertyReference(propertyReference, formatter);
				}

				if (eventReference != null)
				{
					this.WriteEventReference(eventReference, formatter);
				}
			}

			/// <summary>
			/// Writes typeof(Type). When the type is a reference that has generic arguments but no
			/// GenericType, an empty argument list follows the name with one comma fewer than the
			/// argument count: two arguments give &lt;,&gt; and one gives &lt;&gt;.
			/// </summary>
			private void WriteTypeOf(ITypeOfExpression expression, IFormatter formatter)
			{
				ITypeReference typeReference;

				formatter.WriteKeyword(Keywords.TypeOf);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteType(expression.Type, formatter);

				typeReference = expression.Type as ITypeReference;
				if ((typeReference != null) && (typeReference.GenericArguments.Count > 0) && (typeReference.GenericType == null))
				{
					formatter.Write(Resources.OpeningAngleBracket);

					for (int index = 0; index < typeReference.GenericArguments.Count - 1; index++)
					{
						formatter.Write(Resources.Comma);
					}

					formatter.Write(Resources.ClosingAngleBracket);
				}

				formatter.Write(Resources.ClosingParenthesis);
			}

			/// <summary>
			/// Writes the FieldOf keyword with the declaring type, a member access and the field
			/// name as a reference carrying its signature. When Type is set it is added as a second
			/// list item.
			/// </summary>
			private void WriteFieldOf(IFieldOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(Keywords.FieldOf);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteType(expression.Field.DeclaringType, formatter);
				formatter.Write(Resources.MemberAccessOperator);
				formatter.WriteReference(expression.Field.Name, this.GetFieldSignature(expression.Field), expression.Field);

				if (expression.Type != null)
				{
					formatter.Write(Resources.ListSeparator);
					this.WriteType(expression.Type, formatter);
				}

				formatter.Write(Resources.ClosingParenthesis);
			}

			private void WriteMethodOf(IMethodOfExpression expression, IFormatter formatter)
			{
				// Same layout as the FieldOf writer, using the method's declaring type, name and
				// signature.
				formatter.WriteKeyword(Keywords.MethodOf);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteType(expression.Method.DeclaringType, formatter);
				formatter.Write(Resources.MemberAccessOperator);
				formatter.WriteReference(expression.Method.Name, this.GetMethodSignature(expression.Method), expression.Method);

				if (expression.Type != null)
				{
					formatter.Write(Resources.ListSeparator);
					this.WriteType(expression.Type, formatter);
				}

				formatter.Write(Resources.ClosingParenthesis);
			}

			/// <summary>
			/// Recurses through nested array types to the innermost element that is not an array,
			/// so int[][] yields int. The rank specifiers are written separately after the creation
			/// brackets.
			/// </summary>
			private void WriteArrayElementType(IType type, IFormatter formatter)
			{
				IArrayType arrayType = type as IArrayType;

				if (arrayType != null)
				{
					this.WriteArrayElementType(arrayType.ElementType, formatter);
				}
				else
				{
					this.WriteType(type, formatter);
				}
			}

			/// <summary>
			/// Recurses to the inner element type first, then hands this level's Dimensions to the
			/// overload that takes them. A type that is not an array writes nothing, which ends the
			/// recursion.
			/// </summary>
			private void WriteArrayDimensions(IType type, IFormatter formatter)
			{
				IArrayType arrayType = type as IArrayType;

				if (arrayType != null)
				{
					this.WriteArrayDimensions(arrayType.ElementType, formatter);
					this.WriteArrayDimensions(arrayType.Dimensions, formatter);
				}
			}

			/// <summary>
			/// Writes new, the element type, the creation brackets, the rank specifiers of any
			/// nested array levels and then the optional initializer.
			/// </summary>
			private void WriteArrayCreate(IArrayCreateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(Keywords.New);
				formatter.Write(Resources.Space);

				// For an anonymous element type the element type is left out, giving new[]
				// followed by the initializer.
				if (!this.HasImplicitType(expression.Type))
				{
					this.WriteArrayElementType(expression.Type, formatter);
				}

				formatter.Write(Resources.OpeningBracket);

				// With an initializer the brackets hold only the rank: three dimensions give [,,].
				// Without one, the dimension expressions are written as sizes, such as [n, 4].
				if (expression.Initializer != null)
				{
					for (int index = 0; index < expression.Dimensions.Count - 1; index++)
					{
						formatter.Write(Resources.Comma);
					}
				}
				else
				{
					this.WriteExpressionList(expression.Dimensions, formatter);
				}

				formatter.Write(Resources.ClosingBracket);
				// Written after the closing bracket so that a jagged array keeps its outer size
				// first: new int[n][] puts the inner level's empty rank after [n].
				this.WriteArrayDimensions(expression.Type, formatter);

				if (expression.Initializer != null)
				{
					formatter.Write(Resources.Space);
					this.WriteExpression(expression.Initializer, formatter);
				}
			}

			/// <summary>
			/// Writes Keywords.Block, then the items separated by the list separator, then a space
			/// and the closing brace.
			/// </summary>
			private void WriteBlock(IBlockExpression expression, IFormatter formatter)
			{
				formatter.Write(Keywords.Block);
				formatter.Write(Resources.Space);

				// More than 16 items start on a new indented line. With 20 items, items 0 to 15
				// fill the first line and a break comes before item 16. Exactly 16 items stay on
				// one line, because index 0 never breaks and no index from 1 to 15 is a multiple
				// of 16.
				if (expression.Expressions.Count > 16)
				{
					formatter.WriteLine();
					formatter.WriteIndent();
				}

				for (int index = 0; index < expression.Expressions.Count; ++index)
				{
					if (index != 0)
					{
						formatter.Write(Resources.ListSeparator);

						if ((index % 16) == 0)
						{
							formatter.WriteLine();
						}
					}

					this.WriteExpression(expression.Expressions[index], formatter);
				}

				// The same count test as at the start, so every indent written above is matched by
				// this outdent.
				if (expression.Expressions.Count > 16)
				{
					formatter.WriteOutdent();
					formatter.WriteLine();
				}

				formatter.Write(Resources.Space);
				formatter.Write(Resources.ClosingBrace);
			}

			private void WriteBaseReference(IBaseReferenceExpression expression, IFormatter formatter)
			{
				// Writes only the base keyword; the expression object carries nothing else that is
				// written.
				formatter.WriteKeyword(Keywords.Base);
			}

			/// <summary>
			/// Writes expr as Type and wraps the whole form in parentheses when it is itself an
			/// operand.
			/// </summary>
			private void WriteTryCast(ITryCastExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				// The operand is written with the flag set, so a compound operand wraps itself: a
				// coalescing operand gives (a ?? b) as T.
				this.inBinaryOperand = true;
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(Resources.Space);
				formatter.WriteKeyword(Keywords.As);
				formatter.Write(Resources.Space);
				this.WriteType(expression.TargetType, formatter);

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}

				this.inBinaryOperand = noparen;
			}

			private void WriteCanCast(ICanCastExpression expression, IFormatter formatter)
			{
				// Same scheme as the as form, with the is keyword.
				bool noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				this.inBinaryOperand = true;
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(Resources.Space);
				formatter.WriteKeyword(Keywords.Is);
				formatter.Write(Resources.Space);
				this.WriteType(expression.TargetType, formatter);

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}

				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Writes (Type) operand. When the cast is itself an operand, the whole form is also
			/// wrapped in parentheses.
			/// </summary>
			private void WriteCast(ICastExpression expression, IFormatter formatter)
			{
				bool noparen;
				bool conditional;
				bool lambda;
				bool anonymous;
				bool opening;

				// Elided offsets are added before any text of the cast is written.
				this.AddElidedOffsets(expression as IElidedOffsetInfo);
				noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				this.inBinaryOperand = true;

				formatter.Write(Resources.OpeningParenthesis);
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(Resources.ClosingParenthesis);

				formatter.Write(Resources.Space);
				// The operand gets its own parentheses when it is a conditional, an assignment, a
				// lambda, an anonymous method or a negation. Casting -x to int gives (int) (-x),
				// which keeps the minus from reading as a subtraction.
				conditional = this.NeedsParenthesesForCast(expression.Expression);
				lambda = expression.Expression is ILambdaExpression;
				anonymous = this.NeedsAnonymousParenthesesForCast(expression.Expression);
				opening = this.NeedsOpeningParenthesisForCast(expression.Expression);

				if (conditional || lambda || anonymous || opening)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				this.WriteExpression(expression.Expression, formatter);

				if (conditional || lambda || anonymous || opening)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}

				// The caller's flag is restored only after every parenthesis opened here has been
				// closed.
				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Writes Condition, the coalescing operator and Expression, both with the flag set so
			/// compound parts wrap themselves. The whole form is wrapped when it is an operand.
			/// </summary>
			private void WriteNullCoalescing(INullCoalescingExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				this.inBinaryOperand = true;
				this.WriteExpression(expression.Condition, formatter);
				formatter.Write(Resources.NullCoalescingOperator);
				this.WriteExpression(expression.Expression, formatter);

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}

				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Writes a late-bound indexer access as target[arguments]. Position 0 of
			/// CompileTimeTypePositions stands for the target, and arguments use positions 1 and
			/// up.
			/// </summary>
			private void WriteDynamicPropertyIndexer(IDynamicPropertyIndexerExpression expression, IFormatter formatter)
			{
				IExpression target;
				int[] positions;
				bool parenthesize;

				this.AddElidedOffsets(expression as IElidedOffsetInfo);

				target = expression.Target.Target;
				positions = expression.Target.CompileTimeTypePositions;

				// The target is wrapped as dynamic only when it is not a type reference, not this
				// or base, and position 0 is missing from the positions. With null positions the
				// target is never wrapped.
				parenthesize = !(target is ITypeReferenceExpression) && !(this.IsCSharpKeyword(target)) && this.IsRuntimeOffset(positions, 0);
				if (parenthesize) formatter.Write(Resources.OpeningDynamicParenthesis);
				this.WriteWrappedExpression(target, formatter);
				if (parenthesize) formatter.Write(Resources.ClosingParenthesis);

				formatter.Write(Resources.OpeningBracket);
				this.WritePropertyIndexerArguments(expression.Indices, positions, formatter);
				formatter.Write(Resources.ClosingBracket);
			}

			/// <summary>
			/// Returns true only when positions is not null and does not contain the position. With
			/// positions {0, 2}, position 1 gives true and position 2 gives false. Null positions
			/// always give false.
			/// </summary>
			private bool IsRuntimeOffset(int[] positions, int position)
			{
				return (positions != null) ? (Array.IndexOf(positions, position) < 0) : false;
			}

			/// <summary>
			/// Only expressions that implement IElidedOffsetInfo carry elided offsets; for anything
			/// else the cast gives null and nothing is added. Each offset is added as a constituent
			/// start in the same way WriteExpression adds an expression's own offset.
			/// </summary>
			private void AddElidedOffsets(IElidedOffsetInfo expression)
			{
				if (expression != null)
				{
					int[] ilOffsets = expression.GetElidedOffsets();
					foreach (int ilOffset in ilOffsets)
					{
						this.constituentOffsets.AddConstituentExpressionStart(ilOffset);
					}
				}
			}

			/// <summary>
			/// Writes target.Name for a late-bound method. The target decides its own qualifier,
			/// and the parenthesize rule is the same as for the indexer, using this expression's
			/// positions.
			/// </summary>
			private void WriteDynamicMethodReference(IDynamicMethodReferenceExpression expression, IFormatter formatter)
			{
				IExpression target;
				string name;
				bool parenthesize;

				this.AddElidedOffsets(expression as IElidedOffsetInfo);

				target = expression.Target;
				name = expression.MethodName;

				parenthesize = !(target is ITypeReferenceExpression) && !(this.IsCSharpKeyword(target)) && this.IsRuntimeOffset(expression.CompileTimeTypePositions, 0);
				this.WriteDynamicMethodTarget(target, name, formatter, parenthesize);

				this.WriteIdentifier(name, formatter);
			}

			/// <summary>
			/// This and base targets go through WriteQualifierKeyword. Any other target is written
			/// here, followed by the member access operator.
			/// </summary>
			private void WriteDynamicMethodTarget(IExpression expression, string identifier, IFormatter formatter, bool parenthesize)
			{
				if (!this.WriteQualifierKeyword(expression, identifier))
				{
					// A binary target is always put in plain parentheses, whatever the dynamic
					// flag says, because member access binds tighter than a binary operator.
					if (expression is IBinaryExpression)
					{
						formatter.Write(Resources.OpeningParenthesis);
						this.WriteExpression(expression, formatter);
						formatter.Write(Resources.ClosingParenthesis);
						formatter.Write(Resources.MemberAccessOperator);
					}
					else
					{
						// Any other target is wrapped as dynamic only when the caller asked for
						// it.
						if (parenthesize) formatter.Write(Resources.OpeningDynamicParenthesis);
						this.WriteWrappedExpression(expression, formatter);
						if (parenthesize) formatter.Write(Resources.ClosingParenthesis);
						formatter.Write(Resources.MemberAccessOperator);
					}
				}
			}

			/// <summary>
			/// Same as the method target, but with no special case for binary targets.
			/// </summary>
			private void WriteDynamicPropertyTarget(IExpression expression, string identifier, IFormatter formatter, bool parenthesize)
			{
				if (!this.WriteQualifierKeyword(expression, identifier))
				{
					if (parenthesize) formatter.Write(Resources.OpeningDynamicParenthesis);
					this.WriteWrappedExpression(expression, formatter);
					if (parenthesize) formatter.Write(Resources.ClosingParenthesis);
					formatter.Write(Resources.MemberAccessOperator);
				}
			}

			/// <summary>
			/// Writes target.PropertyName for a late-bound property, using the same parenthesize
			/// rule as the method reference.
			/// </summary>
			private void WriteDynamicPropertyReference(IDynamicPropertyReferenceExpression expression, IFormatter formatter)
			{
				IExpression target;
				bool parenthesize;

				this.AddElidedOffsets(expression as IElidedOffsetInfo);

				target = expression.Target;
				parenthesize = !(target is ITypeReferenceExpression) && !(this.IsCSharpKeyword(target)) && this.IsRuntimeOffset(expression.CompileTimeTypePositions, 0);
				this.WriteDynamicPropertyTarget(target, expression.PropertyName, formatter, parenthesize);

				this.WriteIdentifier(expression.PropertyName, formatter);
			}

			/// <summary>
			/// Writes the prefix token, the operand and the suffix token. Elided offsets are added
			/// before any text.
			/// </summary>
			private void WriteUnary(IUnaryExpression expression, IFormatter formatter)
			{
				bool noparen;
				string prefix;
				string suffix;

				this.AddElidedOffsets(expression as IElidedOffsetInfo);

				noparen = this.inBinaryOperand;
				// Setting the flag makes a compound operand wrap itself, so boolean-not of a
				// coalescing form gives !(a ?? b).
				this.inBinaryOperand = true;
				this.GetUnaryOperatorTokens(expression.Operator, out prefix, out suffix);
				formatter.Write(prefix);
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(suffix);
				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Maps an operator to its tokens. Each case sets exactly one side: PostIncrement gives
			/// an empty prefix and the suffix ++.
			/// </summary>
			private void GetUnaryOperatorTokens(UnaryOperator unaryOperator, out string prefix, out string suffix)
			{
				// Both outputs start empty so that each case need set only the side it uses.
				prefix = string.Empty;
				suffix = string.Empty;
				switch (unaryOperator)
				{
					case UnaryOperator.BitwiseNot:
						prefix = "~";
						break;
					case UnaryOperator.BooleanNot:
						prefix = "!";
						break;
					case UnaryOperator.Negate:
						prefix = "-";
						break;
					case UnaryOperator.PreIncrement:
						prefix = "++";
						break;
					case UnaryOperator.PreDecrement:
						prefix = "--";
						break;
					case UnaryOperator.PostIncrement:
						suffix = "++";
						break;
					case UnaryOperator.PostDecrement:
						suffix = "--";
						break;
					default:
						// Any operator not listed throws NotSupportedException with the operator's
						// name, rather than writing the operand bare.
						throw new NotSupportedException(unaryOperator.ToString());
				}
			}

			/// <summary>
			/// Uses the same token table and the same operand wrapping as the statically bound
			/// unary writer.
			/// </summary>
			private void WriteDynamicUnaryExpression(IDynamicUnaryExpression expression, IFormatter formatter)
			{
				bool noparen;
				string prefix;
				string suffix;

				this.AddElidedOffsets(expression as IElidedOffsetInfo);

				noparen = this.inBinaryOperand;
				this.inBinaryOperand = true;
				this.GetUnaryOperatorTokens(expression.Operator, out prefix, out suffix);
				formatter.Write(prefix);
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(suffix);
				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Written like a binary expression: wrapped when it is itself an operand, with its
			/// operands wrapping themselves.
			/// </summary>
			private void WriteDynamicBinaryExpression(IDynamicBinaryExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				// Elided offsets are added before the opening parenthesis or any other text.
				this.AddElidedOffsets(expression as IElidedOffsetInfo);

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				// Both operands are written with the flag set. The flag is restored before the
				// closing parenthesis, which uses the saved copy in noparen.
				this.inBinaryOperand = true;
				this.WriteExpression(expression.Left, formatter);
				formatter.Write(Resources.Space);
				this.WriteBinaryOperator(expression.Operator, formatter);
				formatter.Write(Resources.Space);
				this.WriteExpression(expression.Right, formatter);
				this.inBinaryOperand = noparen;

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}
			}

			/// <summary>
			/// The arguments of a late-bound indexer; an argument whose position is not a
			/// compile-time type position is wrapped as dynamic.
			/// </summary>
			private void WritePropertyIndexerArguments(IExpressionCollection indices, int[] positions, IFormatter formatter)
			{
				for (int index = 0; index < indices.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(Resources.ListSeparator);
					}

					// Position 0 belongs to the indexer's target, so argument i is checked at i +
					// 1. With positions {0, 1}, the first argument is written plain and the second
					// is wrapped.
					bool parenthesize = this.IsRuntimeOffset(positions, index + 1);
					if (parenthesize) formatter.Write(Resources.OpeningDynamicParenthesis);
					// Cleared for each argument so that only the separators and the brackets
					// delimit it.
					this.inBinaryOperand = false;
					this.WriteExpression(indices[index], formatter);
					if (parenthesize) formatter.Write(Resources.ClosingParenthesis);
				}
			}

			/// <summary>
			/// this and base are keywords, not values, so they are never wrapped.
			/// </summary>
			private bool IsCSharpKeyword(IExpression expression)
			{
				return (expression is IThisReferenceExpression) || (expression is IBaseReferenceExpression);
			}

			/// <summary>
			/// Writes the qualifier of a member reached through this or base, with its member
			/// access, and reports that the target is done. "this." is left out unless a parameter
			/// or local of the same name hides the member.
			/// </summary>
			private bool WriteQualifierKeyword(IExpression expression, string identifier)
			{
				if (expression is IBaseReferenceExpression)
				{
					this.formatter.WriteKeyword(Keywords.Base);
					this.formatter.Write(Resources.MemberAccessOperator);
					return true;
				}

				if (expression is IThisReferenceExpression)
				{
					// With no filter, nothing is written and the member appears unqualified.
					if ((this.currentFilter != null) && !this.currentFilter.IsNameAvailable(identifier))
					{
						this.formatter.WriteKeyword("this");
						this.formatter.Write(Resources.MemberAccessOperator);
					}
					// True is returned even when nothing was written, so callers write no target
					// of their own for this.
					return true;
				}

				return false;
			}

			/// <summary>
			/// The target of a member access, then the access operator; this and base go through
			/// WriteQualifierKeyword.
			/// </summary>
			private void WriteMemberTarget(IExpression target, string identifier, IFormatter formatter)
			{
				// A null target writes nothing, so the member name that follows has no qualifier.
				// The member's name is passed on so that a hidden member keeps its this qualifier.
				if ((target != null) && !this.WriteQualifierKeyword(target, identifier))
				{
					this.WriteWrappedExpression(target, formatter);
					this.WriteVariableReference(target, formatter);
				}
			}

			/// <summary>
			/// A conditional or an assignment would give the cast only part of itself.
			/// </summary>
			private bool NeedsParenthesesForCast(IExpression expression)
			{
				return (expression is IConditionExpression) || (expression is IAssignExpression);
			}

			private bool NeedsAnonymousParenthesesForCast(IExpression expression)
			{
				return expression is IAnonymousMethodExpression;
			}

			/// <summary>
			/// A negated operand after a cast would read as a subtraction.
			/// </summary>
			private bool NeedsOpeningParenthesisForCast(IExpression expression)
			{
				IUnaryExpression unaryExpression = expression as IUnaryExpression;
				return (unaryExpression != null) && (unaryExpression.Operator == UnaryOperator.Negate);
			}

			/// <summary>
			/// An array of anonymous objects has no element type that can be written.
			/// </summary>
			private bool HasImplicitType(IType type)
			{
				IArrayType arrayType = type as IArrayType;
				// Only one level of array is unwrapped: for T[][] it is T[] that is tested.
				return this.IsAnonymousType((arrayType != null) ? arrayType.ElementType : type);
			}

			/// <summary>
			/// Writes target = value with both sides cleared, since the operator alone separates
			/// them. Inside an operand the whole form is wrapped, giving (x = y).
			/// </summary>
			private void WriteAssignExpression(IAssignExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				this.inBinaryOperand = false;
				this.WriteExpression(expression.Target, formatter);
				formatter.Write(Resources.AssignmentOperator);
				// Cleared again because writing the target may leave the flag changed; the
				// caller's value is restored only after the right-hand side.
				this.inBinaryOperand = false;
				this.WriteExpression(expression.Expression, formatter);
				this.inBinaryOperand = noparen;

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}
			}

			private void WriteTypeReferenceExpression(ITypeReferenceExpression expression, IFormatter formatter)
			{
				this.WriteType(expression.Type, formatter);
			}

			private void WriteFieldReferenceExpression(IFieldReferenceExpression expression, IFormatter formatter)
			{
				// The member's name goes to WriteMemberTarget so that a this qualifier survives
				// when a local or parameter hides the field. The event, method and property
				// writers below follow the same two steps.
				this.WriteMemberTarget(expression.Target, expression.Field.Name, formatter);
				this.WriteFieldReference(expression.Field, formatter);
			}

			private void WriteEventReferenceExpression(IEventReferenceExpression expression, IFormatter formatter)
			{
				this.WriteMemberTarget(expression.Target, expression.Event.Name, formatter);
				this.WriteEventReference(expression.Event, formatter);
			}

			private void WriteMethodReferenceExpression(IMethodReferenceExpression expression, IFormatter formatter)
			{
				this.WriteMemberTarget(expression.Target, expression.Method.Name, formatter);
				this.WriteMethodReference(expression.Method, formatter);
			}

			private void WritePropertyReferenceExpression(IPropertyReferenceExpression expression, IFormatter formatter)
			{
				this.WriteMemberTarget(expression.Target, expression.Property.Name, formatter);
				this.WritePropertyReference(expression.Property, formatter);
			}

			private void WriteArgumentListExpression(IArgumentListExpression expression, IFormatter formatter)
			{
				// Writes only the __arglist keyword; nothing held by the expression object is
				// written.
				formatter.WriteKeyword("__arglist");
			}

			/// <summary>
			/// Writes stackalloc Type[size]. The size is written with the flag cleared because the
			/// brackets delimit it, and the caller's flag is restored afterwards.
			/// </summary>
			private void WriteStackAllocateExpression(IStackAllocateExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				formatter.WriteKeyword("stackalloc");
				formatter.Write(Resources.Space);
				this.WriteType(expression.Type, formatter);
				formatter.Write(Resources.OpeningBracket);
				this.inBinaryOperand = false;
				this.WriteExpression(expression.Expression, formatter);
				this.inBinaryOperand = noparen;
				formatter.Write(Resources.ClosingBracket);
			}

			/// <summary>
			/// Writes condition ? then : else. The whole form is wrapped when it is an operand.
			/// </summary>
			private void WriteConditionExpression(IConditionExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				// All three parts are written with the flag set, so a nested conditional or an
				// assignment in any part is parenthesized.
				this.inBinaryOperand = true;
				this.WriteExpression(expression.Condition, formatter);
				formatter.Write(" ? ");
				this.WriteExpression(expression.Then, formatter);
				formatter.Write(" : ");
				this.WriteExpression(expression.Else, formatter);
				this.inBinaryOperand = noparen;

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}
			}

			/// <summary>
			/// Writes new DelegateType(target.Method). A null target leaves the method name alone
			/// inside the parentheses.
			/// </summary>
			private void WriteDelegateCreateExpression(IDelegateCreateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(Keywords.New);
				formatter.Write(Resources.Space);
				this.WriteType(expression.DelegateType, formatter);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteMemberTarget(expression.Target, expression.Method.Name, formatter);
				this.WriteMethodReference(expression.Method, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			/// <summary>
			/// Writes delegate(parameters), then Keywords.Block on its own line, the indented body
			/// and the closing brace.
			/// </summary>
			private void WriteAnonymousMethodExpression(IAnonymousMethodExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;

				formatter.WriteKeyword("delegate");
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteParameters(expression.Parameters, formatter, this.configuration);
				formatter.Write(Resources.ClosingParenthesis);
				formatter.WriteLine();
				formatter.Write(Keywords.Block);
				formatter.WriteLine();
				formatter.WriteIndent();
				// The scope opened for the captured method declaration covers only the body
				// statements and is disposed before the outdent and the closing brace.
				using (this.constituentOffsets.StartAnonymousMethod(expression.CapturedMethodDeclaration))
				{
					this.WriteStatement(expression.Body, formatter);
				}
				formatter.WriteOutdent();
				formatter.Write(Resources.ClosingBrace);
				this.inBinaryOperand = noparen;
			}

			private void WriteArgumentReferenceExpression(IArgumentReferenceExpression expression, IFormatter formatter)
			{
				// Writes the parameter's name as a reference linked to the parameter itself.
				this.WriteIdentifierReference(expression.Parameter.Name, null, expression.Parameter, formatter);
			}

			private void WriteVariableDeclarationExpression(IVariableDeclarationExpression expression, IFormatter formatter)
			{
				this.WriteVariableDeclaration(expression.Variable, formatter);
			}

			private void WriteVariableReferenceExpression(IVariableReferenceExpression expression, IFormatter formatter)
			{
				// The variable reference is resolved to its declaration, which supplies both the
				// name written and the object linked to it.
				IVariableDeclaration variable = expression.Variable.Resolve();
				this.WriteIdentifierReference(variable.Name, null, variable, formatter);
			}

			/// <summary>
			/// An indexer is reached through the target of its property; without one it is this
			/// object's own.
			/// </summary>
			private void WritePropertyIndexerExpression(IPropertyIndexerExpression expression, IFormatter formatter)
			{
				bool noparen = this.inBinaryOperand;
				IExpression target = expression.Target.Target;

				// A missing target and an explicit this target both give this[...]. Any other
				// target is written through WriteWrappedExpression.
				if ((target == null) || (target is IThisReferenceExpression))
				{
					formatter.WriteKeyword("this");
				}
				else
				{
					this.WriteWrappedExpression(target, formatter);
				}

				formatter.Write(Resources.OpeningBracket);
				this.WriteExpressionList(expression.Indices, formatter);
				formatter.Write(Resources.ClosingBracket);
				// Restores the flag saved on entry, after the index list.
				this.inBinaryOperand = noparen;
			}

			/// <summary>
			/// Writes target[indices], with the indices written as an expression list.
			/// </summary>
			private void WriteArrayIndexerExpression(IArrayIndexerExpression expression, IFormatter formatter)
			{
				this.WriteWrappedExpression(expression.Target, formatter);
				formatter.Write(Resources.OpeningBracket);
				this.WriteExpressionList(expression.Indices, formatter);
				formatter.Write(Resources.ClosingBracket);
			}

			private void WriteMethodInvokeExpression(IMethodInvokeExpression expression, IFormatter formatter)
			{
				// Writes the method expression, then the arguments in parentheses. The parentheses
				// are written even when there are no arguments.
				this.WriteWrappedExpression(expression.Method, formatter);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteExpressionList(expression.Arguments, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			private void WriteDelegateInvokeExpression(IDelegateInvokeExpression expression, IFormatter formatter)
			{
				// Same layout as a method call, with the delegate target in place of the method
				// expression.
				this.WriteWrappedExpression(expression.Target, formatter);
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteExpressionList(expression.Arguments, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			/// <summary>
			/// An anonymous object is written from its initializer alone.
			/// </summary>
			private void WriteObjectCreateExpression(IObjectCreateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(Keywords.New);
				formatter.Write(Resources.Space);

				// A named type always gets its argument list, even when it is empty: new T(). An
				// anonymous type skips both the type and the argument list.
				if (!this.IsAnonymousType(expression.Type))
				{
					this.WriteType(expression.Type, formatter);
					formatter.Write(Resources.OpeningParenthesis);
					this.WriteExpressionList(expression.Arguments, formatter);
					formatter.Write(Resources.ClosingParenthesis);
				}

				// The initializer follows after a space and is written by WriteBlock, so large
				// initializers break lines every 16 items.
				if (expression.Initializer != null)
				{
					formatter.Write(Resources.Space);
					this.WriteBlock(expression.Initializer, formatter);
				}
			}

			private void WriteThisReferenceExpression(IThisReferenceExpression expression, IFormatter formatter)
			{
				// Writes the this keyword alone.
				formatter.WriteKeyword("this");
			}

			private void WriteAddressOfExpression(IAddressOfExpression expression, IFormatter formatter)
			{
				// The operand goes through WriteWrappedExpression and not WriteExpression, as with
				// dereference below.
				formatter.Write("&");
				this.WriteWrappedExpression(expression.Expression, formatter);
			}

			private void WriteAddressOutExpression(IAddressOutExpression expression, IFormatter formatter)
			{
				// The out and ref forms write the keyword, a space and the operand as it is, with
				// no extra wrapping.
				formatter.WriteKeyword("out");
				formatter.Write(Resources.Space);
				this.WriteExpression(expression.Expression, formatter);
			}

			private void WriteAddressReferenceExpression(IAddressReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("ref");
				formatter.Write(Resources.Space);
				this.WriteExpression(expression.Expression, formatter);
			}

			private void WriteAddressDereferenceExpression(IAddressDereferenceExpression expression, IFormatter formatter)
			{
				// Writes the dereference operator directly before the operand.
				formatter.Write("*");
				this.WriteWrappedExpression(expression.Expression, formatter);
			}

			private void WriteSizeOfExpression(ISizeOfExpression expression, IFormatter formatter)
			{
				// Writes sizeof(Type).
				formatter.WriteKeyword("sizeof");
				formatter.Write(Resources.OpeningParenthesis);
				this.WriteType(expression.Type, formatter);
				formatter.Write(Resources.ClosingParenthesis);
			}

			/// <summary>
			/// A query is written one clause per line below its from clause.
			/// </summary>
			private void WriteQueryExpression(IQueryExpression expression, IFormatter formatter)
			{
				// The whole query is wrapped when it is an operand. Inside it the flag is cleared,
				// and it is restored before the closing parenthesis.
				bool noparen = this.inBinaryOperand;

				if (noparen)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				this.inBinaryOperand = false;
				this.WriteFromClause(expression.From, formatter);
				// The from clause stays on the current line and the body is indented under it; the
				// outdent follows the body.
				formatter.WriteLine();
				formatter.WriteIndent();
				this.WriteQueryBody(expression.Body, formatter);
				formatter.WriteOutdent();
				this.inBinaryOperand = noparen;

				if (noparen)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}
			}

			/// <summary>
			/// Every clause is followed by a line break, so the operation always starts on its own
			/// line.
			/// </summary>
			private void WriteQueryBody(IQueryBody body, IFormatter formatter)
			{
				foreach (IQueryClause clause in body.Clauses)
				{
					this.WriteQueryClause(clause, formatter);
					formatter.WriteLine();
				}

				this.WriteQueryOperation(body.Operation, formatter);

				// A continuation follows the operation on the same line, after one space.
				if (body.Continuation != null)
				{
					formatter.Write(Resources.Space);
					this.WriteQueryContinuation(body.Continuation, formatter);
				}
			}

			/// <summary>
			/// One parameter is written bare, any other count in parentheses.
			/// </summary>
			private void WriteLambdaExpression(ILambdaExpression expression, IFormatter formatter)
			{
				// With zero parameters this writes () => body, with one x => body, and with two
				// (x, y) => body.
				bool noparen = this.inBinaryOperand;

				if (expression.Parameters.Count != 1)
				{
					formatter.Write(Resources.OpeningParenthesis);
				}

				for (int index = 0; index < expression.Parameters.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(Resources.ListSeparator);
					}

					this.WriteDeclaration(expression.Parameters[index].Name, expression.Parameters[index], formatter);
				}

				if (expression.Parameters.Count != 1)
				{
					formatter.Write(Resources.ClosingParenthesis);
				}

				formatter.Write(" => ");
				// The body is written with the flag cleared and the caller's flag restored
				// afterwards.
				this.inBinaryOperand = false;
				this.WriteExpression(expression.Body, formatter);
				this.inBinaryOperand = noparen;
			}
		}
	}
}
