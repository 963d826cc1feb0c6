/*
 * Models indexing into a dynamically bound property reference: the target is an
 * IDynamicPropertyReferenceExpression, and the indices are an expression collection built on first
 * access. Equality walks the target and then each index in order. ToString writes the property
 * reference's own target followed by the bracketed indices. StartIlOffset takes the smallest
 * non-negative offset among the base value and the indices.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class DynamicPropertyIndexerExpression : Expression, IDynamicPropertyIndexerExpression, IExpression, IHasIlOffset, IElidedOffsetInfo
	{
		private IDynamicPropertyReferenceExpression target;
		private IExpressionCollection indices;
		public IDynamicPropertyReferenceExpression Target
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
		/// There is no setter; callers fill the collection returned here, which is created on the
		/// first read and kept from then on.
		/// </summary>
		public IExpressionCollection Indices
		{
			get
			{
				if (this.indices == null)
				{
					this.indices = new ExpressionCollection();
				}
				return this.indices;
			}
		}
		/// <summary>
		/// The indices must match in count and then pairwise by position, so the same indices in a
		/// different order make the nodes unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDynamicPropertyIndexerExpression other = default;
			int index = default;
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			other = obj as IDynamicPropertyIndexerExpression;
			if (other != null)
			{
				if (!this.Target.Equals(other.Target))
				{
					return false;
				}
				if (this.Indices.Count != other.Indices.Count)
				{
					return false;
				}
				index = default;
				for (; index < this.Indices.Count; index++)
				{
					if (!this.Indices[index].Equals(other.Indices[index]))
					{
						return false;
					}
				};
				return true;
			}
			return false;
		}
		/// <summary>
		/// Hashes only the target, which Equals requires to match.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Target.GetHashCode();
		}
		public override string ToString()
		{
			System.IO.StringWriter sw = default;
			int index = default;
			string result = default;
			sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			try
			{
				// Writes Target.Target, the expression the property is read from, so the property
				// name is not part of the text; indices a and b on target x give "x[a, b]".
				sw.Write(this.Target.Target.ToString());
				sw.Write("[");
				index = default;
				for (; index < this.Indices.Count; index++)
				{
					if (index != 0)
					{
						sw.Write(", ");
					}
					sw.Write(this.Indices[index]);
				};
				sw.Write("]");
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
		/// Reads the field rather than Indices, so asking for the offset never creates the
		/// collection. The target's offset is not consulted.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = default;
				IExpression current = default;
				int currentOffset = default;
				System.Collections.IEnumerator enumerator = default;
				System.IDisposable disposable = default;
				offset = base.StartIlOffset;
				if (this.indices != null)
				{
					enumerator = this.indices.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							current = (IExpression) enumerator.Current;
							currentOffset = current.StartIlOffset;
							// A negative running offset is replaced by any index offset, even a
							// negative one; otherwise only a smaller non-negative offset replaces
							// it. Base -1 with indices at 7 and 3 gives 7 and then 3.
							if (offset < 0 || (currentOffset >= 0 && currentOffset < offset))
							{
								offset = currentOffset;
							}
						};
					}
					finally
					{
						// IEnumerator by itself is not disposable, so Dispose runs only when the
						// collection's enumerator also implements IDisposable.
						disposable = enumerator as System.IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
				return offset;
			}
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
		/// <summary>
		/// Returns an empty array when nothing was recorded; otherwise returns a new copy.
		/// </summary>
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
	}
}
