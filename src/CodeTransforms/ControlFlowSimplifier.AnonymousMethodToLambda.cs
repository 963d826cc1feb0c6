/*
 * Rewrites code-model expressions into higher-level forms. Calls matched by pattern become binary
 * expressions, static calls or object creations. Anonymous methods whose body reduces to one
 * return become lambdas. System.Linq.Enumerable operator calls with lambda arguments become query
 * expressions. The ExpressionRewriter helpers return null as soon as any part cannot be rewritten,
 * so the caller drops the whole match; its variableMap holds substitutions that
 * AddDictionaryEntries puts in place and RemoveDictionaryEntries takes out again. UsageCounter
 * supplies the reference counts that decide whether a local is inlined.
 */
namespace CodeTransforms
{
	using System;
	using System.Collections;
	using CodeModelCopying;
	using Reflector.CodeModel;
	using Reflector.CodeModel.Memory;

	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class ExpressionRewriter : RewriterBase
		{
			/// <summary>
			/// Returns the rewritten elements of a one-dimensional array creation of the named
			/// element type, or null for any other expression. An array without an initializer
			/// gives an empty result only when its single dimension is the literal 0; any other
			/// size gives null.
			/// </summary>
			private IExpression[] GetArrayElements( IExpression expression )
			{
				IExpression[] elements = null;
				IArrayCreateExpression arrayCreate = expression as IArrayCreateExpression;
				if ( arrayCreate != null && PatternMatcher.MatchesTypeWithArity( arrayCreate.Type, Resources2.StringTable.GetString( 63954 ), 0 ) && arrayCreate.Dimensions.Count == 1 )
				{
					IBlockExpression initializer = arrayCreate.Initializer;
					if ( initializer != null )
					{
						elements = new IExpression[initializer.Expressions.Count];
						for ( int i = 0; i < initializer.Expressions.Count; i++ )
						{
							// A null rewrite of any element fails the whole list, so a caller
							// never builds a call or creation with a missing argument.
							elements[i] = this.RewriteExpression( initializer.Expressions[i] );
							if ( elements[i] == null )
							{
								return null;
							}
						}
					}
					else if ( PatternMatcher.IsLiteralValue( arrayCreate.Dimensions[0], 0 ) )
					{
						elements = new IExpression[0];
					}
				}
				return elements;
			}


			/// <summary>
			/// Accepts a lone variable reference, returned as a one-element array, or a
			/// one-dimensional array creation of the named element type. For the array, each
			/// initializer element must be a variable reference, or an assignment of a
			/// typeof-string call whose target is one, in which case the target is taken. An array
			/// creation without initializer leaves the result null.
			/// </summary>
			private static IVariableReferenceExpression[] GetArrayVariableReferences( IExpression expression )
			{
				IVariableReferenceExpression[] references = null;
				IVariableReferenceExpression reference = expression as IVariableReferenceExpression;
				if ( reference != null )
				{
					IVariableReferenceExpression[] single = new IVariableReferenceExpression[1];
					single[0] = reference;
					references = single;
				}
				IArrayCreateExpression arrayCreate = expression as IArrayCreateExpression;
				if ( arrayCreate != null && PatternMatcher.MatchesTypeWithArity( arrayCreate.Type, Resources2.StringTable.GetString( 68610 ), 0 ) && arrayCreate.Dimensions.Count == 1 )
				{
					IBlockExpression initializer = arrayCreate.Initializer;
					if ( initializer != null )
					{
						references = new IVariableReferenceExpression[initializer.Expressions.Count];
						for ( int i = 0; i < initializer.Expressions.Count; i++ )
						{
							reference = initializer.Expressions[i] as IVariableReferenceExpression;
							if ( reference == null )
							{
								IAssignExpression assign = initializer.Expressions[i] as IAssignExpression;
								if ( assign != null && PatternMatcher.IsTypeOfStringCall( assign.Expression ) )
								{
									reference = assign.Target as IVariableReferenceExpression;
								}
							}
							if ( reference == null )
							{
								// One unusable element discards the references already collected,
								// so {p, 5} gives null rather than {p}.
								references = null;
								break;
							}
							references[i] = reference;
						}
					}
				}
				return references;
			}


			/// <summary>
			/// All keys are checked before any is added, so a key already in variableMap throws
			/// NotSupportedException and leaves the map unchanged. On success the result is true.
			/// End the scope with RemoveDictionaryEntries on the same dictionary.
			/// </summary>
			private bool AddDictionaryEntries( IDictionary entries )
			{
				foreach ( DictionaryEntry entry in entries )
				{
					if ( this.variableMap.Contains( entry.Key ) )
					{
						throw new NotSupportedException( Resources2.StringTable.GetString( 68639 ) );
					}
				}
				foreach ( DictionaryEntry entry in entries )
				{
					this.variableMap.Add( entry.Key, entry.Value );
				}
				return true;
			}


			/// <summary>
			/// Removes by key only, undoing AddDictionaryEntries for the same dictionary;
			/// Hashtable.Remove ignores keys that are absent.
			/// </summary>
			private void RemoveDictionaryEntries( IDictionary entries )
			{
				foreach ( DictionaryEntry entry in entries )
				{
					this.variableMap.Remove( entry.Key );
				}
			}


			/// <summary>
			/// Looks the reference up as a key of the map and returns the mapped reference passed
			/// through a new ModelCopier; null when the key is absent. A match depends on the keys'
			/// Equals and GetHashCode.
			/// </summary>
			private static IExpression ResolveVariableReference( IVariableReferenceExpression reference, IDictionary map )
			{
				if ( map.Contains( reference ) )
				{
					IVariableReferenceExpression target = (IVariableReferenceExpression) map[reference];
					return new ModelCopier().TransformVariableReferenceExpression( target );
				}
				return null;
			}


			/// <summary>
			/// The same lookup for an assignment: it applies only when the assigned value is a
			/// typeof-string call and the target is a key of the map; otherwise the result is null.
			/// </summary>
			private static IExpression ResolveAssignedVariable( IAssignExpression assign, IDictionary map )
			{
				if ( PatternMatcher.IsTypeOfStringCall( assign.Expression ) && map.Contains( assign.Target ) )
				{
					IVariableReferenceExpression target = (IVariableReferenceExpression) map[assign.Target];
					return new ModelCopier().TransformVariableReferenceExpression( target );
				}
				return null;
			}


			/// <summary>
			/// With two arguments the result is left operator right. With three, the third must be
			/// a cast of a methodof to the named type, naming a static method with two parameters;
			/// the result is then a call of that method on its declaring type with the two
			/// rewritten operands, and binaryOperator is not used. Anything else gives null.
			/// </summary>
			private IExpression BuildBinaryOrDelegateCall( BinaryOperator binaryOperator, IExpressionCollection arguments )
			{
				IExpression left = this.RewriteExpression( arguments[0] );
				IExpression right = this.RewriteExpression( arguments[1] );
				// Both arguments are rewritten before the count is checked, so a call with fewer
				// than two arguments fails on the index, not on this test. A null rewrite of
				// either operand rules out both the binary form and the three-argument
				// static-call form.
				if ( arguments.Count == 2 && left != null && right != null )
				{
					IBinaryExpression binary = new BinaryExpression();
					binary.Operator = binaryOperator;
					binary.Left = left;
					binary.Right = right;
					// The same -2 offset is set on the synthesized call and lambda below, while
					// object creations keep the offset of the call they replace.
					binary.IlOffset = -2;
					return binary;
				}
				if ( arguments.Count == 3 && left != null && right != null )
				{
					ICastExpression cast = arguments[2] as ICastExpression;
					if ( cast != null && PatternMatcher.MatchTypeName( cast.TargetType, Resources2.StringTable.GetString( 30767 ), Resources2.StringTable.GetString( 68325 ) ) )
					{
						IMethodOfExpression methodOf = cast.Expression as IMethodOfExpression;
						if ( methodOf != null && methodOf.Method.Parameters.Count == 2 && !methodOf.Method.HasThis )
						{
							ITypeReferenceExpression typeReference = new TypeReferenceExpression();
							// The cast requires the declaring type to be an ITypeReference; any
							// other IType throws InvalidCastException.
							typeReference.Type = (ITypeReference) methodOf.Method.DeclaringType;
							IMethodReferenceExpression methodReference = new MethodReferenceExpression();
							methodReference.Method = methodOf.Method;
							methodReference.Target = typeReference;
							methodReference.IlOffset = cast.IlOffset;
							IMethodInvokeExpression invoke = new MethodInvokeExpression();
							invoke.Method = methodReference;
							invoke.IlOffset = -2;
							invoke.Arguments.Add( left );
							invoke.Arguments.Add( right );
							return invoke;
						}
					}
				}
				return null;
			}


			/// <summary>
			/// Reads only the first call argument, so the call needs at least one. A typeof gives a
			/// creation of that type with no constructor or arguments. A cast of a methodof to the
			/// named type gives a creation through that constructor. Anything else gives null.
			/// </summary>
			private IObjectCreateExpression CreateObjectFromInvoke( IMethodInvokeExpression invoke )
			{
				ITypeOfExpression typeOf = invoke.Arguments[0] as ITypeOfExpression;
				if ( typeOf != null )
				{
					IObjectCreateExpression typeCreation = new ObjectCreateExpression();
					typeCreation.Type = typeOf.Type;
					typeCreation.IlOffset = invoke.IlOffset;
					return typeCreation;
				}
				ICastExpression cast = invoke.Arguments[0] as ICastExpression;
				if ( cast != null && PatternMatcher.MatchTypeName( cast.TargetType, Resources2.StringTable.GetString( 30767 ), Resources2.StringTable.GetString( 68704 ) ) )
				{
					IMethodOfExpression methodOf = cast.Expression as IMethodOfExpression;
					if ( methodOf != null )
					{
						IObjectCreateExpression creation = new ObjectCreateExpression();
						creation.Type = methodOf.Method.DeclaringType;
						creation.Constructor = methodOf.Method;
						creation.IlOffset = invoke.IlOffset;
						// The second call argument is read as an argument array only when the
						// constructor has parameters. If GetArrayElements cannot rewrite it, the
						// whole creation is dropped.
						if ( methodOf.Method.Parameters.Count > 0 )
						{
							IExpression[] constructorArguments = this.GetArrayElements( invoke.Arguments[1] );
							if ( constructorArguments == null )
							{
								return null;
							}
							creation.Arguments.AddRange( constructorArguments );
						}
						return creation;
					}
				}
				return null;
			}


			/// <summary>
			/// The object a member expression reads from: a null instance stands for a static member,
			/// which is read through its declaring type. Null when the instance cannot be rewritten.
			/// </summary>
			private IExpression RewriteMemberTarget( IExpression instance, IType declaringType )
			{
				if ( PatternMatcher.IsLiteralValue( instance, null ) )
				{
					return PatternMatcher.CreateTypeReferenceExpression( (ITypeReference) declaringType );
				}
				return this.RewriteExpression( instance );
			}


			/// <summary>
			/// Substitutions in force while rewriting: keys are matched against variable references
			/// or assignment targets, and values are cast to IVariableReferenceExpression by the
			/// Resolve helpers.
			/// </summary>
			private IDictionary variableMap = new Hashtable();
			private int nestingDepth = -1;

			public ExpressionRewriter()
			{
			}


			/// <summary>
			/// Turns an anonymous method into a lambda when the declaring type passes the
			/// name-prefix test and the body is, or can be reduced to, a single return statement.
			/// </summary>
			internal sealed class AnonymousMethodToLambda : RewriterBase
			{
				/// <summary>
				/// Numbers the parameter declarations of every lambda this instance builds. It only
				/// ever grows, so two lambdas of one parameter each get identifiers 0 and 1.
				/// </summary>
				private int identifierCounter;

				public override IExpression TransformAnonymousMethodExpression( IAnonymousMethodExpression value )
				{
					// The rewrite is tried only when PatternMatcher.FindByNamePrefix finds
					// something in the declaring type for either prefix string; otherwise the base
					// transformer handles the method unchanged.
					if ( PatternMatcher.FindByNamePrefix( this.GetDeclaringType(), Resources2.StringTable.GetString( 63819 ) ) != null || PatternMatcher.FindByNamePrefix( this.GetDeclaringType(), Resources2.StringTable.GetString( 41518 ) ) != null )
					{
						// A body of exactly two statements, a declaration assigned an expression
						// followed by a return with a value, is reduced to one return statement
						// when the declared variable is used once in that return.
						if ( value.Body.Statements.Count == 2 )
						{
							IAssignExpression assign = PatternMatcher.GetAssignExpression( value.Body.Statements[0] );
							IMethodReturnStatement returnStatement = value.Body.Statements[1] as IMethodReturnStatement;
							if ( assign != null && returnStatement != null && returnStatement.Expression != null )
							{
								IVariableDeclarationExpression declaration = assign.Target as IVariableDeclarationExpression;
								if ( declaration != null )
								{
									UsageCounter counter = new UsageCounter();
									counter.VisitStatement( returnStatement );
									// Exactly one use means the assigned expression is neither
									// repeated nor lost. With zero or several uses the body keeps
									// two statements, so no lambda is made.
									if ( counter.GetUseCount( declaration.Variable ) == 1 )
									{
										ExpressionPair pair = new ExpressionPair( PatternMatcher.CreateVariableReferenceExpression( declaration.Variable ), assign.Expression );
										// The return expression is passed through an
										// ExpressionPair of the variable's reference and the
										// assigned expression. The assignment statement is then
										// removed, leaving the single return that the next test
										// looks for.
										returnStatement.Expression = pair.TransformExpression( returnStatement.Expression );
										value.Body.Statements.RemoveAt( 0 );
									}
								}
							}
						}
						if ( value.Body.Statements.Count == 1 )
						{
							IMethodReturnStatement bodyReturn = value.Body.Statements[0] as IMethodReturnStatement;
							if ( bodyReturn != null )
							{
								ILambdaExpression lambda = new LambdaExpression();
								lambda.IlOffset = -2;
								lambda.CapturedMethodDeclaration = value.CapturedMethodDeclaration;
								// Each parameter gets a new symbol declaration with the same name
								// and type and the next identifier. The return statement is then
								// run through a ContinuationAppender that pairs the parameter
								// reference with the new variable reference; with the counter at
								// 5, two parameters get identifiers 5 and 6.
								for ( int i = 0; i < value.Parameters.Count; i++ )
								{
									IVariableDeclaration parameter = new VariableDeclaration();
									parameter.VariableType = value.Parameters[i].ParameterType;
									parameter.Name = value.Parameters[i].Name;
									parameter.Identifier = this.identifierCounter++;
									parameter.Symbol = true;
									new ContinuationAppender( PatternMatcher.CreateParameterReference( value.Parameters[i] ), PatternMatcher.CreateVariableReferenceExpression( parameter ) ).TransformStatement( bodyReturn );
									lambda.Parameters.Add( parameter );
								}
								// The body is read only after the loop, once every parameter's
								// pass over the return statement has run.
								lambda.Body = bodyReturn.Expression;
								return lambda;
							}
						}
					}
					return base.TransformAnonymousMethodExpression( value );
				}


				public AnonymousMethodToLambda()
				{
				}
			}


			/// <summary>
			/// Given the parameter variables, finds for each the single assignment of a
			/// typeof-string call and builds a declaration named by its string literal and typed by
			/// its typeof. A variable listed twice, assigned twice, or referenced before its
			/// assignment turns canInline off, and GetParameters then returns null.
			/// </summary>
			internal sealed class ParameterCollector : CodeModelTransformer
			{
				private IVariableReferenceExpression[] parameterVariables;
				private int identifierCounter;
				private bool canInline = true;
				/// <summary>
				/// Both tables are keyed by the given variable references. In declarations the
				/// value stays null until the variable's assignment is seen and then holds the new
				/// declaration; references holds the matching reference that GetVariableMap
				/// returns.
				/// </summary>
				private Hashtable declarations = new Hashtable();
				private Hashtable references = new Hashtable();

				public ParameterCollector( IVariableReferenceExpression[] parameters )
				{
					this.parameterVariables = parameters;
					for ( int i = 0; i < parameters.Length; i++ )
					{
						IVariableReferenceExpression parameter = parameters[i];
						// A duplicate turns inlining off without clearing the tables. The
						// duplicate's declaration stays null, so GetParameters still returns null.
						if ( !this.declarations.Contains( parameter ) )
						{
							this.declarations.Add( parameter, null );
							this.references.Add( parameter, null );
						}
						else
						{
							this.canInline = false;
						}
					}
				}


				public override IExpression TransformAssignExpression( IAssignExpression value )
				{
					if ( this.canInline )
					{
						IVariableReferenceExpression target = value.Target as IVariableReferenceExpression;
						// The casts below take the call, its first argument as a typeof and its
						// second as a literal whose value is the variable name.
						if ( target != null && this.declarations.Contains( target ) && PatternMatcher.IsTypeOfStringCall( value.Expression ) )
						{
							if ( this.declarations[target] == null )
							{
								IMethodInvokeExpression invoke = (IMethodInvokeExpression) value.Expression;
								ITypeOfExpression typeOf = (ITypeOfExpression) invoke.Arguments[0];
								ILiteralExpression literal = (ILiteralExpression) invoke.Arguments[1];
								IVariableDeclaration declaration = new VariableDeclaration();
								declaration.Name = (string) literal.Value;
								declaration.VariableType = typeOf.Type;
								declaration.Pinned = false;
								declaration.Identifier = this.identifierCounter++;
								declaration.Symbol = true;
								// The entry is filled before base.TransformAssignExpression runs.
								// If the base visits the target reference, it already finds a
								// declaration and does not turn inlining off.
								this.declarations[target] = declaration;
								this.references[target] = PatternMatcher.CreateVariableReferenceExpression( declaration );
							}
							else
							{
								// A second typeof-string assignment to the same variable stops all
								// inlining. Clearing both tables leaves GetVariableMap an empty
								// map.
								this.canInline = false;
								this.declarations.Clear();
								this.references.Clear();
							}
						}
					}
					return base.TransformAssignExpression( value );
				}


				public override IExpression TransformVariableReferenceExpression( IVariableReferenceExpression value )
				{
					// A reference met while the variable has no declaration yet stops inlining in
					// the same way. This also catches a reference made before the variable's
					// assignment, or inside an assignment of some other kind.
					if ( this.canInline && this.declarations.Contains( value ) && this.declarations[value] == null )
					{
						this.canInline = false;
						this.declarations.Clear();
						this.references.Clear();
					}
					return base.TransformVariableReferenceExpression( value );
				}


				/// <summary>
				/// Sets the first identifier handed out. VariableCount then gives the next free
				/// one; for example, SetInitialCount(1) followed by two recorded assignments gives
				/// 3.
				/// </summary>
				public void SetInitialCount( int count )
				{
					this.identifierCounter = count;
				}


				/// <summary>
				/// Maps each parameter variable of the factory calls to a reference to the
				/// declaration made for it.
				/// </summary>
				public IDictionary GetVariableMap()
				{
					return this.references;
				}


				public int VariableCount()
				{
					return this.identifierCounter;
				}


				/// <summary>
				/// Returns the declarations in the order of the given variables, or null if any
				/// variable lacks one, which is the result whenever canInline has turned off.
				/// </summary>
				public IVariableDeclarationCollection GetParameters()
				{
					IVariableDeclarationCollection parameters = new VariableDeclarationCollection();
					for ( int i = 0; i < this.parameterVariables.Length; i++ )
					{
						IVariableReferenceExpression reference = this.parameterVariables[i];
						if ( !this.declarations.Contains( reference ) )
						{
							return null;
						}
						IVariableDeclaration declaration = (IVariableDeclaration) this.declarations[reference];
						if ( declaration == null )
						{
							return null;
						}
						parameters.Add( declaration );
					}
					return parameters;
				}
			}
		}


		/// <summary>
		/// Counts references per resolved declaration over everything visited. Counts accumulate
		/// across visits with the same instance.
		/// </summary>
		private sealed class UsageCounter : CodeModelWalker
		{
			/// <summary>
			/// Zero for a declaration that was never seen.
			/// </summary>
			public int GetUseCount( IVariableDeclaration declaration )
			{
				if ( this.useCounts.Contains( declaration ) )
				{
					return (int) this.useCounts[declaration];
				}
				return 0;
			}


			private Hashtable useCounts = new Hashtable();

			public UsageCounter()
			{
			}

			/// <summary>
			/// Every reference counts, the ones that assign the variable included; a declaration
			/// does not.
			/// </summary>
			public override void VisitVariableReferenceExpression( IVariableReferenceExpression value )
			{
				// A reference that does not resolve to a declaration is not counted.
				IVariableDeclaration declaration = value.Variable.Resolve();
				if ( declaration != null )
				{
					this.useCounts[declaration] = this.GetUseCount( declaration ) + 1;
				}
				base.VisitVariableReferenceExpression( value );
			}
		}


		private sealed partial class JoinContinuationRewriter : RewriterBase
		{
			/// <summary>
			/// Each shape tests its own operator name and argument count, so at most one can match
			/// a given call. An unmatched call goes to the base transformer.
			/// </summary>
			public override IExpression TransformMethodInvokeExpression( IMethodInvokeExpression value )
			{
				IQueryExpression query = this.MatchFirstQueryPattern( value );
				if ( query != null )
				{
					return query;
				}
				query = this.MatchSecondQueryPattern( value );
				if ( query != null )
				{
					return query;
				}
				query = this.MatchThirdQueryPattern( value );
				if ( query != null )
				{
					return query;
				}
				query = this.MatchFourthQueryPattern( value );
				if ( query != null )
				{
					return query;
				}
				query = this.MatchFifthQueryPattern( value );
				if ( query != null )
				{
					return query;
				}
				return base.TransformMethodInvokeExpression( value );
			}


			/// <summary>
			/// The one-parameter lambda passed as the argument at the index of a call of the named
			/// query operator of System.Linq.Enumerable; null for any other call.
			/// </summary>
			private static ILambdaExpression GetQueryLambda( IMethodInvokeExpression value, string name, int argumentCount, int index, int parameterCount )
			{
				// The source counts as the first argument of the static Enumerable call, so
				// source.Select(f) has two arguments.
				IMethodReferenceExpression method = value.Method as IMethodReferenceExpression;
				if ( method == null || method.Method.Name != name || value.Arguments.Count != argumentCount || !PatternMatcher.MatchTypeName( method.Method.DeclaringType, "System.Linq", "Enumerable" ) )
				{
					return null;
				}
				// A lambda with a different parameter count is rejected, such as the indexed (x,
				// i) => e form.
				ILambdaExpression lambda = value.Arguments[index] as ILambdaExpression;
				if ( lambda == null || lambda.Parameters.Count != parameterCount )
				{
					return null;
				}
				return lambda;
			}


			/// <summary>
			/// Builds "from variable in source" and a body holding the operation. Callers add any
			/// further clauses to query.Body.Clauses.
			/// </summary>
			private static IQueryExpression CreateQuery( IVariableDeclaration variable, IExpression source, IQueryOperation operation, int ilOffset )
			{
				IQueryExpression query = new QueryExpression();
				IFromClause from = new FromClause();
				from.Variable = variable;
				from.Expression = source;
				query.From = from;
				query.Body = new QueryBody();
				query.Body.Operation = operation;
				query.IlOffset = ilOffset;
				return query;
			}


			private static ISelectOperation CreateSelect( IExpression expression )
			{
				ISelectOperation select = new SelectOperation();
				select.Expression = expression;
				return select;
			}


			/// <summary>
			/// source.Select(x => e) is "from x in source select e".
			/// </summary>
			private IQueryExpression MatchFirstQueryPattern( IMethodInvokeExpression value )
			{
				ILambdaExpression selector = GetQueryLambda( value, "Select", 2, 1, 1 );
				if ( selector == null )
				{
					return null;
				}
				// Both the source and the lambda body are transformed first, so nested operator
				// calls inside them become queries too.
				return CreateQuery( selector.Parameters[0], this.TransformExpression( value.Arguments[0] ), CreateSelect( this.TransformExpression( selector.Body ) ), value.IlOffset );
			}


			/// <summary>
			/// source.Where(x => c) is "from x in source where c select x".
			/// </summary>
			private IQueryExpression MatchSecondQueryPattern( IMethodInvokeExpression value )
			{
				ILambdaExpression predicate = GetQueryLambda( value, "Where", 2, 1, 1 );
				if ( predicate == null )
				{
					return null;
				}
				// The range variable itself is selected, giving the "select x" ending.
				IQueryExpression query = CreateQuery( predicate.Parameters[0], this.TransformExpression( value.Arguments[0] ), CreateSelect( PatternMatcher.CreateVariableReferenceExpression( predicate.Parameters[0] ) ), value.IlOffset );
				IWhereClause where = new WhereClause();
				where.Expression = this.TransformExpression( predicate.Body );
				query.Body.Clauses.Add( where );
				return query;
			}


			/// <summary>
			/// source.OrderBy(x => k), or OrderByDescending, is "from x in source orderby k select x".
			/// </summary>
			private IQueryExpression MatchThirdQueryPattern( IMethodInvokeExpression value )
			{
				ILambdaExpression key = GetQueryLambda( value, "OrderBy", 2, 1, 1 );
				// Both lookups run, but only one can succeed because the name must match exactly;
				// which one succeeded sets the direction.
				ILambdaExpression descendingKey = GetQueryLambda( value, "OrderByDescending", 2, 1, 1 );
				if ( key == null && descendingKey == null )
				{
					return null;
				}
				IOrderClause order = new OrderClause();
				order.Direction = ( key != null ) ? OrderDirection.Ascending : OrderDirection.Descending;
				key = ( key != null ) ? key : descendingKey;
				order.Expression = this.TransformExpression( key.Body );
				IQueryExpression query = CreateQuery( key.Parameters[0], this.TransformExpression( value.Arguments[0] ), CreateSelect( PatternMatcher.CreateVariableReferenceExpression( key.Parameters[0] ) ), value.IlOffset );
				query.Body.Clauses.Add( order );
				return query;
			}


			/// <summary>
			/// source.GroupBy(x => k) is "from x in source group x by k", and with an element
			/// selector x => e, "group e by k".
			/// </summary>
			private IQueryExpression MatchFourthQueryPattern( IMethodInvokeExpression value )
			{
				// The two-argument GroupBy has no element selector. The three-argument form needs
				// a key lambda at index 1 and an element lambda at index 2, or the call is left
				// alone.
				ILambdaExpression key = GetQueryLambda( value, "GroupBy", 2, 1, 1 );
				ILambdaExpression element = null;
				if ( key == null )
				{
					key = GetQueryLambda( value, "GroupBy", 3, 1, 1 );
					element = ( key != null ) ? GetQueryLambda( value, "GroupBy", 3, 2, 1 ) : null;
					if ( element == null )
					{
						return null;
					}
				}
				IGroupOperation group = new GroupOperation();
				group.Key = this.TransformExpression( key.Body );
				// The element body is passed through an ExpressionPair of the element parameter's
				// reference and the key parameter's reference, to write it in terms of the from
				// clause's single variable. GroupBy(a => a.K, b => b.N) gives "group a.N by a.K".
				group.Item = ( element != null ) ? new ExpressionPair( PatternMatcher.CreateVariableReferenceExpression( element.Parameters[0] ), PatternMatcher.CreateVariableReferenceExpression( key.Parameters[0] ) ).TransformExpression( this.TransformExpression( element.Body ) ) : PatternMatcher.CreateVariableReferenceExpression( key.Parameters[0] );
				return CreateQuery( key.Parameters[0], this.TransformExpression( value.Arguments[0] ), group, value.IlOffset );
			}


			/// <summary>
			/// source.SelectMany(x => c, (x, y) => r) is "from x in source from y in c select r".
			/// </summary>
			private IQueryExpression MatchFifthQueryPattern( IMethodInvokeExpression value )
			{
				ILambdaExpression collection = GetQueryLambda( value, "SelectMany", 3, 1, 1 );
				ILambdaExpression result = ( collection != null ) ? GetQueryLambda( value, "SelectMany", 3, 2, 2 ) : null;
				if ( result == null )
				{
					return null;
				}
				// The result body is passed through an ExpressionPair of its first parameter and
				// the collection lambda's parameter. SelectMany(c => c.Orders, (d, o) => o.Total)
				// gives "from c in source from o in c.Orders select o.Total".
				IExpression body = new ExpressionPair( PatternMatcher.CreateVariableReferenceExpression( result.Parameters[0] ), PatternMatcher.CreateVariableReferenceExpression( collection.Parameters[0] ) ).TransformExpression( this.TransformExpression( result.Body ) );
				IQueryExpression query = CreateQuery( collection.Parameters[0], this.TransformExpression( value.Arguments[0] ), CreateSelect( body ), value.IlOffset );
				IFromClause from = new FromClause();
				// The second from takes the result lambda's second parameter as its variable and
				// the collection lambda's transformed body as its source.
				from.Variable = result.Parameters[1];
				from.Expression = this.TransformExpression( collection.Body );
				query.Body.Clauses.Add( from );
				return query;
			}
		}
	}
}
