/*
 * Models a dynamically bound property read as a target expression plus a property name, and
 * carries elided IL offsets and compile-time type positions. StartIlOffset prefers the target's
 * offset. Equals and GetHashCode key on the name and the target, and ToString writes
 * "target.name".
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class DynamicPropertyReferenceExpression : Expression, IDynamicPropertyReferenceExpression, IExpression, IHasIlOffset, IElidedOffsetInfo
	{
		private IExpression target;
		private string propertyName;
		/// <summary>
		/// Uses the target's offset when it is non-negative, such as 6, and otherwise the base
		/// value; the node's own base offset is not compared against the target's.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = default;
				offset = this.target.StartIlOffset;
				if (offset >= 0)
				{
					return offset;
				}
				else
				{
					return base.StartIlOffset;
				}
			}
		}
		public IExpression Target
		{
			get
			{
				return this.target;
			}
			set
			{
				if (!(this.target == value))
				{
					this.target = value;
				}
			}
		}
		public string PropertyName
		{
			get
			{
				return this.propertyName;
			}
			set
			{
				if (this.propertyName != value)
				{
					this.propertyName = value;
				}
			}
		}
		/// <summary>
		/// Checks the property name before the target, and both must be equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDynamicPropertyReferenceExpression other = default;
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			other = obj as IDynamicPropertyReferenceExpression;
			if (other != null)
			{
				if (!this.PropertyName.Equals(other.PropertyName))
				{
					return false;
				}
				if (!this.Target.Equals(other.Target))
				{
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Built from the name alone, which Equals requires to match.
		/// </summary>
		public override int GetHashCode()
		{
			return this.PropertyName.GetHashCode();
		}
		public override string ToString()
		{
			return this.Target.ToString() + "." + this.PropertyName;
		}
		private System.Collections.ArrayList elidedOffsets = null;
		public void AddElidedOffset(int offset)
		{
			if (this.elidedOffsets == null)
			{
				this.elidedOffsets = new System.Collections.ArrayList();
			}
			this.elidedOffsets.Add(offset);
		}
		/// <summary>
		/// Appends the source's offsets to any already held; a null source adds nothing.
		/// </summary>
		public void CopyElidedOffsets(IElidedOffsetInfo from)
		{
			int offset = default;
			int[] offsets = default;
			int index = default;
			if (from != null)
			{
				offsets = from.GetElidedOffsets();
				index = default;
				for (; index < offsets.Length; index++)
				{
					offset = offsets[index];
					this.AddElidedOffset(offset);
				};
			}
		}
		public int[] GetElidedOffsets()
		{
			if (this.elidedOffsets == null)
			{
				return new int[] {};
			}
			else
			{
				return (int[]) this.elidedOffsets.ToArray(typeof(int));
			}
		}
		/// <summary>
		/// Stored and returned as the same array reference, with no copy made.
		/// </summary>
		private int[] compileTimeTypePositions;
		public int[] CompileTimeTypePositions
		{
			get
			{
				return this.compileTimeTypePositions;
			}
			set
			{
				this.compileTimeTypePositions = value;
			}
		}
	}
}
