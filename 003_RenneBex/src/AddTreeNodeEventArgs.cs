/*
 * Carries a tree node, and optionally its parent, to event handlers. A handler can set CanAdd to
 * false to veto adding the node; otherwise it stays true.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenneBex
{
	public class AddTreeNodeEventArgs : EventArgs
	{
		private ShellTreeNode node;

		private ShellTreeNode parentNode;

		public ShellTreeNode Node
		{
			get
			{
				return this.node;
			}
		}

		public ShellTreeNode ParentNode
		{
			get
			{
				return this.parentNode;
			}
			private set
			{
				this.parentNode = value;
			}
		}

		/// <summary>
		/// Starts true, so the node is added unless some handler clears the flag.
		/// </summary>
		private bool canAdd = true;

		public AddTreeNodeEventArgs(ShellTreeNode pNode, ShellTreeNode pParent = null)
		{
			this.node = pNode;
			this.ParentNode = pParent;
		}

		[DefaultValue(true)]
		public bool CanAdd
		{
			get
			{
				return this.canAdd;
			}
			set
			{
				this.canAdd = value;
			}
		}

		public string FullPath
		{
			get
			{
				// Reads the wrapped node's path, so a null node throws a NullReferenceException
				// here.
				return this.node.FullPath;
			}
		}
	}
}
