/*
 * Pairs a tree node with the object that raised the update; both are fixed at construction and
 * exposed read-only.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
	public class UpdateFolderEventArgs : EventArgs
	{
		private ShellTreeNode node;

		private object sender;

		public ShellTreeNode Node
		{
			get
			{
				return this.node;
			}
		}

		public object Sender
		{
			get
			{
				return this.sender;
			}
		}

		public UpdateFolderEventArgs(object p_Sender, ShellTreeNode p_Node)
		{
			this.sender = p_Sender;
			this.node = p_Node;
		}
	}
}
