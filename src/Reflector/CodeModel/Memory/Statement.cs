/*
 * Base for statements that holds an IL offset, which is -1 until set and which StartIlOffset
 * reports unless overridden.
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public abstract class Statement : IStatement
	{
		private int ilOffset = -1;

		public virtual int IlOffset
		{
			get
			{
				return ilOffset;
			}
			set
			{
				ilOffset = value;
			}
		}

		public virtual int StartIlOffset
		{
			get
			{
				return IlOffset;
			}
		}
	}
}
