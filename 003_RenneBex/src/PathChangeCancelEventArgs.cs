using System.ComponentModel;

namespace RenneBex
{
	/// <summary>
	/// Data of the BeforePathChange event; setting Cancel keeps the current path.
	/// </summary>
	public class PathChangeCancelEventArgs : CancelEventArgs
	{
		private readonly ItemIdList m_ItemIdList;

		public PathChangeCancelEventArgs(ItemIdList itemIdList)
		{
			m_ItemIdList = itemIdList;
		}

		/// <summary>
		/// The path that is about to be selected.
		/// </summary>
		public ItemIdList ItemIdList
		{
			get { return m_ItemIdList; }
		}
	}
}
