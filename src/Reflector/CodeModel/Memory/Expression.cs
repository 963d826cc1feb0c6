namespace Reflector.CodeModel.Memory
{
	using System;

	/// <summary>
	/// Base for expression nodes; the IL offset starts as c_NotSet (-1).
	/// </summary>
	public abstract class Expression : IExpression, IHasIlOffset
	{
		/// <summary>
		/// Opens the parameter list of a lambda in ToString; LambdaExpression closes it.
		/// </summary>
		internal const string LambdaSymbol = "(";

		private int m_ilOffset = -1;

		protected Expression()
		{
		}

		public virtual int IlOffset
		{
			get
			{
				return this.m_ilOffset;
			}
			set
			{
				this.m_ilOffset = value;
			}
		}

		/// <summary>
		/// Subclasses override this to report the earliest offset among their parts.
		/// </summary>
		public virtual int StartIlOffset
		{
			get
			{
				return this.IlOffset;
			}
		}
	}
}
