/*
 * Binds the generic check-state change arguments to ShellTreeNode, forwarding the node and its old
 * state.
 */
namespace RenneBex
{
	public class NodeCheckStateChangedEventArgs : ItemCheckStateChangedEventArgs<ShellTreeNode>
	{
		public NodeCheckStateChangedEventArgs(ShellTreeNode node, CheckState oldCheckState) : base(node, oldCheckState)
		{
		}
	}
}
