using System;
using System.Collections;
using CodeModelCopying;
using CodeTransforms;
using Reflector.CodeModel;
using Reflector.CodeModel.Assembly;
using Reflector.CodeModel.Memory;

/// <summary>
/// Turns the IL of a method body into statements of the code model. Each opcode is run on a stack
/// of expressions; a store, a call without a result, a return or a throw ends a statement. Branch
/// targets get labels named after their offsets, branches become gotos (conditional ones "if (c)
/// goto"), and each protected region becomes a try statement whose catch clauses get a new variable
/// for the exception. Values left on the stack across a branch are kept in new local variables. The
/// passes of ControlFlowSimplifier then turn the gotos into structured statements.
/// </summary>
internal sealed class BlockOptimizer
{
	private FeatureFlags flags;

	private IMethodDeclaration method;

	private ITypeDeclaration declaringType;

	private IInstruction[] instructions;

	private IVariableDeclaration[] locals;

	/// <summary>
	/// Locals and then temporaries, in the order they are declared at the start of the body.
	/// </summary>
	private ArrayList variables;

	/// <summary>
	/// Every name handed out so far, parameters included, so that generated names do not clash.
	/// </summary>
	private ArrayList names;

	/// <summary>
	/// Variables made here. Only these may be reused as an entry variable by SpillTo.
	/// </summary>
	private ArrayList temporaries;

	private Hashtable labels;

	/// <summary>
	/// Maps an offset to the variables holding the stack on entry there, one per slot, bottom
	/// first.
	/// </summary>
	private Hashtable entryStacks;

	private ArrayList regions;

	/// <summary>
	/// Regions already translated. The try body starts at the same offset as its region, so without
	/// this set the region would be entered again and again.
	/// </summary>
	private ArrayList enteredRegions;

	private ArrayList stack;

	/// <summary>
	/// The label placed last. The next statement added to pendingBlock becomes its statement.
	/// </summary>
	private ILabeledStatement pendingLabel;

	private IBlockStatement pendingBlock;

	/// <summary>
	/// The offset of the first instruction of the statement being built.
	/// </summary>
	private int statementOffset;

	/// <summary>
	/// Set by endfilter and read back as the condition of the catch clause.
	/// </summary>
	private IExpression filterCondition;

	private int catchVariables;

	public BlockOptimizer(FeatureFlags flags)
	{
		this.flags = flags;
	}

	/// <summary>
	/// Replaces the body of the method, a copy whose body still stands for the IL, with the
	/// translated statements. A method without an IL body is left as it is.
	/// </summary>
	public void TranslateMethodDeclaration(IMethodDeclaration method, IMethodBody body)
	{
		if (body == null)
		{
			return;
		}

		this.method = method;
		this.declaringType = null;
		ITypeReference declaringTypeReference = method.DeclaringType as ITypeReference;
		if (declaringTypeReference != null)
		{
			this.declaringType = declaringTypeReference as ITypeDeclaration;
			if (this.declaringType == null)
			{
				this.declaringType = declaringTypeReference.Resolve();
			}
		}

		this.instructions = new IInstruction[body.Instructions.Count];
		body.Instructions.CopyTo(this.instructions, 0);
		this.variables = new ArrayList();
		this.names = new ArrayList();
		this.temporaries = new ArrayList();
		this.labels = new Hashtable();
		this.entryStacks = new Hashtable();
		this.regions = new ArrayList();
		this.enteredRegions = new ArrayList();
		this.stack = new ArrayList();
		this.pendingLabel = null;
		this.pendingBlock = null;
		// All state is reset, so one instance can translate method after method.
		this.catchVariables = 0;

		// Parameter names are taken first, so no local or temporary gets one of them.
		foreach (IParameterDeclaration parameter in method.Parameters)
		{
			if (parameter.Name != null && parameter.Name.Length > 0)
			{
				this.names.Add(parameter.Name);
			}
		}

		// The locals are copied so that the passes can change them without touching the loaded
		// model; a local without a name from the symbols gets one made from its type.
		this.locals = new IVariableDeclaration[body.LocalVariables.Count];
		for (int i = 0; i < this.locals.Length; i++)
		{
			IVariableDeclaration local = body.LocalVariables[i];
			VariableDeclaration variable = new VariableDeclaration();
			// The identifier is the slot number, and GetLocal maps ldloc and stloc operands back
			// through it.
			variable.Identifier = i;
			variable.VariableType = local.VariableType;
			variable.Pinned = local.Pinned;
			variable.Symbol = local.Symbol;
			string name = local.Name;
			// A duplicate name is replaced as well as a missing one.
			if (name == null || name.Length == 0 || this.names.Contains(name))
			{
				name = UniqueNameGenerator.GenerateUniqueName(local.VariableType, (string[])this.names.ToArray(typeof(string)));
			}
			variable.Name = name;
			this.names.Add(name);
			this.locals[i] = variable;
			this.variables.Add(variable);
		}

		// Labels must be known before translation, because Translate reloads the entry stack at
		// every labeled offset.
		this.FindLabels();
		this.FindRegions(body.ExceptionHandlers);

		BlockStatement block = new BlockStatement();
		block.IlOffset = 0;
		// A body with no instructions yields only the declarations.
		if (this.instructions.Length > 0)
		{
			this.Translate(0, int.MaxValue, block);
		}
		this.CloseLabel();

		// Every local and every temporary is declared at the start of the body; the passes move
		// each declaration to the first assignment of its variable.
		for (int i = this.variables.Count - 1; i >= 0; i--)
		{
			VariableDeclarationExpression declaration = new VariableDeclarationExpression();
			declaration.Variable = (IVariableDeclaration)this.variables[i];
			ExpressionStatement statement = new ExpressionStatement();
			statement.Expression = declaration;
			block.Statements.Insert(0, statement);
		}

		// method.Body still holds the body passed in, not this block, when Optimize reads it to
		// count references.
		Optimize(block, method);
		method.Body = block;
	}

	/// <summary>
	/// Flattens blocks nested directly in the block and drops the null statements that the passes
	/// leave behind.
	/// </summary>
	public static void Optimize(IBlockStatement block)
	{
		// Walking backwards lets removals and insertions at i leave the unvisited indices as they
		// are. Statements spliced in land at i and above, which the loop has passed, so a block
		// nested two deep keeps its inner block.
		for (int i = block.Statements.Count - 1; i >= 0; i--)
		{
			IStatement statement = block.Statements[i];
			if (statement == null)
			{
				block.Statements.RemoveAt(i);
				continue;
			}
			IBlockStatement nested = statement as IBlockStatement;
			if (nested != null)
			{
				block.Statements.RemoveAt(i);
				// Inserting each statement at i, from the last one back, restores their order: {a,
				// b} becomes a, b.
				for (int j = nested.Statements.Count - 1; j >= 0; j--)
				{
					block.Statements.Insert(i, nested.Statements[j]);
				}
			}
		}
	}

	/// <summary>
	/// Also folds an assignment to a local without a symbol name into the next statement, when the
	/// method reads that local only there and nothing with a side effect is evaluated before the
	/// read. "t = a.M(); return t;" becomes "return a.M();".
	/// </summary>
	public static void Optimize(IBlockStatement block, IMethodDeclaration method)
	{
		Optimize(block);
		IBlockStatement body = method.Body as IBlockStatement;
		// The bound is Count - 1 because the last statement has no next statement to fold into.
		for (int i = 0; i < block.Statements.Count - 1; i++)
		{
			IExpressionStatement statement = block.Statements[i] as IExpressionStatement;
			if (statement == null)
			{
				continue;
			}
			IAssignExpression assign = statement.Expression as IAssignExpression;
			if (assign == null)
			{
				continue;
			}
			IVariableReferenceExpression target = assign.Target as IVariableReferenceExpression;
			if (target == null)
			{
				continue;
			}
			IVariableDeclaration variable = target.Variable.Resolve();
			// Locals with a name from the symbols are kept as the source wrote them. Pinned locals
			// keep what they hold fixed, so they are kept too.
			if (variable == null || variable.Symbol || variable.Pinned)
			{
				continue;
			}
			IStatement next = block.Statements[i + 1];
			// A labeled statement can be reached by a goto that skips the assignment, so nothing
			// is moved into it.
			if (next is ILabeledStatement)
			{
				continue;
			}
			IExpression[] holder = GetStatementExpressions(next);
			if (holder == null)
			{
				continue;
			}
			// Two references across the method mean exactly this store and one read. The read must
			// be in the next statement, or it lies elsewhere and the store is still needed. When
			// the method already has a block body, the whole body is counted, so reads outside
			// this block count too.
			int uses = CountReferences(body != null ? (object)body : block, variable);
			// For example, "t = a.M(); return t;" has two references to t, one of them in the
			// return, so it folds.
			if (uses != 2 || CountReferences(next, variable) != 1)
			{
				continue;
			}
			bool replaced = false;
			// The state carries across the loop: 1 ends it with the read replaced, and 2 means a
			// side effect comes first, so the store stays.
			for (int j = 0; j < holder.Length && !replaced; j++)
			{
				int state = 0;
				IExpression result = Substitute(holder[j], variable, assign.Expression, ref state);
				if (state == 1)
				{
					SetStatementExpression(next, j, result);
					replaced = true;
				}
				else if (state == 2)
				{
					break;
				}
			}
			if (replaced)
			{
				// Stepping i back makes the statement just changed the next candidate. "t = a.M();
				// u = t; return u;" first becomes "u = a.M(); return u;" and then "return a.M();".
				block.Statements.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// This is the expression a statement evaluates first. For an if or a switch it is only the
	/// condition or value, never the bodies. A return or throw with no value gives null, as does
	/// any other kind of statement.
	/// </summary>
	private static IExpression[] GetStatementExpressions(IStatement statement)
	{
		IExpressionStatement expressionStatement = statement as IExpressionStatement;
		if (expressionStatement != null)
		{
			return new IExpression[] { expressionStatement.Expression };
		}
		IMethodReturnStatement returnStatement = statement as IMethodReturnStatement;
		if (returnStatement != null && returnStatement.Expression != null)
		{
			return new IExpression[] { returnStatement.Expression };
		}
		IConditionStatement conditionStatement = statement as IConditionStatement;
		if (conditionStatement != null)
		{
			return new IExpression[] { conditionStatement.Condition };
		}
		IThrowExceptionStatement throwStatement = statement as IThrowExceptionStatement;
		if (throwStatement != null && throwStatement.Expression != null)
		{
			return new IExpression[] { throwStatement.Expression };
		}
		ISwitchStatement switchStatement = statement as ISwitchStatement;
		if (switchStatement != null)
		{
			return new IExpression[] { switchStatement.Expression };
		}
		return null;
	}

	/// <summary>
	/// The index is not read, because each statement kind has a single slot, matching
	/// GetStatementExpressions.
	/// </summary>
	private static void SetStatementExpression(IStatement statement, int index, IExpression value)
	{
		if (statement is IExpressionStatement)
		{
			((IExpressionStatement)statement).Expression = value;
		}
		else if (statement is IMethodReturnStatement)
		{
			((IMethodReturnStatement)statement).Expression = value;
		}
		else if (statement is IConditionStatement)
		{
			((IConditionStatement)statement).Condition = value;
		}
		else if (statement is IThrowExceptionStatement)
		{
			((IThrowExceptionStatement)statement).Expression = value;
		}
		else if (statement is ISwitchStatement)
		{
			((ISwitchStatement)statement).Expression = value;
		}
	}

	/// <summary>
	/// Walks the expression in the order it is evaluated and puts the value in place of the first
	/// read of the variable. State becomes 1 when the read was replaced, and 2 when something that
	/// can have a side effect comes first, so the value cannot be moved past it.
	/// </summary>
	private static IExpression Substitute(IExpression expression, IVariableDeclaration variable, IExpression value, ref int state)
	{
		// Once a decision is made, the rest of the tree is returned unchanged, so only the first
		// read in evaluation order can be replaced.
		if (expression == null || state != 0)
		{
			return expression;
		}
		IVariableReferenceExpression variableReference = expression as IVariableReferenceExpression;
		if (variableReference != null)
		{
			if (variableReference.Variable.Resolve() == variable)
			{
				state = 1;
				return value;
			}
			return expression;
		}
		IMethodInvokeExpression invoke = expression as IMethodInvokeExpression;
		if (invoke != null)
		{
			IMethodReferenceExpression methodReference = invoke.Method as IMethodReferenceExpression;
			if (methodReference != null)
			{
				// The target and arguments are evaluated before the call runs, so the read may be
				// among them. The call itself then blocks any read after it.
				methodReference.Target = Substitute(methodReference.Target, variable, value, ref state);
			}
			SubstituteAll(invoke.Arguments, variable, value, ref state);
			MarkSideEffect(ref state);
			return expression;
		}
		IObjectCreateExpression objectCreate = expression as IObjectCreateExpression;
		if (objectCreate != null)
		{
			SubstituteAll(objectCreate.Arguments, variable, value, ref state);
			MarkSideEffect(ref state);
			return expression;
		}
		IDelegateInvokeExpression delegateInvoke = expression as IDelegateInvokeExpression;
		if (delegateInvoke != null)
		{
			delegateInvoke.Target = Substitute(delegateInvoke.Target, variable, value, ref state);
			SubstituteAll(delegateInvoke.Arguments, variable, value, ref state);
			MarkSideEffect(ref state);
			return expression;
		}
		IDelegateCreateExpression delegateCreate = expression as IDelegateCreateExpression;
		if (delegateCreate != null)
		{
			// Creating a delegate runs no user code, so no side effect is marked.
			delegateCreate.Target = Substitute(delegateCreate.Target, variable, value, ref state);
			return expression;
		}
		IAssignExpression assign = expression as IAssignExpression;
		if (assign != null)
		{
			// An assigned variable is written, not read, so its reference is left alone.
			if (!(assign.Target is IVariableReferenceExpression))
			{
				assign.Target = Substitute(assign.Target, variable, value, ref state);
			}
			assign.Expression = Substitute(assign.Expression, variable, value, ref state);
			MarkSideEffect(ref state);
			return expression;
		}
		IBinaryExpression binary = expression as IBinaryExpression;
		if (binary != null)
		{
			binary.Left = Substitute(binary.Left, variable, value, ref state);
			// The right operand of && and || may not run, so the value is not moved into it.
			if (binary.Operator == BinaryOperator.BooleanAnd || binary.Operator == BinaryOperator.BooleanOr)
			{
				MarkSideEffect(ref state);
			}
			binary.Right = Substitute(binary.Right, variable, value, ref state);
			return expression;
		}
		IUnaryExpression unary = expression as IUnaryExpression;
		if (unary != null)
		{
			unary.Expression = Substitute(unary.Expression, variable, value, ref state);
			return expression;
		}
		ICastExpression cast = expression as ICastExpression;
		if (cast != null)
		{
			cast.Expression = Substitute(cast.Expression, variable, value, ref state);
			return expression;
		}
		ITryCastExpression tryCast = expression as ITryCastExpression;
		if (tryCast != null)
		{
			tryCast.Expression = Substitute(tryCast.Expression, variable, value, ref state);
			return expression;
		}
		ICanCastExpression canCast = expression as ICanCastExpression;
		if (canCast != null)
		{
			canCast.Expression = Substitute(canCast.Expression, variable, value, ref state);
			return expression;
		}
		IFieldReferenceExpression fieldReference = expression as IFieldReferenceExpression;
		if (fieldReference != null)
		{
			fieldReference.Target = Substitute(fieldReference.Target, variable, value, ref state);
			return expression;
		}
		IPropertyReferenceExpression propertyReference = expression as IPropertyReferenceExpression;
		if (propertyReference != null)
		{
			propertyReference.Target = Substitute(propertyReference.Target, variable, value, ref state);
			return expression;
		}
		IArrayIndexerExpression arrayIndexer = expression as IArrayIndexerExpression;
		if (arrayIndexer != null)
		{
			arrayIndexer.Target = Substitute(arrayIndexer.Target, variable, value, ref state);
			SubstituteAll(arrayIndexer.Indices, variable, value, ref state);
			return expression;
		}
		IArrayCreateExpression arrayCreate = expression as IArrayCreateExpression;
		if (arrayCreate != null)
		{
			SubstituteAll(arrayCreate.Dimensions, variable, value, ref state);
			return expression;
		}
		IAddressOfExpression addressOf = expression as IAddressOfExpression;
		if (addressOf != null)
		{
			// The address of a local names its storage, not its value, so it is not replaced.
			if (!(addressOf.Expression is IVariableReferenceExpression))
			{
				addressOf.Expression = Substitute(addressOf.Expression, variable, value, ref state);
			}
			return expression;
		}
		IAddressDereferenceExpression dereference = expression as IAddressDereferenceExpression;
		if (dereference != null)
		{
			dereference.Expression = Substitute(dereference.Expression, variable, value, ref state);
			return expression;
		}
		if (expression is ILiteralExpression || expression is IArgumentReferenceExpression || expression is IThisReferenceExpression || expression is IBaseReferenceExpression || expression is ITypeReferenceExpression || expression is ITypeOfExpression || expression is IMethodReferenceExpression)
		{
			return expression;
		}
		// Any other kind of expression is not looked into.
		state = 2;
		return expression;
	}

	/// <summary>
	/// The expressions are walked left to right, the order in which arguments are evaluated.
	/// </summary>
	private static void SubstituteAll(IExpressionCollection expressions, IVariableDeclaration variable, IExpression value, ref int state)
	{
		for (int i = 0; i < expressions.Count; i++)
		{
			expressions[i] = Substitute(expressions[i], variable, value, ref state);
		}
	}

	private static void MarkSideEffect(ref int state)
	{
		// A state of 1 is left as it is, so a read already replaced stays replaced.
		if (state == 0)
		{
			state = 2;
		}
	}

	/// <summary>
	/// Counts the references to the variable, assignments included, in a statement or expression
	/// and everything nested in it.
	/// </summary>
	private static int CountReferences(object node, IVariableDeclaration variable)
	{
		ReferenceCounter counter = new ReferenceCounter(variable);
		// Any node that is neither a statement nor an expression counts zero.
		if (node is IStatement)
		{
			counter.VisitStatement((IStatement)node);
		}
		else if (node is IExpression)
		{
			counter.VisitExpression((IExpression)node);
		}
		return counter.Count;
	}

	private sealed class ReferenceCounter : CodeModelWalker
	{
		private IVariableDeclaration variable;

		public int Count;

		public ReferenceCounter(IVariableDeclaration variable)
		{
			this.variable = variable;
		}

		public override void VisitVariableReferenceExpression(IVariableReferenceExpression value)
		{
			if (value.Variable.Resolve() == this.variable)
			{
				this.Count++;
			}
			base.VisitVariableReferenceExpression(value);
		}
	}

	#region Labels and regions

	private void FindLabels()
	{
		foreach (IInstruction instruction in this.instructions)
		{
			// The switch instruction (0x45) carries a table of targets instead of a single one.
			if (instruction.Code == 0x45)
			{
				foreach (int target in (int[])instruction.Value)
				{
					this.AddLabel(target);
				}
			}
			else if (IsBranch(instruction.Code))
			{
				this.AddLabel(Convert.ToInt32(instruction.Value));
			}
		}
	}

	private void AddLabel(int offset)
	{
		if (!this.labels.Contains(offset))
		{
			this.labels[offset] = PatternMatcher.CreateLabel(offset);
		}
	}

	private string GetLabelName(int offset)
	{
		// A target not seen by FindLabels is added here, so every goto has a label to name.
		this.AddLabel(offset);
		return ((ILabeledStatement)this.labels[offset]).Name;
	}

	private static bool IsBranch(int code)
	{
		// These are the short and long forms of every branch in TranslateInstruction, plus both
		// forms of leave.
		return (code >= 0x2B && code <= 0x44) || code == 0xDD || code == 0xDE;
	}

	/// <summary>
	/// Groups the handlers by their protected range; each group becomes one try statement. The
	/// groups are sorted by start, and among equal starts the wider comes first, so an outer try
	/// is entered before the try nested at its start.
	/// </summary>
	private void FindRegions(IExceptionHandlerCollection handlers)
	{
		foreach (IExceptionHandler handler in handlers)
		{
			Region region = null;
			foreach (Region candidate in this.regions)
			{
				// Handlers that share both try bounds belong to one try statement. A nested try
				// with other bounds gets its own region.
				if (candidate.TryStart == handler.TryOffset && candidate.TryEnd == handler.TryOffset + handler.TryLength)
				{
					region = candidate;
				}
			}
			if (region == null)
			{
				region = new Region();
				region.TryStart = handler.TryOffset;
				region.TryEnd = handler.TryOffset + handler.TryLength;
				region.End = region.TryEnd;
				this.regions.Add(region);
			}
			region.Handlers.Add(handler);
			// End covers the try and every handler, so Translate resumes after the last handler. A
			// try at offset 0 with length 10 and a handler at 10 with length 8 gives TryEnd 10 and
			// End 18.
			region.End = Math.Max(region.End, handler.HandlerOffset + handler.HandlerLength);
		}
		this.regions.Sort(new RegionComparer());
	}

	private Region FindRegion(int offset, int end)
	{
		foreach (Region region in this.regions)
		{
			// The region must start here and end within the range being translated. Sorting puts
			// the widest region at an offset first, so an outer try is taken before an inner one.
			if (region.TryStart == offset && region.End <= end && !this.enteredRegions.Contains(region))
			{
				return region;
			}
		}
		return null;
	}

	private sealed class Region
	{
		public int TryStart;
		/// <summary>
		/// TryEnd is exclusive.
		/// </summary>
		public int TryEnd;
		/// <summary>
		/// End is the exclusive end of the last handler.
		/// </summary>
		public int End;
		public ArrayList Handlers = new ArrayList();
	}

	private sealed class RegionComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			Region left = (Region)x;
			Region right = (Region)y;
			if (left.TryStart != right.TryStart)
			{
				return left.TryStart.CompareTo(right.TryStart);
			}
			// The operands are reversed so that the larger End sorts first. At the same start, a
			// region ending at 30 comes before one ending at 18.
			return right.End.CompareTo(left.End);
		}
	}

	#endregion

	#region Statements

	/// <summary>
	/// Translates the instructions from start up to, not including, end into the block.
	/// </summary>
	private void Translate(int start, int end, IBlockStatement block)
	{
		int index = this.IndexOf(start);
		bool reachable = true;
		this.statementOffset = start;
		while (index < this.instructions.Length && this.instructions[index].Offset < end)
		{
			IInstruction instruction = this.instructions[index];
			int offset = instruction.Offset;

			// At a branch target, or after an instruction that does not fall through, the stack is
			// rebuilt from the variables that hold it on entry there.
			if (this.labels.Contains(offset) || !reachable)
			{
				// Falling into a label with values on the stack stores them as a branch to that
				// label would, so both paths meet in the same variables.
				if (reachable && this.stack.Count > 0)
				{
					this.SpillTo(offset, block);
				}
				this.LoadEntryStack(offset);
				this.PlaceLabel(offset, block);
				reachable = true;
			}

			// Regions are checked after the label is placed, so a try that starts at a branch
			// target becomes the statement of that label.
			Region region = this.FindRegion(offset, end);
			if (region != null)
			{
				this.enteredRegions.Add(region);
				// IL leaves the evaluation stack empty on entry to a try block.
				this.stack.Clear();
				this.AddStatement(block, this.TranslateRegion(region));
				// Translation resumes after the last handler. Execution counts as reachable again,
				// since a leave from the region may target that point.
				index = this.IndexOf(region.End);
				reachable = true;
				continue;
			}

			// An instruction on an empty stack starts a new statement, and its offset is given to
			// that statement when it is added.
			if (this.stack.Count == 0)
			{
				this.statementOffset = offset;
			}
			reachable = this.TranslateInstruction(instruction, block);
			index++;
		}
		// Values left over when the range ends fall through to the next instruction, so they are
		// spilled as they would be for a label there.
		if (this.stack.Count > 0 && reachable && index < this.instructions.Length)
		{
			this.SpillTo(this.instructions[index].Offset, block);
		}
		// The stack never carries over into the caller's range.
		this.stack.Clear();
	}

	private ITryCatchFinallyStatement TranslateRegion(Region region)
	{
		TryCatchFinallyStatement statement = new TryCatchFinallyStatement();
		statement.IlOffset = region.TryStart;
		statement.Try = this.TranslateBlock(region.TryStart, region.TryEnd, null);
		// Empty finally and fault blocks stand for none.
		statement.Finally = new BlockStatement();
		statement.Fault = new BlockStatement();
		foreach (IExceptionHandler handler in region.Handlers)
		{
			int handlerEnd = handler.HandlerOffset + handler.HandlerLength;
			switch (handler.Type)
			{
				case ExceptionHandlerType.Finally:
					statement.Finally = this.TranslateBlock(handler.HandlerOffset, handlerEnd, null);
					break;
				case ExceptionHandlerType.Fault:
					statement.Fault = this.TranslateBlock(handler.HandlerOffset, handlerEnd, null);
					break;
				default:
					CatchClause catchClause = new CatchClause();
					// Each catch clause gets a new variable that receives the exception. The
					// filter and the handler both start with it on the stack.
					VariableDeclaration variable = this.CreateVariable(handler.CatchType);
					catchClause.Variable = variable;
					if (handler.Type == ExceptionHandlerType.Filter)
					{
						// The condition is reset so that a filter never keeps the condition of an
						// earlier one.
						this.filterCondition = null;
						IBlockStatement filter = this.TranslateBlock(handler.FilterOffset, handler.HandlerOffset, variable);
						catchClause.Condition = this.filterCondition;
						// A filter names no catch type, so the variable, made without a type, is
						// typed as object.
						if (handler.CatchType == null)
						{
							variable.VariableType = PatternMatcher.FindType(this.declaringType, ElementType.Object);
						}
					}
					catchClause.Body = this.TranslateBlock(handler.HandlerOffset, handlerEnd, variable);
					statement.CatchClauses.Add(catchClause);
					break;
			}
		}
		return statement;
	}

	private IBlockStatement TranslateBlock(int start, int end, IVariableDeclaration exception)
	{
		// The enclosing label is saved and restored, so no statement of the inner block can become
		// its statement, and it still takes the try statement once that is added.
		ILabeledStatement savedLabel = this.pendingLabel;
		IBlockStatement savedBlock = this.pendingBlock;
		this.pendingLabel = null;
		this.pendingBlock = null;
		BlockStatement block = new BlockStatement();
		block.IlOffset = start;
		this.stack.Clear();
		if (exception != null)
		{
			// A handler starts with the exception on the stack, and here that value is read from
			// the catch variable.
			this.Push(this.CreateVariableReference(exception, start));
		}
		this.Translate(start, end, block);
		this.CloseLabel();
		this.pendingLabel = savedLabel;
		this.pendingBlock = savedBlock;
		return block;
	}

	private void PlaceLabel(int offset, IBlockStatement block)
	{
		// Code after an instruction that does not fall through also comes here, even with no label
		// at that offset.
		ILabeledStatement label = this.labels[offset] as ILabeledStatement;
		if (label != null)
		{
			// A label still waiting for a statement is left without one.
			this.CloseLabel();
			block.Statements.Add(label);
			this.pendingLabel = label;
			this.pendingBlock = block;
		}
	}

	private void CloseLabel()
	{
		this.pendingLabel = null;
		this.pendingBlock = null;
	}

	/// <summary>
	/// The first statement after a label becomes the statement of that label.
	/// </summary>
	private void AddStatement(IBlockStatement block, IStatement statement)
	{
		// A statement without an offset yet takes the offset of the first instruction of its
		// statement.
		if (statement.IlOffset == -1)
		{
			statement.IlOffset = this.statementOffset;
		}
		// The label is filled only in the block where it was placed, and only once.
		if (this.pendingLabel != null && this.pendingBlock == block && this.pendingLabel.Statement == null)
		{
			this.pendingLabel.Statement = statement;
		}
		else
		{
			block.Statements.Add(statement);
		}
		// Any statement closes the pending label, so only the very first statement after it is
		// taken.
		this.CloseLabel();
	}

	private void AddExpressionStatement(IBlockStatement block, IExpression expression)
	{
		ExpressionStatement statement = new ExpressionStatement();
		statement.Expression = expression;
		this.AddStatement(block, statement);
	}

	private void AddAssignment(IBlockStatement block, IExpression target, IExpression value, int offset)
	{
		AssignExpression assign = new AssignExpression();
		assign.Target = target;
		assign.Expression = value;
		assign.IlOffset = offset;
		this.AddExpressionStatement(block, assign);
	}

	private void AddGoto(IBlockStatement block, int target, int offset)
	{
		GotoStatement statement = new GotoStatement();
		statement.Name = this.GetLabelName(target);
		statement.IlOffset = offset;
		this.AddStatement(block, statement);
	}

	#endregion

	#region Stack

	private void Push(IExpression expression)
	{
		this.stack.Add(expression);
	}

	private IExpression Pop()
	{
		if (this.stack.Count == 0)
		{
			// Code that no branch reaches with values on the stack reads a placeholder.
			LiteralExpression literal = new LiteralExpression();
			return literal;
		}
		IExpression expression = (IExpression)this.stack[this.stack.Count - 1];
		this.stack.RemoveAt(this.stack.Count - 1);
		return expression;
	}

	private IExpression[] Pop(int count)
	{
		IExpression[] expressions = new IExpression[count];
		// Popping from the last slot back puts the values in call order. With a stack of [a, b,
		// c], Pop(2) returns [b, c].
		for (int i = count - 1; i >= 0; i--)
		{
			expressions[i] = this.Pop();
		}
		return expressions;
	}

	private IExpression Peek()
	{
		return (this.stack.Count == 0) ? null : (IExpression)this.stack[this.stack.Count - 1];
	}

	/// <summary>
	/// Returns the first instruction at or after the offset, or the length when there is none.
	/// </summary>
	private int IndexOf(int offset)
	{
		for (int i = 0; i < this.instructions.Length; i++)
		{
			if (this.instructions[i].Offset >= offset)
			{
				return i;
			}
		}
		return this.instructions.Length;
	}

	private VariableDeclaration CreateVariable(IType type)
	{
		VariableDeclaration variable = new VariableDeclaration();
		variable.VariableType = type;
		// Each call raises catchVariables by one and variables.Count never falls, so identifiers
		// strictly increase past the locals. With three locals, the first temporary gets 3 and the
		// next gets 5.
		variable.Identifier = this.variables.Count + this.catchVariables++;
		variable.Name = UniqueNameGenerator.GenerateUniqueName(type, (string[])this.names.ToArray(typeof(string)));
		this.names.Add(variable.Name);
		return variable;
	}

	private VariableDeclaration CreateTemporary(IType type)
	{
		VariableDeclaration variable = this.CreateVariable(type);
		// Temporaries are added to variables, so they are declared at the start of the body. Catch
		// variables are declared by their catch clause instead.
		this.temporaries.Add(variable);
		this.variables.Add(variable);
		return variable;
	}

	private IVariableReferenceExpression CreateVariableReference(IVariableDeclaration variable, int offset)
	{
		VariableReferenceExpression reference = new VariableReferenceExpression();
		reference.Variable = variable;
		reference.IlOffset = offset;
		return reference;
	}

	/// <summary>
	/// Values still on the stack where control moves to the offset are stored in the variables
	/// that hold the stack on entry there, and the stack then reads those variables. A variable
	/// made for a value of no known type (null) takes the type of a later value stored into it.
	/// </summary>
	private void SpillTo(int offset, IBlockStatement block)
	{
		// The first path that reaches an offset decides its entry variables. Every later path
		// stores into the same ones, so all paths meet in one set of variables.
		IVariableDeclaration[] entry = this.entryStacks[offset] as IVariableDeclaration[];
		if (entry == null)
		{
			entry = new IVariableDeclaration[this.stack.Count];
			for (int i = 0; i < entry.Length; i++)
			{
				IVariableReferenceExpression reference = this.stack[i] as IVariableReferenceExpression;
				IVariableDeclaration variable = (reference != null) ? reference.Variable.Resolve() : null;
				// A slot that already reads a temporary reuses it, unless a lower slot has taken
				// it; each slot needs its own variable. After dup of t the stack is [t, t]: slot 0
				// keeps t and slot 1 gets a new temporary.
				if (variable != null && this.temporaries.Contains(variable) && Array.IndexOf(entry, variable) == -1)
				{
					entry[i] = variable;
				}
				else
				{
					entry[i] = this.CreateTemporary(this.GetExpressionType((IExpression)this.stack[i]));
				}
			}
			this.entryStacks[offset] = entry;
		}
		// The stores stop at the shorter of the entry and the current stack.
		for (int i = 0; i < entry.Length && i < this.stack.Count; i++)
		{
			IExpression value = (IExpression)this.stack[i];
			IVariableReferenceExpression reference = value as IVariableReferenceExpression;
			// A slot that already reads its own entry variable needs no store.
			if (reference == null || reference.Variable.Resolve() != entry[i])
			{
				if (entry[i].VariableType == null)
				{
					entry[i].VariableType = this.GetExpressionType(value);
				}
				this.AddAssignment(block, this.CreateVariableReference(entry[i], value.IlOffset), value, value.IlOffset);
				// The stack now reads the entry variables. For a switch, a later target with no
				// entry yet therefore takes the same variables, and no second store is made.
				this.stack[i] = this.CreateVariableReference(entry[i], value.IlOffset);
			}
		}
	}

	private void LoadEntryStack(int offset)
	{
		IVariableDeclaration[] entry = this.entryStacks[offset] as IVariableDeclaration[];
		// An offset with no entry starts with an empty stack.
		this.stack.Clear();
		if (entry != null)
		{
			foreach (IVariableDeclaration variable in entry)
			{
				this.Push(this.CreateVariableReference(variable, offset));
			}
		}
	}

	/// <summary>
	/// A statement is about to be emitted: the values on the stack were computed before it, so any
	/// of them that it could change, or that has side effects of its own, is stored in a variable
	/// first. The variable is the one being assigned, or null for any other kind of statement.
	/// </summary>
	private void SaveStack(IBlockStatement block, IVariableDeclaration assigned)
	{
		for (int i = 0; i < this.stack.Count; i++)
		{
			IExpression value = (IExpression)this.stack[i];
			// For example, "ldloc x; ldc 1; stloc x" leaves the old x on the stack. It is copied
			// to a temporary first, so "x = 1" does not change the value still pending.
			bool save = assigned != null ? (CountReferences(value, assigned) != 0 || !IsSimple(value)) : !IsSimple(value);
			if (save)
			{
				VariableDeclaration variable = this.CreateTemporary(this.GetExpressionType(value));
				this.AddAssignment(block, this.CreateVariableReference(variable, value.IlOffset), value, value.IlOffset);
				this.stack[i] = this.CreateVariableReference(variable, value.IlOffset);
			}
		}
	}

	/// <summary>
	/// Expressions that read only locals, arguments, this and constants, which a store to a field
	/// or a call cannot change.
	/// </summary>
	private static bool IsSimple(IExpression expression)
	{
		if (expression is ILiteralExpression || expression is IVariableReferenceExpression || expression is IArgumentReferenceExpression || expression is IThisReferenceExpression || expression is IBaseReferenceExpression || expression is ITypeReferenceExpression || expression is ITypeOfExpression || expression is IMethodOfExpression || expression is IFieldOfExpression)
		{
			return true;
		}
		IMethodReferenceExpression methodReference = expression as IMethodReferenceExpression;
		if (methodReference != null)
		{
			return methodReference.Target == null || IsSimple(methodReference.Target);
		}
		IAddressOfExpression addressOf = expression as IAddressOfExpression;
		if (addressOf != null)
		{
			// Only the address of a local or an argument is simple. The address of a field or an
			// element is not.
			return addressOf.Expression is IVariableReferenceExpression || addressOf.Expression is IArgumentReferenceExpression;
		}
		return false;
	}

	/// <summary>
	/// A copy of an expression that can be evaluated twice with the same result.
	/// </summary>
	private static IExpression Duplicate(IExpression expression)
	{
		IVariableReferenceExpression variableReference = expression as IVariableReferenceExpression;
		if (variableReference != null)
		{
			VariableReferenceExpression copy = new VariableReferenceExpression();
			copy.Variable = variableReference.Variable;
			copy.IlOffset = expression.IlOffset;
			return copy;
		}
		IArgumentReferenceExpression argumentReference = expression as IArgumentReferenceExpression;
		if (argumentReference != null)
		{
			ArgumentReferenceExpression copy = new ArgumentReferenceExpression();
			copy.Parameter = argumentReference.Parameter;
			copy.IlOffset = expression.IlOffset;
			return copy;
		}
		if (expression is IThisReferenceExpression)
		{
			ThisReferenceExpression copy = new ThisReferenceExpression();
			copy.IlOffset = expression.IlOffset;
			return copy;
		}
		ILiteralExpression literal = expression as ILiteralExpression;
		if (literal != null)
		{
			LiteralExpression copy = new LiteralExpression();
			copy.Value = literal.Value;
			copy.IlOffset = expression.IlOffset;
			return copy;
		}
		IFieldReferenceExpression fieldReference = expression as IFieldReferenceExpression;
		// Only a static field or a field of this is copied. Any other field read gets null.
		if (fieldReference != null && (fieldReference.Target is ITypeReferenceExpression || fieldReference.Target is IThisReferenceExpression))
		{
			FieldReferenceExpression copy = new FieldReferenceExpression();
			copy.Target = Duplicate(fieldReference.Target);
			copy.Field = fieldReference.Field;
			copy.IlOffset = expression.IlOffset;
			return copy;
		}
		ITypeReferenceExpression typeReference = expression as ITypeReferenceExpression;
		if (typeReference != null)
		{
			TypeReferenceExpression copy = new TypeReferenceExpression();
			copy.Type = typeReference.Type;
			copy.IlOffset = expression.IlOffset;
			return copy;
		}
		// Null makes the caller store the value once in a temporary.
		return null;
	}

	#endregion

	#region Instructions

	/// <summary>
	/// Returns false when control does not go on to the next instruction.
	/// </summary>
	private bool TranslateInstruction(IInstruction instruction, IBlockStatement block)
	{
		int code = instruction.Code;
		int offset = instruction.Offset;
		object value = instruction.Value;
		switch (code)
		{
			// These prefixes and checks leave the stack as it is.
			case 0x00: // nop
			case 0xFE12: // unaligned.
			case 0xFE13: // volatile.
			case 0xFE14: // tail.
			case 0xFE16: // constrained.
			case 0xFE19: // no.
			case 0xFE1E: // readonly.
			case 0xC3: // ckfinite
				return true;

			case 0x01: // break
				// The stack is saved before each statement is added, so values computed earlier
				// are not moved after it.
				this.SaveStack(block, null);
				this.AddStatement(block, new DebugBreakStatement());
				return true;

			case 0x02: case 0x03: case 0x04: case 0x05:
				// Each short form numbers its slot by its distance from the first code, so 0x03
				// reads slot 1.
				this.Push(this.CreateArgumentReference(code - 0x02, offset));
				return true;
			case 0x0E: case 0xFE09: // ldarg
				this.Push(this.CreateArgumentReference(value, offset));
				return true;
			case 0x0F: case 0xFE0A: // ldarga
				this.Push(this.CreateAddressOf(this.CreateArgumentReference(value, offset), offset));
				return true;
			case 0x10: case 0xFE0B: // starg
			{
				IExpression argument = this.CreateArgumentReference(value, offset);
				// The stored value is popped before the stack is saved, so only the values beneath
				// it can move to temporaries, and the stored value stays inside the assignment.
				IExpression stored = this.Pop();
				this.SaveStack(block, null);
				this.AddAssignment(block, argument, stored, offset);
				return true;
			}

			case 0x06: case 0x07: case 0x08: case 0x09:
				this.Push(this.CreateVariableReference(this.GetLocal(code - 0x06), offset));
				return true;
			case 0x11: case 0xFE0C: // ldloc
				this.Push(this.CreateVariableReference(this.GetLocal(value), offset));
				return true;
			case 0x12: case 0xFE0D: // ldloca
				this.Push(this.CreateAddressOf(this.CreateVariableReference(this.GetLocal(value), offset), offset));
				return true;
			case 0x0A: case 0x0B: case 0x0C: case 0x0D:
				this.StoreLocal(this.GetLocal(code - 0x0A), block, offset);
				return true;
			case 0x13: case 0xFE0E: // stloc
				this.StoreLocal(this.GetLocal(value), block, offset);
				return true;

			case 0x14: // ldnull
				this.Push(CreateLiteral(null, offset));
				return true;
			case 0x15: case 0x16: case 0x17: case 0x18: case 0x19: case 0x1A: case 0x1B: case 0x1C: case 0x1D: case 0x1E:
				// This gives a range from 0x15, which pushes -1, to 0x1E, which pushes 8.
				this.Push(CreateLiteral(code - 0x16, offset));
				return true;
			case 0x1F: case 0x20: // ldc.i4
				this.Push(CreateLiteral(Convert.ToInt32(value), offset));
				return true;
			case 0x21: // ldc.i8
				this.Push(CreateLiteral(Convert.ToInt64(value), offset));
				return true;
			case 0x22: // ldc.r4
				this.Push(CreateLiteral(Convert.ToSingle(value), offset));
				return true;
			case 0x23: // ldc.r8
				this.Push(CreateLiteral(Convert.ToDouble(value), offset));
				return true;
			case 0x72: // ldstr
				this.Push(CreateLiteral(value, offset));
				return true;

			case 0x25: // dup
			{
				IExpression top = this.Pop();
				// A value that cannot be read twice the same way is stored once, and both copies
				// then read the temporary.
				IExpression copy = Duplicate(top);
				if (copy == null)
				{
					VariableDeclaration variable = this.CreateTemporary(this.GetExpressionType(top));
					this.SaveStack(block, null);
					this.AddAssignment(block, this.CreateVariableReference(variable, offset), top, offset);
					top = this.CreateVariableReference(variable, offset);
					copy = this.CreateVariableReference(variable, offset);
				}
				this.Push(top);
				this.Push(copy);
				return true;
			}
			case 0x26: // pop
			{
				IExpression top = this.Pop();
				// A popped value that is simple, or a field read, is dropped. Anything else, such
				// as a call, is kept as a statement.
				if (!IsSimple(top) && !(top is IFieldReferenceExpression))
				{
					this.SaveStack(block, null);
					this.AddExpressionStatement(block, top);
				}
				return true;
			}

			case 0x27: // jmp
				return true;
			case 0x28: case 0x6F: // call, callvirt
				this.TranslateCall((IMethodReference)value, code == 0x28, block, offset);
				return true;
			case 0x29: // calli
			{
				IExpression pointer = this.Pop();
				IMethodSignature signature = value as IMethodSignature;
				MethodInvokeExpression invoke = new MethodInvokeExpression();
				invoke.Method = pointer;
				invoke.IlOffset = offset;
				if (signature != null)
				{
					invoke.Arguments.AddRange(this.Pop(signature.Parameters.Count));
					if (signature.HasThis)
					{
						this.Pop();
					}
				}
				// With no signature, the call stays on the stack as a value.
				if (signature != null && IsVoid(signature.ReturnType.Type))
				{
					this.SaveStack(block, null);
					this.AddExpressionStatement(block, invoke);
				}
				else
				{
					this.Push(invoke);
				}
				return true;
			}
			case 0x2A: // ret
			{
				MethodReturnStatement statement = new MethodReturnStatement();
				statement.IlOffset = this.statementOffset;
				// A value is popped only for a method that returns one.
				if (this.method.ReturnType != null && !IsVoid(this.method.ReturnType.Type) && this.stack.Count > 0)
				{
					statement.Expression = this.Pop();
				}
				this.SaveStack(block, null);
				this.AddStatement(block, statement);
				this.stack.Clear();
				return false;
			}

			case 0x2B: case 0x38: // br
				// Values crossing the branch go into the target's entry variables before the goto.
				if (this.stack.Count > 0)
				{
					this.SpillTo(Convert.ToInt32(value), block);
				}
				this.AddGoto(block, Convert.ToInt32(value), offset);
				this.stack.Clear();
				return false;
			case 0xDD: case 0xDE: // leave
				// leave empties the stack. Values that are not simple are stored to temporaries
				// first.
				this.SaveStack(block, null);
				this.stack.Clear();
				this.AddGoto(block, Convert.ToInt32(value), offset);
				return false;
			case 0x2C: case 0x39: // brfalse
				this.AddConditionalGoto(block, this.CreateCondition(this.Pop(), false, offset), Convert.ToInt32(value), offset);
				return true;
			case 0x2D: case 0x3A: // brtrue
				this.AddConditionalGoto(block, this.CreateCondition(this.Pop(), true, offset), Convert.ToInt32(value), offset);
				return true;
			case 0x2E: case 0x3B: // beq
				this.AddComparisonGoto(block, BinaryOperator.ValueEquality, Convert.ToInt32(value), offset);
				return true;
			case 0x33: case 0x40: // bne.un
				this.AddComparisonGoto(block, BinaryOperator.ValueInequality, Convert.ToInt32(value), offset);
				return true;
			case 0x2F: case 0x34: case 0x3C: case 0x41: // bge
				this.AddComparisonGoto(block, BinaryOperator.GreaterThanOrEqual, Convert.ToInt32(value), offset);
				return true;
			case 0x30: case 0x35: case 0x3D: case 0x42: // bgt
				this.AddComparisonGoto(block, BinaryOperator.GreaterThan, Convert.ToInt32(value), offset);
				return true;
			case 0x31: case 0x36: case 0x3E: case 0x43: // ble
				this.AddComparisonGoto(block, BinaryOperator.LessThanOrEqual, Convert.ToInt32(value), offset);
				return true;
			case 0x32: case 0x37: case 0x3F: case 0x44: // blt
				this.AddComparisonGoto(block, BinaryOperator.LessThan, Convert.ToInt32(value), offset);
				return true;
			case 0x45: // switch
			{
				SwitchStatement statement = new SwitchStatement();
				statement.Expression = this.Pop();
				statement.IlOffset = this.statementOffset;
				int[] targets = (int[])value;
				if (this.stack.Count > 0)
				{
					foreach (int target in targets)
					{
						this.SpillTo(target, block);
					}
				}
				for (int i = 0; i < targets.Length; i++)
				{
					ConditionCase conditionCase = new ConditionCase();
					// Case i jumps to targets[i]. A value outside the table falls through to the
					// next instruction.
					conditionCase.Condition = CreateLiteral(i, offset);
					conditionCase.Body = new BlockStatement();
					GotoStatement statementGoto = new GotoStatement();
					statementGoto.Name = this.GetLabelName(targets[i]);
					statementGoto.IlOffset = offset;
					conditionCase.Body.Statements.Add(statementGoto);
					statement.Cases.Add(conditionCase);
				}
				this.AddStatement(block, statement);
				return true;
			}

			case 0x46: case 0x47: case 0x48: case 0x49: case 0x4A: case 0x4B: case 0x4C: case 0x4D: case 0x4E: case 0x4F: case 0x50: // ldind
			case 0x71: // ldobj
				this.Push(this.CreateDereference(this.Pop(), offset));
				return true;
			case 0x51: case 0x52: case 0x53: case 0x54: case 0x55: case 0x56: case 0x57: case 0xDF: // stind
			case 0x81: // stobj
			{
				// The value lies above the address on the stack.
				IExpression stored = this.Pop();
				IExpression address = this.Pop();
				this.SaveStack(block, null);
				this.AddAssignment(block, this.CreateDereference(address, offset), stored, offset);
				return true;
			}

			// All the forms in a row map to one operator, and the overflow check is not kept.
			case 0x58: case 0xD6: case 0xD7: this.PushBinary(BinaryOperator.Add, offset); return true;
			case 0x59: case 0xDA: case 0xDB: this.PushBinary(BinaryOperator.Subtract, offset); return true;
			case 0x5A: case 0xD8: case 0xD9: this.PushBinary(BinaryOperator.Multiply, offset); return true;
			case 0x5B: case 0x5C: this.PushBinary(BinaryOperator.Divide, offset); return true;
			case 0x5D: case 0x5E: this.PushBinary(BinaryOperator.Modulus, offset); return true;
			case 0x5F: this.PushBinary(BinaryOperator.BitwiseAnd, offset); return true;
			case 0x60: this.PushBinary(BinaryOperator.BitwiseOr, offset); return true;
			case 0x61: this.PushBinary(BinaryOperator.BitwiseExclusiveOr, offset); return true;
			case 0x62: this.PushBinary(BinaryOperator.ShiftLeft, offset); return true;
			case 0x63: case 0x64: this.PushBinary(BinaryOperator.ShiftRight, offset); return true;
			case 0x65: this.PushUnary(UnaryOperator.Negate, offset); return true;
			case 0x66: this.PushUnary(UnaryOperator.BitwiseNot, offset); return true;

			case 0xFE01: // ceq
			{
				IExpression right = this.Pop();
				IExpression left = this.Pop();
				this.Push(this.CreateComparison(BinaryOperator.ValueEquality, left, right, offset));
				return true;
			}
			case 0xFE02: case 0xFE03: // cgt
			{
				IExpression right = this.Pop();
				IExpression left = this.Pop();
				// The second cgt form (0xFE03) with null on the right is written as an inequality
				// against null.
				BinaryOperator comparison = (code == 0xFE03 && IsNullLiteral(right)) ? BinaryOperator.ValueInequality : BinaryOperator.GreaterThan;
				this.Push(this.CreateComparison(comparison, left, right, offset));
				return true;
			}
			case 0xFE04: case 0xFE05: // clt
			{
				IExpression right = this.Pop();
				IExpression left = this.Pop();
				this.Push(this.CreateComparison(BinaryOperator.LessThan, left, right, offset));
				return true;
			}

			// Each row lists the codes that convert to one type, and all of them become the same
			// cast.
			case 0x67: case 0xB3: case 0x82: this.PushConversion(ElementType.SByte, offset); return true;
			case 0x68: case 0xB5: case 0x83: this.PushConversion(ElementType.Int16, offset); return true;
			case 0x69: case 0xB7: case 0x84: this.PushConversion(ElementType.Int32, offset); return true;
			case 0x6A: case 0xB9: case 0x85: this.PushConversion(ElementType.Int64, offset); return true;
			case 0xD2: case 0xB4: case 0x86: this.PushConversion(ElementType.Byte, offset); return true;
			case 0xD1: case 0xB6: case 0x87: this.PushConversion(ElementType.UInt16, offset); return true;
			case 0x6D: case 0xB8: case 0x88: this.PushConversion(ElementType.UInt32, offset); return true;
			case 0x6E: case 0xBA: case 0x89: this.PushConversion(ElementType.UInt64, offset); return true;
			case 0x6B: this.PushConversion(ElementType.Single, offset); return true;
			case 0x6C: case 0x76: this.PushConversion(ElementType.Double, offset); return true;
			case 0xD3: case 0xD4: case 0x8A: this.PushConversion(ElementType.IntPtr, offset); return true;
			case 0xE0: case 0xD5: case 0x8B: this.PushConversion(ElementType.UIntPtr, offset); return true;

			case 0x73: // newobj
				this.TranslateObjectCreate((IMethodReference)value, block, offset);
				return true;
			case 0x74: // castclass
			case 0xA5: // unbox.any
			case 0x79: // unbox
			{
				CastExpression cast = new CastExpression();
				cast.Expression = this.Pop();
				cast.TargetType = (IType)value;
				cast.IlOffset = offset;
				this.Push(cast);
				return true;
			}
			case 0x75: // isinst
			{
				TryCastExpression tryCast = new TryCastExpression();
				tryCast.Expression = this.Pop();
				tryCast.TargetType = (IType)value;
				tryCast.IlOffset = offset;
				this.Push(tryCast);
				return true;
			}
			case 0x8C: // box
				// The value stays on the stack as it is, since C# boxes implicitly.
				return true;

			case 0x7A: // throw
			{
				ThrowExceptionStatement statement = new ThrowExceptionStatement();
				statement.Expression = this.Pop();
				statement.IlOffset = this.statementOffset;
				this.SaveStack(block, null);
				this.AddStatement(block, statement);
				this.stack.Clear();
				return false;
			}
			case 0xFE1A: // rethrow
			{
				ThrowExceptionStatement statement = new ThrowExceptionStatement();
				// A throw with no expression rethrows.
				statement.IlOffset = offset;
				this.AddStatement(block, statement);
				this.stack.Clear();
				return false;
			}
			case 0xDC: // endfinally
				// The try statement itself ends the finally or fault block, so no statement is
				// made.
				this.stack.Clear();
				return false;
			case 0xFE11: // endfilter
				this.filterCondition = this.Pop();
				this.stack.Clear();
				return false;

			case 0x7B: // ldfld
			{
				// A field reached through the address of a struct is written as a field of the
				// struct: &s followed by ldfld f gives s.f.
				IExpression target = StripAddress(this.Pop());
				this.Push(this.CreateFieldReference((IFieldReference)value, target, offset));
				return true;
			}
			case 0x7C: // ldflda
			{
				IExpression target = StripAddress(this.Pop());
				this.Push(this.CreateAddressOf(this.CreateFieldReference((IFieldReference)value, target, offset), offset));
				return true;
			}
			case 0x7E: // ldsfld
				this.Push(this.CreateFieldReference((IFieldReference)value, null, offset));
				return true;
			case 0x7F: // ldsflda
				this.Push(this.CreateAddressOf(this.CreateFieldReference((IFieldReference)value, null, offset), offset));
				return true;
			case 0x7D: // stfld
			{
				IExpression stored = this.Pop();
				IExpression target = StripAddress(this.Pop());
				this.SaveStack(block, null);
				this.AddAssignment(block, this.CreateFieldReference((IFieldReference)value, target, offset), stored, offset);
				return true;
			}
			case 0x80: // stsfld
			{
				IExpression stored = this.Pop();
				this.SaveStack(block, null);
				this.AddAssignment(block, this.CreateFieldReference((IFieldReference)value, null, offset), stored, offset);
				return true;
			}

			case 0x8D: // newarr
			{
				ArrayCreateExpression arrayCreate = new ArrayCreateExpression();
				arrayCreate.Type = (IType)value;
				arrayCreate.Dimensions.Add(this.Pop());
				arrayCreate.IlOffset = offset;
				this.Push(arrayCreate);
				return true;
			}
			case 0x8E: // ldlen
			{
				PropertyReference length = new PropertyReference();
				length.Name = "Length";
				length.DeclaringType = PatternMatcher.FindType(this.declaringType, "System", "Array");
				length.PropertyType = PatternMatcher.FindType(this.declaringType, ElementType.Int32);
				PropertyReferenceExpression propertyReference = new PropertyReferenceExpression();
				propertyReference.Target = this.Pop();
				propertyReference.Property = length;
				propertyReference.IlOffset = offset;
				this.Push(propertyReference);
				return true;
			}
			case 0x8F: // ldelema
			{
				IExpression index = this.Pop();
				IExpression array = this.Pop();
				this.Push(this.CreateAddressOf(CreateArrayIndexer(array, index, offset), offset));
				return true;
			}
			case 0x90: case 0x91: case 0x92: case 0x93: case 0x94: case 0x95: case 0x96: case 0x97: case 0x98: case 0x99: case 0x9A: case 0xA3: // ldelem
			{
				IExpression index = this.Pop();
				IExpression array = this.Pop();
				this.Push(CreateArrayIndexer(array, index, offset));
				return true;
			}
			case 0x9B: case 0x9C: case 0x9D: case 0x9E: case 0x9F: case 0xA0: case 0xA1: case 0xA2: case 0xA4: // stelem
			{
				IExpression stored = this.Pop();
				IExpression index = this.Pop();
				// The array lies deepest, then the index, then the value.
				IExpression array = this.Pop();
				this.SaveStack(block, null);
				this.AddAssignment(block, CreateArrayIndexer(array, index, offset), stored, offset);
				return true;
			}

			case 0xD0: // ldtoken
			{
				this.Push(CreateTokenExpression(value, offset));
				return true;
			}
			case 0xFE06: // ldftn
			{
				MethodReferenceExpression methodReference = new MethodReferenceExpression();
				methodReference.Method = (IMethodReference)value;
				methodReference.IlOffset = offset;
				this.Push(methodReference);
				return true;
			}
			case 0xFE07: // ldvirtftn
			{
				MethodReferenceExpression methodReference = new MethodReferenceExpression();
				methodReference.Target = this.Pop();
				methodReference.Method = (IMethodReference)value;
				methodReference.IlOffset = offset;
				this.Push(methodReference);
				return true;
			}

			case 0xFE15: // initobj
			{
				IExpression address = this.Pop();
				IExpression initial;
				// A generic argument becomes default(T), and any other type becomes new T()
				// assigned through the address.
				IGenericArgument genericArgument = value as IGenericArgument;
				if (genericArgument != null)
				{
					GenericDefaultExpression genericDefault = new GenericDefaultExpression();
					genericDefault.GenericArgument = genericArgument;
					genericDefault.IlOffset = offset;
					initial = genericDefault;
				}
				else
				{
					ObjectCreateExpression objectCreate = new ObjectCreateExpression();
					objectCreate.Type = (IType)value;
					objectCreate.IlOffset = offset;
					initial = objectCreate;
				}
				this.SaveStack(block, null);
				this.AddAssignment(block, this.CreateDereference(address, offset), initial, offset);
				return true;
			}
			case 0x70: case 0xFE17: // cpobj, cpblk
			{
				MemoryCopyStatement statement = new MemoryCopyStatement();
				// The length lies on top, then the source, then the destination.
				if (code == 0xFE17)
				{
					statement.Length = this.Pop();
				}
				statement.Source = this.Pop();
				statement.Destination = this.Pop();
				this.SaveStack(block, null);
				this.AddStatement(block, statement);
				return true;
			}
			case 0xFE18: // initblk
			{
				MemoryInitializeStatement statement = new MemoryInitializeStatement();
				statement.Length = this.Pop();
				statement.Value = this.Pop();
				statement.Offset = this.Pop();
				this.SaveStack(block, null);
				this.AddStatement(block, statement);
				return true;
			}
			case 0xFE0F: // localloc
			{
				StackAllocateExpression stackAllocate = new StackAllocateExpression();
				stackAllocate.Expression = this.Pop();
				stackAllocate.Type = PatternMatcher.FindType(this.declaringType, ElementType.Byte);
				stackAllocate.IlOffset = offset;
				this.Push(stackAllocate);
				return true;
			}
			case 0xFE1C: // sizeof
			{
				SizeOfExpression sizeOf = new SizeOfExpression();
				sizeOf.Type = (IType)value;
				sizeOf.IlOffset = offset;
				this.Push(sizeOf);
				return true;
			}
			case 0xC6: // mkrefany
			{
				TypedReferenceCreateExpression typedReference = new TypedReferenceCreateExpression();
				typedReference.Expression = StripAddress(this.Pop());
				typedReference.IlOffset = offset;
				this.Push(typedReference);
				return true;
			}
			case 0xC2: // refanyval
			{
				ValueOfTypedReferenceExpression valueOf = new ValueOfTypedReferenceExpression();
				valueOf.Expression = this.Pop();
				valueOf.TargetType = (IType)value;
				valueOf.IlOffset = offset;
				this.Push(this.CreateAddressOf(valueOf, offset));
				return true;
			}
			case 0xFE1D: // refanytype
			{
				TypeOfTypedReferenceExpression typeOf = new TypeOfTypedReferenceExpression();
				typeOf.Expression = this.Pop();
				typeOf.IlOffset = offset;
				this.Push(typeOf);
				return true;
			}
			case 0xFE00: // arglist
			{
				ArgumentListExpression argumentList = new ArgumentListExpression();
				argumentList.IlOffset = offset;
				this.Push(argumentList);
				return true;
			}
		}
		// An unknown code stops translation of the whole method. The message is the code in four
		// hex digits, so 0x24 gives "0024".
		throw new NotSupportedException(code.ToString("X4", System.Globalization.CultureInfo.InvariantCulture));
	}

	private void StoreLocal(IVariableDeclaration variable, IBlockStatement block, int offset)
	{
		IExpression stored = this.Pop();
		// Telling SaveStack which variable is stored makes it save the pending values that read
		// that variable before the store changes it.
		this.SaveStack(block, variable);
		this.AddAssignment(block, this.CreateVariableReference(variable, offset), stored, offset);
	}

	private void AddConditionalGoto(IBlockStatement block, IExpression condition, int target, int offset)
	{
		// The stack is spilled before the if, so the stores run on both paths, and the
		// fall-through keeps reading the same variables.
		if (this.stack.Count > 0)
		{
			this.SpillTo(target, block);
		}
		ConditionStatement statement = new ConditionStatement();
		statement.Condition = condition;
		statement.Then = new BlockStatement();
		// The else is empty, and the fall-through is the next statement.
		statement.Else = new BlockStatement();
		statement.IlOffset = this.statementOffset;
		GotoStatement statementGoto = new GotoStatement();
		statementGoto.Name = this.GetLabelName(target);
		statementGoto.IlOffset = offset;
		statement.Then.Statements.Add(statementGoto);
		this.AddStatement(block, statement);
	}

	private void AddComparisonGoto(IBlockStatement block, BinaryOperator comparison, int target, int offset)
	{
		IExpression right = this.Pop();
		IExpression left = this.Pop();
		this.AddConditionalGoto(block, this.CreateComparison(comparison, left, right, offset), target, offset);
	}

	private void TranslateCall(IMethodReference methodReference, bool nonVirtual, IBlockStatement block, int offset)
	{
		// Arguments lie above the target, so they are popped first.
		IExpression[] arguments = this.Pop(methodReference.Parameters.Count);
		IExpression target = null;
		if (methodReference.HasThis)
		{
			target = this.Pop();
		}
		IExpression result = null;

		// A struct constructor called on an address initializes the value found there.
		if (methodReference.Name == ".ctor" && target is IAddressOfExpression)
		{
			ObjectCreateExpression objectCreate = new ObjectCreateExpression();
			objectCreate.Type = methodReference.DeclaringType;
			objectCreate.Constructor = methodReference;
			objectCreate.Arguments.AddRange(arguments);
			objectCreate.IlOffset = offset;
			this.SaveStack(block, null);
			// &s.ctor(a) becomes "s = new S(a)".
			this.AddAssignment(block, StripAddress(target), objectCreate, offset);
			return;
		}

		// The run-time handle of a token is read back as the typeof, methodof or fieldof it came
		// from.
		if (!methodReference.HasThis && arguments.Length > 0 && (methodReference.Name == "GetTypeFromHandle" || methodReference.Name == "GetMethodFromHandle" || methodReference.Name == "GetFieldFromHandle"))
		{
			if (arguments[0] is ITypeOfExpression || arguments[0] is IMethodOfExpression || arguments[0] is IFieldOfExpression)
			{
				// A second handle names the type that owns the method or field, and it is written
				// into the token expression.
				ITypeOfExpression ownerType = (arguments.Length > 1) ? arguments[1] as ITypeOfExpression : null;
				if (ownerType != null && arguments[0] is IMethodOfExpression)
				{
					((IMethodOfExpression)arguments[0]).Type = ownerType.Type as ITypeReference;
				}
				if (ownerType != null && arguments[0] is IFieldOfExpression)
				{
					((IFieldOfExpression)arguments[0]).Type = ownerType.Type as ITypeReference;
				}
				// The handle call is dropped, and the token expression stands for its result.
				this.Push(arguments[0]);
				return;
			}
		}

		if (target != null)
		{
			target = StripAddress(target);
			// A non-virtual call on this to a method of another type is a call through base.
			if (nonVirtual && target is IThisReferenceExpression && this.declaringType != null && !this.declaringType.Equals(methodReference.DeclaringType))
			{
				BaseReferenceExpression baseReference = new BaseReferenceExpression();
				baseReference.IlOffset = target.IlOffset;
				target = baseReference;
			}
		}
		else
		{
			target = CreateTypeReferenceExpression(methodReference.DeclaringType, offset);
		}

		if (methodReference.HasThis && methodReference.Name == "Invoke" && IsDelegateType(methodReference.DeclaringType))
		{
			DelegateInvokeExpression delegateInvoke = new DelegateInvokeExpression();
			delegateInvoke.Target = target;
			delegateInvoke.Arguments.AddRange(arguments);
			delegateInvoke.IlOffset = offset;
			result = delegateInvoke;
		}
		else
		{
			MethodReferenceExpression method = new MethodReferenceExpression();
			method.Target = target;
			method.Method = methodReference;
			method.IlOffset = offset;
			MethodInvokeExpression invoke = new MethodInvokeExpression();
			invoke.Method = method;
			invoke.Arguments.AddRange(arguments);
			invoke.IlOffset = offset;
			result = invoke;
		}

		if (IsVoid(methodReference.ReturnType.Type))
		{
			this.SaveStack(block, null);
			this.AddExpressionStatement(block, result);
		}
		else
		{
			this.Push(result);
		}
	}

	private void TranslateObjectCreate(IMethodReference constructor, IBlockStatement block, int offset)
	{
		IExpression[] arguments = this.Pop(constructor.Parameters.Count);
		// A constructor that takes an object and a method reference is read as creating a
		// delegate. A null object means a static method, whose type becomes the target.
		IMethodReferenceExpression function = (arguments.Length == 2) ? arguments[1] as IMethodReferenceExpression : null;
		if (function != null)
		{
			DelegateCreateExpression delegateCreate = new DelegateCreateExpression();
			delegateCreate.DelegateType = constructor.DeclaringType as ITypeReference;
			delegateCreate.Method = function.Method;
			delegateCreate.Target = IsNullLiteral(arguments[0]) ? CreateTypeReferenceExpression(function.Method.DeclaringType, offset) : arguments[0];
			delegateCreate.IlOffset = offset;
			this.Push(delegateCreate);
			return;
		}
		ObjectCreateExpression objectCreate = new ObjectCreateExpression();
		objectCreate.Type = constructor.DeclaringType;
		objectCreate.Constructor = constructor;
		objectCreate.Arguments.AddRange(arguments);
		objectCreate.IlOffset = offset;
		this.Push(objectCreate);
	}

	#endregion

	#region Expressions

	private IVariableDeclaration GetLocal(object value)
	{
		IVariableDeclaration variable = value as IVariableDeclaration;
		// The operand is either a variable declaration or a slot number.
		int index = (variable != null) ? variable.Identifier : Convert.ToInt32(value);
		return this.locals[index];
	}

	/// <summary>
	/// Argument slot 0 of an instance method is this; the others are its parameters.
	/// </summary>
	private IExpression CreateArgumentReference(object value, int offset)
	{
		IParameterReference parameter = value as IParameterReference;
		int index;
		if (parameter != null)
		{
			index = this.method.Parameters.IndexOf(parameter.Resolve());
		}
		else
		{
			index = Convert.ToInt32(value);
			// In an instance method, slot 2 is the second parameter, at index 1.
			if (!this.method.Static)
			{
				if (index == 0)
				{
					ThisReferenceExpression thisReference = new ThisReferenceExpression();
					thisReference.IlOffset = offset;
					return thisReference;
				}
				index--;
			}
		}
		ArgumentReferenceExpression argument = new ArgumentReferenceExpression();
		argument.Parameter = this.method.Parameters[index];
		argument.IlOffset = offset;
		return argument;
	}

	private IExpression CreateAddressOf(IExpression expression, int offset)
	{
		// The address of this is this itself.
		if (expression is IThisReferenceExpression)
		{
			return expression;
		}
		AddressOfExpression addressOf = new AddressOfExpression();
		addressOf.Expression = expression;
		addressOf.IlOffset = offset;
		return addressOf;
	}

	private IExpression CreateDereference(IExpression address, int offset)
	{
		IAddressOfExpression addressOf = address as IAddressOfExpression;
		if (addressOf != null)
		{
			return addressOf.Expression;
		}
		// Dereferencing this gives this, matching CreateAddressOf.
		if (address is IThisReferenceExpression)
		{
			return address;
		}
		AddressDereferenceExpression dereference = new AddressDereferenceExpression();
		dereference.Expression = address;
		dereference.IlOffset = offset;
		return dereference;
	}

	private static IExpression StripAddress(IExpression expression)
	{
		IAddressOfExpression addressOf = expression as IAddressOfExpression;
		return (addressOf != null) ? addressOf.Expression : expression;
	}

	private IExpression CreateFieldReference(IFieldReference field, IExpression target, int offset)
	{
		FieldReferenceExpression fieldReference = new FieldReferenceExpression();
		fieldReference.Field = field;
		// A static field reads through its declaring type.
		fieldReference.Target = (target != null) ? target : CreateTypeReferenceExpression(field.DeclaringType, offset);
		fieldReference.IlOffset = offset;
		return fieldReference;
	}

	private static IExpression CreateTypeReferenceExpression(IType type, int offset)
	{
		TypeReferenceExpression typeReference = new TypeReferenceExpression();
		typeReference.Type = type as ITypeReference;
		typeReference.IlOffset = offset;
		return typeReference;
	}

	private static IExpression CreateArrayIndexer(IExpression array, IExpression index, int offset)
	{
		ArrayIndexerExpression indexer = new ArrayIndexerExpression();
		indexer.Target = array;
		indexer.Indices.Add(index);
		indexer.IlOffset = offset;
		return indexer;
	}

	private static ILiteralExpression CreateLiteral(object value, int offset)
	{
		LiteralExpression literal = new LiteralExpression();
		literal.Value = value;
		literal.IlOffset = offset;
		return literal;
	}

	private static IExpression CreateTokenExpression(object token, int offset)
	{
		IFieldReference field = token as IFieldReference;
		if (field != null)
		{
			FieldOfExpression fieldOf = new FieldOfExpression();
			fieldOf.Field = field;
			fieldOf.IlOffset = offset;
			return fieldOf;
		}
		IMethodReference method = token as IMethodReference;
		if (method != null)
		{
			MethodOfExpression methodOf = new MethodOfExpression();
			methodOf.Method = method;
			methodOf.IlOffset = offset;
			return methodOf;
		}
		// Any other token is taken as a type.
		TypeOfExpression typeOf = new TypeOfExpression();
		typeOf.Type = token as IType;
		typeOf.IlOffset = offset;
		return typeOf;
	}

	private void PushBinary(BinaryOperator binaryOperator, int offset)
	{
		BinaryExpression binary = new BinaryExpression();
		// The right operand is on top, so it is popped first.
		binary.Right = this.Pop();
		binary.Left = this.Pop();
		binary.Operator = binaryOperator;
		binary.IlOffset = offset;
		this.Push(binary);
	}

	private void PushUnary(UnaryOperator unaryOperator, int offset)
	{
		UnaryExpression unary = new UnaryExpression();
		unary.Expression = this.Pop();
		unary.Operator = unaryOperator;
		unary.IlOffset = offset;
		this.Push(unary);
	}

	/// <summary>
	/// The length of an array is an Int32 in C#, so its conversion to Int32 is not written.
	/// </summary>
	private void PushConversion(ElementType elementType, int offset)
	{
		IExpression expression = this.Pop();
		IPropertyReferenceExpression propertyReference = expression as IPropertyReferenceExpression;
		// Any property named Length matches, and a conversion to IntPtr after it is dropped as
		// well.
		if ((elementType == ElementType.Int32 || elementType == ElementType.IntPtr) && propertyReference != null && propertyReference.Property.Name == "Length")
		{
			this.Push(expression);
			return;
		}
		CastExpression cast = new CastExpression();
		cast.Expression = expression;
		cast.TargetType = PatternMatcher.FindType(this.declaringType, elementType);
		cast.IlOffset = offset;
		this.Push(cast);
	}

	/// <summary>
	/// Compares two values. A comparison of a condition with zero or false is the negated
	/// condition, and references compare by identity.
	/// </summary>
	private IExpression CreateComparison(BinaryOperator comparison, IExpression left, IExpression right, int offset)
	{
		// A condition compared with zero is negated for ==, and kept as it is for !=.
		if ((comparison == BinaryOperator.ValueEquality || comparison == BinaryOperator.ValueInequality) && IsZeroLiteral(right) && this.IsCondition(left))
		{
			return (comparison == BinaryOperator.ValueEquality) ? PatternMatcher.NegateCondition(left) : left;
		}
		if (comparison == BinaryOperator.ValueEquality || comparison == BinaryOperator.ValueInequality)
		{
			// A comparison with null, or of a reference, becomes an identity comparison.
			if (IsNullLiteral(left) || IsNullLiteral(right) || this.IsReference(left))
			{
				comparison = (comparison == BinaryOperator.ValueEquality) ? BinaryOperator.IdentityEquality : BinaryOperator.IdentityInequality;
			}
		}
		BinaryExpression binary = new BinaryExpression();
		binary.Left = left;
		binary.Operator = comparison;
		binary.Right = right;
		binary.IlOffset = offset;
		return binary;
	}

	/// <summary>
	/// The condition that a brtrue (or, with value false, a brfalse) tests: a boolean as it is, a
	/// type test as "is", a number against zero and a reference against null.
	/// </summary>
	private IExpression CreateCondition(IExpression expression, bool value, int offset)
	{
		// A branch on "x as T" tests "x is T".
		ITryCastExpression tryCast = expression as ITryCastExpression;
		if (tryCast != null)
		{
			CanCastExpression canCast = new CanCastExpression();
			canCast.Expression = tryCast.Expression;
			canCast.TargetType = tryCast.TargetType;
			canCast.IlOffset = tryCast.IlOffset;
			expression = canCast;
		}
		if (this.IsCondition(expression))
		{
			return value ? expression : PatternMatcher.NegateCondition(expression);
		}
		BinaryExpression binary = new BinaryExpression();
		binary.Left = expression;
		binary.IlOffset = offset;
		// A reference is tested against null, and any other value against 0.
		if (this.IsReference(expression))
		{
			binary.Operator = value ? BinaryOperator.IdentityInequality : BinaryOperator.IdentityEquality;
			binary.Right = CreateLiteral(null, offset);
		}
		else
		{
			binary.Operator = value ? BinaryOperator.ValueInequality : BinaryOperator.ValueEquality;
			binary.Right = CreateLiteral(0, offset);
		}
		return binary;
	}

	private bool IsCondition(IExpression expression)
	{
		IBinaryExpression binary = expression as IBinaryExpression;
		if (binary != null)
		{
			switch (binary.Operator)
			{
				case BinaryOperator.IdentityEquality:
				case BinaryOperator.IdentityInequality:
				case BinaryOperator.ValueEquality:
				case BinaryOperator.ValueInequality:
				case BinaryOperator.LessThan:
				case BinaryOperator.LessThanOrEqual:
				case BinaryOperator.GreaterThan:
				case BinaryOperator.GreaterThanOrEqual:
				case BinaryOperator.BooleanAnd:
				case BinaryOperator.BooleanOr:
					return true;
			}
		}
		IUnaryExpression unary = expression as IUnaryExpression;
		if (unary != null && unary.Operator == UnaryOperator.BooleanNot)
		{
			return true;
		}
		ILiteralExpression literal = expression as ILiteralExpression;
		if (literal != null && literal.Value is bool)
		{
			return true;
		}
		if (expression is ICanCastExpression)
		{
			return true;
		}
		// Otherwise the expression is a condition only when its inferred type is Boolean.
		return PatternMatcher.GetElementType(this.GetExpressionType(expression)) == ElementType.Boolean;
	}

	/// <summary>
	/// True for a value of a reference type, and for a value whose type is not known and that is
	/// not a number.
	/// </summary>
	private bool IsReference(IExpression expression)
	{
		ILiteralExpression literal = expression as ILiteralExpression;
		if (literal != null)
		{
			return literal.Value == null || literal.Value is string;
		}
		// Arithmetic results and sizeof are values.
		if (expression is IBinaryExpression || expression is IUnaryExpression || expression is ISizeOfExpression)
		{
			return false;
		}
		IType type = this.GetExpressionType(expression);
		// A value of unknown type, an array or a generic parameter is treated as a reference.
		if (type == null || type is IArrayType || type is IGenericArgument || type is IGenericParameter)
		{
			return true;
		}
		ITypeReference typeReference = type as ITypeReference;
		if (typeReference == null)
		{
			return false;
		}
		if (typeReference.ValueType)
		{
			return false;
		}
		ElementType elementType = PatternMatcher.GetElementType(type);
		if (elementType != ElementType.End)
		{
			// Among primitive types, only string and object are references.
			return elementType == ElementType.String || elementType == ElementType.Object;
		}
		ITypeDeclaration declaration = typeReference.Resolve();
		// A type deriving from System.ValueType or System.Enum is a value type.
		if (declaration != null && declaration.BaseType != null && declaration.BaseType.Namespace == "System" && (declaration.BaseType.Name == "ValueType" || declaration.BaseType.Name == "Enum"))
		{
			return false;
		}
		// An unresolved Decimal is a value type, and any other unresolved type is taken as a
		// reference.
		return !(declaration == null && PatternMatcher.MatchTypeName(typeReference, "System", "Decimal"));
	}

	private IType GetExpressionType(IExpression expression)
	{
		return PatternMatcher.InferExpressionType(expression, this.declaringType);
	}

	private static bool IsNullLiteral(IExpression expression)
	{
		ILiteralExpression literal = expression as ILiteralExpression;
		return literal != null && literal.Value == null;
	}

	private static bool IsZeroLiteral(IExpression expression)
	{
		ILiteralExpression literal = expression as ILiteralExpression;
		// 0.Equals matches only an Int32 zero, so neither 0L nor 0.0 matches.
		return literal != null && (0.Equals(literal.Value) || false.Equals(literal.Value));
	}

	private static bool IsVoid(IType type)
	{
		// A missing type counts as void.
		return type == null || PatternMatcher.GetElementType(type) == ElementType.Void;
	}

	private static bool IsDelegateType(IType type)
	{
		ITypeReference typeReference = type as ITypeReference;
		if (typeReference != null)
		{
			if (typeReference.GenericType != null)
			{
				// A constructed generic delegate is checked through its generic type.
				typeReference = typeReference.GenericType;
			}
			ITypeDeclaration declaration = typeReference.Resolve();
			if (declaration != null && declaration.BaseType != null)
			{
				return PatternMatcher.MatchTypeName(declaration.BaseType, "System", "MulticastDelegate");
			}
		}
		return false;
	}

	#endregion
}
