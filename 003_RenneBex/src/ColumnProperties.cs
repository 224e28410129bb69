/*
 * Holds one view's column settings: the sort column, an initialized flag, the visible columns and
 * a width for each local column index. Every width starts at the hidden-column width of
 * CysarenBaseShellListView, so a column counts as hidden until a width is stored.
 */
namespace RenneBex
{
	class ColumnProperties
	{
		private SHCOLUMNID m_SortColumnShellId;
		private bool m_Initialized;
		private int[] m_ColumnWidths;
		private SHCOLUMNID[] m_VisibleColumns;
		private int m_MaxLocalColumnIndex = 289;

		public ColumnProperties(SHCOLUMNID pInitialSortColumn)
		{
			m_SortColumnShellId = pInitialSortColumn;
			IsInitialized = false;
			// The array is sized once here, so the default 289 gives 290 slots; setting
			// MaxLocalColumnIndex later does not resize it.
			m_ColumnWidths = new int[m_MaxLocalColumnIndex + 1];

			for (int i = 0; i < m_ColumnWidths.Length; i++)
			{
				m_ColumnWidths[i] = CysarenBaseShellListView.CysarenHiddenColumnWidth;
			}
		}

		public SHCOLUMNID SortColumnShellId
		{
			get
			{
				return m_SortColumnShellId;
			}

			set
			{
				m_SortColumnShellId = value;
			}
		}

		public bool IsInitialized
		{
			get
			{
				return m_Initialized;
			}

			set
			{
				m_Initialized = value;
			}
		}

		public int MaxLocalColumnIndex
		{
			get
			{
				return m_MaxLocalColumnIndex;
			}

			set
			{
				m_MaxLocalColumnIndex = value;
			}
		}

		public int[] ColumnWidths
		{
			get
			{
				return m_ColumnWidths;
			}
		}

		public SHCOLUMNID[] VisibleColumns
		{
			get
			{
				return m_VisibleColumns;
			}

			set
			{
				m_VisibleColumns = value;
			}
		}
	}
}
