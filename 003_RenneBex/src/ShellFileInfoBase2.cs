namespace RenneBex
{
	/// <summary>
	/// Tool-tip state of one shell item that is handed through a work item: the info tip is read from the
	/// shell (which may be slow) on the worker thread the first time DisplayText is asked for.
	/// </summary>
	internal class ShellFileInfoBase2
	{
		private readonly ItemIdList m_ItemIdList;
		private string m_DisplayText;

		public ShellFileInfoBase2(ItemIdList itemIdList)
		{
			m_ItemIdList = itemIdList;
		}

		public ItemIdList ItemIdList
		{
			get { return m_ItemIdList; }
		}

		/// <summary>
		/// The info tip of the item, string.Empty when the item has none or is invalid.
		/// </summary>
		public string DisplayText
		{
			get
			{
				if (m_DisplayText == null)
				{
					m_DisplayText = string.Empty;
					if (m_ItemIdList != null && !m_ItemIdList.IsInvalid)
					{
						using (ShellBrowser browser = new ShellBrowser())
						{
							browser.AbsoluteItemIdList = m_ItemIdList;
							m_DisplayText = browser.GetInfoTip() ?? string.Empty;
						}
					}
				}
				return m_DisplayText;
			}
			set { m_DisplayText = value; }
		}
	}
}
