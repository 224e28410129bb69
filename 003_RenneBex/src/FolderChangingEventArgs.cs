/*
 * Cancelable event arguments that carry the ID list of a folder, which is set only by the internal
 * constructor.
 */
using System.ComponentModel;

namespace RenneBex
{

	public class FolderChangingEventArgs : CancelEventArgs
	{
		internal FolderChangingEventArgs(ItemIdList a)
		{
			m_FolderIdList = a as ItemIdList;
		}

		private ItemIdList m_FolderIdList = null;
		public ItemIdList FolderIdList
		{
			get { return m_FolderIdList; }
		}
	}
}
