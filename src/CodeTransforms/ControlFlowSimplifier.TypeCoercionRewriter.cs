/*
 * Nested rewriters that reshape a method's statement and expression tree in place; each overrides
 * transform hooks of RewriterBase or CodeModelTransformer, edits the node, then hands it to the
 * base implementation, so whatever base does next sees the rewritten shape. ControlFlowSimplifier2
 * turns if/goto/label patterns in a block into if/else, merges nested ifs with && and hoists guard
 * throws, and AssignmentReorderer collapses a chained assignment followed by a copy.
 * TypeCoercionRewriter converts literals to the types expected by targets, parameters, indices and
 * returns, and turns x = x + 1 or x - 1 into a prefix increment or decrement. The remaining
 * classes drop casts to an operand's own type, add a cast to conditionals yielding null, turn
 * calls of one specially named method into object-creation assignments, run BlockOptimizer on
 * blocks, and fold temporaries out of array compound assignments.
 */
#pragma warning disable 1591

namespace CodeTransforms
{
	using CodeModelCopying;
	using Reflector.CodeModel;
	using Reflector.CodeModel.Memory;

	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		// --------------------------------------------------------------------------
		private sealed class ControlFlowSimplifier2 : RewriterBase
		{
			/// <summary>
			/// The goto that ends the block, looked for through a label around it.
			/// </summary>
			private static IGotoStatement GetTrailingGoto(IBlockStatement block)
			{
				// An empty block has no trailing goto, and this check keeps Count - 1 from
				// becoming -1.
				if (block.Statements.Count == 0)
				{
					return null;
				}
				// Any statement at the last position that is not a goto gives null, so callers
				// skip the block.
				return PatternMatcher.GetStatementAt(block, block.Statements.Count - 1) as IGotoStatement;
			}

			/// <summary>
			/// Removes the trailing goto; a label standing on it stays, with no statement.
			/// </summary>
			private static void RemoveGoto(IBlockStatement block, IGotoStatement gotoStatement)
			{
				// Works on the raw last statement, the same position GetTrailingGoto examined.
				int index = block.Statements.Count - 1;
				ILabeledStatement label = block.Statements[index] as ILabeledStatement;
				// The label is emptied only if it wraps this exact goto object; otherwise the goto
				// itself is the last statement and is removed.
				if (label != null && label.Statement == gotoStatement)
				{
					label.Statement = null;
				}
				else
				{
					block.Statements.RemoveAt(index);
				}
			}

			/// <summary>
			/// Runs seven passes in a fixed order over this block's direct statements only; each
			/// pass sees the shape left by the earlier ones, so for example an if whose Then was
			/// emptied can be flipped by the fourth pass and then merged by the fifth.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				for (int i = 0; i < value.Statements.Count; i ++)
				{
					ConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as ConditionStatement;

					// First pass: if (c) { S; goto L; } T1..Tn L: becomes if (c) { S } else {
					// T1..Tn } L:. Then needs more than one statement so something remains after
					// the goto goes, and Else must be empty because it is filled here.
					if (condition != null && condition.Else.Statements.Count == 0 && condition.Then.Statements.Count > 1)
					{
						IGotoStatement gotoStatement = GetTrailingGoto(condition.Then);

						if (gotoStatement != null)
						{
							// Only the first label after the if is considered; if its name differs
							// from the goto's, nothing changes.
							int labelIndex = PatternMatcher.FindNextLabel(value, i + 1);

							if (labelIndex != -1)
							{
								ILabeledStatement labelStatement = (ILabeledStatement) value.Statements[labelIndex];

								if (labelStatement.Name == gotoStatement.Name)
								{
									RemoveGoto(condition.Then, gotoStatement);

									// Walks backward and inserts each statement at the front of
									// Else, which keeps the original order. With the if at 2 and
									// the label at 6, statements 5, 4, 3 move and Else reads 3, 4,
									// 5; the label then sits at i + 1.
									for (int j = labelIndex - 1; j > i; -- j)
									{
										condition.Else.Statements.Insert(0, value.Statements[j]);
										value.Statements.RemoveAt(j);
									}
								}
							}
						}
					}
				}

				// Second pass: the body of every while loop standing under a label is handed with
				// that label to GotoEliminator.RewriteLoopGotos; empty bodies are skipped.
				for (int i = 0; i < value.Statements.Count; i ++)
				{
					ILabeledStatement labelStatement = value.Statements[i] as ILabeledStatement;

					if (labelStatement != null)
					{
						IWhileStatement whileStatement = labelStatement.Statement as IWhileStatement;

						if (whileStatement != null && whileStatement.Body.Statements.Count > 0)
						{
							GotoEliminator.RewriteLoopGotos(whileStatement.Body, labelStatement);
						}
					}
				}

				// Third pass: if (a) { if (b) { S; goto L; } R } L: loses the goto and R moves
				// into the inner Else. The bound stops one short of the end because the label is
				// read at i + 1.
				for (int i = 0; i < value.Statements.Count - 1; i ++)
				{
					ConditionStatement outer = PatternMatcher.GetStatementAt(value, i) as ConditionStatement;
					LabeledStatement labelStatement = value.Statements[i + 1] as LabeledStatement;

					if (outer != null && labelStatement != null && outer.Then.Statements.Count > 0)
					{
						ConditionStatement inner = outer.Then.Statements[0] as ConditionStatement;

						if (inner != null && inner.Else.Statements.Count == 0 && inner.Then.Statements.Count > 0)
						{
							// The inner goto is read at the raw last position, not through a
							// label.
							GotoStatement gotoStatement = inner.Then.Statements[inner.Then.Statements.Count - 1] as GotoStatement;

							if (gotoStatement != null && labelStatement.Name == gotoStatement.Name)
							{
								inner.Then.Statements.RemoveAt(inner.Then.Statements.Count - 1);

								// Moves everything after the inner if, last first, to the front of
								// the inner Else: outer Then [inner, r1, r2] leaves [inner] with
								// inner Else [r1, r2]. Index 0, the inner if itself, stays.
								for (int j = outer.Then.Statements.Count - 1; j > 0; -- j)
								{
									inner.Else.Statements.Insert(0, outer.Then.Statements[j]);
									outer.Then.Statements.RemoveAt(j);
								}
							}
						}
					}
				}

				for (int i = 0; i < value.Statements.Count; i ++)
				{
					IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;

					// Fourth pass: if (c) {} else { S } becomes if (!c) { S }. When
					// NegateCondition gives null the statement is left as is.
					if (condition != null && condition.Then.Statements.Count == 0 && condition.Else.Statements.Count != 0)
					{
						IExpression negated = PatternMatcher.NegateCondition(condition.Condition);

						if (negated != null)
						{
							condition.Condition = negated;
							condition.Then = condition.Else;
							// A fresh block is assigned so Then and Else do not end up as the same
							// block object.
							condition.Else = new BlockStatement();
						}
					}
				}

				for (int i = 0; i < value.Statements.Count; i ++)
				{
					IConditionStatement outer = value.Statements[i] as IConditionStatement;

					// Fifth pass: if (a) { if (b) { S } } with no else on either becomes if (a &&
					// b) { S }. Outer Then must hold exactly the inner if, so no other statement
					// depended on a alone.
					if (outer != null && outer.Then.Statements.Count == 1 && outer.Else.Statements.Count == 0)
					{
						IConditionStatement inner = outer.Then.Statements[0] as IConditionStatement;

						if (inner != null && inner.Else.Statements.Count == 0)
						{
							IBinaryExpression combined = new BinaryExpression();
							combined.Operator = BinaryOperator.BooleanAnd;
							// a stays on the left, so with short-circuit && it is still tested
							// before b, as in the nested form.
							combined.Left = outer.Condition;
							combined.Right = inner.Condition;
							combined.IlOffset = -2;

							outer.Condition = combined;
							// Inner Else is empty, so copying only its Then loses nothing. The new
							// Then is not re-examined in this pass, so three nested ifs lose only
							// one level here.
							outer.Then.Statements.Clear();
							outer.Then.Statements.AddRange(inner.Then.Statements);
						}
					}
				}

				for (int i = 0; i < value.Statements.Count; i ++)
				{
					IConditionStatement condition = value.Statements[i] as IConditionStatement;

					// Sixth pass: if (c) { S } else { throw } becomes if (!c) { throw } followed
					// by S in this block. Else must hold exactly one throw statement.
					if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count == 1)
					{
						IThrowExceptionStatement throwStatement = condition.Else.Statements[0] as IThrowExceptionStatement;

						if (throwStatement != null)
						{
							IExpression negated = PatternMatcher.NegateCondition(condition.Condition);

							if (negated != null)
							{
								condition.Condition = negated;

								// Inserting at i + 1 from last to first keeps order: Then [a, b]
								// inserts b, then a, giving if, a, b. The next iteration starts on
								// the hoisted a, so hoisted ifs are checked too.
								for (int j = condition.Then.Statements.Count - 1; j >= 0; -- j)
								{
									value.Statements.Insert(i + 1, condition.Then.Statements[j]);
									condition.Then.Statements.RemoveAt(j);
								}

								// The emptied Then block is reused to hold the throw.
								condition.Then.Statements.Add(condition.Else.Statements[0]);
								condition.Else.Statements.Clear();
							}
						}
					}
				}

				// Seventh pass: if (c) { S; goto L; } T1..Tk goto L; loses its first goto and
				// T1..Tk move into Else, while the second goto L stays after the if. Reading ends
				// at i + 1 stops one short of the end.
				for (int i = 0; i < value.Statements.Count - 1; i ++)
				{
					IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;

					if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count == 0)
					{
						IGotoStatement gotoStatement = PatternMatcher.GetLastStatement(condition.Then) as IGotoStatement;

						if (gotoStatement != null)
						{
							for (int j = i + 1; j < value.Statements.Count; j ++)
							{
								IStatement statement = value.Statements[j];
								IGotoStatement nextGoto = statement as IGotoStatement;

								if (nextGoto != null && nextGoto.Name == gotoStatement.Name)
								{
									condition.Then.Statements.RemoveAt(condition.Then.Statements.Count - 1);

									// Each removal at first shifts the rest down, so k only counts
									// j - first moves. With i = 0 and the goto at 3, statements 1
									// and 2 move and the goto ends at index 1.
									int first = i + 1;

									for (int k = first; k < j; k ++)
									{
										condition.Else.Statements.Add(value.Statements[first]);
										value.Statements.RemoveAt(first);
									}

									break;
								}

								// The scan stops at a label, a terminal statement, break or
								// continue, since statements past these are not simply what
								// follows the if.
								if (statement is ILabeledStatement || PatternMatcher.IsTerminalStatement(statement) || statement is IBreakStatement || statement is IContinueStatement)
								{
									break;
								}
							}
						}
					}
				}

				return base.TransformBlockStatement(value);
			}
		}

		// --------------------------------------------------------------------------
		private sealed class AssignmentReorderer : RewriterBase
		{
			/// <summary>
			/// Collapses a pair a = (v = e); b = v; into b = (a = e); where v is a local variable
			/// reference and VariableUsageChecker reports v not dereferenced in the second
			/// statement.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				IMethodDeclaration method = (IMethodDeclaration) GetCurrentMethod();

				// Pairs index with index + 1, hence the bound. After a merge the index still
				// advances, so the collapsed statement is not paired again with the statement that
				// moved up.
				for (int index = 0; index < value.Statements.Count - 1; index ++)
				{
					IAssignExpression left = PatternMatcher.GetAssignExpression(value.Statements[index]);
					IAssignExpression right = PatternMatcher.GetAssignExpression(value.Statements[index + 1]);

					if (left != null && right != null)
					{
						IAssignExpression innerAssign = left.Expression as IAssignExpression;

						if (innerAssign != null)
						{
							IVariableReferenceExpression variableReference = innerAssign.Target as IVariableReferenceExpression;

							if (variableReference != null && innerAssign.Target.Equals(right.Expression) && !VariableUsageChecker.IsVariableDereferenced(variableReference.Variable.Resolve(), right, method))
							{
								innerAssign.Target = left.Target;
								left.Target = right.Target;
								value.Statements.RemoveAt(index + 1);
							}
						}
					}
				}

				return base.TransformBlockStatement(value);
			}
		}

		// --------------------------------------------------------------------------
		private sealed class TypeCoercionRewriter : RewriterBase
		{
			/// <summary>
			/// Return type of the innermost method or anonymous method being walked, used to retype
			/// returned literals. It is saved and restored around each nested body, so returns
			/// after an anonymous method again use the enclosing method's type.
			/// </summary>
			private IType currentReturnType;

			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
			{
				IType returnType = currentReturnType;
				currentReturnType = value.ReturnType.Type;
				value = base.TransformMethodDeclaration(value);
				currentReturnType = returnType;
				return value;
			}

			/// <summary>
			/// A literal where another type is expected is written as a literal of that type.
			/// </summary>
			private static IExpression ConvertExpression(IExpression expression, IType type)
			{
				return PatternMatcher.ConvertLiteral(expression, type);
			}

			/// <summary>
			/// Only something that can be assigned can be incremented or decremented.
			/// </summary>
			private static bool IsValidExpression(IExpression expression, UnaryOperator unaryOperator)
			{
				// Locals, arguments, fields, properties and array elements are accepted; for any
				// other form the caller keeps the plain assignment.
				return expression is IVariableReferenceExpression || expression is IArgumentReferenceExpression || expression is IFieldReferenceExpression || expression is IPropertyReferenceExpression || expression is IArrayIndexerExpression;
			}

			public override IExpression TransformAssignExpression(IAssignExpression value)
			{
				// When the target is a pointer dereference no literal conversion is done; only the
				// increment check below runs.
				IAddressDereferenceExpression target = value.Target as IAddressDereferenceExpression;

				if (target == null)
				{
					IType type = PatternMatcher.InferExpressionType(value.Target, GetDeclaringType());
					value.Expression = ConvertExpression(value.Expression, type);
				}

				IBinaryExpression expression = value.Expression as IBinaryExpression;

				if (expression != null)
				{
					// Matches x = x + 1 and x = x - 1, where the target equals the left operand.
					if ((expression.Operator == BinaryOperator.Add || expression.Operator == BinaryOperator.Subtract) && value.Target.Equals(expression.Left))
					{
						ILiteralExpression literal = expression.Right as ILiteralExpression;

						// Boxed Equals also compares the type, so only int, uint, float, double
						// and char 1 match; a long or byte 1 does not.
						if (literal != null && literal.Value != null && (
							literal.Value.Equals(1) ||
							literal.Value.Equals(1u) ||
							literal.Value.Equals(1.0F) ||
							literal.Value.Equals(1.0D) ||
							literal.Value.Equals('\x01')))
						{
							// Prefix form is used because it yields the updated value, as the
							// assignment expression did. This result is returned without calling
							// base, so base does not process it here.
							UnaryExpression unary = new UnaryExpression();

							unary.Expression = expression.Left;
							unary.IlOffset = expression.IlOffset;

							// Only Add and Subtract reach here, because of the check at the outer
							// if.
							switch (expression.Operator)
							{
								case BinaryOperator.Add:
									unary.Operator = UnaryOperator.PreIncrement;
									break;

								case BinaryOperator.Subtract:
									unary.Operator = UnaryOperator.PreDecrement;
									break;
							}

							// If the operand cannot be assigned, the unary expression is dropped
							// and the assignment goes on to base unchanged.
							if (IsValidExpression(unary.Expression, unary.Operator))
							{
								return unary;
							}
						}
					}
				}

				return base.TransformAssignExpression(value);
			}

			public override IExpression TransformObjectCreateExpression(IObjectCreateExpression value)
			{
				if (value.Arguments.Count > 0)
				{
					IMethodReference constructor = value.Constructor;
					IParameterDeclarationCollection parameters = constructor.Parameters;

					// Arguments are retyped by position only when the argument and parameter
					// counts are equal; otherwise they are left as they are.
					if (value.Arguments.Count == parameters.Count)
					{
						for (int index = 0; index < value.Arguments.Count; index++)
						{
							value.Arguments[index] = ConvertExpression(value.Arguments[index], parameters[index].ParameterType);
						}
					}
				}

				return base.TransformObjectCreateExpression(value);
			}

			public override IExpression TransformPropertyIndexerExpression(IPropertyIndexerExpression value)
			{
				IParameterDeclarationCollection parameters = value.Target.Property.Parameters;

				// Same positional rule as for constructor arguments, using the indexed property's
				// parameters.
				if (value.Indices.Count == parameters.Count)
				{
					for (int index = 0; index < value.Indices.Count; index++)
					{
						value.Indices[index] = ConvertExpression(value.Indices[index], parameters[index].ParameterType);
					}
				}

				return base.TransformPropertyIndexerExpression(value);
			}

			public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression value)
			{
				IMethodReferenceExpression target = value.Method as IMethodReferenceExpression;

				// Only calls through a method reference expression are retyped; calls through
				// other expressions keep their arguments.
				if (target != null)
				{
					IMethodReference method = target.Method;

					if (value.Arguments.Count == method.Parameters.Count)
					{
						for (int index = 0; index < value.Arguments.Count; index++)
						{
							value.Arguments[index] = ConvertExpression(value.Arguments[index], method.Parameters[index].ParameterType);
						}
					}
				}

				return base.TransformMethodInvokeExpression(value);
			}

			public override IExpression TransformArrayIndexerExpression(IArrayIndexerExpression value)
			{
				for (int i = 0; i < value.Indices.Count; i ++)
				{
					IExpression index = value.Indices[i];
					IType indexType = PatternMatcher.InferExpressionType(index, GetDeclaringType());
					IExpression expression = index;

					// A cast to the type named by entries 16598 and 23434 is looked through: its
					// operand's type is checked and the operand may replace the cast.
					ICastExpression cast = index as ICastExpression;

					if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23434)))
					{
						indexType = PatternMatcher.InferExpressionType(cast.Expression, GetDeclaringType());
						expression = cast.Expression;
					}

					// A reference type is judged by its element type.
					IReferenceType referenceIndexType = indexType as IReferenceType;

					if (referenceIndexType != null)
					{
						indexType = referenceIndexType.ElementType;
					}

					// If the type is neither of the two types named by entries 23362 and 23371,
					// the original index, cast included, is converted to the 23362 type; otherwise
					// the possibly unwrapped operand is kept.
					if (!PatternMatcher.MatchTypeName(indexType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362)) && !PatternMatcher.MatchTypeName(indexType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23371)))
					{
						expression = ConvertExpression(index, PatternMatcher.FindType(GetDeclaringType(), Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362)));
					}

					value.Indices[i] = expression;
				}

				return base.TransformArrayIndexerExpression(value);
			}

			public override IStatement TransformMethodReturnStatement(IMethodReturnStatement value)
			{
				IMethodDeclaration method = (IMethodDeclaration) GetCurrentMethod();

				// Uses the saved return type rather than the method declaration read just above,
				// so returns inside anonymous methods use the anonymous method's type.
				value.Expression = ConvertExpression(value.Expression, currentReturnType);

				return base.TransformMethodReturnStatement(value);
			}

			public override IExpression TransformAnonymousMethodExpression(IAnonymousMethodExpression value)
			{
				IType returnType = currentReturnType;
				currentReturnType = value.ReturnType.Type;
				IExpression result = base.TransformAnonymousMethodExpression(value);
				currentReturnType = returnType;
				return result;
			}
		}

		// --------------------------------------------------------------------------
		private sealed class RedundantCastRemover : RewriterBase
		{
			public override IExpression TransformAssignExpression(IAssignExpression value)
			{
				value.Expression = RemoveRedundantCast(value.Expression);
				return base.TransformAssignExpression(value);
			}

			/// <summary>
			/// Only the outermost cast on an assignment's right-hand side is checked, and only one
			/// layer is removed.
			/// </summary>
			private IExpression RemoveRedundantCast(IExpression expression)
			{
				ICastExpression implicitExpression = expression as ICastExpression;

				if (implicitExpression != null)
				{
					IType expressionType = PatternMatcher.InferExpressionType(implicitExpression.Expression, GetDeclaringType());

					// The cast is dropped when the operand's inferred type is equivalent to the
					// cast's target type.
					if (PatternMatcher.AreTypesEquivalent(implicitExpression.TargetType, expressionType))
					{
						// valid implicit cast => don't need to show it
						return implicitExpression.Expression;
					}
				}

				return expression;
			}
		}

		// --------------------------------------------------------------------------
		private sealed class NullConditionalSimplifier : RewriterBase
		{
			public override IExpression TransformAssignExpression(IAssignExpression value)
			{
				// Handles target = c ? null : e. Since null has no type of its own, the
				// conditional takes e's type; casting e to the target type gives it that type
				// instead.
				IConditionExpression condition = value.Expression as IConditionExpression;

				if (condition != null)
				{
					ILiteralExpression thenLiteral = condition.Then as ILiteralExpression;

					if (thenLiteral != null && thenLiteral.Value == null)
					{
						IType assignType = PatternMatcher.InferExpressionType(value.Target, GetDeclaringType());

						// Applies only when the target's inferred type is the one named by entries
						// 16598 and 1210, and e's type passes IsDelegateOrEnumBase.
						if (PatternMatcher.MatchTypeName(assignType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(1210)))
						{
							IType elseType = PatternMatcher.InferExpressionType(condition.Else, GetDeclaringType());

							if (PatternMatcher.IsDelegateOrEnumBase(elseType as ITypeReference))
							{
								condition.Else = PatternMatcher.CreateCastExpression(assignType, condition.Else);
							}
						}
					}
				}

				return base.TransformAssignExpression(value);
			}

			public override IExpression TransformArrayIndexerExpression(IArrayIndexerExpression value)
			{
				ProcessIndices(value.Indices);
				return base.TransformArrayIndexerExpression(value);
			}

			/// <summary>
			/// An index converted to a native-sized integer is written as the index itself.
			/// </summary>
			private static void ProcessIndices(IExpressionCollection indices)
			{
				for (int i = 0; i < indices.Count; i++)
				{
					ICastExpression cast = indices[i] as ICastExpression;
					// The cast's target type is judged by its element type; only one cast layer
					// per index is removed.
					if (cast != null && (PatternMatcher.GetElementType(cast.TargetType) == Reflector.CodeModel.Assembly.ElementType.IntPtr || PatternMatcher.GetElementType(cast.TargetType) == Reflector.CodeModel.Assembly.ElementType.UIntPtr))
					{
						indices[i] = cast.Expression;
					}
				}
			}
		}

		// --------------------------------------------------------------------------
		private sealed class ConstructorCallRewriter : CodeModelTransformer
		{
			/// <summary>
			/// A statement x.M(args) whose method name equals string entry 9699 and whose target is
			/// neither this nor base becomes x = new T(args), with T the method's declaring type.
			/// </summary>
			public override IStatement TransformExpressionStatement(IExpressionStatement value)
			{
				IMethodInvokeExpression expression = value.Expression as IMethodInvokeExpression;

				if (expression != null)
				{
					IMethodReferenceExpression method = expression.Method as IMethodReferenceExpression;

					if (method != null)
					{
						IThisReferenceExpression thisReference = method.Target as IThisReferenceExpression;
						IBaseReferenceExpression baseReference = method.Target as IBaseReferenceExpression;

						if (thisReference == null && baseReference == null)
						{
							IMethodReference methodReference = method.Method;

							if (methodReference.Name == Resources2.StringTable.GetString(9699))
							{
								ObjectCreateExpression expNew = new ObjectCreateExpression();
								expNew.Type = methodReference.DeclaringType;
								expNew.Constructor = methodReference;
								expNew.Arguments.AddRange(expression.Arguments);
								expNew.IlOffset = value.IlOffset;

								AssignExpression assign = new AssignExpression();
								assign.Target = method.Target;
								assign.Expression = expNew;
								assign.IlOffset = -2;

								ExpressionStatement invoke = new ExpressionStatement();
								invoke.Expression = assign;

								// The new statement is run through TransformStatement, so it is
								// processed as an assignment statement and not returned raw.
								return TransformStatement(invoke);
							}
						}
					}
				}

				return base.TransformExpressionStatement(value);
			}
		}

		// --------------------------------------------------------------------------
		private sealed class BlockTransformer : CodeModelTransformer
		{
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				// The block is optimized before base handles it.
				global::BlockOptimizer.Optimize(value);
				return base.TransformBlockStatement(value);
			}
		}

		// --------------------------------------------------------------------------
		private sealed class ArrayIndexFolder : RewriterBase
		{
			/// <summary>
			/// Folds temporaries inside one statement. With the index types written A and B, named
			/// by entries 23362 and 23434, (arr = e)[i = (B)n] = arr[(A)i] + 1 becomes e[n] = e[n]
			/// + 1 when n has type A and i has declared type B.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				IMethodDeclaration method = (IMethodDeclaration) GetCurrentMethod();

				for (int index = 0; index < value.Statements.Count; index ++)
				{
					IExpressionStatement statement = PatternMatcher.GetStatementAt(value, index) as IExpressionStatement;

					if (statement != null)
					{
						IAssignExpression assign = statement.Expression as IAssignExpression;

						if (assign != null)
						{
							IArrayIndexerExpression target = assign.Target as IArrayIndexerExpression;
							IBinaryExpression binary = assign.Expression as IBinaryExpression;

							if (target != null && target.Indices.Count == 1 && binary != null)
							{
								IArrayIndexerExpression source = binary.Left as IArrayIndexerExpression;

								// The right operand must be a constant, and both sides must index
								// with exactly one index.
								if (source != null && source.Indices.Count == 1 && PatternMatcher.IsConstantExpression(binary.Right))
								{
									IAssignExpression arrayAssign = target.Target as IAssignExpression;

									if (arrayAssign != null && IsSimpleExpression(arrayAssign.Expression))
									{
										IVariableReferenceExpression arrayVariable = arrayAssign.Target as IVariableReferenceExpression;

										if (arrayVariable != null && arrayVariable.Equals(source.Target))
										{
											UsageCounter arrayCounter = new UsageCounter();
											arrayCounter.VisitStatement(statement);

											// Two uses means the assignment and the single read;
											// any other use or a dereference of arr blocks the
											// fold. The array part is applied even if the index
											// part below does not match.
											if (arrayCounter.GetUseCount(arrayVariable.Variable.Resolve()) == 2 && !VariableUsageChecker.IsVariableDereferenced(arrayVariable.Variable.Resolve(), statement, method))
											{
												// e now appears in two places, which is why
												// IsSimpleExpression was required of it.
												target.Target = arrayAssign.Expression;
												source.Target = arrayAssign.Expression;

												IAssignExpression indexAssign = target.Indices[0] as IAssignExpression;

												if (indexAssign == null)
												{
													// The target index may also be the assignment
													// wrapped in a cast to type A.
													ICastExpression indexCast = target.Indices[0] as ICastExpression;

													if (indexCast != null && PatternMatcher.MatchTypeName(indexCast.TargetType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362)))
													{
														indexAssign = indexCast.Expression as IAssignExpression;
													}
												}

												ICastExpression sourceCast = source.Indices[0] as ICastExpression;

												if (sourceCast != null && indexAssign != null && PatternMatcher.MatchTypeName(sourceCast.TargetType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362)))
												{
													IVariableReferenceExpression indexVariable = indexAssign.Target as IVariableReferenceExpression;

													if (indexVariable != null && PatternMatcher.MatchTypeName(indexVariable.Variable.Resolve().VariableType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23434)) && indexVariable.Equals(sourceCast.Expression))
													{
														ICastExpression valueCast = indexAssign.Expression as ICastExpression;

														if (valueCast != null &&
															PatternMatcher.MatchTypeName(valueCast.TargetType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23434)) &&
															PatternMatcher.MatchTypeName(PatternMatcher.InferExpressionType(valueCast.Expression, GetDeclaringType()), Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362)) &&
															IsSimpleExpression(valueCast.Expression))
														{
															UsageCounter indexCounter = new UsageCounter();
															indexCounter.VisitStatement(statement);

															// Same rule for the index variable: exactly the
															// assignment and one read in this statement, with no
															// dereference.
															if (indexCounter.GetUseCount(indexVariable.Variable.Resolve()) == 2 && !VariableUsageChecker.IsVariableDereferenced(indexVariable.Variable.Resolve(), statement, method))
															{
																target.Indices[0] = valueCast.Expression;
																source.Indices[0] = valueCast.Expression;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}

				return base.TransformBlockStatement(value);
			}
		}
	}
}
#pragma warning restore 1591
