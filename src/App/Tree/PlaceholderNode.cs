namespace App.Tree
{
    /// <summary>
    /// Empty subclass; it adds nothing to ServiceTreeNode.
    /// </summary>
    internal class PlaceholderNode : ServiceTreeNode
    {
    }
}
