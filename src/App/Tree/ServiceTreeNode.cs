/*
 * A tree node that keeps its payload in Tag, gets services from the provider of the
 * AssemblyTreeView that owns it, and handles two command paths. Refresh, OnLoading and
 * NotifyLoaded share the m_includeSubItems flag. The first Refresh clears the children and raises
 * OnLoading, whose base version clears the flag, and only after that does NotifyLoaded raise
 * OnLoaded.
 */
using System;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;
using Configuration2;

namespace App.Tree
{
	internal partial class ServiceTreeNode : TreeNode, IServiceProvider, IPathRegistry
	{
        public object GetService(Type service)
        {
            // Before the node is added to a tree, TreeView is null and the next line throws; in a
            // tree of another type the cast throws.
            AssemblyTreeView view = (AssemblyTreeView) base.TreeView;
            return view.GetServiceProvider().GetService(service);
        }

		public object Value
		{
				get
				{
						return base.Tag;
				}
				set
				{
						base.Tag = value;
				}
		}

		public virtual string GetLabel()
		{
				return R.AbstractTreeNode_Computing;
		}

		public virtual void Activate()
		{
		}

		/// <summary>
		/// Every node takes the command that activates the active item, and copy, which puts the
		/// node's text on the clipboard.
		/// </summary>
		public virtual void RegisterPath(string path)
		{
			if (path == Resources2.StringTable.GetString(12348))
			{
				this.Activate();
			}
			if (path == "serShowInWindow")
			{
				Clipboard.SetDataObject(this.Text, true);
			}
		}

		public virtual bool IsPathRegistered(string path)
		{
			return (path == Resources2.StringTable.GetString(12348)) || (path == "serShowInWindow");
		}

		public virtual void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
		}

        public void ClearChildren()
        {
            this.Nodes.Clear();

            OnChildrenCleared(EventArgs.Empty);
        }

		public void Refresh()
		{
				// This only runs while the flag is still set; once base OnLoading has cleared it,
				// later Refresh calls leave the children alone.
				if (m_includeSubItems)
				{
						this.Nodes.Clear();
						OnLoading(EventArgs.Empty);
				}
		}

		public void NotifyLoaded()
		{
				if (!m_includeSubItems)
				{
						OnLoaded(EventArgs.Empty);
				}
		}

		protected virtual void OnChildrenCleared(EventArgs e)
		{
		}

		protected virtual void OnLoaded(EventArgs e)
		{
		}

		/// <summary>
		/// Activating a node shows the code window, which shows the active item.
		/// </summary>
		protected void ShowContent()
		{
			IWindowManager windowManager = (IWindowManager)this.GetService(typeof(IWindowManager));
			windowManager.Windows[Resources2.StringTable.GetString(9954)].Visible = true;
		}

		protected virtual void OnLoading(EventArgs e)
		{
				m_includeSubItems = false;
		}

		private bool m_includeSubItems = true;
	}
}
