using System.Collections;
using System.Windows.Forms;

using Reflector;
using Reflector.CodeModel;

namespace Configuration2 {
	/// <summary>
	/// Joins the path registries of the shell, the tree and its active node: a path is registered
	/// when one of them registers it, and registering a path runs it in each of those.
	/// </summary>
	sealed class ListHolder : IComposablePathRegistry, IPathRegistry {
		public ListHolder()
		{
		}

		public void AddRegistry(IPathRegistry registry)
		{
			this.extensions.Add(registry);
		}

		public void RemoveRegistry(IPathRegistry registry)
		{
			this.extensions.Remove(registry);
		}

		/// <summary>
		/// Works on a copy of the list, because a command may change the active node and with it
		/// the registries held here.
		/// </summary>
		public void RegisterPath(string path)
		{
			foreach (IPathRegistry registry in this.extensions.ToArray())
			{
				if (registry.IsPathRegistered(path))
				{
					registry.RegisterPath(path);
				}
			}
		}

		public bool IsPathRegistered(string path)
		{
			foreach (IPathRegistry registry in this.extensions)
			{
				if (registry.IsPathRegistered(path))
				{
					return true;
				}
			}
			return false;
		}

		private System.Collections.ArrayList extensions=new System.Collections.ArrayList();
	}
}
