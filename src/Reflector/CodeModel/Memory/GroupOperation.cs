/*
 * Holds a query "group item by key" clause as two expressions. Equality needs both to match, while
 * the hash uses Key alone, which stays consistent with Equals. Both must be set before comparing,
 * hashing or printing.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class GroupOperation : IGroupOperation
	{
		public IExpression Item
		{
			get
			{
				return this.item;
			}
			set
			{
				this.item = value;
			}
		}
		public IExpression Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}
		public override int GetHashCode()
		{
			return this.Key.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			IGroupOperation instance = obj as IGroupOperation;
			if(instance != null)
			{
				if(!this.Item.Equals(instance.Item))
					return false;

				if(!this.Key.Equals(instance.Key))
					return false;
				
				return true;
			}
			return false;
		}
		public override string ToString()
		{
			return "group " + this.Item.ToString() + " by " + this.Key.ToString();
		}

		private IExpression item;
		private IExpression key;
	}
}
