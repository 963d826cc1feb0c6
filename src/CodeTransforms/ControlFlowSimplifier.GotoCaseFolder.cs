/*
 * Simplifies switch statements in a code-model method body through two nested rewriters.
 * GotoCaseFolder works on each block in four passes, in order. It moves the statements between a
 * case-less switch and the next label into a default case ending in a goto. It drops cases that
 * repeat the default's lone goto. It turns gotos to a label that directly follows a switch into
 * breaks. Last, it removes break-only cases from switches without a default. StatementInliner
 * shares a current block and statement index across its methods, so that matched property reads
 * can take the values assigned by the statements just before them, and it removes those
 * assignments.
 */
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using CodeModelCopying;
using Resources2;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		/// <summary>
		/// Block rewriter whose passes must run in this order: the goto-to-break pass can leave
		/// case bodies holding only a break, and the final pass removes them.
		/// </summary>
		private sealed class GotoCaseFolder : RewriterBase
		{
			/// <summary>
			/// Runs the four passes over this block's own statement list, then hands the block to
			/// the base transformer. The loop bounds re-read Count on each iteration because passes
			/// one and four remove items while they run.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement blockStatement)
			{
				int index = 0;
				ISwitchStatement switchStatement = null;
				ILabeledStatement labeledStatement = null;
				int num2 = 0;
				ILabeledStatement labeledStatement2 = null;
				IDefaultCase defaultCase = null;
				int num3 = 0;
				IGotoStatement gotoStatement = null;
				int num4 = 0;
				ISwitchStatement switchStatement2 = null;
				IDefaultCase defaultCase2 = null;
				IGotoStatement gotoStatement2 = null;
				int num5 = 0;
				IConditionCase conditionCase = null;
				int num6 = 0;
				ILabeledStatement labeledStatement3 = null;
				int num7 = 0;
				ISwitchStatement switchStatement3 = null;
				int num8 = 0;
				IConditionCase conditionCase2 = null;
				IBreakStatement breakStatement = null;

				// Pass one stops two short of the end, so a switch always has at least one
				// statement after it and one more from which to search for a label.
				for (index = 0; index < blockStatement.Statements.Count - 2; index++)
				{
					switchStatement = PatternMatcher.GetStatementAt(blockStatement, index) as ISwitchStatement;
					labeledStatement = blockStatement.Statements[index + 1] as ILabeledStatement;

					// Applies only to a switch that has no default case, is not directly followed
					// by a label, and in which the case collector finds nothing.
					if (switchStatement != null && labeledStatement == null && !PatternMatcher.HasDefaultCase(switchStatement) && HasCases(switchStatement) == false)
					{
						// The label search starts at index + 2. Pass one does nothing when no
						// later label exists in this block.
						num2 = PatternMatcher.FindNextLabel(blockStatement, index + 2);
						if (num2 != -1)
						{
							labeledStatement2 = (ILabeledStatement)blockStatement.Statements[num2];
							defaultCase = new Reflector.CodeModel.Memory.DefaultCase();
							defaultCase.Body = new Reflector.CodeModel.Memory.BlockStatement();
							// Walks backward and inserts each statement at position 0, which keeps
							// the original order. Example: block [switch, a, b, L:] with num2 = 3
							// moves b, then a. The default body becomes [a, b, goto L] and the
							// block becomes [switch, L:].
							num3 = num2 - 1;
							while (num3 > index)
							{
								defaultCase.Body.Statements.Insert(0, blockStatement.Statements[num3]);
								blockStatement.Statements.RemoveAt(num3);
								num3--;
							}
							gotoStatement = new Reflector.CodeModel.Memory.GotoStatement();
							gotoStatement.Name = labeledStatement2.Name;
							gotoStatement.IlOffset = -2;
							defaultCase.Body.Statements.Add(gotoStatement);
							switchStatement.Cases.Add(defaultCase);
						}
					}
				}

				// Pass two: when the default case consists of a single goto, any condition case
				// whose only statement equals that goto does the same thing as the default, so it
				// is dropped.
				for (num4 = 0; num4 < blockStatement.Statements.Count - 2; num4++)
				{
					switchStatement2 = PatternMatcher.GetStatementAt(blockStatement, num4) as ISwitchStatement;

					if (switchStatement2 != null)
					{
						defaultCase2 = PatternMatcher.FindDefaultCase(switchStatement2);

						if (defaultCase2 != null && defaultCase2.Body.Statements.Count == 1)
						{
							gotoStatement2 = defaultCase2.Body.Statements[0] as IGotoStatement;

							if (gotoStatement2 != null)
							{
								// Goes from the last case to the first, so RemoveAt does not shift
								// a case that has not yet been checked.
								for (num5 = switchStatement2.Cases.Count - 1; num5 >= 0; num5--)
								{
									conditionCase = switchStatement2.Cases[num5] as IConditionCase;

									if (conditionCase != null && conditionCase.Body.Statements.Count == 1 &&
										conditionCase.Body.Statements[0].Equals(gotoStatement2))
									{
										switchStatement2.Cases.RemoveAt(num5);
									}
								}
							}
						}
					}
				}

				// Pass three: every statement that is directly followed by a labeled statement is
				// checked for a switch that can exit straight to that label.
				for (num6 = 0; num6 < blockStatement.Statements.Count - 1; num6++)
				{
					labeledStatement3 = blockStatement.Statements[num6 + 1] as ILabeledStatement;

					if (labeledStatement3 != null)
					{
						FoldLabelIntoCases(blockStatement.Statements[num6], labeledStatement3);
					}
				}

				// Pass four: a switch without a default skips unmatched values. A case whose body
				// is only a break has the same effect, so removing it leaves behaviour unchanged.
				for (num7 = 0; num7 < blockStatement.Statements.Count; num7++)
				{
					switchStatement3 = PatternMatcher.GetStatementAt(blockStatement, num7) as ISwitchStatement;

					if (switchStatement3 != null && !PatternMatcher.HasDefaultCase(switchStatement3))
					{
						for (num8 = 0; num8 < switchStatement3.Cases.Count; num8++)
						{
							conditionCase2 = switchStatement3.Cases[num8] as IConditionCase;

							if (conditionCase2 != null && conditionCase2.Body.Statements.Count == 1)
							{
								breakStatement = conditionCase2.Body.Statements[0] as IBreakStatement;

								if (breakStatement != null)
								{
									switchStatement3.Cases.RemoveAt(num8);
									// Steps back after a removal so that the case shifted into
									// this slot is checked too.
									num8--;
								}
							}
						}
					}
				}

				return base.TransformBlockStatement(blockStatement);
			}

			/// <summary>
			/// True when the case collector, run over the switch, counts at least one item.
			/// </summary>
			bool HasCases(ISwitchStatement switchStatement)
			{
				CaseCollector caseCollector;

				caseCollector = new CaseCollector();

				caseCollector.VisitStatement(switchStatement);

				return caseCollector.Count != 0;
			}

			/// <summary>
			/// Finds a switch whose exit leads directly to labeledStatement and rewrites the case
			/// gotos to that label as breaks. A label wrapping statement is looked through first,
			/// and so is an if with no else or a fixed statement, because control leaving the last
			/// statement of their body reaches the label next.
			/// </summary>
			void FoldLabelIntoCases(IStatement statement, ILabeledStatement labeledStatement)
			{
				ILabeledStatement labeledStatement2 = null;
				IConditionStatement conditionStatement = null;
				IFixedStatement fixedStatement = null;
				ISwitchStatement switchStatement = null;
				bool flag = false;
				int num = 0;
				int num2 = 0;
				ISwitchCase switchCase = null;
				IStatement statement2 = null;
				IGotoStatement gotoStatement = null;
				IMethodReturnStatement methodReturnStatement = null;
				IThrowExceptionStatement throwExceptionStatement = null;
				int num3 = 0;
				ISwitchCase switchCase2 = null;

				labeledStatement2 = statement as ILabeledStatement;
				if (labeledStatement2 != null)
				{
					statement = labeledStatement2.Statement;
				}

				conditionStatement = statement as IConditionStatement;

				// Only an if whose else branch is empty qualifies. With a non-empty else, the
				// then-branch's last statement would not be the last one executed before the
				// label.
				if (conditionStatement != null &&
					conditionStatement.Then.Statements.Count > 0 &&
					conditionStatement.Else.Statements.Count == 0)
				{
					FoldLabelIntoCases(PatternMatcher.GetLastStatement(conditionStatement.Then), labeledStatement);
				}

				fixedStatement = statement as IFixedStatement;

				if (fixedStatement != null &&
					fixedStatement.Body.Statements.Count > 0)
				{
					FoldLabelIntoCases(PatternMatcher.GetLastStatement(fixedStatement.Body), labeledStatement);
				}

				switchStatement = statement as ISwitchStatement;

				if (switchStatement != null)
				{
					flag = true;
					num = 0;
					num2 = 0;
					// Every non-empty case must end in a goto, return or throw. Empty case bodies
					// neither clear the flag nor add references.
					while (num2 < switchStatement.Cases.Count)
					{
						switchCase = switchStatement.Cases[num2];

						if (switchCase.Body.Statements.Count > 0)
						{
							statement2 = switchCase.Body.Statements[switchCase.Body.Statements.Count - 1];

							gotoStatement = (statement2 as IGotoStatement);
							methodReturnStatement = (statement2 as IMethodReturnStatement);
							throwExceptionStatement = (statement2 as IThrowExceptionStatement);

							if (gotoStatement == null &&
								methodReturnStatement == null &&
								throwExceptionStatement == null)
							{
								flag = false;
							}

							// Sums the references to the label found inside the case bodies, to
							// compare against the count for the whole method.
							num += CountLabelReferences(labeledStatement, (IStatement)switchCase.Body);
						}

						num2++;
					}

					// Rewrites only when the cases hold every reference to the label in the
					// current method. Example: 3 gotos across the cases and 3 in the method allows
					// it. A fourth goto elsewhere blocks it.
					if (flag && CountLabelReferences(labeledStatement, (IMethodDeclaration)GetCurrentMethod()) == num)
					{
						for (num3 = 0; num3 < switchStatement.Cases.Count; num3++)
						{
							switchCase2 = switchStatement.Cases[num3];

							if (switchCase2.Body.Statements.Count > 0)
							{
								// The value returned by TransformStatement is not stored back into
								// the case.
								new LabelTarget(labeledStatement).TransformStatement(switchCase2.Body);
							}
						}
					}
				}
			}

			/// <summary>
			/// Counts references to label within one statement subtree, using the jump-target
			/// analyzer.
			/// </summary>
			private static int CountLabelReferences(ILabeledStatement label, IStatement statement)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				analyzer.VisitStatement(statement);
				return analyzer.GetReferences(label);
			}

			/// <summary>
			/// Counts references to label across the whole method declaration, using the same
			/// analyzer.
			/// </summary>
			private static int CountLabelReferences(ILabeledStatement label, IMethodDeclaration method)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				analyzer.VisitMethodDeclaration(method);
				return analyzer.GetReferences(label);
			}

			/// <summary>
			/// The label follows the switch, so a goto to it from a case leaves the switch: it
			/// becomes a break. A goto in a loop inside the case is left, as a break there would
			/// leave the loop instead.
			/// </summary>
			internal sealed class LabelTarget : CodeModelTransformer
			{
				/// <summary>
				/// Label whose gotos are replaced. Matching is by Name only.
				/// </summary>
				private ILabeledStatement targetLabel;

				public LabelTarget(ILabeledStatement labeledStatement_1)
				{
					targetLabel = labeledStatement_1;
				}

				/// <summary>
				/// The new break keeps the goto's IlOffset.
				/// </summary>
				public override IStatement TransformGotoStatement(IGotoStatement value)
				{
					if (value.Name == targetLabel.Name)
					{
						IBreakStatement breakStatement = new Reflector.CodeModel.Memory.BreakStatement();
						breakStatement.IlOffset = value.IlOffset;
						return breakStatement;
					}
					return base.TransformGotoStatement(value);
				}

				public override IStatement TransformWhileStatement(IWhileStatement value)
				{
					return value;
				}

				public override IStatement TransformDoStatement(IDoStatement value)
				{
					return value;
				}

				public override IStatement TransformForStatement(IForStatement value)
				{
					return value;
				}

				public override IStatement TransformForEachStatement(IForEachStatement value)
				{
					return value;
				}

				/// <summary>
				/// A nested switch is left untouched as well, since a break inside it would leave
				/// only that inner switch.
				/// </summary>
				public override IStatement TransformSwitchStatement(ISwitchStatement value)
				{
					return value;
				}
			}
		}

		/// <summary>
		/// Statement rewriter that tracks where in which block it currently is, so that expression
		/// rewrites can consume assignments placed just before the current statement.
		/// </summary>
		private sealed class StatementInliner : RewriterBase
		{
			/// <summary>
			/// currentBlock and statementIndex are set only while TransformBlockStatement walks a
			/// block. TakeAssignedValues reads both and may decrease statementIndex.
			/// </summary>
			IBlockStatement currentBlock;
			int statementIndex;

			public override IStatement TransformBlockStatement(IBlockStatement blockStatement)
			{
				IBlockStatement blockStatement1 = null;
				int newIndex = 0, index = 0;
				IStatement statement = null;

				// Saves the outer block and index so that nested blocks can overwrite both, and
				// restores them on exit.
				blockStatement1 = this.currentBlock;
				newIndex = statementIndex;
				this.currentBlock = blockStatement;
				index = 0;

				while (index < blockStatement.Statements.Count)
				{
					statementIndex = index;
					// Transforming the statement can remove earlier statements and lower
					// statementIndex. The result is therefore written back at the updated index,
					// and the walk continues from there. Example: at index 3, removing the two
					// statements before it sets statementIndex to 1, so the result goes into slot
					// 1 and the next index is 2.
					statement = TransformStatement(blockStatement.Statements[statementIndex]);
					blockStatement.Statements[statementIndex] = statement;
					index = statementIndex + 1;
				}

				statementIndex = newIndex;
				this.currentBlock = blockStatement1;
				return blockStatement;
			}

			/// <summary>
			/// Unwraps a creation of a type that IsGenericEnumerable accepts. No arguments yields a
			/// null literal. A single literal argument yields that literal. A single creation of
			/// the first generic argument type yields its lone literal argument, or else that inner
			/// creation. Every other case goes to the base transformer.
			/// </summary>
			public override IExpression TransformObjectCreateExpression(IObjectCreateExpression objectCreateExpression)
			{
				ILiteralExpression literalExpression = null;
				ITypeReference typeReference = null;
				IObjectCreateExpression objectCreateExpression1 = null;
				ILiteralExpression literalExpression1 = null;

				if (PatternMatcher.IsGenericEnumerable(objectCreateExpression.Type))
				{
					if (objectCreateExpression.Arguments.Count == 0)
					{
						return PatternMatcher.CreateLiteral(null);
					}

					if (objectCreateExpression.Arguments.Count == 1)
					{
						literalExpression = (objectCreateExpression.Arguments[0] as ILiteralExpression);

						if (literalExpression != null)
						{
							return literalExpression;
						}

						typeReference = (ITypeReference)objectCreateExpression.Type;
						objectCreateExpression1 = (objectCreateExpression.Arguments[0] as IObjectCreateExpression);

						if (objectCreateExpression1 != null && objectCreateExpression1.Type.Equals(typeReference.GenericArguments[0]))
						{
							if (objectCreateExpression1.Arguments.Count == 1)
							{
								literalExpression1 = (objectCreateExpression1.Arguments[0] as ILiteralExpression);

								if (literalExpression1 != null)
								{
									return literalExpression1;
								}
							}
							return objectCreateExpression1;
						}
					}
				}
				return base.TransformObjectCreateExpression(objectCreateExpression);
			}

			/// <summary>
			/// Tries a fixed set of &amp;&amp; shapes that pair a property read on a variable with
			/// a parameterless call on the same variable. When the statements just before supply
			/// the variable's value, it returns a smaller expression with that value inlined.
			/// Returns null when no shape matches or the values cannot be taken.
			/// </summary>
			IExpression SimplifyBooleanAnd(IBinaryExpression binaryExp)
			{
				IVariableReferenceExpression varRef = null;
				IBinaryExpression leftBinaryExp = null;
				IExpression[] varExprs = null;
				IExpression[] varExprs2 = null;
				IExpression[] varExprs3 = null;
				IBinaryExpression binaryExp1 = null;
				IExpression[] varExprs4 = null;
				IBinaryExpression binaryExp2 = null;
				IVariableReferenceExpression varRef2 = null;
				IBinaryExpression rightBinaryExp = null;
				IExpression[] varExprs5 = null;
				IExpression[] varExprs6 = null;
				IBinaryExpression binaryExp3 = null;
				IBinaryExpression rightBinaryExp1 = null;
				IVariableReferenceExpression varRef3 = null;
				IVariableReferenceExpression varRef4 = null;
				IExpression[] varExprs7 = null;
				IUnaryExpression leftUnaryExp = null;
				IBinaryExpression leftBinaryExp1 = null;
				IExpression[] varExprs8 = null;
				IVariableReferenceExpression[] varRefs = null;

				// First shapes: the right operand is the property read. The call sits on either
				// side of a binary left operand, and that side is replaced with the assigned
				// value.
				varRef = GetVariableFromProperty(binaryExp.Right);

				if (varRef != null && binaryExp.Operator == BinaryOperator.BooleanAnd)
				{
					leftBinaryExp = (binaryExp.Left as IBinaryExpression);
					if (leftBinaryExp != null)
					{
						if (varRef.Equals(GetVariableFromInvoke(leftBinaryExp.Left)))
						{
							varRefs = new IVariableReferenceExpression[1];
							varRefs[0] = varRef;
							varExprs = TakeAssignedValues(varRefs, binaryExp);
							if (varExprs != null)
							{
								leftBinaryExp.Left = varExprs[0];
								return leftBinaryExp;
							}
						}

						if (varRef.Equals(GetVariableFromInvoke(leftBinaryExp.Right)))
						{
							varRefs = new IVariableReferenceExpression[1];
							varRefs[0] = varRef;
							varExprs2 = TakeAssignedValues(varRefs, binaryExp);

							if (varExprs2 != null)
							{
								leftBinaryExp.Right = varExprs2[0];
								return leftBinaryExp;
							}
						}
					}

					// The left operand is the call itself, so the result becomes value == true. A
					// negated call, checked next, becomes value == false.
					if (varRef.Equals(GetVariableFromInvoke(binaryExp.Left)))
					{
						varRefs = new IVariableReferenceExpression[1];
						varRefs[0] = varRef;
						varExprs3 = TakeAssignedValues(varRefs, binaryExp);

						if (varExprs3 != null)
						{
							binaryExp1 = new BinaryExpression();
							binaryExp1.Operator = BinaryOperator.IdentityEquality;
							binaryExp1.Left = varExprs3[0];
							binaryExp1.Right = PatternMatcher.CreateLiteral(true);
							binaryExp1.IlOffset = -2;
							return binaryExp1;
						}
					}

					leftUnaryExp = (binaryExp.Left as IUnaryExpression);

					if (leftUnaryExp != null && leftUnaryExp.Operator == UnaryOperator.BooleanNot && varRef.Equals(GetVariableFromInvoke(leftUnaryExp.Expression)))
					{
						varRefs = new IVariableReferenceExpression[1];
						varRefs[0] = varRef;
						varExprs4 = TakeAssignedValues(varRefs, binaryExp);

						if (varExprs4 != null)
						{
							binaryExp2 = new BinaryExpression();
							binaryExp2.Operator = BinaryOperator.IdentityEquality;
							binaryExp2.Left = varExprs4[0];
							binaryExp2.Right = PatternMatcher.CreateLiteral(false);
							binaryExp2.IlOffset = -2;
							return binaryExp2;
						}
					}
				}

				// Mirror shapes: the left operand is the property read and the right operand is a
				// binary holding the call. CollectVariables also includes the other operand when
				// it is a variable, which yields one or two values to substitute, in operand
				// order.
				varRef2 = GetVariableFromProperty(binaryExp.Left);

				if (varRef2 != null && binaryExp.Operator == BinaryOperator.BooleanAnd)
				{
					rightBinaryExp = (binaryExp.Right as IBinaryExpression);
					if (rightBinaryExp != null)
					{
						if (varRef2.Equals(GetVariableFromInvoke(rightBinaryExp.Left)))
						{
							varExprs5 = TakeAssignedValues(CollectVariables(varRef2, rightBinaryExp.Right), binaryExp);
							if (varExprs5 != null)
							{
								if (varExprs5.Length == 1)
								{
									rightBinaryExp.Left = varExprs5[0];
									return rightBinaryExp;
								}

								if (varExprs5.Length == 2)
								{
									rightBinaryExp.Left = varExprs5[0];
									rightBinaryExp.Right = varExprs5[1];
									return rightBinaryExp;
								}
							}
						}

						if (varRef2.Equals(GetVariableFromInvoke(rightBinaryExp.Right)))
						{
							// Here the order is [other operand, variable] when both are variables,
							// and [variable] alone otherwise. A length of 1 therefore always fills
							// the Right side.
							varExprs6 = TakeAssignedValues(CollectVariables(rightBinaryExp.Left, varRef2), binaryExp);

							if (varExprs6 != null)
							{
								if (varExprs6.Length == 1)
								{
									rightBinaryExp.Right = varExprs6[0];
									return rightBinaryExp;
								}

								if (varExprs6.Length == 2)
								{
									rightBinaryExp.Left = varExprs6[0];
									rightBinaryExp.Right = varExprs6[1];
									return rightBinaryExp;
								}
							}
						}
					}
				}

				binaryExp3 = (binaryExp.Left as IBinaryExpression);
				rightBinaryExp1 = (binaryExp.Right as IBinaryExpression);

				// Both operands are binary. The next check needs property reads compared with
				// ValueEquality on the right, and the matching calls compared with
				// IdentityEquality on the left.
				if (binaryExp.Operator == BinaryOperator.BooleanAnd && binaryExp3 != null && rightBinaryExp1 != null)
				{
					varRef3 = GetVariableFromProperty(rightBinaryExp1.Left);
					varRef4 = GetVariableFromProperty(rightBinaryExp1.Right);

					if (varRef3 != null && varRef4 != null && rightBinaryExp1.Operator == BinaryOperator.ValueEquality &&
						varRef3.Equals(GetVariableFromInvoke(binaryExp3.Left)) && varRef4.Equals(GetVariableFromInvoke(binaryExp3.Right)) &&
						binaryExp3.Operator == BinaryOperator.IdentityEquality)
					{
						varRefs = new IVariableReferenceExpression[2];
						varRefs[0] = varRef3;
						varRefs[1] = varRef4;
						varExprs7 = TakeAssignedValues(varRefs, binaryExp);

						if (varExprs7 != null)
						{
							binaryExp3.Left = varExprs7[0];
							binaryExp3.Right = varExprs7[1];
							return binaryExp3;
						}
					}

					// varRef3 and varRef4 are re-read from the left operand for the last shape: a
					// ValueEquality of property reads && (!read || calls compared with
					// IdentityEquality). The inner identity comparison, filled with the values, is
					// returned.
					varRef3 = GetVariableFromProperty(binaryExp3.Left);
					varRef4 = GetVariableFromProperty(binaryExp3.Right);

					if (varRef3 != null && varRef4 != null && binaryExp3.Operator == BinaryOperator.ValueEquality && rightBinaryExp1.Operator == BinaryOperator.BooleanOr)
					{
						leftUnaryExp = (rightBinaryExp1.Left as IUnaryExpression);
						leftBinaryExp1 = (rightBinaryExp1.Right as IBinaryExpression);

						if (leftUnaryExp != null && leftUnaryExp.Operator == UnaryOperator.BooleanNot && leftBinaryExp1 != null &&
							varRef3.Equals(GetVariableFromProperty(leftUnaryExp.Expression)) && varRef3.Equals(GetVariableFromInvoke(leftBinaryExp1.Left)) &&
							varRef4.Equals(GetVariableFromInvoke(leftBinaryExp1.Right)) && leftBinaryExp1.Operator == BinaryOperator.IdentityEquality)
						{
							varRefs = new IVariableReferenceExpression[2];
							varRefs[0] = varRef3;
							varRefs[1] = varRef4;
							varExprs8 = TakeAssignedValues(varRefs, binaryExp);

							if (varExprs8 != null)
							{
								leftBinaryExp1.Left = varExprs8[0];
								leftBinaryExp1.Right = varExprs8[1];
								return leftBinaryExp1;
							}
						}
					}
				}

				return null;
			}

			/// <summary>
			/// Returns the variable when expression reads a property matching the given getter
			/// criteria on a variable, or on the address of a variable, whose type
			/// IsGenericEnumerable accepts. Returns null otherwise.
			/// </summary>
			IVariableReferenceExpression GetVariableFromProperty(IExpression expression)
			{
				IPropertyReferenceExpression propertyRefExp = null;
				IVariableReferenceExpression varRefExp = null;
				IAddressOfExpression addrOfExp = null;
				IType type = null;

				propertyRefExp = (expression as IPropertyReferenceExpression);

				if (propertyRefExp != null)
				{
					varRefExp = (propertyRefExp.Target as IVariableReferenceExpression);

					if (varRefExp == null)
					{
						addrOfExp = (propertyRefExp.Target as IAddressOfExpression);
						if (addrOfExp != null)
						{
							varRefExp = (addrOfExp.Expression as IVariableReferenceExpression);
						}
					}

					if (varRefExp != null)
					{
						type = PatternMatcher.GetVariableType(varRefExp, GetDeclaringType());

						if (PatternMatcher.IsGenericEnumerable(type) && PatternMatcher.MatchPropertyGetter(propertyRefExp.Property, StringTable.GetString(16598),
								StringTable.GetString(31494), 1, StringTable.GetString(69020), StringTable.GetString(16598), StringTable.GetString(23313)))
						{
							return varRefExp;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Returns the variable when expression is an argument-free call, matching the given
			/// method criteria, on a variable or on the address of one. Returns null otherwise.
			/// </summary>
			IVariableReferenceExpression GetVariableFromInvoke(IExpression expression)
			{
				IMethodInvokeExpression methodInvokeExp = null;
				IMethodReferenceExpression methodRefExp = null;
				IVariableReferenceExpression varRefExp = null;
				IAddressOfExpression addrOfExp = null;

				methodInvokeExp = (expression as IMethodInvokeExpression);

				if (methodInvokeExp != null && methodInvokeExp.Arguments.Count == 0)
				{
					methodRefExp = (methodInvokeExp.Method as IMethodReferenceExpression);

					if (methodRefExp != null)
					{
						varRefExp = (methodRefExp.Target as IVariableReferenceExpression);

						if (varRefExp == null)
						{
							addrOfExp = (methodRefExp.Target as IAddressOfExpression);
							if (addrOfExp != null)
							{
								varRefExp = (addrOfExp.Expression as IVariableReferenceExpression);
							}
						}

						if (varRefExp != null && PatternMatcher.MatchMethodName(methodRefExp.Method, StringTable.GetString(16598),
								StringTable.GetString(31494), 1, StringTable.GetString(69033), 0))
						{
							return varRefExp;
						}
					}
				}

				return null;
			}

			/// <summary>
			/// Returns the lone binary argument of a creation whose constructor's declaring type
			/// IsGenericEnumerable accepts. Returns null otherwise.
			/// </summary>
			IBinaryExpression GetBinaryFromCreate(IExpression expression)
			{
				IObjectCreateExpression objectCreateExp = null;
				IBinaryExpression binaryExp = null;

				objectCreateExp = (expression as IObjectCreateExpression);

				if (objectCreateExp != null && objectCreateExp.Arguments.Count == 1 &&
					PatternMatcher.IsGenericEnumerable(objectCreateExp.Constructor.DeclaringType))
				{
					binaryExp = (objectCreateExp.Arguments[0] as IBinaryExpression);

					if (binaryExp != null)
					{
						return binaryExp;
					}
				}

				return null;
			}

			/// <summary>
			/// For n variables, statement statementIndex - n + i must assign variable i, and that
			/// variable must not be used elsewhere in the method outside exp. All checks finish
			/// before anything is removed, so a failure returns null and leaves the block intact.
			/// </summary>
			IExpression[] TakeAssignedValues(IVariableReferenceExpression[] varRefExps, IExpression exp)
			{
				IExpression[] retValue = null;
				IMethodDeclaration methodDeclaration = null;
				int index = 0;
				IAssignExpression assignExpression = null;
				int index2 = 0;

				retValue = new IExpression[varRefExps.Length];
				methodDeclaration = (IMethodDeclaration)GetCurrentMethod();

				// Needs at least n statements before the current one. With n = 0 this passes and
				// an empty array is returned with nothing removed.
				if (varRefExps.Length <= statementIndex)
				{
					index = varRefExps.Length - 1;

					while (index >= 0)
					{
						assignExpression = PatternMatcher.GetAssignExpression(currentBlock.Statements[statementIndex - varRefExps.Length + index]);

						if (assignExpression != null && assignExpression.Target.Equals(varRefExps[index]) &&
							!VariableUsageChecker.IsUsedElsewhere(varRefExps[index].Variable.Resolve(), exp, methodDeclaration))
						{
							retValue[index] = assignExpression.Expression;
						}
						else
						{
							return null;
						}

						index--;
					}

					// Removes the n checked assignments one at a time just below statementIndex.
					// Example: statementIndex 5 and n = 2 checks statements 3 and 4, removes 4 and
					// then 3, and leaves statementIndex at 3.
					for (index2 = 0; index2 < varRefExps.Length; index2++)
					{
						currentBlock.Statements.RemoveAt(statementIndex - 1);
						statementIndex--;
					}

					return retValue;
				}

				return null;
			}

			/// <summary>
			/// Returns whichever of the two expressions are variable references, in argument order.
			/// Returns an empty array when neither is.
			/// </summary>
			IVariableReferenceExpression[] CollectVariables(IExpression exp, IExpression exp2)
			{
				IVariableReferenceExpression varRef = null, varRef2 = null;
				IVariableReferenceExpression[] retValue = null;

				varRef = (exp as IVariableReferenceExpression);
				varRef2 = (exp2 as IVariableReferenceExpression);

				if (varRef != null && varRef2 != null)
				{
					retValue = new IVariableReferenceExpression[2];
					retValue[0] = varRef;
					retValue[1] = varRef2;
					return retValue;
				}

				if (varRef != null)
				{
					retValue = new IVariableReferenceExpression[1];
					retValue[0] = varRef;
					return retValue;
				}

				if (varRef2 != null)
				{
					retValue = new IVariableReferenceExpression[1];
					retValue[0] = varRef2;
					return retValue;
				}

				return new IVariableReferenceExpression[0];
			}
		}
	}
}
