/*
 * Several nested transformer passes of ControlFlowSimplifier rewrite method bodies in the
 * Reflector code model by pruning declarations, renaming variables and reducing labels and gotos.
 * DeclaredTypeHolder and NullStatementRemover drop statements from blocks, while
 * CapturedScopeRewriter renames variables that lack debug-symbol names by checking each candidate
 * against a stack of name filters that grows and shrinks with method and block scope. LabelInliner
 * and GotoSimplifier move, merge, inline or drop labels and gotos, and GotoTargetFinder hands each
 * body of a compound statement that precedes a label or goto to RemoveTrailingGoto. The label
 * passes share JumpTargetAnalyzer reference counts built once per method before its blocks are
 * transformed, and rebuilt whenever a step retargets or replaces gotos.
 */
using System;
using System.Collections;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using CodeModelCopying;
using Resources2;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class DeclaredTypeHolder : CodeModelTransformer
		{
			/// <summary>
			/// Prunes this block before the base call descends into nested blocks, so statements
			/// removed here are never visited. A declaration with no initializer is dropped when
			/// its variable's use count is zero. A declaration initialized from a cast of this,
			/// where the cast's target is an instance of OwnerType, is also dropped. So is one
			/// initialized from a constant, a matched field or this, when its variable has no uses.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				// The walk runs from last to first so that RemoveAt(i) only shifts statements that
				// have already been examined.
				for (int i = value.Statements.Count - 1; i >= 0; i--)
				{
				    IExpressionStatement statement = value.Statements[i] as IExpressionStatement;
				    if (statement != null)
				    {
				        IVariableDeclarationExpression vde = statement.Expression as IVariableDeclarationExpression;
				        if (vde != null)
				        {
				            if (UsageTracker.GetUseCount(vde.Variable) == 0)
				            {
				                value.Statements.RemoveAt(i);
				            }
				        }
				        else
				        {
				            IAssignExpression assign = statement.Expression as IAssignExpression;
				            if (assign != null)
				            {
				                vde = assign.Target as IVariableDeclarationExpression;
				                if (vde != null)
				                {
				                    ICastExpression cast = assign.Expression as ICastExpression;
				                    if (cast != null && cast.Expression is IThisReferenceExpression)
				                    {
				                        ITypeReference type = cast.TargetType as ITypeReference;
				                        // A non-null GenericType means the target is an instance
				                        // of a generic type, and only instances of OwnerType
				                        // qualify.
				                        if (type != null && type.GenericType != null && type.GenericType.Equals(OwnerType))
				                        {
				                            value.Statements.RemoveAt(i);
				                        }
				                    }

				                    if (IsRemovableFieldReference(assign.Expression) || assign.Expression is IThisReferenceExpression)
				                    {
				                        if (UsageTracker.GetUseCount(vde.Variable) == 0)
				                        {
				                            value.Statements.RemoveAt(i);
				                        }
				                    }
				                }
				            }
				        }
				    }
				}
				return base.TransformBlockStatement(value);
			}

			/// <summary>
			/// Returns true for any constant expression, and for a field reference whose field name
			/// and declaring type match the fixed entries fetched from StringTable. The second name
			/// is accepted on either of two declaring types. Every other expression yields false.
			/// </summary>
			private bool IsRemovableFieldReference(IExpression exp)
			{
				IFieldReferenceExpression fre;
				IFieldReference fieldRef;

				if (PatternMatcher.IsConstantExpression(exp))
				{
					return true;
				}

				fre = exp as IFieldReferenceExpression;
				if (fre != null)
				{
					fieldRef = fre.Field;
					if (fieldRef.Name == StringTable.GetString(69427) && PatternMatcher.MatchTypeName(fieldRef.DeclaringType, StringTable.GetString(16598), StringTable.GetString(23416)))
					{
						return true;
					}
					if (fieldRef.Name == StringTable.GetString(69418))
					{
						if (PatternMatcher.MatchTypeName(fieldRef.DeclaringType, StringTable.GetString(16598), StringTable.GetString(23434)) ||
							PatternMatcher.MatchTypeName(fieldRef.DeclaringType, StringTable.GetString(16598), StringTable.GetString(23443)))
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Use counts read for each declared variable; a count of zero is what lets the
			/// declaration be removed.
			/// </summary>
			private UsageCounter UsageTracker = new UsageCounter();
		}

		private sealed partial class CapturedScopeRewriter : RewriterBase
		{
			/// <summary>
			/// The anonymous method's parameter names stay forbidden only while its body is
			/// transformed, and the pop restores the stack for the enclosing code.
			/// </summary>
			public override IExpression TransformAnonymousMethodExpression(IAnonymousMethodExpression value)
			{
				IExpression result;

				this.ScopeStack.PushFilter(CreateFilter(value.CapturedMethodDeclaration));
				result = base.TransformAnonymousMethodExpression(value);
				this.ScopeStack.PopFilter();
				return result;
			}

			/// <summary>
			/// Works in two phases. First, every variable declared anywhere in the block, nested
			/// blocks included, is pushed as a forbidden name while RenameVariables runs, so a
			/// rename cannot collide with another variable of the block. Second, the variables are
			/// collected again, with their new names, and kept on the stack while the base call
			/// transforms the nested blocks. For example, V_0 passed to a parameter named count
			/// becomes count if no variable or parameter in scope is already called count.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				FirstScopeCollector scv;
				SecondScopeCollector vcv;
				IStatement result;

				scv = new FirstScopeCollector();
				scv.VisitBlockStatement(value);
				this.ScopeStack.PushFilter(scv.CreateFilter());
				RenameVariables(value);
				this.ScopeStack.PopFilter();

				vcv = new SecondScopeCollector();
				vcv.VisitBlockStatement(value);
				this.ScopeStack.PushFilter(vcv.CreateFilter());

				result = base.TransformBlockStatement(value);
				this.ScopeStack.PopFilter();
				return result;
			}

			/// <summary>
			/// Pushed by the constructor as the bottom filter, so none of these names is ever
			/// chosen as a new variable name while pushes and pops stay paired.
			/// </summary>
			private static string[] EncodedNames = new string[]{
				StringTable.GetString(28404), StringTable.GetString(28431), StringTable.GetString(30595), StringTable.GetString(30223),
				StringTable.GetString(30412), StringTable.GetString(30250), StringTable.GetString(29392), StringTable.GetString(28946),
				StringTable.GetString(28489), StringTable.GetString(30403), StringTable.GetString(30218), StringTable.GetString(3751),
				StringTable.GetString(21607), StringTable.GetString(30439), StringTable.GetString(29314), StringTable.GetString(30376),
				StringTable.GetString(53055), StringTable.GetString(30358), StringTable.GetString(30000), StringTable.GetString(30556),
				StringTable.GetString(28242), StringTable.GetString(30385), StringTable.GetString(29182), StringTable.GetString(29319)};

			/// <summary>
			/// Stack of filters; a candidate name is valid only when every filter on the stack
			/// allows it.
			/// </summary>
			private NameValidator ScopeStack = new NameValidator();
			/// <summary>
			/// Name suggestions for the method being transformed; while it is null, RenameVariables
			/// renames nothing.
			/// </summary>
			private CapturedVariableNames CurrentLabel = null;
			/// <summary>
			/// Variables renamed by the current RenameVariables call; its count is the number of
			/// one-name filters to pop at the end.
			/// </summary>
			private ArrayList PendingItems = new ArrayList();

			public CapturedScopeRewriter()
			{
				this.ScopeStack.PushFilter(new NameValidator.NameFilter(EncodedNames));
			}

			/// <summary>
			/// The previous suggestions are saved and restored so that a nested method declaration
			/// cannot leave its own suggestions in force for the outer method. Suggestions are
			/// gathered from the whole method before any block is transformed, and the parameter
			/// names are forbidden for its duration.
			/// </summary>
			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
			{
				CapturedVariableNames names = this.CurrentLabel;
				this.CurrentLabel = new CapturedVariableNames();
				this.CurrentLabel.VisitMethodDeclaration(value);
				this.ScopeStack.PushFilter(CreateFilter(value));
				value = base.TransformMethodDeclaration(value);
				this.ScopeStack.PopFilter();
				this.CurrentLabel = names;
				return value;
			}

			/// <summary>
			/// The names of the method's parameters, which its variables may not take.
			/// </summary>
			private static NameValidator.NameFilter CreateFilter(IMethodDeclaration method)
			{
				// A null method yields an empty filter, which allows every name.
				ArrayList names = new ArrayList();
				if (method != null)
				{
					foreach (IParameterDeclaration parameter in method.Parameters)
					{
						names.Add(parameter.Name);
					}
				}
				return new NameValidator.NameFilter((string[])names.ToArray(typeof(string)));
			}

			/// <summary>
			/// A variable declared in the block whose name did not come from the debug symbols takes
			/// the name its use suggests, such as the name of the parameter it is passed to, when
			/// that name is free in this scope.
			/// </summary>
			private void RenameVariables(IBlockStatement block)
			{
				// Each rename pushes a filter holding just the new name, so a later variable in
				// the same block cannot take it too. For example, if two variables are both passed
				// to a parameter named item, the first becomes item and the second keeps its name.
				foreach (IStatement statement in block.Statements)
				{
					IExpressionStatement expressionStatement = statement as IExpressionStatement;
					if (expressionStatement == null)
					{
						continue;
					}
					// The declaration may stand alone or be the target of an initializing
					// assignment.
					IVariableDeclarationExpression declaration = expressionStatement.Expression as IVariableDeclarationExpression;
					IAssignExpression assign = expressionStatement.Expression as IAssignExpression;
					if (declaration == null && assign != null)
					{
						declaration = assign.Target as IVariableDeclarationExpression;
					}
					// Variables whose Symbol flag is set keep their names.
					if (declaration == null || declaration.Variable.Symbol || this.CurrentLabel == null)
					{
						continue;
					}
					string name = this.CurrentLabel[declaration.Variable];
					if (name != null && name != declaration.Variable.Name && this.ScopeStack.IsValidIdentifier(name))
					{
						declaration.Variable.Name = name;
						this.ScopeStack.PushFilter(new NameValidator.NameFilter(new string[] { name }));
						this.PendingItems.Add(declaration.Variable);
					}
				}
				// Pops exactly as many filters as the loop pushed, leaving the stack as it was on
				// entry.
				for (int i = 0; i < this.PendingItems.Count; i++)
				{
					this.ScopeStack.PopFilter();
				}
				this.PendingItems.Clear();
			}

			internal sealed partial class CapturedVariableNames : CodeModelWalker
			{
				/// <summary>
				/// Returns the suggested name for the declaration, or null when none was recorded.
				/// </summary>
				public string this[IVariableDeclaration variableDeclaration]
				{
					get
					{
						if (variableValues.Contains(variableDeclaration))
						{
							return (string)variableValues[variableDeclaration];
						}
						return null;
					}
				}

				/// <summary>
				/// Suggestions are recorded before the walk descends into the arguments. A variable
				/// passed both to this call and to a call nested in its arguments therefore keeps
				/// this outer call's parameter name. Parameterless get_ methods are not checked.
				/// </summary>
				public override void VisitMethodInvokeExpression(IMethodInvokeExpression value)
				{
					IMethodReferenceExpression methodRef;
					IMethodReference obj;

					methodRef = value.Method as IMethodReferenceExpression;
					if (methodRef != null)
					{
						obj = methodRef.Method;
						if (!this.IsGetPropertyMethod(obj))
						{
							this.CheckIterator(obj, value.Arguments);
						}
					}

					base.VisitMethodInvokeExpression(value);
				}

				/// <summary>
				/// A variable used as the sole index of an array access is suggested a fixed name
				/// from StringTable, unless it already has a suggestion; multi-index accesses are
				/// ignored.
				/// </summary>
				public override void VisitArrayIndexerExpression(IArrayIndexerExpression value)
				{
					IVariableReferenceExpression vre;
					IVariableDeclaration key;

					if (value.Indices.Count == 1)
					{
						vre = value.Indices[0] as IVariableReferenceExpression;
						if (vre != null)
						{
							key = vre.Variable.Resolve();
							if (!variableValues.Contains(key))
							{
								variableValues[key] = StringTable.GetString(23626);
							}
						}
					}
					base.VisitArrayIndexerExpression(value);
				}

				/// <summary>
				/// Keyed by resolved declaration; an entry is written only when the key is absent,
				/// so the first suggestion found wins.
				/// </summary>
				private IDictionary variableValues = new Hashtable();

				private bool IsGetPropertyMethod(IMethodReference method)
				{
					return method.Name.StartsWith("get_") && method.Parameters.Count == 0;
				}

				/// <summary>
				/// A variable passed to the method is first named after the parameter it is passed
				/// to.
				/// </summary>
				private void CheckIterator(IMethodReference method, IExpressionCollection arguments)
				{
					// Pairs arguments with parameters by position, up to the shorter list. For
					// example, Foo(a, 5, b) with parameters (x, y, z) suggests x for a and z for
					// b, and skips the constant.
					for (int i = 0; i < arguments.Count && i < method.Parameters.Count; i++)
					{
						IVariableReferenceExpression reference = arguments[i] as IVariableReferenceExpression;
						if (reference != null)
						{
							IVariableDeclaration key = reference.Variable.Resolve();
							// Unresolved references, variables that already have a suggestion and
							// parameters with no name are skipped.
							if (key != null && !variableValues.Contains(key) && !string.IsNullOrEmpty(method.Parameters[i].Name))
							{
								variableValues[key] = method.Parameters[i].Name;
							}
						}
					}
				}
			}

			/// <summary>
			/// Collects the variables declared in the walked block, whose names the variables of the
			/// block may not take.
			/// </summary>
			internal sealed partial class FirstScopeCollector : CodeModelWalker
			{
				/// <summary>
				/// The walker descends into nested blocks, so this list holds declarations from the
				/// whole subtree, not just the top level.
				/// </summary>
				private ArrayList Collected = new ArrayList();

				public override void VisitVariableDeclarationExpression(IVariableDeclarationExpression value)
				{
					Collected.Add(value.Variable);
					base.VisitVariableDeclarationExpression(value);
				}

				public NameValidator.NameFilter CreateFilter()
				{
					// The filter holds the declarations themselves, so it checks their names as
					// they are at query time, after any renaming.
					return new NameValidator.NameFilter((IVariableDeclaration[])Collected.ToArray(typeof(IVariableDeclaration)));
				}
			}

			/// <summary>
			/// Collects the variables of the block after they are renamed, for the blocks nested in
			/// it.
			/// </summary>
			internal sealed partial class SecondScopeCollector : CodeModelWalker
			{
				/// <summary>
				/// Built after renaming, so the filter reflects the names the variables actually
				/// ended up with.
				/// </summary>
				private ArrayList Collected = new ArrayList();

				public override void VisitVariableDeclarationExpression(IVariableDeclarationExpression value)
				{
					Collected.Add(value.Variable);
					base.VisitVariableDeclarationExpression(value);
				}

				public NameValidator.NameFilter CreateFilter()
				{
					return new NameValidator.NameFilter((IVariableDeclaration[])Collected.ToArray(typeof(IVariableDeclaration)));
				}
			}

			internal sealed partial class NameValidator
			{
				/// <summary>
				/// Every character must lie between 'A' and 'z' and must not be '_'. For example,
				/// item2 fails because '2' sorts below 'A'. A name that passes the character test
				/// must then be allowed by every filter on the stack.
				/// </summary>
				public bool IsValidIdentifier(string value)
				{
					int i, j;
					NameFilter filter;

					for (i = 0; i < value.Length; i++) {
						if (value[i] < 'A' || value[i] > 'z' || value[i] == '_') {
							return false;
						}
					}
					for (j = 0; j < this.Filters.Count; j++) {
						filter = (NameFilter)this.Filters[j];
						if (!filter.IsNameAllowed(value)) {
							return false;
						}
					}
					return true;
				}

				private ArrayList Filters = new ArrayList();

				public void PushFilter(NameFilter filter)
				{
					Filters.Add(filter);
				}

				/// <summary>
				/// Filters are removed last-in first-out; popping an empty stack makes
				/// ArrayList.RemoveAt throw, so every pop must follow a matching push.
				/// </summary>
				public void PopFilter()
				{
					Filters.RemoveAt(Filters.Count - 1);
				}

				/// <summary>
				/// Forbids a name when it appears among the fixed names or equals the current name
				/// of any held declaration; both comparisons are case-sensitive.
				/// </summary>
				internal sealed class NameFilter
				{
					private ArrayList VariableDeclarations = new ArrayList();
					private ArrayList ExcludedNames = new ArrayList();

					public NameFilter(IVariableDeclaration[] variables)
					{
						VariableDeclarations.AddRange(variables);
					}

					public NameFilter(string[] names)
					{
						ExcludedNames.AddRange(names);
					}

					/// <summary>
					/// Merges another filter's fixed names and declarations into this one.
					/// </summary>
					public void Add(NameFilter filter)
					{
						VariableDeclarations.AddRange(filter.VariableDeclarations);
						ExcludedNames.AddRange(filter.ExcludedNames);
					}

					public bool IsNameAllowed(string value)
					{
						int i;
						IVariableDeclaration declaration;

						if (ExcludedNames.Contains(value))
						{
							return false;
						}
						for (i = 0; i < VariableDeclarations.Count; i++)
						{
							declaration = (IVariableDeclaration)VariableDeclarations[i];
							if (declaration.Name == value)
							{
								return false;
							}
						}
						return true;
					}
				}
			}
		}

		/// <summary>
		/// Removes null entries from each block, walking backward so removals do not skip entries,
		/// before the base call descends into nested blocks.
		/// </summary>
		private sealed class NullStatementRemover : CodeModelTransformer
		{
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				for (int i = value.Statements.Count - 1; i >= 0; i--)
				{
				    if (value.Statements[i] == null)
				    {
				        value.Statements.RemoveAt(i);
				    }
				}
				return base.TransformBlockStatement(value);
			}
		}

		private sealed partial class LabelInliner : RewriterBase
		{
			/// <summary>
			/// Reference counts for every label in the current method; they must be rebuilt after
			/// any change to goto targets, as the merge step below does.
			/// </summary>
			private JumpTargetAnalyzer labelUsage;

			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
			{
				labelUsage = new JumpTargetAnalyzer();
				labelUsage.VisitMethodDeclaration(value);
				return base.TransformMethodDeclaration(value);
			}

			/// <summary>
			/// Counts references to the label inside just this block. When this equals the
			/// method-wide count, every goto to the label lies inside the block; for example, a
			/// method count of 2 and a Then count of 2.
			/// </summary>
			private static int GetReferences(IBlockStatement block, ILabeledStatement label)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				analyzer.VisitStatement(block);
				return analyzer.GetReferences(label);
			}

			/// <summary>
			/// The block holds a label of the same name, so every goto inside it jumps to that one
			/// and the label around the block has no use.
			/// </summary>
			private static bool AllReferences(IBlockStatement block, ILabeledStatement label)
			{
				GotoStatement gotoStatement = new GotoStatement();
				gotoStatement.Name = label.Name;
				// A goto carrying the label's name serves only as the search key for
				// FindLabeledStatement.
				return PatternMatcher.FindLabeledStatement(gotoStatement, block) != null;
			}

			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				int i;
				ILabeledStatement ls;
				IConditionStatement cond;
				ILockStatement lck;
				ILabeledStatement longLs;
				ITryCatchFinallyStatement longTry;
				ILabeledStatement firstLabel;
				JumpTargetAnalyzer rv;
				IMethodDeclaration method;

				// Find labeled statements with no reference and remove them.
				for (i = value.Statements.Count - 1; i >= 0; i--)
				{
				    ls = value.Statements[i] as ILabeledStatement;
				    // An unreferenced label is replaced by the statement it holds, or removed
				    // outright when it holds none.
				    if (ls != null && labelUsage.GetReferences(ls) == 0)
				    {
				        if (ls.Statement != null)
				        {
				            value.Statements[i] = ls.Statement;
				        }
				        else
				        {
				            value.Statements.RemoveAt(i);
				        }
				    }
				}

				// Move a trailing label into the preceding statement when all its references are inside it.
				if (value.Statements.Count > 1)
				{
				    ls = value.Statements[value.Statements.Count - 1] as ILabeledStatement;
				    if (ls != null && ls.Statement == null)
				    {
				        cond = value.Statements[value.Statements.Count - 2] as IConditionStatement;
				        if (cond != null) {
				            // When the Then branch holds all references, the bare trailing label
				            // is moved to the end of that branch.
				            if (labelUsage.GetReferences(ls) == GetReferences(cond.Then, ls)) {
				                cond.Then.Statements.Add(ls);
				                value.Statements.RemoveAt(value.Statements.Count - 1);
				            }
				            if (labelUsage.GetReferences(ls) == GetReferences(cond.Else, ls)) {
				                cond.Else.Statements.Add(ls);
				                value.Statements.RemoveAt(value.Statements.Count - 1);
				            }
				        }
				    }
				    // For a trailing label that holds a statement after a lock, the bare label
				    // moves to the end of the lock body and its statement stays in the outer
				    // block.
				    if (ls != null && ls.Statement != null)
				    {
				        lck = value.Statements[value.Statements.Count - 2] as ILockStatement;
				        if (lck != null && labelUsage.GetReferences(ls) == GetReferences(lck.Body, ls)) {
				            lck.Body.Statements.Add(ls);
				            value.Statements[value.Statements.Count - 1] = ls.Statement;
				            ls.Statement = null;
				        }
				    }
				}

				// Drop the label in front of a try statement when all its references are inside the try block.
				for (i = 0; i < value.Statements.Count; i++)
				{
				    longLs = value.Statements[i] as ILabeledStatement;
				    if (longLs != null)
				    {
				        IStatement stm = longLs.Statement;
				        longTry = stm as ITryCatchFinallyStatement;
				        // The label in front of the try is replaced by the try itself only when
				        // the try block is non-empty, holds every reference and contains a label
				        // of the same name.
				        if (longTry != null && longTry.Try.Statements.Count > 0 && labelUsage.GetReferences(longLs) == GetReferences(longTry.Try, longLs) && AllReferences(longTry.Try, longLs)) {
				            value.Statements[i] = stm;
				        }
				    }
				}

				// Move a label at the start of a try block in front of the try statement
				// when nothing inside that try block refers to it.
				for (i = 0; i < value.Statements.Count; i++)
				{
				    longTry = value.Statements[i] as ITryCatchFinallyStatement;
				    if (longTry != null && longTry.Try.Statements.Count > 0)
				    {
				        firstLabel = longTry.Try.Statements[0] as ILabeledStatement;
				        if (firstLabel != null)
				        {
				            rv = new JumpTargetAnalyzer();
				            rv.VisitStatement(longTry.Try);
				            // A zero count means every goto to this label comes from outside the
				            // try block, so the label can wrap the whole try instead. For example,
				            // try { L: x; ... } becomes L: try { x; ... }.
				            if (rv.GetReferences(firstLabel) == 0)
				            {
				                longTry.Try.Statements[0] = firstLabel.Statement;
				                firstLabel.Statement = longTry;
				                value.Statements[i] = firstLabel;
				            }
				        }
				    }
				}

				// Merge successive labels.
				for (i = 0; i < value.Statements.Count - 1; i++)
				{
				    ILabeledStatement ls1 = value.Statements[i] as ILabeledStatement;
				    ILabeledStatement ls2 = value.Statements[i + 1] as ILabeledStatement;
				    // A bare label followed by another label is removed, and every goto to it is
				    // retargeted to the second label across the method. Counts are then rebuilt
				    // and i is stepped back so the same position is checked again. For example,
				    // L1: ; L2: ; L3: s collapses to L3: s.
				    if (ls1 != null && ls1.Statement == null && ls2 != null)
				    {
				        value.Statements.RemoveAt(i);
				        method = (IMethodDeclaration)(object)GetCurrentMethod();
				        LabelPair rrv = new LabelPair(ls1.Name, ls2.Name);
				        rrv.TransformMethodDeclaration(method);
				        labelUsage = new JumpTargetAnalyzer();
				        labelUsage.VisitMethodDeclaration(method);
				        i--;
				    }
				}
				return base.TransformBlockStatement(value);
			}

			/// <summary>
			/// Renames only the targets of gotos; the labels themselves are left untouched.
			/// </summary>
			internal sealed class LabelPair : CodeModelTransformer
			{
				private string FirstLabel;
				private string SecondLabel;

				public LabelPair(string firstLabel, string secondLabel)
				{
					FirstLabel = firstLabel;
					SecondLabel = secondLabel;
				}

				public override IStatement TransformGotoStatement(IGotoStatement value)
				{
					if (value.Name == FirstLabel)
					{
						value.Name = SecondLabel;
					}
					return base.TransformGotoStatement(value);
				}
			}
		}

		private sealed partial class GotoSimplifier : RewriterBase
		{
			/// <summary>
			/// Repeats until a full pass changes nothing. Each pass first runs the base transform,
			/// so nested blocks are simplified before this block's rules run. Labels are searched
			/// for in the whole method body, so a goto can be redirected to a label anywhere in the
			/// method.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				IMethodDeclaration methodDeclaration;
				IBlockStatement noGotoBlock;
				bool repeat;
				int i;
				IGotoStatement gotoStm;
				ILabeledStatement labeled, labeled1;
				IGotoStatement gotoStm1;
				ILabeledStatement labeled12;
				LabeledStatement labeled2, labeled2a;
				IStatement statement;
				ILabeledStatement labeled3;

				methodDeclaration = (IMethodDeclaration)(object)GetCurrentMethod();
				noGotoBlock = (IBlockStatement)methodDeclaration.Body;
				repeat = true;
				do {
					repeat = false;

					value = (IBlockStatement)(object)base.TransformBlockStatement(value);

					// Remove useless statements.
				    for (i = value.Statements.Count - 1; i >= 1; i--)
				    {
				        labeled = value.Statements[i] as ILabeledStatement;
				        if (labeled == null && IsUseless(value.Statements[i]) && IsUseless(PatternMatcher.GetStatementAt(value, i - 1)))
				        {
				            value.Statements.RemoveAt(i);
				            repeat = true;
				        }
				    }

				    // Redirect a goto whose target label holds another goto.
				    for (i = 0; i < value.Statements.Count; i++)
				    {
				        gotoStm = PatternMatcher.GetStatementAt(value, i) as IGotoStatement;
				        if (gotoStm != null)
				        {
				            labeled1 = PatternMatcher.FindLabeledStatement(gotoStm, noGotoBlock);
				            if (labeled1 != null)
				            {
				                gotoStm1 = labeled1.Statement as IGotoStatement;
				                // Chains collapse over repeated passes, for example goto A, A:
				                // goto B becomes goto B. The name comparison stops a label that
				                // jumps to itself from setting repeat on every pass.
				                if (gotoStm1 != null && gotoStm.Name != gotoStm1.Name)
				                {
				                    gotoStm.Name = gotoStm1.Name;
				                    repeat = true;
				                }
				            }
				        }
				    }

				    // Remove useless goto statement.
				    for (i = 0; i < value.Statements.Count - 1; i++)
				    {
				        labeled12 = value.Statements[i] as ILabeledStatement;
				        // A goto directly followed by its own target label is removed, since
				        // falling through reaches the same place. The check is skipped when the
				        // statement at i is a label that still has references.
				        if (labeled12 == null || LabelUsage.GetReferences(labeled12) == 0)
				        {
				            gotoStm1 = PatternMatcher.GetStatementAt(value, i) as IGotoStatement;
				            labeled = value.Statements[i + 1] as ILabeledStatement;
				            if (gotoStm1 != null && labeled != null && gotoStm1.Name == labeled.Name)
				            {
				                value.Statements.RemoveAt(i);
				                repeat = true;
				            }
				        }
				    }

				    // Inline consecutive labeled statements.
				    for (i = 0; i < value.Statements.Count - 1; i++)
				    {
				        if (IsUseless(value.Statements[i]) && IsUseless(value.Statements[i + 1]))
				        {
				            labeled = value.Statements[i + 1] as ILabeledStatement;
				            if (labeled != null)
				            {
				                if (LabelUsage.GetReferences(labeled) == 1) {
				                    string oldName = labeled.Name;
				                    // Every goto to the label across the method is replaced with
				                    // the result of ModelCopier.TransformStatement on the label's
				                    // statement. The label is then removed from this block, first
				                    // checking the next slot and otherwise the first label of that
				                    // name.
				                    new LabelWrapper(labeled).TransformMethodDeclaration(methodDeclaration);

				                    // Find the associated labeled for refactoring references inline.
				                    labeled2 = i + 1 < value.Statements.Count ? value.Statements[i + 1] as LabeledStatement : null;
				                    if (labeled2 != null && labeled2.Name == oldName) {
				                        value.Statements.RemoveAt(i + 1);
				                    } else {
				                        // Find the associated labeled in the whole block statement.
				                        for (int l = 0; l < value.Statements.Count; l++) {
				                            labeled2a = value.Statements[l] as LabeledStatement;
				                            if (labeled2a != null && labeled2a.Name == oldName) {
				                                value.Statements.RemoveAt(l);
				                                break;
				                            }
				                        }
				                    }

				                    repeat = true;
				                    // Counts are rebuilt because gotos were just replaced.
				                    LabelUsage = new JumpTargetAnalyzer();
				                    LabelUsage.VisitMethodDeclaration(methodDeclaration);
				                }
				            } else {
				                // Remove extra useless statement.
				                value.Statements.RemoveAt(i + 1);
				                repeat = true;
				            }
				        }
				    }

				    // Remove last useless statements.
				    if (value.Statements.Count > 1) {
				        statement = value.Statements[value.Statements.Count - 1];
				        labeled3 = statement as ILabeledStatement;
				        if (labeled3 == null && IsUseless(statement) &&
				            !IsTerminatingStatement(value.Statements[value.Statements.Count - 2]))
				        {
				            value.Statements.RemoveAt(value.Statements.Count - 1);
				            repeat = true;
				        }
				    }

				} while (repeat);

				return value;
			}

			/// <summary>
			/// Built per method before any block of it is transformed, and rebuilt after each label
			/// inlining.
			/// </summary>
			private JumpTargetAnalyzer LabelUsage = new JumpTargetAnalyzer();

			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
			{
				LabelUsage = new JumpTargetAnalyzer();
				LabelUsage.VisitMethodDeclaration(value);
				return base.TransformMethodDeclaration(value);
			}

			/// <summary>
			/// A statement that does nothing: none, or an empty block. A label is never useless, as
			/// gotos may land on it.
			/// </summary>
			private static bool IsUseless(IStatement statement)
			{
				if (statement == null)
				{
					return true;
				}
				IBlockStatement block = statement as IBlockStatement;
				return block != null && block.Statements.Count == 0;
			}

			/// <summary>
			/// The goto to the label is replaced by what the label holds.
			/// </summary>
			internal sealed class LabelWrapper : CodeModelTransformer
			{
				private ILabeledStatement Label;

				public LabelWrapper(ILabeledStatement label)
				{
					Label = label;
				}

				/// <summary>
				/// A goto to a label that holds no statement is left as it is.
				/// </summary>
				public override IStatement TransformGotoStatement(IGotoStatement value)
				{
					if (value.Name == Label.Name && Label.Statement != null)
					{
						return new ModelCopier().TransformStatement(Label.Statement);
					}
					return base.TransformGotoStatement(value);
				}
			}
		}

		/// <summary>
		/// Declares no overrides, so it transforms exactly as RewriterBase does.
		/// </summary>
		private sealed class PassThroughVisitor : RewriterBase
		{
		}

		private sealed partial class GotoTargetFinder : CodeModelTransformer
		{
			/// <summary>
			/// Walks backward down to index 1, because the check needs the statement before. For a
			/// label at i, or a goto at i, the target name is taken. If the previous statement is a
			/// try, if, using, fixed or lock statement, each of its bodies is passed with that name
			/// to RemoveTrailingGoto. For example, [if (c) { ...; goto L; }, L: s] passes the Then
			/// and Else blocks with L.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				int i;
				string name;
				ILabeledStatement ls;
				IGotoStatement gt;
				ITryCatchFinallyStatement tryStm;
				IConditionStatement ifStm;
				IUsingStatement usingStm;
				IFixedStatement fixedStm;
				ILockStatement lockStm;

				for (i = value.Statements.Count - 1; i >= 1; i--)
				{
					name = null;
					ls = value.Statements[i] as ILabeledStatement;
					if (ls != null)
					{
						name = ls.Name;
					}
					if (name == null)
					{
						gt = value.Statements[i] as IGotoStatement;
						if (gt != null)
						{
							name = gt.Name;
						}
					}
					if (name != null)
					{
						tryStm = PatternMatcher.GetStatementAt(value, i - 1) as ITryCatchFinallyStatement;
						if (tryStm != null)
						{
							// The try, finally and fault blocks and every catch body are all
							// handed over.
							this.RemoveTrailingGoto(tryStm.Try, name);
							this.RemoveTrailingGoto(tryStm.Finally, name);
							this.RemoveTrailingGoto(tryStm.Fault, name);
							foreach (ICatchClause catchClause in tryStm.CatchClauses)
							{
								this.RemoveTrailingGoto(catchClause.Body, name);
							}
						}
						ifStm = PatternMatcher.GetStatementAt(value, i - 1) as IConditionStatement;
						if (ifStm != null)
						{
							this.RemoveTrailingGoto(ifStm.Then, name);
							this.RemoveTrailingGoto(ifStm.Else, name);
						}
						usingStm = PatternMatcher.GetStatementAt(value, i - 1) as IUsingStatement;
						if (usingStm != null) {
							this.RemoveTrailingGoto(usingStm.Body, name);
						}
						fixedStm = PatternMatcher.GetStatementAt(value, i - 1) as IFixedStatement;
						if (fixedStm != null) {
							this.RemoveTrailingGoto(fixedStm.Body, name);
						}
						lockStm = PatternMatcher.GetStatementAt(value, i - 1) as ILockStatement;
						if (lockStm != null) {
							this.RemoveTrailingGoto(lockStm.Body, name);
						}
					}
				}
				return base.TransformBlockStatement(value);
			}
		}
	}
}
