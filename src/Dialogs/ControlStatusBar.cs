using System;
using System.Collections;
using System.Windows.Forms;
using Reflector;

namespace Dialogs
{
	/// <summary>
	/// The main window's status bar: its text, and the controls that panes put into it while they
	/// work, such as a progress bar.
	/// </summary>
	internal sealed class ControlStatusBar : StatusBar, IStatusBar
	{
		private ControlList controls;

		public ControlStatusBar()
		{
			this.controls = new ControlList(this);
		}

		/// <summary>
		/// Implemented explicitly, so through IStatusBar the wrapper is seen, while this.Controls
		/// stays the Windows Forms collection.
		/// </summary>
		IControlCollection IStatusBar.Controls
		{
			get
			{
				return this.controls;
			}
		}

		private sealed class ControlList : IControlCollection
		{
			private Control owner;

			public ControlList(Control owner)
			{
				this.owner = owner;
			}

			public void Add(Control value)
			{
				// Every added control is docked to the right edge, so the status text keeps the
				// left side.
				value.Dock = DockStyle.Right;
				this.owner.Controls.Add(value);
			}

			public void Remove(Control value)
			{
				this.owner.Controls.Remove(value);
			}

			public bool Contains(Control value)
			{
				return this.owner.Controls.Contains(value);
			}

			/// <summary>
			/// Indexing, Count and enumeration cover all child controls of the bar, not only those
			/// added through this list.
			/// </summary>
			public Control this[int index]
			{
				get
				{
					return this.owner.Controls[index];
				}
			}

			public int Count
			{
				get
				{
					return this.owner.Controls.Count;
				}
			}

			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// The collection is not synchronized, and the wrapper itself serves as its lock
			/// object.
			/// </summary>
			public object SyncRoot
			{
				get
				{
					return this;
				}
			}

			public void CopyTo(Array array, int index)
			{
				((ICollection)this.owner.Controls).CopyTo(array, index);
			}

			public IEnumerator GetEnumerator()
			{
				return this.owner.Controls.GetEnumerator();
			}
		}
	}
}
