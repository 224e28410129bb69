/*
 * A list view column header tied to a shell column, known either by its index or by its
 * SHCOLUMNID, where -1 and ShellColumnInvalid mark each as unknown. Each getter fills in the
 * missing one lazily through the owning CysarenBaseShellListView's ShellBrowser. When a browser is
 * reachable, setters reload the text, alignment and width through LoadColumnState; otherwise they
 * reset the other value. Hiding sets the width to zero and remembers the previous width for
 * showing again.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RenneBex {
	public class RenneBexColumnHeader : ColumnHeader {
		public static readonly int DefaultColumnWidth = 100;

		private int m_ShellIndex;
		private SHCOLUMNID m_ShellColumnId;
		private int m_FormerWidth;
		private bool m_FixedPosition;
		private bool m_Initializing = true;
		private bool m_Visible;
		CysarenBaseShellListView m_ListView;

		/// <summary>
		/// Finds the owning list view through the non-public OwnerListview property and caches it
		/// only when it is a CysarenBaseShellListView, so the lookup repeats until such an owner
		/// exists.
		/// </summary>
		private CysarenBaseShellListView PrivateListView {
			get {
				CysarenBaseShellListView curList = m_ListView;
				while (curList == null) {
					PropertyInfo OwnerListviewProp = typeof(ColumnHeader).GetProperty("OwnerListview", BindingFlags.NonPublic | BindingFlags.Instance);
					// Mono has no OwnerListview property: its public ListView gives the owner.
					object ownerListView = OwnerListviewProp != null ? OwnerListviewProp.GetValue(this, null) : ListView;
					if (ownerListView is CysarenBaseShellListView) {
						m_ListView = (CysarenBaseShellListView)ownerListView;
					}
					break;
				}
				return m_ListView;
			}
		}

		public int ShellIndex {
			get {
				int idx = m_ShellIndex;
				// The loop always breaks, so it works as a block that can be left early. A lookup
				// runs only while the index is unknown and the id is neither invalid nor custom;
				// otherwise -1 is returned.
				while (idx == -1) {
					if (m_ShellColumnId.IsInvalid() || m_ShellColumnId.IsCustomId()) break;
					if (PrivateListView == null || (object)PrivateListView.ShellBrowser == null) break;
					m_ShellIndex = PrivateListView.ShellBrowser.GetIndexOfShColumnID(m_ShellColumnId);
					break;
				}
				return m_ShellIndex;
			}
			set {
				if (value == m_ShellIndex) return;
				// A real index with a reachable browser is loaded using the width cached for the
				// current folder and returns early. For -1, or with no browser, only the index is
				// stored and the id is reset, so ShellColumnId derives it later.
				switch (value) {
					default:
						if (PrivateListView != null && (object)PrivateListView.ShellBrowser != null) {
							LoadColumnState(PrivateListView.ShellBrowser, value, PrivateListView.GetColumnPropertiesCache().GetSettings(PrivateListView.ShellBrowser.FolderIdList).ColumnWidths[value]);
							return;
						}
						m_ShellIndex = value;
						break;
					case -1:
						m_ShellIndex = value;
						break;
				}
				m_ShellColumnId = SHCOLUMNID.ShellColumnInvalid;
			}
		}

		public SHCOLUMNID ShellColumnId {
			get {
				if (m_ShellColumnId.IsInvalid()) {
					if (PrivateListView != null && (object)PrivateListView.ShellBrowser != null) {
						m_ShellColumnId = PrivateListView.ShellBrowser.GetShColumnIdFromColumnNumber(m_ShellIndex);
					}
					// Index 0 falls back to the name column when no browser supplies an id, for
					// example before the header has an owner.
					if (m_ShellIndex == 0 && m_ShellColumnId.IsInvalid()) {
						m_ShellColumnId = SHCOLUMNID.ShellColumnName;
					}
				}
				return m_ShellColumnId;
			}
			set {
				if (m_ShellColumnId == value) return;
				if (value.IsInvalid()) {
					m_ShellColumnId = value;
					m_ShellIndex = -1;
					return;
				}
				// Custom ids, and ids set while no browser is reachable, are kept with index -1,
				// so IsCustomColumn reports true until ShellIndex resolves a non-custom id.
				if (value.IsCustomId() || PrivateListView == null || (object)PrivateListView.ShellBrowser == null) {
					m_ShellColumnId = value;
					m_ShellIndex = -1;
					return;
				}
				int i = PrivateListView.ShellBrowser.GetIndexOfShColumnID(value);
				// Only indexes 0 to 289 are loaded from the shell; any other result, such as a
				// failed lookup, stores the id but leaves the index as it was.
				if (i >= 0 && i <= 289) {
					LoadColumnState(PrivateListView.ShellBrowser, i, PrivateListView.GetColumnPropertiesCache().GetSettings(PrivateListView.ShellBrowser.FolderIdList).ColumnWidths[i]);
					return;
				}
				m_ShellColumnId = value;
			}
		}

		public bool Visible {
			get { return m_Visible; }
			set {
				if (value == m_Visible) return;
				m_Visible = value;
				// Showing restores the width saved when hiding, or DefaultColumnWidth if that
				// width is not positive.
				if (m_Visible) {
					Width = m_FormerWidth > 0 ? m_FormerWidth : DefaultColumnWidth;
					return;
				}
				m_FormerWidth = Width;
				Width = 0;
			}
		}

		public bool FixedPosition {
			get { return m_FixedPosition; }
			set { m_FixedPosition = value; }
		}

		internal bool IsInitializing() {
			return m_Initializing;
		}

		internal void SetInitializing(bool value) {
			m_Initializing = value;
		}

		public RenneBexColumnHeader() {
			m_ShellIndex = -1;
			m_FormerWidth = DefaultColumnWidth;
			m_Initializing = true;
			m_ShellColumnId = SHCOLUMNID.ShellColumnInvalid;
			m_Visible = true;
		}

		public RenneBexColumnHeader(String text) : this() {
			Text = text;
		}
		public RenneBexColumnHeader(ColumnHeader cloneFrom) : this() {
			Text = cloneFrom.Text;
			Tag = cloneFrom.Tag;
			Width = cloneFrom.Width;
			TextAlign = cloneFrom.TextAlign;
			ImageKey = cloneFrom.ImageKey;
			ImageIndex = cloneFrom.ImageIndex;
		}

		internal void LoadColumnState(ShellBrowser shbrowser, int nCol, int nWidth) {
			if ((object)shbrowser == null || shbrowser.CheckIfValid(false, true) == false) return;
			int i;
			m_ShellIndex = nCol;
			m_ShellColumnId = shbrowser.GetShColumnIdFromColumnNumber(m_ShellIndex);
			Text = shbrowser.GetColumnText(m_ShellIndex, true);
			i = 0;
			TextAlign = shbrowser.GetColumnInfo(m_ShellIndex, out i);
			// The caller's width wins, then the shell's own width from GetColumnInfo, then
			// DefaultColumnWidth. For example, nWidth 0 with a shell width of 80 gives 80.
			Width = nWidth > 0 ? nWidth : i > 0 ? i : DefaultColumnWidth;
			this.Tag = nCol;
		}

		public bool IsCustomColumn() {
			return ShellIndex == -1;
		}
	}
}
