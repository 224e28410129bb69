namespace RenneBex
{
	/// <summary>
	/// Has no members of its own; it is a distinct node type that other code can test for.
	/// </summary>
	internal class DummyHasChildrenTreeNode : System.Windows.Forms.TreeNode
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public DummyHasChildrenTreeNode()
		{
		}
	}
}
