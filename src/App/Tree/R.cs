namespace App.Tree
{
	internal static class R
	{
		public static string AbstractTreeNode_Computing
		{
			get
			{
				// Read by key on each access, so the key must match the entry in the resource
				// table exactly.
				return Configuration2.Resources.GetString("AbstractTreeNode.Computing");
			}
		}
	}
}
