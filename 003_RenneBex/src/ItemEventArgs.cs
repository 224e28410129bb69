/*
 * Event data carrying one IShellItem-constrained item, exposed read-only through Item.
 */
using System;

namespace RenneBex
{
	public class ItemEventArgs<LIST_ITEM> : EventArgs
		where LIST_ITEM : IShellItem
	{
		private LIST_ITEM m_Item;

		public LIST_ITEM Item
		{
			get { return m_Item; }
		}
		
		public ItemEventArgs(LIST_ITEM aItem)
		{
			m_Item = aItem;
		}
	}
}
