/*
 * Holds helper transformers and walkers nested in ControlFlowSimplifier for rewriting expression
 * trees. PendingList turns closure field reads into shared local variables, one per captured name.
 * CountedExpression counts the nodes equal to a target expression, and ExpressionPair swaps each
 * such node for a fresh copy of a replacement. ExpressionRewriter turns matched
 * Delegate.CreateDelegate calls into lambdas.
 */
using System.Collections;
using CodeModelCopying;
using Reflector.CodeModel;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed class PendingList : CodeModelTransformer
		{
			/// <summary>
			/// Names of captured variables, matched against field names with ArrayList.Contains, so
			/// strings compare by value.
			/// </summary>
			private ArrayList pendingItems = new ArrayList();
			/// <summary>
			/// Names in the order their variables were first created.
			/// </summary>
			private ArrayList completedItems = new ArrayList();
			/// <summary>
			/// Maps each name to its variable; the Hashtable indexer gives null for an unseen name,
			/// which triggers creation below.
			/// </summary>
			private Hashtable itemIndex = new Hashtable();

			public PendingList(ICollection items)
			{
				pendingItems.AddRange(items);
			}

			/// <summary>
			/// In the body of an anonymous method, a field of the closure whose name is one of the
			/// captured names is read as the captured variable itself; every use of one name shares
			/// one variable.
			/// </summary>
			public override IExpression TransformFieldReferenceExpression(IFieldReferenceExpression expression)
			{
				string name = expression.Field.Name;
				if (expression.Target is IThisReferenceExpression && pendingItems.Contains(name))
				{
					IVariableDeclaration variable = (IVariableDeclaration)itemIndex[name];
					if (variable == null)
					{
						variable = new Reflector.CodeModel.Memory.VariableDeclaration();
						variable.Name = name;
						variable.VariableType = expression.Field.FieldType;
						variable.Symbol = true;
						itemIndex[name] = variable;
						completedItems.Add(name);
					}
					// A new reference node is built for each use, and it keeps the IL offset of
					// the field read it replaces.
					IVariableReferenceExpression reference = PatternMatcher.CreateVariableReferenceExpression(variable);
					reference.IlOffset = expression.IlOffset;
					return reference;
				}
				return base.TransformFieldReferenceExpression(expression);
			}

			internal sealed class ListWrapper : CodeModelWalker
			{
				private IList wrappedList = new ArrayList();

				public ListWrapper(IList list)
				{
					wrappedList = list;
				}
			}
		}

		private sealed class CountedExpression : CodeModelWalker
		{
			private IExpression expression;
			private int count;

			public CountedExpression(IExpression expression)
			{
				this.expression = expression;
			}

			public int Count
			{
				get
				{
					return this.count;
				}
			}

			/// <summary>
			/// Matching continues into the matched node's children, so for target a in (a + a) the
			/// count ends at 2.
			/// </summary>
			public override void VisitExpression(IExpression value)
			{
				if (value != null && value.Equals(this.expression))
				{
					this.count++;
				}
				base.VisitExpression(value);
			}
		}

		private sealed class ExpressionPair : CodeModelTransformer
		{
			private IExpression leftOperand;
			private IExpression rightOperand;

			public ExpressionPair(IExpression leftOperand, IExpression rightOperand)
			{
				this.leftOperand = leftOperand;
				this.rightOperand = rightOperand;
			}

			/// <summary>
			/// Each match of the left operand is replaced with its own copy of the right one.
			/// </summary>
			public override IExpression TransformExpression(IExpression value)
			{
				if (value != null && value.Equals(this.leftOperand))
				{
					// A separate copy for each match keeps the replaced sites from sharing one
					// node.
					return new ModelCopier().TransformExpression(this.rightOperand);
				}
				return base.TransformExpression(value);
			}
		}

		private sealed class EmptyRewriter : RewriterBase
		{
			public EmptyRewriter()
			{
			}
		}

		private sealed partial class ExpressionRewriter : RewriterBase
		{
			public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression value)
			{
				IMethodDeclaration methodDeclaration = (IMethodDeclaration)GetCurrentMethod();
				// A lambda replaces the call only when this pattern matches and RewriteExpression
				// yields one; otherwise the call gets the default transform.
				if (PatternMatcher.IsInvokeOfMethod(value, "System.Delegate", 0, "CreateDelegate", 1, 2))
				{
					ILambdaExpression lambdaExpression = RewriteExpression(value) as ILambdaExpression;
					if (lambdaExpression != null)
					{
						return lambdaExpression;
					}
				}
				return base.TransformMethodInvokeExpression(value);
			}
		}
	}
}
