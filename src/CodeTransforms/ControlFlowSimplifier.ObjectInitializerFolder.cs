/*
 * Rewrites a code model of methods into shorter, more source-like forms, using five nested
 * rewriters that each derive from RewriterBase and override one transform hook. Each rewriter
 * matches a fixed statement or expression shape. It then either changes the block it was given in
 * place (removing, moving or wrapping statements) or returns a replacement expression, and hands
 * anything it does not match to the base transform. The only state shared between instances is the
 * operator-name table in Caches.CacheTables.OperatorCache, which OperatorCallSimplifier builds on
 * first use. Every method except IsChainedCall wraps its body in a try/catch that passes the
 * exception, a numeric id and its locals to Diagnostics.ExceptionReporter and then rethrows it.
 */
namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelCopying.CodeModelTransformer
	{
		/// <summary>
		/// Replaces a one-argument object creation whose argument is the address of a field holding
		/// a zero-terminated byte-array literal with the string literal decoded from those bytes.
		/// </summary>
		[SmartAssembly.SmartExceptionsCore.TypeId(1026)]
		private sealed class StringConstructorFolder : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// The checks are nested, and a failure at any level falls through to the base
			/// transform with the expression unchanged. A result is produced only when the
			/// constructor, its argument shape, the field's declaration, its literal initializer
			/// and the trailing zero all match.
			/// </summary>
			public override Reflector.CodeModel.IExpression TransformObjectCreateExpression(Reflector.CodeModel.IObjectCreateExpression expression)
			{
				// Locals are declared before the try so the catch can report whatever values were
				// reached before a failure; any that were not reached are still at their defaults.
				Reflector.CodeModel.IAddressOfExpression addressOfExpression = default(Reflector.CodeModel.IAddressOfExpression);
				Reflector.CodeModel.IFieldReferenceExpression fieldReferenceExpression = default(Reflector.CodeModel.IFieldReferenceExpression);
				Reflector.CodeModel.IFieldReference field = default(Reflector.CodeModel.IFieldReference);
				Reflector.CodeModel.IFieldDeclaration fieldDeclaration = default(Reflector.CodeModel.IFieldDeclaration);
				Reflector.CodeModel.ILiteralExpression literalExpression = default(Reflector.CodeModel.ILiteralExpression);
				byte[] array = default(byte[]);
				string @string = default(string);
				try
				{
					// The declaring type is checked with PatternMatcher.MatchTypeName against two
					// string-table entries, and the constructor name against a third; all three
					// must match along with the single argument.
					if (((System.Collections.ICollection)expression.Arguments).Count == 1 && PatternMatcher.MatchTypeName(((Reflector.CodeModel.IMemberReference)expression.Constructor).DeclaringType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23416)) && ((Reflector.CodeModel.IMemberReference)expression.Constructor).Name == Resources2.StringTable.GetString(9699))
					{
						addressOfExpression = (expression.Arguments[0] as Reflector.CodeModel.IAddressOfExpression);
						if (addressOfExpression != null)
						{
							fieldReferenceExpression = (addressOfExpression.Expression as Reflector.CodeModel.IFieldReferenceExpression);
							if (fieldReferenceExpression != null)
							{
								field = fieldReferenceExpression.Field;
								// The field reference is resolved to its declaration to reach the
								// initializer; when resolution yields null the creation is left as
								// it is.
								fieldDeclaration = field.Resolve();
								if (fieldDeclaration != null)
								{
									literalExpression = (fieldDeclaration.Initializer as Reflector.CodeModel.ILiteralExpression);
									if (literalExpression != null && literalExpression.Value is byte[])
									{
										array = (byte[])literalExpression.Value;
										// An empty array, or one whose last byte is not zero, is
										// not treated as a terminated string and is left alone.
										if (array.Length > 0 && array[array.Length - 1] == 0)
										{
											@string = null;
											// Two trailing zeros are read as a UTF-16 terminator.
											// For example, bytes 41 00 42 00 00 00 (length 6)
											// decode the first 4 bytes as "AB", and bytes 00 00
											// decode to an empty string.
											if (array.Length > 1 && array[array.Length - 2] == 0)
											{
												@string = System.Text.Encoding.Unicode.GetString(array, 0, array.Length - 2);
											}
											else
											{
												// A single trailing zero is read as a UTF-8
												// terminator. For example, bytes 41 42 00 decode the
												// first 2 bytes as "AB", and the one-byte array 00
												// decodes to an empty string.
												@string = System.Text.Encoding.UTF8.GetString(array, 0, array.Length - 1);
											}
											// The whole creation expression is replaced by the
											// literal, so the returned node no longer refers to
											// the field.
											return PatternMatcher.CreateLiteral(@string);
										}
									}
								}
							}
						}
					}
					// Reached for every shape that did not match above.
					return base.TransformObjectCreateExpression(expression);
				}
				catch (System.Exception ex)
				{
					// The exception is reported with the method id and all locals, then rethrown
					// unchanged.
					Diagnostics.ExceptionReporter.Report(ex, 9603, addressOfExpression, fieldReferenceExpression, field, fieldDeclaration, literalExpression, array, @string, (object)this, (object)expression);
					throw;
				}
			}

			/// <summary>
			/// The constructor does no work; its try only routes an exception to the reporter under
			/// its own id.
			/// </summary>
			public StringConstructorFolder()
			{
				try
				{
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9604, (object)this);
					throw;
				}
			}
		}

		/// <summary>
		/// Turns a variable assigned a new object, followed by assignments to that object's members
		/// or single-argument calls on it, into object and collection initializers on the creation
		/// expression. Those statements are removed from the block.
		/// </summary>
		[SmartAssembly.SmartExceptionsCore.TypeId(1027)]
		private sealed class ObjectInitializerFolder : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// Runs two passes over the block's statement list, changing it in place, and then
			/// passes the block to the base transform. The first pass folds property and field
			/// assignments; the second folds matching single-argument method calls.
			/// </summary>
			public override Reflector.CodeModel.IStatement TransformBlockStatement(Reflector.CodeModel.IBlockStatement block)
			{
				int num = default(int);
				Reflector.CodeModel.IExpressionStatement expressionStatement = default(Reflector.CodeModel.IExpressionStatement);
				Reflector.CodeModel.IAssignExpression assignExpression = default(Reflector.CodeModel.IAssignExpression);
				Reflector.CodeModel.IVariableReferenceExpression variableReferenceExpression = default(Reflector.CodeModel.IVariableReferenceExpression);
				Reflector.CodeModel.IObjectCreateExpression objectCreateExpression = default(Reflector.CodeModel.IObjectCreateExpression);
				bool flag = default(bool);
				int num2 = default(int);
				Reflector.CodeModel.IExpressionStatement expressionStatement2 = default(Reflector.CodeModel.IExpressionStatement);
				Reflector.CodeModel.IAssignExpression assignExpression2 = default(Reflector.CodeModel.IAssignExpression);
				Reflector.CodeModel.IPropertyReferenceExpression propertyReferenceExpression = default(Reflector.CodeModel.IPropertyReferenceExpression);
				Reflector.CodeModel.IMemberInitializerExpression memberInitializerExpression = default(Reflector.CodeModel.IMemberInitializerExpression);
				Reflector.CodeModel.IFieldReferenceExpression fieldReferenceExpression = default(Reflector.CodeModel.IFieldReferenceExpression);
				Reflector.CodeModel.IMemberInitializerExpression memberInitializerExpression2 = default(Reflector.CodeModel.IMemberInitializerExpression);
				int num3 = default(int);
				Reflector.CodeModel.IExpressionStatement expressionStatement3 = default(Reflector.CodeModel.IExpressionStatement);
				Reflector.CodeModel.IAssignExpression assignExpression3 = default(Reflector.CodeModel.IAssignExpression);
				Reflector.CodeModel.IVariableReferenceExpression variableReferenceExpression2 = default(Reflector.CodeModel.IVariableReferenceExpression);
				Reflector.CodeModel.IObjectCreateExpression objectCreateExpression2 = default(Reflector.CodeModel.IObjectCreateExpression);
				bool flag2 = default(bool);
				int num4 = default(int);
				Reflector.CodeModel.IExpressionStatement expressionStatement4 = default(Reflector.CodeModel.IExpressionStatement);
				Reflector.CodeModel.IMethodInvokeExpression methodInvokeExpression = default(Reflector.CodeModel.IMethodInvokeExpression);
				Reflector.CodeModel.IMethodReferenceExpression methodReferenceExpression = default(Reflector.CodeModel.IMethodReferenceExpression);
				Reflector.CodeModel.ITypeReference typeReference = default(Reflector.CodeModel.ITypeReference);
				try
				{
					// First pass. For example, [v = new T(); v.A = 1; v.F = 2; Foo();] becomes [v
					// = new T { A = 1, F = 2 }; Foo();].
					num = 0;
					while (num < ((System.Collections.ICollection)block.Statements).Count)
					{
						expressionStatement = (block.Statements[num] as Reflector.CodeModel.IExpressionStatement);
						if (expressionStatement != null)
						{
							assignExpression = (expressionStatement.Expression as Reflector.CodeModel.IAssignExpression);
							if (assignExpression != null)
							{
								variableReferenceExpression = (assignExpression.Target as Reflector.CodeModel.IVariableReferenceExpression);
								objectCreateExpression = (assignExpression.Expression as Reflector.CodeModel.IObjectCreateExpression);
								// A fold starts only at a statement that assigns an object
								// creation directly to a variable.
								if (variableReferenceExpression != null && objectCreateExpression != null)
								{
									// The initializer is made before the following assignments are
									// folded into it, and dropped again when none is.
									if (objectCreateExpression.Initializer == null)
									{
										objectCreateExpression.Initializer = new Reflector.CodeModel.Memory.BlockExpression();
										objectCreateExpression.Initializer.IlOffset = -2;
									}
									// The scan covers the statements right after the creation and
									// stops at the first one that does not match.
									num2 = num + 1;
									while (num2 < ((System.Collections.ICollection)block.Statements).Count)
									{
										flag = false;
										expressionStatement2 = (block.Statements[num2] as Reflector.CodeModel.IExpressionStatement);
										if (expressionStatement2 != null)
										{
											assignExpression2 = (expressionStatement2.Expression as Reflector.CodeModel.IAssignExpression);
											if (assignExpression2 != null)
											{
												propertyReferenceExpression = (assignExpression2.Target as Reflector.CodeModel.IPropertyReferenceExpression);
												// The assigned property must belong to the same
												// variable, compared with Equals; an assignment
												// through another variable ends the run.
												if (propertyReferenceExpression != null && variableReferenceExpression.Equals(propertyReferenceExpression.Target))
												{
													memberInitializerExpression = new Reflector.CodeModel.Memory.MemberInitializerExpression();
													memberInitializerExpression.Member = propertyReferenceExpression.Property;
													memberInitializerExpression.Value = assignExpression2.Expression;
													memberInitializerExpression.IlOffset = -2;
													objectCreateExpression.Initializer.Expressions.Add(memberInitializerExpression);
													// Removing the statement shifts the next one into
													// index num2; the decrement cancels the num2++
													// below, so that statement is examined next. For
													// example, with matches at 1 and 2, index 1 is
													// checked twice and index 2 is never skipped.
													block.Statements.RemoveAt(num2);
													num2--;
													flag = true;
												}
												else
												{
													// Field assignments are folded the same way as
													// property assignments, with the field as the
													// initializer member.
													fieldReferenceExpression = (assignExpression2.Target as Reflector.CodeModel.IFieldReferenceExpression);
													if (fieldReferenceExpression != null && variableReferenceExpression.Equals(fieldReferenceExpression.Target))
													{
														memberInitializerExpression2 = new Reflector.CodeModel.Memory.MemberInitializerExpression();
														memberInitializerExpression2.Member = fieldReferenceExpression.Field;
														memberInitializerExpression2.Value = assignExpression2.Expression;
														memberInitializerExpression2.IlOffset = -2;
														objectCreateExpression.Initializer.Expressions.Add(memberInitializerExpression2);
														block.Statements.RemoveAt(num2);
														num2--;
														flag = true;
													}
												}
											}
										}
										// Stopping at the first non-matching statement means no
										// assignment is moved ahead of a statement that ran before
										// it.
										if (!flag)
										{
											break;
										}
										num2++;
									}
									// A creation with nothing folded gets back a null initializer,
									// so the empty block added above does not remain. An
									// initializer that existed before is only appended to and
									// keeps its earlier entries.
									if (objectCreateExpression.Initializer.Expressions.Count == 0)
									{
										objectCreateExpression.Initializer = null;
									}
								}
							}
						}
						num++;
					}
					// Second pass. The bound is Count - 1 because a creation needs at least one
					// statement after it to fold.
					num3 = 0;
					while (num3 < ((System.Collections.ICollection)block.Statements).Count - 1)
					{
						expressionStatement3 = (block.Statements[num3] as Reflector.CodeModel.IExpressionStatement);
						if (expressionStatement3 != null)
						{
							assignExpression3 = (expressionStatement3.Expression as Reflector.CodeModel.IAssignExpression);
							if (assignExpression3 != null)
							{
								variableReferenceExpression2 = (assignExpression3.Target as Reflector.CodeModel.IVariableReferenceExpression);
								objectCreateExpression2 = (assignExpression3.Expression as Reflector.CodeModel.IObjectCreateExpression);
								if (variableReferenceExpression2 != null && objectCreateExpression2 != null)
								{
									// As in the first pass, only consecutive calls directly after
									// the creation are taken, and removal plus decrement keeps the
									// index on the next statement.
									num4 = num3 + 1;
									while (num4 < ((System.Collections.ICollection)block.Statements).Count)
									{
										flag2 = false;
										expressionStatement4 = (block.Statements[num4] as Reflector.CodeModel.IExpressionStatement);
										if (expressionStatement4 != null)
										{
											methodInvokeExpression = (expressionStatement4.Expression as Reflector.CodeModel.IMethodInvokeExpression);
											// Only calls with exactly one argument qualify, and
											// their method name must equal a fixed string-table
											// entry.
											if (methodInvokeExpression != null && ((System.Collections.ICollection)methodInvokeExpression.Arguments).Count == 1)
											{
												methodReferenceExpression = (methodInvokeExpression.Method as Reflector.CodeModel.IMethodReferenceExpression);
												if (methodReferenceExpression != null && variableReferenceExpression2.Equals(methodReferenceExpression.Target) && ((Reflector.CodeModel.IMemberReference)methodReferenceExpression.Method).Name == Resources2.StringTable.GetString(27164))
												{
													// The call's own target must be the created
													// variable; only such a call directly after the
													// creation is folded.
													typeReference = (variableReferenceExpression2.Variable.Resolve().VariableType as Reflector.CodeModel.ITypeReference);
													// The variable's declared type must be a type
													// reference whose generic type passes
													// PatternMatcher.ImplementsEnumerator. Otherwise the
													// run ends at this call.
													if (typeReference != null && PatternMatcher.ImplementsEnumerator(typeReference.GenericType))
													{
														if (objectCreateExpression2.Initializer == null)
														{
															objectCreateExpression2.Initializer = new Reflector.CodeModel.Memory.BlockExpression();
															objectCreateExpression2.Initializer.IlOffset = -2;
														}
														// The call's single argument becomes one element of
														// the initializer. For example, [v = new L();
														// v.M(1); v.M(2);] becomes [v = new L { 1, 2 };]
														// when M matches the name.
														objectCreateExpression2.Initializer.Expressions.Add(methodInvokeExpression.Arguments[0]);
														block.Statements.RemoveAt(num4);
														num4--;
														flag2 = true;
													}
												}
											}
										}
										if (!flag2)
										{
											break;
										}
										num4++;
									}
								}
							}
						}
						num3++;
					}
					// Nested blocks are reached only through the base transform, which receives
					// the already shortened block.
					return base.TransformBlockStatement(block);
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9605, new object[] { num, expressionStatement, assignExpression, variableReferenceExpression, objectCreateExpression, (object)flag, (object)num2, expressionStatement2, assignExpression2, propertyReferenceExpression, memberInitializerExpression, fieldReferenceExpression, memberInitializerExpression2, (object)num3, expressionStatement3, assignExpression3, variableReferenceExpression2, objectCreateExpression2, (object)flag2, (object)num4, expressionStatement4, methodInvokeExpression, methodReferenceExpression, typeReference, (object)this, (object)block });
					throw;
				}
			}

			public ObjectInitializerFolder()
			{
				try
				{
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9606, (object)this);
					throw;
				}
			}
		}

		/// <summary>
		/// Inside a constructor, moves the first call in the block to a base or this member whose
		/// name matches a fixed string-table entry into the constructor's initializer. The call's
		/// statement is then removed from the body.
		/// </summary>
		[SmartAssembly.SmartExceptionsCore.TypeId(1028)]
		private sealed class ConstructorChainer : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// Scans the block's statements in order and moves at most one call. The block is
			/// returned directly, without the base transform, so statements inside nested blocks
			/// are never examined.
			/// </summary>
			public override Reflector.CodeModel.IStatement TransformBlockStatement(Reflector.CodeModel.IBlockStatement block)
			{
				Reflector.CodeModel.IConstructorDeclaration constructorDeclaration = default(Reflector.CodeModel.IConstructorDeclaration);
				int num = default(int);
				Reflector.CodeModel.IExpressionStatement expressionStatement = default(Reflector.CodeModel.IExpressionStatement);
				Reflector.CodeModel.IMethodInvokeExpression methodInvokeExpression = default(Reflector.CodeModel.IMethodInvokeExpression);
				Reflector.CodeModel.IMethodReferenceExpression methodReferenceExpression = default(Reflector.CodeModel.IMethodReferenceExpression);
				Reflector.CodeModel.IMethodReference method = default(Reflector.CodeModel.IMethodReference);
				Reflector.CodeModel.IBaseReferenceExpression baseReferenceExpression = default(Reflector.CodeModel.IBaseReferenceExpression);
				Reflector.CodeModel.IThisReferenceExpression thisReferenceExpression = default(Reflector.CodeModel.IThisReferenceExpression);
				try
				{
					// In any method that is not a constructor, the block is returned untouched.
					constructorDeclaration = (GetCurrentMethod() as Reflector.CodeModel.IConstructorDeclaration);
					if (constructorDeclaration != null)
					{
						num = 0;
						while (num < ((System.Collections.ICollection)block.Statements).Count)
						{
							expressionStatement = (block.Statements[num] as Reflector.CodeModel.IExpressionStatement);
							if (expressionStatement != null)
							{
								methodInvokeExpression = (expressionStatement.Expression as Reflector.CodeModel.IMethodInvokeExpression);
								if (methodInvokeExpression != null)
								{
									methodReferenceExpression = (methodInvokeExpression.Method as Reflector.CodeModel.IMethodReferenceExpression);
									if (methodReferenceExpression != null)
									{
										method = methodReferenceExpression.Method;
										// The name is compared with the same string-table entry
										// that StringConstructorFolder uses for constructor names.
										if (((Reflector.CodeModel.IMemberReference)method).Name == Resources2.StringTable.GetString(9699))
										{
											baseReferenceExpression = (methodReferenceExpression.Target as Reflector.CodeModel.IBaseReferenceExpression);
											if (baseReferenceExpression != null)
											{
												// The invocation becomes the constructor's
												// initializer. Returning at once means later calls
												// of the same shape stay in the body.
												constructorDeclaration.Initializer = methodInvokeExpression;
												block.Statements.RemoveAt(num);
												return block;
											}
											// A call on this is handled exactly like a call on
											// base.
											thisReferenceExpression = (methodReferenceExpression.Target as Reflector.CodeModel.IThisReferenceExpression);
											if (thisReferenceExpression != null)
											{
												constructorDeclaration.Initializer = methodInvokeExpression;
												block.Statements.RemoveAt(num);
												return block;
											}
										}
									}
								}
							}
							num++;
						}
					}
					// Reached when no qualifying call exists or the method is not a constructor.
					return block;
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9607, constructorDeclaration, (object)num, expressionStatement, methodInvokeExpression, methodReferenceExpression, method, baseReferenceExpression, thisReferenceExpression, (object)this, (object)block);
					throw;
				}
			}

			public ConstructorChainer()
			{
				try
				{
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9608, (object)this);
					throw;
				}
			}
		}

		/// <summary>
		/// Removes redundant bare returns at the end of a block. Early-exit guards become
		/// conditions that wrap or branch around the remaining statements. The same work is then
		/// repeated inside the blocks of the final statement.
		/// </summary>
		[SmartAssembly.SmartExceptionsCore.TypeId(1029)]
		private sealed class ReturnStatementCleaner : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// Works in four steps on the same block: drop a trailing bare return, fold one
			/// if-with-trailing-return into an if/else, invert single-return guards into wrapping
			/// ifs, and recurse into the last statement. The block is changed in place and returned
			/// without the base transform.
			/// </summary>
			public override Reflector.CodeModel.IStatement TransformBlockStatement(Reflector.CodeModel.IBlockStatement block)
			{
				Reflector.CodeModel.IStatement statement = default(Reflector.CodeModel.IStatement);
				Reflector.CodeModel.IMethodReturnStatement methodReturnStatement = default(Reflector.CodeModel.IMethodReturnStatement);
				int num = default(int);
				Reflector.CodeModel.IConditionStatement conditionStatement = default(Reflector.CodeModel.IConditionStatement);
				Reflector.CodeModel.IMethodReturnStatement methodReturnStatement2 = default(Reflector.CodeModel.IMethodReturnStatement);
				int num2 = default(int);
				Reflector.CodeModel.ILabeledStatement labeledStatement = default(Reflector.CodeModel.ILabeledStatement);
				int num3 = default(int);
				Reflector.CodeModel.ILabeledStatement labeledStatement2 = default(Reflector.CodeModel.ILabeledStatement);
				Reflector.CodeModel.IConditionStatement conditionStatement2 = default(Reflector.CodeModel.IConditionStatement);
				Reflector.CodeModel.IMethodReturnStatement methodReturnStatement3 = default(Reflector.CodeModel.IMethodReturnStatement);
				Reflector.CodeModel.IExpression expression = default(Reflector.CodeModel.IExpression);
				int num4 = default(int);
				Reflector.CodeModel.IConditionStatement conditionStatement3 = default(Reflector.CodeModel.IConditionStatement);
				Reflector.CodeModel.ITryCatchFinallyStatement tryCatchFinallyStatement = default(Reflector.CodeModel.ITryCatchFinallyStatement);
				Reflector.CodeModel.ILockStatement lockStatement = default(Reflector.CodeModel.ILockStatement);
				Reflector.CodeModel.IUsingStatement usingStatement = default(Reflector.CodeModel.IUsingStatement);
				try
				{
					// Only a return without a value is dropped. For example, [a(); return;]
					// becomes [a();], while [return x;] stays.
					if (((System.Collections.ICollection)block.Statements).Count > 0)
					{
						statement = block.Statements[((System.Collections.ICollection)block.Statements).Count - 1];
						methodReturnStatement = (statement as Reflector.CodeModel.IMethodReturnStatement);
						if (methodReturnStatement != null && methodReturnStatement.Expression == null)
						{
							block.Statements.RemoveAt(((System.Collections.ICollection)block.Statements).Count - 1);
						}
					}
					// Scans backward from the end and rewrites at most one condition before
					// breaking out of the loop.
					num = ((System.Collections.ICollection)block.Statements).Count - 1;
					while (num >= 0)
					{
						conditionStatement = (PatternMatcher.GetStatementAt(block, num) as Reflector.CodeModel.IConditionStatement);
						// The Then branch needs more than one statement and Else must be empty; a
						// branch holding only the return is left for the later guard step.
						if (conditionStatement != null && ((System.Collections.ICollection)conditionStatement.Then.Statements).Count > 1 && ((System.Collections.ICollection)conditionStatement.Else.Statements).Count == 0)
						{
							methodReturnStatement2 = (conditionStatement.Then.Statements[((System.Collections.ICollection)conditionStatement.Then.Statements).Count - 1] as Reflector.CodeModel.IMethodReturnStatement);
							if (methodReturnStatement2 != null && methodReturnStatement2.Expression == null)
							{
								conditionStatement.Then.Statements.RemoveAt(((System.Collections.ICollection)conditionStatement.Then.Statements).Count - 1);
								// The statements after the condition move into its Else branch.
								// Inserting each at index 0 while walking down from the end keeps
								// their order. For example, [if (c) { a(); return; } b(); d();]
								// becomes [if (c) { a(); } else { b(); d(); }].
								num2 = ((System.Collections.ICollection)block.Statements).Count - 1;
								while (num2 > num)
								{
									conditionStatement.Else.Statements.Insert(0, block.Statements[num2]);
									block.Statements.RemoveAt(num2);
									num2--;
								}
								break;
							}
						}
						// The scan stops at a labeled statement, so nothing before the last label
						// is rewritten in this step.
						labeledStatement = (block.Statements[num] as Reflector.CodeModel.ILabeledStatement);
						if (labeledStatement != null)
						{
							break;
						}
						num--;
					}
					// Guard step, also walking backward and stopping at the first label found from
					// the end. For example, [if (c) return; a(); b();] becomes [if (!c) { a();
					// b(); }].
					num3 = ((System.Collections.ICollection)block.Statements).Count - 1;
					while (num3 >= 0)
					{
						labeledStatement2 = (block.Statements[num3] as Reflector.CodeModel.ILabeledStatement);
						if (labeledStatement2 != null)
						{
							break;
						}
						conditionStatement2 = (block.Statements[num3] as Reflector.CodeModel.IConditionStatement);
						// Only a condition whose Then holds exactly one statement, a bare return,
						// and whose Else is empty is a guard.
						if (conditionStatement2 != null && ((System.Collections.ICollection)conditionStatement2.Then.Statements).Count == 1 && ((System.Collections.ICollection)conditionStatement2.Else.Statements).Count == 0)
						{
							methodReturnStatement3 = (conditionStatement2.Then.Statements[0] as Reflector.CodeModel.IMethodReturnStatement);
							if (methodReturnStatement3 != null && methodReturnStatement3.Expression == null)
							{
								// When PatternMatcher.NegateCondition yields null the guard is
								// left as written and the scan continues.
								expression = PatternMatcher.NegateCondition(conditionStatement2.Condition);
								if (expression != null)
								{
									conditionStatement2.Condition = expression;
									conditionStatement2.Then.Statements.Clear();
									// Everything after the guard moves into its Then, so the block
									// shrinks and earlier guards nest around later ones. For
									// example, [if (x) return; if (y) return; a();] becomes [if
									// (!x) { if (!y) { a(); } }].
									num4 = ((System.Collections.ICollection)block.Statements).Count - 1;
									while (num4 > num3)
									{
										conditionStatement2.Then.Statements.Insert(0, block.Statements[num4]);
										block.Statements.RemoveAt(num4);
										num4--;
									}
								}
							}
						}
						num3--;
					}
					// Only the block's last statement is descended into, so the same cleanup
					// reaches blocks whose end is this block's end.
					if (((System.Collections.ICollection)block.Statements).Count > 0)
					{
						conditionStatement3 = (block.Statements[((System.Collections.ICollection)block.Statements).Count - 1] as Reflector.CodeModel.IConditionStatement);
						if (conditionStatement3 != null)
						{
							// This calls this rewriter's own TransformBlockStatement, not the base
							// one, for both branches.
							conditionStatement3.Then = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(conditionStatement3.Then);
							conditionStatement3.Else = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(conditionStatement3.Else);
						}
						tryCatchFinallyStatement = (block.Statements[((System.Collections.ICollection)block.Statements).Count - 1] as Reflector.CodeModel.ITryCatchFinallyStatement);
						if (tryCatchFinallyStatement != null)
						{
							// The try, finally and fault blocks are processed; catch clauses are
							// not visited here.
							tryCatchFinallyStatement.Try = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(tryCatchFinallyStatement.Try);
							tryCatchFinallyStatement.Finally = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(tryCatchFinallyStatement.Finally);
							tryCatchFinallyStatement.Fault = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(tryCatchFinallyStatement.Fault);
						}
						lockStatement = (block.Statements[((System.Collections.ICollection)block.Statements).Count - 1] as Reflector.CodeModel.ILockStatement);
						if (lockStatement != null)
						{
							lockStatement.Body = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(lockStatement.Body);
						}
						usingStatement = (block.Statements[((System.Collections.ICollection)block.Statements).Count - 1] as Reflector.CodeModel.IUsingStatement);
						if (usingStatement != null)
						{
							usingStatement.Body = (Reflector.CodeModel.IBlockStatement)(object)TransformBlockStatement(usingStatement.Body);
						}
					}
					// The same block instance is returned, with its statement list changed in
					// place.
					return block;
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9609, new object[] { statement, methodReturnStatement, (object)num, conditionStatement, methodReturnStatement2, (object)num2, labeledStatement, (object)num3, labeledStatement2, conditionStatement2, methodReturnStatement3, expression, (object)num4, conditionStatement3, tryCatchFinallyStatement, lockStatement, usingStatement, (object)this, (object)block });
					throw;
				}
			}

			public ReturnStatementCleaner()
			{
				try
				{
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9610, (object)this);
					throw;
				}
			}
		}

		/// <summary>
		/// Rewrites method calls into expression forms. Nested two-argument String.Concat calls are
		/// merged into one three-argument call, and two-argument calls whose names appear in the
		/// operator table become binary expressions. A one-argument call with a fixed name is
		/// replaced by its argument, and special-name accessor calls become property or indexer
		/// references.
		/// </summary>
		[SmartAssembly.SmartExceptionsCore.TypeId(1030)]
		private sealed class OperatorCallSimplifier : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// A two-argument call of String.Concat, which a + b of strings becomes; a chain of them
			/// is one concatenation.
			/// </summary>
			private static bool IsChainedCall(Reflector.CodeModel.IExpression expression)
			{
				return PatternMatcher.IsMethodInvokeOf(expression, "System", "String", 0, "Concat", 0, 2);
			}

			/// <summary>
			/// Tries each rewrite in order (Concat merge, binary operator, single-argument unwrap,
			/// property accessor), returning as soon as one produces a replacement. Otherwise the
			/// possibly merged call goes to the base transform.
			/// </summary>
			public override Reflector.CodeModel.IExpression TransformMethodInvokeExpression(Reflector.CodeModel.IMethodInvokeExpression expression)
			{
				Reflector.CodeModel.IMethodReferenceExpression methodReferenceExpression = default(Reflector.CodeModel.IMethodReferenceExpression);
				Reflector.CodeModel.IMethodReference method = default(Reflector.CodeModel.IMethodReference);
				Reflector.CodeModel.IType declaringType = default(Reflector.CodeModel.IType);
				Reflector.CodeModel.IType parameterType = default(Reflector.CodeModel.IType);
				Reflector.CodeModel.Memory.MethodReference methodReference = default(Reflector.CodeModel.Memory.MethodReference);
				int num = default(int);
				Reflector.CodeModel.IParameterDeclaration parameterDeclaration = default(Reflector.CodeModel.IParameterDeclaration);
				Reflector.CodeModel.IMethodInvokeExpression methodInvokeExpression = default(Reflector.CodeModel.IMethodInvokeExpression);
				Reflector.CodeModel.IMethodDeclaration methodDeclaration = default(Reflector.CodeModel.IMethodDeclaration);
				string value = default(string);
				Reflector.CodeModel.IParameterDeclarationCollection parameters = default(Reflector.CodeModel.IParameterDeclarationCollection);
				Reflector.CodeModel.IType[] array = default(Reflector.CodeModel.IType[]);
				Reflector.CodeModel.IPropertyDeclaration propertyDeclaration = default(Reflector.CodeModel.IPropertyDeclaration);
				Reflector.CodeModel.IPropertyIndexerExpression propertyIndexerExpression = default(Reflector.CodeModel.IPropertyIndexerExpression);
				Reflector.CodeModel.IPropertyReferenceExpression propertyReferenceExpression = default(Reflector.CodeModel.IPropertyReferenceExpression);
				Reflector.CodeModel.IPropertyReferenceExpression propertyReferenceExpression2 = default(Reflector.CodeModel.IPropertyReferenceExpression);
				object obj = default(object);
				string text = default(string);
				try
				{
					// The name-to-index table is built only when the shared cache is still null
					// and is then reused by every instance. Its 15 entries map names to indexes 0
					// through 14, which the switch below turns into operators.
					if (Caches.CacheTables.OperatorCache == null)
					{
						System.Collections.Hashtable hashtable = new System.Collections.Hashtable(30, 0.5f);
						hashtable.Add((object)Resources2.StringTable.GetString(27633), (object)0);
						hashtable.Add((object)Resources2.StringTable.GetString(27659), (object)1);
						hashtable.Add((object)Resources2.StringTable.GetString(27147), (object)2);
						hashtable.Add((object)Resources2.StringTable.GetString(27233), (object)3);
						hashtable.Add((object)Resources2.StringTable.GetString(27297), (object)4);
						hashtable.Add((object)Resources2.StringTable.GetString(27327), (object)5);
						hashtable.Add((object)Resources2.StringTable.GetString(27831), (object)6);
						hashtable.Add((object)Resources2.StringTable.GetString(27793), (object)7);
						hashtable.Add((object)Resources2.StringTable.GetString(27693), (object)8);
						hashtable.Add((object)Resources2.StringTable.GetString(27747), (object)9);
						hashtable.Add((object)Resources2.StringTable.GetString(27421), (object)10);
						hashtable.Add((object)Resources2.StringTable.GetString(27383), (object)11);
						hashtable.Add((object)Resources2.StringTable.GetString(69075), (object)12);
						hashtable.Add((object)Resources2.StringTable.GetString(69104), (object)13);
						hashtable.Add((object)Resources2.StringTable.GetString(69125), (object)14);
						Caches.CacheTables.OperatorCache = hashtable;
					}
					methodReferenceExpression = (expression.Method as Reflector.CodeModel.IMethodReferenceExpression);
					if (methodReferenceExpression != null)
					{
						method = methodReferenceExpression.Method;
						// Merges one level per visit. Concat(Concat(a, b), c) becomes Concat(a, b,
						// c), and Concat(Concat(Concat(a, b), c), d) becomes Concat(Concat(a, b),
						// c, d).
						if (IsChainedCall(expression) && IsChainedCall(expression.Arguments[0]))
						{
							declaringType = ((Reflector.CodeModel.IMemberReference)method).DeclaringType;
							// All three new parameters take the type of the original method's
							// first parameter.
							parameterType = ((Reflector.CodeModel.IMethodSignature)method).Parameters[0].ParameterType;
							methodReference = new Reflector.CodeModel.Memory.MethodReference();
							methodReference.DeclaringType = declaringType;
							methodReference.HasThis = false;
							methodReference.Name = ((Reflector.CodeModel.IMemberReference)method).Name;
							methodReference.ReturnType = ((Reflector.CodeModel.IMethodSignature)method).ReturnType;
							// The new reference copies the original method's name, declaring type,
							// return type and metadata token, and is static.
							methodReference.Token = ((Reflector.CodeModel.IMetadataItem)method).Token;
							num = 0;
							while (num < 3)
							{
								parameterDeclaration = new Reflector.CodeModel.Memory.ParameterDeclaration();
								parameterDeclaration.ParameterType = parameterType;
								methodReference.Parameters.Add(parameterDeclaration);
								num++;
							}
							methodReferenceExpression.Method = methodReference;
							// The cast relies on IsChainedCall having matched Arguments[0] as a
							// method invocation.
							methodInvokeExpression = (Reflector.CodeModel.IMethodInvokeExpression)expression.Arguments[0];
							expression.Arguments.RemoveAt(0);
							// The inner call's two arguments replace it at positions 0 and 1,
							// ahead of the outer call's second argument.
							expression.Arguments.Insert(0, methodInvokeExpression.Arguments[0]);
							expression.Arguments.Insert(1, methodInvokeExpression.Arguments[1]);
						}
						// After a Concat merge the call has three arguments, so it never becomes a
						// binary expression.
						if (((System.Collections.ICollection)expression.Arguments).Count == 2)
						{
							string name = ((Reflector.CodeModel.IMemberReference)method).Name;
							obj = name;
							if (name != null)
							{
								// The Hashtable indexer returns null for a missing key, so a name
								// not in the table falls through to the later checks.
								if ((obj = Caches.CacheTables.OperatorCache[obj]) != null)
								{
									// Each case maps a table index to its operator; changing the
									// table values requires changing these cases to match.
									switch ((int)obj)
									{
									case 0:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.IdentityEquality, expression.Arguments);
									case 1:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.IdentityInequality, expression.Arguments);
									case 2:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.Add, expression.Arguments);
									case 3:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.Subtract, expression.Arguments);
									case 4:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.Multiply, expression.Arguments);
									case 5:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.Divide, expression.Arguments);
									case 6:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.LessThan, expression.Arguments);
									case 7:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.GreaterThan, expression.Arguments);
									case 8:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.GreaterThanOrEqual, expression.Arguments);
									case 9:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.LessThanOrEqual, expression.Arguments);
									case 10:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.BitwiseOr, expression.Arguments);
									case 11:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.BitwiseAnd, expression.Arguments);
									case 12:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.BitwiseExclusiveOr, expression.Arguments);
									case 13:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.BooleanAnd, expression.Arguments);
									case 14:
										return CreateBinary(Reflector.CodeModel.BinaryOperator.BooleanOr, expression.Arguments);
									}
								}
							}
						}
						// A one-argument call whose name equals a fixed string-table entry is
						// dropped, and its transformed argument is returned in its place.
						if (((System.Collections.ICollection)expression.Arguments).Count == 1)
						{
							text = ((Reflector.CodeModel.IMemberReference)method).Name;
							if (text != null && text == Resources2.StringTable.GetString(27896))
							{
								return base.TransformExpression(expression.Arguments[0]);
							}
						}
						// The name must start with a fixed prefix and the resolved declaration
						// must have SpecialName set. Unresolvable methods are left as calls.
						if (((Reflector.CodeModel.IMemberReference)method).Name.StartsWith(Resources2.StringTable.GetString(38804)))
						{
							methodDeclaration = method.Resolve();
							if (methodDeclaration != null && methodDeclaration.SpecialName)
							{
								// Substring(4) takes the part of the name after its first four
								// characters as the property name.
								value = ((Reflector.CodeModel.IMemberReference)method).Name.Substring(4);
								parameters = ((Reflector.CodeModel.IMethodSignature)method).Parameters;
								array = PatternMatcher.GetParameterTypes(parameters);
								// The property is looked up on the declaring type by that name
								// together with the call's parameter types.
								propertyDeclaration = PatternMatcher.FindProperty(((Reflector.CodeModel.IMemberReference)method).DeclaringType as Reflector.CodeModel.ITypeReference, value, array);
								if (propertyDeclaration != null)
								{
									// A property with parameters becomes an indexer only when
									// PatternMatcher.HasMatchingNameAttribute accepts it;
									// otherwise the call goes to the base transform unchanged.
									if (((System.Collections.ICollection)parameters).Count > 0)
									{
										if (PatternMatcher.HasMatchingNameAttribute(propertyDeclaration))
										{
											propertyIndexerExpression = new Reflector.CodeModel.Memory.PropertyIndexerExpression();
											// The call's arguments become the indexer's indices.
											// Both new nodes keep the IL offsets of the call and
											// of its method reference.
											propertyIndexerExpression.Indices.AddRange(expression.Arguments);
											propertyIndexerExpression.IlOffset = expression.IlOffset;
											propertyReferenceExpression = new Reflector.CodeModel.Memory.PropertyReferenceExpression();
											propertyReferenceExpression.Property = propertyDeclaration;
											propertyReferenceExpression.Target = methodReferenceExpression.Target;
											propertyReferenceExpression.IlOffset = methodReferenceExpression.IlOffset;
											propertyIndexerExpression.Target = propertyReferenceExpression;
											return propertyIndexerExpression;
										}
									}
									else
									{
										// A parameterless accessor becomes a plain property
										// reference on the same target.
										propertyReferenceExpression2 = new Reflector.CodeModel.Memory.PropertyReferenceExpression();
										propertyReferenceExpression2.Property = propertyDeclaration;
										propertyReferenceExpression2.Target = methodReferenceExpression.Target;
										propertyReferenceExpression2.IlOffset = methodReferenceExpression.IlOffset;
										return propertyReferenceExpression2;
									}
								}
							}
						}
					}
					return base.TransformMethodInvokeExpression(expression);
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9611, new object[] { methodReferenceExpression, method, declaringType, parameterType, methodReference, (object)num, parameterDeclaration, methodInvokeExpression, methodDeclaration, value, parameters, array, propertyDeclaration, propertyIndexerExpression, propertyReferenceExpression, propertyReferenceExpression2, obj, text, (object)this, (object)expression });
					throw;
				}
			}

			/// <summary>
			/// Builds a binary expression from the first two arguments as left and right operands.
			/// The result goes through the base TransformExpression, so the operands are
			/// transformed as well.
			/// </summary>
			private Reflector.CodeModel.IExpression CreateBinary(Reflector.CodeModel.BinaryOperator binaryOperator, Reflector.CodeModel.IExpressionCollection arguments)
			{
				Reflector.CodeModel.IBinaryExpression binaryExpression = default(Reflector.CodeModel.IBinaryExpression);
				try
				{
					binaryExpression = new Reflector.CodeModel.Memory.BinaryExpression();
					binaryExpression.Operator = binaryOperator;
					binaryExpression.Left = arguments[0];
					binaryExpression.Right = arguments[1];
					binaryExpression.IlOffset = -2;
					return base.TransformExpression(binaryExpression);
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9613, binaryExpression, (object)this, (object)binaryOperator, (object)arguments);
					throw;
				}
			}

			/// <summary>
			/// The constructor does no work; its try only routes an exception to the reporter under
			/// its own id.
			/// </summary>
			public OperatorCallSimplifier()
			{
				try
				{
				}
				catch (System.Exception ex)
				{
					Diagnostics.ExceptionReporter.Report(ex, 9615, (object)this);
					throw;
				}
			}
		}
	}
}
