/*
 * Four nested rewriters of ControlFlowSimplifier override RewriterBase node transforms, edit the
 * node in place and then hand it to the base transform. One folds constructor calls with constant
 * arguments into decimal literals. One strips address-of wrappers from member-access targets and
 * from &array[0] assigned to a pointer. One turns a field access through pointer + offset into an
 * indexed access. The last passes assigned values, returned values, call and constructor arguments
 * and attribute arguments through WrapAddressOfReference with the type that receives them.
 */
using System;
using Reflector;
using Reflector.CodeModel;
using CodeModelCopying;
using Memory = Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed class DecimalConstructorRewriter : RewriterBase
		{
			public override IExpression TransformObjectCreateExpression(IObjectCreateExpression expression)
			{
				// Applies only when the created type matches the two string-table names and there
				// is no initializer; any other shape falls through to the base transform
				// unchanged.
				if (PatternMatcher.MatchTypeName(expression.Type, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23896)) && (expression.Initializer == null))
				{
					if (expression.Arguments.Count == 5)
					{
						ILiteralExpression low = expression.Arguments[0] as ILiteralExpression;
						ILiteralExpression middle = expression.Arguments[1] as ILiteralExpression;
						ILiteralExpression high = expression.Arguments[2] as ILiteralExpression;
						ILiteralExpression sign = expression.Arguments[3] as ILiteralExpression;
						ILiteralExpression scale = expression.Arguments[4] as ILiteralExpression;

						// All five arguments must be literals, with the three words and the scale
						// as ints; the sign may be a bool or an int, and any other sign type
						// leaves the value positive. Example: (1, 0, 0, false, 2) gives 1 scaled
						// by 10^2, that is 0.01.
						if ((low != null) && (middle != null) && (high != null) && (sign != null) && (scale != null) &&
							(low.Value is int) && (middle.Value is int) && (high.Value is int) && (scale.Value is int))
						{
							int lowValue = (int)low.Value;
							int middleValue = (int)middle.Value;
							int highValue = (int)high.Value;
							// The scale is narrowed to byte, and the decimal constructor throws
							// ArgumentOutOfRangeException when it exceeds 28.
							byte scaleValue = (byte)(int)scale.Value;
							bool isNegative = false;

							if (sign.Value is bool)
							{
								isNegative = (bool)sign.Value;
							}
							if ((sign.Value is int) && !sign.Value.Equals(0))
							{
								isNegative = true;
							}
							// Unlike the one-argument forms, this literal is created without the
							// expression's start IL offset.
							return PatternMatcher.CreateLiteral(new decimal(lowValue, middleValue, highValue, isNegative, scaleValue));
						}
					}
					// A single literal of one of six numeric types is converted by the matching
					// decimal constructor; the float and double constructors round to 7 and 15
					// significant digits and throw OverflowException outside decimal range.
					if (expression.Arguments.Count == 1)
					{
						ILiteralExpression argument = expression.Arguments[0] as ILiteralExpression;

						if ((argument != null) && (argument.Value != null))
						{
							if (argument.Value is int)
							{
								return PatternMatcher.CreateLiteral(new decimal((int)argument.Value), expression.StartIlOffset);
							}
							if (argument.Value is uint)
							{
								return PatternMatcher.CreateLiteral(new decimal((uint)argument.Value), expression.StartIlOffset);
							}
							if (argument.Value is long)
							{
								return PatternMatcher.CreateLiteral(new decimal((long)argument.Value), expression.StartIlOffset);
							}
							if (argument.Value is ulong)
							{
								return PatternMatcher.CreateLiteral(new decimal((ulong)argument.Value), expression.StartIlOffset);
							}
							if (argument.Value is float)
							{
								return PatternMatcher.CreateLiteral(new decimal((float)argument.Value), expression.StartIlOffset);
							}
							if (argument.Value is double)
							{
								return PatternMatcher.CreateLiteral(new decimal((double)argument.Value), expression.StartIlOffset);
							}
						}
					}
				}
				return base.TransformObjectCreateExpression(expression);
			}
		}

		private sealed class AddressOfRemover : RewriterBase
		{
			/// <summary>
			/// A member access on &amp;x is rewritten to access x directly; the same unwrap is
			/// applied to field, method, property and event targets.
			/// </summary>
			public override IExpression TransformFieldReferenceExpression(IFieldReferenceExpression expression)
			{
				expression.Target = UnwrapAddressOf(expression.Target);
				return base.TransformFieldReferenceExpression(expression);
			}

			public override IExpression TransformMethodReferenceExpression(IMethodReferenceExpression expression)
			{
				expression.Target = UnwrapAddressOf(expression.Target);
				return base.TransformMethodReferenceExpression(expression);
			}

			public override IExpression TransformPropertyReferenceExpression(IPropertyReferenceExpression expression)
			{
				expression.Target = UnwrapAddressOf(expression.Target);
				return base.TransformPropertyReferenceExpression(expression);
			}

			public override IExpression TransformEventReferenceExpression(IEventReferenceExpression expression)
			{
				expression.Target = UnwrapAddressOf(expression.Target);
				return base.TransformEventReferenceExpression(expression);
			}

			public override IExpression TransformAssignExpression(IAssignExpression expression)
			{
				// Only assignments to a pointer-typed target are considered: p = &buf[0] with a
				// literal int 0 index becomes p = buf, while other indices or multi-index indexers
				// are left alone.
				IPointerType pointerType = PatternMatcher.InferExpressionType(expression.Target, GetDeclaringType()) as IPointerType;

				if (pointerType != null)
				{
					IAddressOfExpression addressOf = expression.Expression as IAddressOfExpression;

					if (addressOf != null)
					{
						IArrayIndexerExpression array = addressOf.Expression as IArrayIndexerExpression;

						if ((array != null) && (array.Indices.Count == 1))
						{
							ILiteralExpression literalIndex = array.Indices[0] as ILiteralExpression;

							if ((literalIndex != null) && (literalIndex.Value is int) && literalIndex.Value.Equals(0))
							{
								expression.Expression = array.Target;
							}
						}
					}
				}
				return base.TransformAssignExpression(expression);
			}

			/// <summary>
			/// Returns the operand of an address-of expression, else the expression itself; when
			/// both are Memory.Expression nodes, the operand takes the address-of node's IL offset
			/// so that position is kept.
			/// </summary>
			private IExpression UnwrapAddressOf(IExpression expression)
			{
				IAddressOfExpression addressOf = expression as IAddressOfExpression;

				if (addressOf != null)
				{
					IExpression innerExpression = addressOf.Expression;
					Memory.Expression mInnerExpression = innerExpression as Memory.Expression;
					Memory.Expression mAddressOf = addressOf as Memory.Expression;

					if ((mInnerExpression != null) && (mAddressOf != null))
					{
						mInnerExpression.IlOffset = mAddressOf.IlOffset;
					}
					return innerExpression;
				}
				return expression;
			}
		}

		private sealed class PointerFieldToArrayRewriter : RewriterBase
		{
			public override IExpression TransformFieldReferenceExpression(IFieldReferenceExpression expression)
			{
				// When the target is left + right and left is inferred as a pointer, (p + i).f
				// becomes p[i].f; the new indexer reuses the left and right nodes and is marked
				// -2.
				IBinaryExpression binaryExpression = expression.Target as IBinaryExpression;

				if ((binaryExpression != null) && (binaryExpression.Operator == BinaryOperator.Add))
				{
					IPointerType pointerType = PatternMatcher.InferExpressionType(binaryExpression.Left, GetDeclaringType()) as IPointerType;

					if (pointerType != null)
					{
						IArrayIndexerExpression arrayIndexerExpression = new Memory.ArrayIndexerExpression();
	
						arrayIndexerExpression.Target = binaryExpression.Left;
						arrayIndexerExpression.Indices.Add(binaryExpression.Right);
						arrayIndexerExpression.IlOffset = -2;

						expression.Target = arrayIndexerExpression;
					}
				}
				return base.TransformFieldReferenceExpression(expression);
			}
		}

		private sealed partial class ArgumentTypeRewriter : RewriterBase
		{
			public override IExpression TransformAssignExpression(IAssignExpression expression)
			{
				// A by-reference target is unwrapped so the value is matched against its element
				// type.
				IType targetType = PatternMatcher.InferExpressionType(expression.Target, GetDeclaringType());
				IReferenceType refType = targetType as IReferenceType;

				if (refType != null)
				{
					targetType = refType.ElementType;
				}
				expression.Expression = WrapAddressOfReference(expression.Expression, targetType);
				return base.TransformAssignExpression(expression);
			}

			public override IStatement TransformMethodReturnStatement(IMethodReturnStatement statement)
			{
				// GetCurrentMethod is cast to IMethodDeclaration to read the declared return type.
				IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();

				statement.Expression = WrapAddressOfReference(statement.Expression, method.ReturnType.Type);
				return base.TransformMethodReturnStatement(statement);
			}

			public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression expression)
			{
				IMethodReferenceExpression methodReference = expression.Method as IMethodReferenceExpression;

				if (methodReference != null)
				{
					IMethodReference method = methodReference.Method;
					// Arguments are processed only when their count equals the parameter count.
					// For each index, WrapAddressOfReference runs first, and RewriteOutArgument
					// then gets its result together with the method and the index.
					if (expression.Arguments.Count == method.Parameters.Count)
					{
						for (int i = 0; i != expression.Arguments.Count; i++)
						{
							expression.Arguments[i] = WrapAddressOfReference(expression.Arguments[i], method.Parameters[i].ParameterType);
							expression.Arguments[i] = RewriteOutArgument(expression.Arguments[i], method, i);
						}
					}
				}
				return base.TransformMethodInvokeExpression(expression);
			}

			public override IExpression TransformObjectCreateExpression(IObjectCreateExpression expression)
			{
				// Calls with no arguments are skipped; otherwise the constructor reference
				// supplies the parameter types, under the same count rule and order as method
				// calls.
				if (expression.Arguments.Count > 0)
				{
					IMethodReference method = expression.Constructor;
					if (expression.Arguments.Count == method.Parameters.Count)
					{
						for (int i = 0; i != expression.Arguments.Count; i++)
						{
							expression.Arguments[i] = WrapAddressOfReference(expression.Arguments[i], method.Parameters[i].ParameterType);
							expression.Arguments[i] = RewriteOutArgument(expression.Arguments[i], method, i);
						}
					}
				}
				return base.TransformObjectCreateExpression(expression);
			}

			public override ICustomAttribute TransformCustomAttribute(ICustomAttribute value)
			{
				IMethodReference method = value.Constructor;

				// Only the first Parameters.Count arguments are visited, and only when there are
				// at least that many; later arguments are left unchanged.
				if (method.Parameters.Count <= value.Arguments.Count)
				{
					for (int i = 0; i != method.Parameters.Count; i++)
					{
						value.Arguments[i] = WrapAddressOfReference(value.Arguments[i], method.Parameters[i].ParameterType);
					}
				}
				return base.TransformCustomAttribute(value);
			}
		}
	}
}
