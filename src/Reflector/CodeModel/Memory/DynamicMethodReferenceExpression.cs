/*
 * Models a dynamically bound method reference as a target expression and a method name, with
 * elided IL offsets and compile-time type positions kept alongside. Equality and hashing rest on
 * the name and target, and ToString renders "target.name". StartIlOffset takes the earlier of the
 * node's own offset and its target's offset.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class DynamicMethodReferenceExpression : Expression, IDynamicMethodReferenceExpression, IExpression, IHasIlOffset, IElidedOffsetInfo
	{
		private string methodName;
		private IExpression target;
		public string MethodName
		{
			get
			{
				return this.methodName;
			}
			set
			{
				if (this.methodName != value)
				{
					this.methodName = value;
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
		/// <summary>
		/// Compares the method name first with string Equals, and compares the target only when the
		/// names match.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDynamicMethodReferenceExpression other = default;
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			other = obj as IDynamicMethodReferenceExpression;
			if (other != null)
			{
				if (this.MethodName.Equals(other.MethodName))
				{
					return this.Target.Equals(other.Target);
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Uses only the name, which Equals requires to match.
		/// </summary>
		public override int GetHashCode()
		{
			return this.MethodName.GetHashCode();
		}
		public override string ToString()
		{
			System.IO.StringWriter sw = default;
			string result = default;
			sw = new System.IO.StringWriter();
			try
			{
				sw.Write(this.Target.ToString());
				sw.Write(".");
				sw.Write(this.MethodName);
				result = sw.ToString();
			}
			finally
			{
				if (sw != null)
				{
					((System.IDisposable) sw).Dispose();
				}
			}
			return result;
		}
		/// <summary>
		/// A negative offset counts as none. Base -1 with target 4 gives 4, base 10 with target 4
		/// gives 4, and base 2 with target 4 keeps 2. A null target leaves the base offset.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = default, targetOffset = default;
				offset = base.StartIlOffset;
				if (this.target != null)
				{
					targetOffset = this.target.StartIlOffset;
					if (targetOffset >= 0)
					{
						if (offset < 0 || targetOffset < offset)
						{
							offset = targetOffset;
						}
					}
				}
				return offset;
			}
		}
		/// <summary>
		/// Created by the first AddElidedOffset call; while it is null, no offsets have been
		/// recorded.
		/// </summary>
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
		/// Adds to the offsets already held rather than replacing them; a null source is ignored.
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
