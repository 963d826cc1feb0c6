/*
 * Models the `this` reference: every IThisReferenceExpression equals every other, so the hash is a
 * constant zero and ToString always yields "this".
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class ThisReferenceExpression : Expression, IThisReferenceExpression
	{
		#region Object Overrides and Operators

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			IThisReferenceExpression reference = obj as IThisReferenceExpression;
			if (reference != null)
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			return "this";
		}

		#endregion
	}
}
