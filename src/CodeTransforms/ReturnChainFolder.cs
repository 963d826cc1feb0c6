/*
 * Folds a trailing run of if statements, each with an empty else and a then holding only a return,
 * together with the block's final return, into one return of nested conditional expressions. The
 * base transformer handles nested statements first, and statements before the run are kept ahead
 * of the new return.
 */
namespace CodeTransforms {

	using Reflector.CodeModel;
	using Reflector.CodeModel.Memory;
	using CodeModelCopying;

	internal sealed class ReturnChainFolder : CodeModelTransformer {
		
		// Methods
		public override IStatement TransformBlockStatement(IBlockStatement block) {
			IStatement iStatement = base.TransformBlockStatement(block);
			// Folding needs at least one statement besides the final return.
			if (block.Statements.Count > 1) {
				int lastIndex = block.Statements.Count - 1;
				IMethodReturnStatement finalReturn = block.Statements[lastIndex] as IMethodReturnStatement;
				if (finalReturn == null) {
					return iStatement;
				}
				int start = 0;
				bool flag = false;
				// Tries each start index from the front, so the first start whose whole tail
				// qualifies gives the longest foldable run; if none qualifies, start ends at
				// lastIndex and flag stays false.
				while ((start < (block.Statements.Count - 1)) && !flag) {
					flag = true;
					for (int index = start; (index < lastIndex) && flag; index++) {
						IConditionStatement statement = block.Statements[index] as IConditionStatement;
						if (statement == null) {
							flag = false;
						}
						if (flag && (statement.Else.Statements.Count != 0)) {
							flag = false;
						}
						if (flag && (statement.Then.Statements.Count != 1)) {
							flag = false;
						}
						if (flag && !(statement.Then.Statements[0] is IMethodReturnStatement)) {
							flag = false;
						}
					}
					if (!flag) {
						start++;
					}
				}
				if (flag) {
					IExpression expression = finalReturn.Expression;
					// Builds from the bottom up so the earliest if becomes the outermost choice;
					// for [s0, if (a) return x; if (b) return y; return z] start is 1 and the
					// result is return a ? x : (b ? y : z).
					for (int index = lastIndex - 1; index >= start; index--) {
						IConditionExpression conditionExpression = new ConditionExpression();
						IConditionStatement conditionStatement = block.Statements[index] as IConditionStatement;
						conditionExpression.Condition = conditionStatement.Condition;
						conditionExpression.Then = ((IMethodReturnStatement) conditionStatement.Then.Statements[0]).Expression;
						conditionExpression.Else = expression;
						expression = conditionExpression;
					}
					IMethodReturnStatement returnStatement = new MethodReturnStatement();
					returnStatement.Expression = expression;
					IBlockStatement result = new BlockStatement();
					// Statements before the run are copied in their original order ahead of the
					// new return.
					for (int index = 0; index < start; index++) {
						result.Statements.Add(block.Statements[index]);
					}
					result.Statements.Add(returnStatement);
					return result;
				}
			}
			return iStatement;
		}
	}
}
