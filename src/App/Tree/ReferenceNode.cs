namespace App.Tree
{
	/// <summary>
	/// Empty base type.
	/// </summary>
	internal class ReferenceNode : ServiceTreeNode
	{
	}
}
