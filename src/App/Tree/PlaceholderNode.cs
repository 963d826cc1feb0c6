namespace App.Tree
{
    /// <summary>
    /// Base of the nodes of a member inherited from a base type; activating one selects the
    /// member's own declaration. The member is the node's value.
    /// </summary>
    internal class PlaceholderNode : ServiceTreeNode
    {
        protected Reflector.CodeModel.IMemberReference GetItem()
        {
            return (Reflector.CodeModel.IMemberReference)this.Value;
        }

        protected void SetItem(Reflector.CodeModel.IMemberReference value)
        {
            this.Value = value;
        }
    }
}
