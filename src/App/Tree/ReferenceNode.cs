namespace App.Tree
{
	/// <summary>
	/// Base of the nodes of a member declared in the tree; the member is the node's value.
	/// </summary>
	internal class ReferenceNode : ServiceTreeNode
	{
		protected Reflector.CodeModel.IMemberDeclaration GetDeclaration()
		{
			return (Reflector.CodeModel.IMemberDeclaration)this.Value;
		}

		protected void SetDeclaration(Reflector.CodeModel.IMemberDeclaration value)
		{
			this.Value = value;
		}
	}
}
