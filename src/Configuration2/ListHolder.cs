using System.Collections;
using System.Windows.Forms;

using Reflector;
using Reflector.CodeModel;

namespace Configuration2 {
	/// <summary>
	/// Holds an empty extension list; nothing is added here.
	/// </summary>
	sealed class ListHolder : IComposablePathRegistry, IPathRegistry {
		public ListHolder()
		{
		}

		private System.Collections.ArrayList extensions=new System.Collections.ArrayList();
	}
}
