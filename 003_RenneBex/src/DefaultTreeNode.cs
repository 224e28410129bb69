/*
 * An empty TreeNode subclass with only a parameterless constructor.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RenneBex
{
	internal class DefaultTreeNode : TreeNode
	{
		public DefaultTreeNode()
		{
		}
	}
}
