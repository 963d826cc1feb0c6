/*
 * Reshapes query expressions and object creations in the Reflector code model into more compact
 * query syntax. JoinContinuationRewriter lets the base transformer rewrite a query's children
 * first. It then runs five rewrites in a fixed order: folding a query source into a continuation,
 * merging a join-only body whose select builds a many-property object into its continuation, doing
 * the same for a two-property select, lifting a clause-less inner query out of a select, and
 * collapsing a trivial continuation. Each rewrite rechecks the current expression and changes the
 * query nodes in place, so a later step sees what an earlier one produced.
 * AnonymousInitializerRewriter turns constructor arguments of a matching generic type into member
 * initializers before its children are transformed.
 */
using System;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelCopying.CodeModelTransformer
	{
		private sealed partial class JoinContinuationRewriter : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// Applies up to five rewrites in order. Each one runs only if its whole pattern
			/// matches; otherwise it leaves the expression untouched for the next step.
			/// </summary>
			public override IExpression TransformQueryExpression(IQueryExpression A_1)
			{
				// Needed later, when new variables take their Identifier from
				// PatternMatcher.CountStatements on this method.
				IMethodDeclaration method = (IMethodDeclaration)this.GetCurrentMethod();
				// The base call runs first, so nested queries inside this one are already
				// rewritten before the patterns below are matched.
				IExpression expression = base.TransformQueryExpression(A_1);
				if (expression is IQueryExpression)
				{
					IQueryExpression iqueryExpression = expression as IQueryExpression;
					// A query whose source is itself a query is folded into a continuation of the
					// inner one, but only when the inner body has no continuation yet, so nothing
					// is overwritten.
					if (iqueryExpression != null && iqueryExpression.From.Expression is IQueryExpression)
					{
						IQueryExpression queryExpression = iqueryExpression.From.Expression as IQueryExpression;
						if (queryExpression.Body.Continuation == null)
						{
							// The outer source variable becomes the continuation's variable and
							// the outer body becomes its body. The inner query, now holding that
							// continuation, replaces the whole expression.
							IQueryContinuation iqueryContinuation = new QueryContinuation();
							iqueryContinuation.Variable = iqueryExpression.From.Variable;
							iqueryContinuation.Body = iqueryExpression.Body;
							queryExpression.Body.Continuation = iqueryContinuation;
							expression = queryExpression;
						}
					}
				}
				if (expression is IQueryExpression)
				{
					IQueryExpression iqueryExpression2 = expression as IQueryExpression;
					// Second rewrite: needs a select with a continuation, such as one built by the
					// first step.
					if (iqueryExpression2 != null && iqueryExpression2.Body.Operation is ISelectOperation && iqueryExpression2.Body.Continuation != null)
					{
						// Counts join clauses so the body can be required to hold only joins. For
						// example, clauses [join, join] give 2 == Count and pass, while [join,
						// where] give 1 != 2 and stop here.
						int num = 0;
						for (int i = 0; i < iqueryExpression2.Body.Clauses.Count; i++)
						{
							if (iqueryExpression2.Body.Clauses[i] is IJoinClause)
							{
								num++;
							}
						}
						if (num > 0 && num == iqueryExpression2.Body.Clauses.Count)
						{
							ISelectOperation selectOperation = iqueryExpression2.Body.Operation as ISelectOperation;
							IObjectCreateExpression objectCreateExpression = selectOperation != null ? (selectOperation.Expression as IObjectCreateExpression) : null;
							// The select must build an object of a type accepted by
							// PatternMatcher.hir, with no constructor arguments and at least two
							// initializer entries.
							if (objectCreateExpression != null && PatternMatcher.hir(objectCreateExpression.Type) && objectCreateExpression.Arguments.Count == 0 && objectCreateExpression.Initializer != null && objectCreateExpression.Initializer.Expressions.Count > 1)
							{
								// Setting the array to null marks failure: every entry must be a
								// member initializer whose value is a plain variable reference.
								IMemberInitializerExpression[] array = new IMemberInitializerExpression[objectCreateExpression.Initializer.Expressions.Count];
								for (int j = 0; j < array.Length; j++)
								{
									IMemberInitializerExpression memberInitializerExpression = objectCreateExpression.Initializer.Expressions[j] as IMemberInitializerExpression;
									if (memberInitializerExpression != null && memberInitializerExpression.Value is IVariableReferenceExpression)
									{
										array[j] = memberInitializerExpression;
									}
									else
									{
										array = null;
										break;
									}
								}
								if (array != null)
								{
									// Each initialized member must also be a property with no
									// index parameters. A null array2 again stops the rewrite.
									IPropertyReference[] array2 = new IPropertyReference[array.Length];
									for (int k = 0; k < array2.Length; k++)
									{
										IPropertyReference propertyReference = array[k].Member as IPropertyReference;
										if (propertyReference != null && propertyReference.Parameters.Count == 0)
										{
											array2[k] = propertyReference;
										}
										else
										{
											array2 = null;
											break;
										}
									}
									if (array2 != null)
									{
										// This cast cannot fail, because every clause was counted
										// as a join. Only the last join is rewritten, and only if
										// it has no Into variable yet.
										IJoinClause joinClause = (IJoinClause)iqueryExpression2.Body.Clauses[iqueryExpression2.Body.Clauses.Count - 1];
										if (joinClause.Into == null)
										{
											IVariableReferenceExpression variableReferenceExpression = null;
											int num2 = -1;
											// Looks for the initializer that carries the join's
											// own variable. If none matches, num2 stays -1 and the
											// query is left as is.
											for (int l = 0; l < array.Length; l++)
											{
												variableReferenceExpression = (array[l].Value as IVariableReferenceExpression);
												if (variableReferenceExpression != null && variableReferenceExpression.Variable.Resolve().Equals(joinClause.Variable))
												{
													num2 = l;
													break;
												}
											}
											if (num2 != -1)
											{
												// Builds one "continuation variable.property" access
												// per projected property. For example, with select
												// new { a, b }, where b is the join variable, num2
												// is 1. Only a's access is paired with variable a
												// inside the loop.
												IPropertyReferenceExpression[] array3 = new IPropertyReferenceExpression[array2.Length];
												for (int m = 0; m < array3.Length; m++)
												{
													array3[m] = new PropertyReferenceExpression();
													array3[m].Target = PatternMatcher.CreateVariableReferenceExpression(iqueryExpression2.Body.Continuation.Variable);
													array3[m].Property = array2[m];
													array3[m].IlOffset = -2;
													// The join's own property is skipped here, because
													// it must be paired with the new Into variable,
													// which does not exist yet.
													if (m != num2)
													{
														IVariableReferenceExpression variableReferenceExpression2 = (IVariableReferenceExpression)array[m].Value;
														iqueryExpression2.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(array3[m], PatternMatcher.CreateVariableReferenceExpression(variableReferenceExpression2.Variable.Resolve())).TransformQueryContinuation(iqueryExpression2.Body.Continuation);
													}
												}
												// The Into variable takes the join property's name
												// and type, and its Identifier comes from
												// CountStatements on the current method.
												IVariableDeclaration variableDeclaration = new VariableDeclaration();
												variableDeclaration.Name = ((IMemberReference)array2[num2]).Name;
												variableDeclaration.VariableType = array2[num2].PropertyType;
												variableDeclaration.Identifier = PatternMatcher.CountStatements(method);
												joinClause.Into = variableDeclaration;
												iqueryExpression2.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(array3[num2], PatternMatcher.CreateVariableReferenceExpression(variableDeclaration)).TransformQueryContinuation(iqueryExpression2.Body.Continuation);
												// Lifts the continuation's operation, then appends
												// its clauses after the joins. Clearing the
												// continuation leaves a single flat query body.
												iqueryExpression2.Body.Operation = iqueryExpression2.Body.Continuation.Body.Operation;
												iqueryExpression2.Body.Clauses.AddRange(iqueryExpression2.Body.Continuation.Body.Clauses);
												iqueryExpression2.Body.Continuation = null;
												expression = iqueryExpression2;
											}
										}
									}
								}
							}
						}
					}
				}
				if (expression is IQueryExpression)
				{
					IQueryExpression iqueryExpression3 = expression as IQueryExpression;
					// Third rewrite: a select with a continuation whose projected object has
					// exactly two members, one of which reads the query's From variable.
					if (iqueryExpression3 != null && iqueryExpression3.Body.Operation is ISelectOperation && iqueryExpression3.Body.Continuation != null)
					{
						ISelectOperation selectOperation2 = iqueryExpression3.Body.Operation as ISelectOperation;
						IObjectCreateExpression objectCreateExpression2 = (selectOperation2 != null) ? (selectOperation2.Expression as IObjectCreateExpression) : null;
						// The casts below assume that the IsMemberInitializerExpression check
						// accepted both entries as member initializers.
						if (objectCreateExpression2 != null && PatternMatcher.hir(objectCreateExpression2.Type) && objectCreateExpression2.Arguments.Count == 0 && objectCreateExpression2.Initializer != null && objectCreateExpression2.Initializer.Expressions.Count == 2 && PatternMatcher.IsMemberInitializerExpression(objectCreateExpression2.Initializer))
						{
							IMemberInitializerExpression memberInitializerExpression2 = null;
							IMemberInitializerExpression memberInitializerExpression3 = null;
							IMemberInitializerExpression memberInitializerExpression4 = (IMemberInitializerExpression)objectCreateExpression2.Initializer.Expressions[0];
							IMemberInitializerExpression memberInitializerExpression5 = (IMemberInitializerExpression)objectCreateExpression2.Initializer.Expressions[1];
							IVariableReferenceExpression variableReferenceExpression3 = memberInitializerExpression4.Value as IVariableReferenceExpression;
							IVariableReferenceExpression variableReferenceExpression4 = memberInitializerExpression5.Value as IVariableReferenceExpression;
							// The entry that reads the From variable goes to
							// memberInitializerExpression3 and the other to
							// memberInitializerExpression2. If both read it, index 0 takes that
							// role. If neither does, both stay null and the check below fails.
							if (variableReferenceExpression3 != null && variableReferenceExpression3.Variable.Resolve().Equals(iqueryExpression3.From.Variable))
							{
								memberInitializerExpression2 = memberInitializerExpression5;
								memberInitializerExpression3 = memberInitializerExpression4;
							}
							else if (variableReferenceExpression4 != null && variableReferenceExpression4.Variable.Resolve().Equals(iqueryExpression3.From.Variable))
							{
								memberInitializerExpression2 = memberInitializerExpression4;
								memberInitializerExpression3 = memberInitializerExpression5;
							}
							if (memberInitializerExpression2 != null && memberInitializerExpression2.Member is IPropertyReference && memberInitializerExpression3 != null && memberInitializerExpression3.Member is IPropertyReference)
							{
								IPropertyReference propertyReference2 = (IPropertyReference)memberInitializerExpression2.Member;
								IPropertyReference propertyReference3 = (IPropertyReference)memberInitializerExpression3.Member;
								if (propertyReference2.Parameters.Count == 0 && propertyReference3.Parameters.Count == 0)
								{
									// Confirms again that the chosen entry's value is the From
									// variable before any node is changed.
									IVariableReferenceExpression variableReferenceExpression5 = memberInitializerExpression3.Value as IVariableReferenceExpression;
									if (variableReferenceExpression5 != null && variableReferenceExpression5.Variable.Resolve().Equals(iqueryExpression3.From.Variable))
									{
										// Two accesses on the continuation variable, one for each
										// projected property, each to be paired with what it
										// stands for.
										IPropertyReferenceExpression propertyReferenceExpression = new PropertyReferenceExpression();
										propertyReferenceExpression.Target = PatternMatcher.CreateVariableReferenceExpression(iqueryExpression3.Body.Continuation.Variable);
										propertyReferenceExpression.Property = propertyReference2;
										propertyReferenceExpression.IlOffset = -2;
										IPropertyReferenceExpression propertyReferenceExpression2 = new PropertyReferenceExpression();
										propertyReferenceExpression2.Target = PatternMatcher.CreateVariableReferenceExpression(iqueryExpression3.Body.Continuation.Variable);
										propertyReferenceExpression2.Property = propertyReference3;
										propertyReferenceExpression2.IlOffset = -2;
										IVariableReferenceExpression variableReferenceExpression6 = memberInitializerExpression2.Value as IVariableReferenceExpression;
										// A plain variable value is paired directly. Any other
										// value is bound by a new let clause to a variable named
										// and typed after its property, and that variable is
										// paired instead.
										if (variableReferenceExpression6 != null)
										{
											iqueryExpression3.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(propertyReferenceExpression, variableReferenceExpression6).TransformQueryContinuation(iqueryExpression3.Body.Continuation);
											iqueryExpression3.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(propertyReferenceExpression2, PatternMatcher.CreateVariableReferenceExpression(iqueryExpression3.From.Variable)).TransformQueryContinuation(iqueryExpression3.Body.Continuation);
										}
										else
										{
											IVariableDeclaration variableDeclaration2 = new VariableDeclaration();
											variableDeclaration2.Name = ((IMemberReference)propertyReference2).Name;
											variableDeclaration2.VariableType = propertyReference2.PropertyType;
											variableDeclaration2.Identifier = PatternMatcher.CountStatements(method);
											ILetClause letClause = new LetClause();
											letClause.Variable = variableDeclaration2;
											letClause.Expression = memberInitializerExpression2.Value;
											iqueryExpression3.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(propertyReferenceExpression, PatternMatcher.CreateVariableReferenceExpression(variableDeclaration2)).TransformQueryContinuation(iqueryExpression3.Body.Continuation);
											iqueryExpression3.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(propertyReferenceExpression2, PatternMatcher.CreateVariableReferenceExpression(iqueryExpression3.From.Variable)).TransformQueryContinuation(iqueryExpression3.Body.Continuation);
											// The let clause is added before the continuation's
											// clauses on the next line, so it comes ahead of any
											// clause that may refer to its variable.
											iqueryExpression3.Body.Clauses.Add(letClause);
										}
										// Merges the continuation into the outer body the same way
										// the second rewrite does, then drops it.
										iqueryExpression3.Body.Clauses.AddRange(iqueryExpression3.Body.Continuation.Body.Clauses);
										iqueryExpression3.Body.Operation = iqueryExpression3.Body.Continuation.Body.Operation;
										iqueryExpression3.Body.Continuation = null;
										expression = iqueryExpression3;
									}
								}
							}
						}
					}
				}
				if (expression is IQueryExpression)
				{
					IQueryExpression iqueryExpression4 = expression as IQueryExpression;
					// Fourth rewrite: a body with no continuation and at least one clause, whose
					// select yields a query with no clauses of its own.
					if (iqueryExpression4 != null && iqueryExpression4.Body.Continuation == null && iqueryExpression4.Body.Clauses.Count > 0)
					{
						ISelectOperation selectOperation3 = iqueryExpression4.Body.Operation as ISelectOperation;
						if (selectOperation3 != null)
						{
							IQueryExpression queryExpression2 = selectOperation3.Expression as IQueryExpression;
							if (queryExpression2 != null && queryExpression2.Body.Clauses.Count == 0)
							{
								// The inner query's from clause joins the outer clauses, and its
								// operation replaces the outer select, so the nesting becomes one
								// query.
								iqueryExpression4.Body.Clauses.Add(queryExpression2.From);
								iqueryExpression4.Body.Operation = queryExpression2.Body.Operation;
							}
						}
					}
				}
				if (expression is IQueryExpression)
				{
					IQueryExpression iqueryExpression5 = expression as IQueryExpression;
					// Fifth rewrite: the continuation holds only an operation, with no clauses and
					// no further continuation, and both operations are selects.
					if (iqueryExpression5 != null && iqueryExpression5.Body.Continuation != null && iqueryExpression5.Body.Continuation.Body.Clauses.Count == 0 && iqueryExpression5.Body.Continuation.Body.Continuation == null)
					{
						ISelectOperation selectOperation4 = iqueryExpression5.Body.Operation as ISelectOperation;
						ISelectOperation selectOperation5 = iqueryExpression5.Body.Continuation.Body.Operation as ISelectOperation;
						if (selectOperation4 != null && selectOperation5 != null)
						{
							IVariableReferenceExpression variableReferenceExpression7 = selectOperation4.Expression as IVariableReferenceExpression;
							if (variableReferenceExpression7 != null)
							{
								// Applies only when the outer select yields a bare variable. The
								// continuation variable is paired with that variable, and the
								// continuation's select then becomes the body's operation.
								iqueryExpression5.Body.Continuation = new ControlFlowSimplifier.ContinuationAppender(PatternMatcher.CreateVariableReferenceExpression(iqueryExpression5.Body.Continuation.Variable), variableReferenceExpression7).TransformQueryContinuation(iqueryExpression5.Body.Continuation);
								iqueryExpression5.Body.Operation = iqueryExpression5.Body.Continuation.Body.Operation;
								iqueryExpression5.Body.Continuation = null;
							}
						}
					}
				}
				return expression;
			}
		}

		/// <summary>
		/// Rewrites constructor calls of a generic type into object initializers when each argument
		/// lines up with a property of the declared type.
		/// </summary>
		private sealed class AnonymousInitializerRewriter : ControlFlowSimplifier.RewriterBase
		{
			public override IExpression TransformObjectCreateExpression(IObjectCreateExpression A_1)
			{
				// Requires a type accepted by PatternMatcher.hir, no existing initializer, a known
				// constructor, and as many arguments as constructor parameters, at least one.
				if (PatternMatcher.hir(A_1.Type) && A_1.Initializer == null && A_1.Constructor != null && A_1.Arguments.Count > 0 && ((IMethodSignature)A_1.Constructor).Parameters.Count == A_1.Arguments.Count)
				{
					ITypeReference typeReference = A_1.Type as ITypeReference;
					// The constructed type must have one generic argument per constructor argument
					// and a generic definition to resolve.
					if (typeReference != null && ((IGenericArgumentProvider)typeReference).GenericArguments.Count == A_1.Arguments.Count && typeReference.GenericType != null)
					{
						// Properties come from the constructed type's declaration. Generic
						// parameter names come from the declaration of its generic definition.
						ITypeDeclaration typeDeclaration = typeReference.Resolve();
						ITypeDeclaration typeDeclaration2 = typeDeclaration != null ? ((ITypeReference)typeDeclaration).GenericType.Resolve() : null;
						if (typeDeclaration != null && typeDeclaration2 != null)
						{
							IBlockExpression blockExpression = new BlockExpression();
							blockExpression.IlOffset = -2;
							// Every position must pass all checks. The first failure discards the
							// whole block.
							for (int i = 0; i < ((IMethodSignature)A_1.Constructor).Parameters.Count; i++)
							{
								// The i-th generic argument must be the i-th constructor
								// parameter's type.
								if (((IGenericArgumentProvider)typeReference).GenericArguments[i].Equals(((IMethodSignature)A_1.Constructor).Parameters[i].ParameterType))
								{
									IGenericParameter genericParameter = ((IGenericArgumentProvider)typeDeclaration2).GenericArguments[i] as IGenericParameter;
									if (genericParameter != null)
									{
										string name = genericParameter.Name;
										// The definition's i-th generic parameter name must start
										// and end with two fixed strings from the resource table.
										if (name.StartsWith(Resources2.StringTable.adu(23209)) && name.EndsWith(Resources2.StringTable.adu(68815)))
										{
											// Drops the first character and the last eight. For
											// example, a 15-character name yields the 6 characters
											// that start at index 1. The result must equal the
											// name of the property at the same index, so position
											// i ties argument, parameter and property together.
											string name2 = name.Substring(1, name.Length - 9);
											IPropertyDeclaration propertyDeclaration = typeDeclaration.Properties[i];
											if (name2 == ((IMemberReference)propertyDeclaration).Name)
											{
												IMemberInitializerExpression memberInitializerExpression = new MemberInitializerExpression();
												memberInitializerExpression.Member = propertyDeclaration;
												memberInitializerExpression.Value = A_1.Arguments[i];
												memberInitializerExpression.IlOffset = -2;
												blockExpression.Expressions.Add(memberInitializerExpression);
												continue;
											}
										}
									}
								}
								// Reached by any position that fails a check. The expression then
								// keeps its constructor arguments.
								blockExpression = null;
								break;
							}
							if (blockExpression != null)
							{
								// Only a fully matched call is changed: its arguments move into
								// the initializer entries and are removed from the call.
								A_1.Arguments.Clear();
								A_1.Initializer = blockExpression;
							}
						}
					}
				}
				// The base transform runs after the rewrite, so the initializer values it built
				// are visited too.
				return base.TransformObjectCreateExpression(A_1);
			}
		}

		private sealed partial class BlockRewriter : CodeModelCopying.CodeModelTransformer
		{
			/// <summary>
			/// Method declaration held by each BlockRewriter instance. It is null until something
			/// assigns it.
			/// </summary>
			private IMethodDeclaration currentMethod;
		}
	}
}
