/*
 * Presents the columns of a shell view as an editable list by keeping a lazily built cache of
 * ShellViewColumn wrappers next to the shell's IColumnManager. Reads come from the cache, which is
 * filled from the column manager and holds only columns whose name is non-empty. Changes are made
 * by editing the cached list and then sending the full id list to the shell through ApplyColumns.
 * ResetCache drops both the manager and the list, so the next access rebuilds them from the
 * shell's current state. When the view is a system list view, every change is refused and
 * IsReadOnly reports true.
 */
namespace RenneBex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class ShellViewColumns : IList<ShellViewColumn>
    {
        private IShellViewProvider m_iShellViewProvider;
        private IColumnManager m_iColumnManager;
        private bool m_isSystemListView;

        /// <summary>
        /// Built on first access. A system list view lists all columns the shell knows, and any
        /// other view lists only the visible ones. Ids whose name lookup fails or returns an empty
        /// name are skipped.
        /// </summary>
        private List<ShellViewColumn> m_columns {
            get {
                if (m_columnCache == null) {
                    m_columnCache = new List<ShellViewColumn>();
                    IList<SHCOLUMNID> columnIds = GetColumnList(m_isSystemListView);
                    int i = 0;
                    CM_COLUMNINFO? info;

                    for (; i < columnIds.Count; i++) {
                        info = GetColumnInfo(columnIds[i], CM_MASK.CM_MASK_NAME);
                        string name;

                        if ((info != null))
                            name = info.Value.wszName;
                        else
                            name = null;

                        if (!string.IsNullOrEmpty(name))
                            m_columnCache.Add(new ShellViewColumn(this, columnIds[i], name));
                    }
                }
                return m_columnCache;
            } 
        }

        /// <summary>
        /// The column manager is obtained by querying the shell view's IUnknown for IColumnManager.
        /// If the query fails, the field stays null and the next access tries again.
        /// </summary>
        private IColumnManager m_IColumnManager {
            get {
                if (m_iColumnManager == null) {
                    IntPtr unknown = Marshal.GetIUnknownForObject(this.m_iShellViewProvider.GetShellView());

                    //Try to get the IColumnManger
                    IntPtr manager = IntPtr.Zero;
                    Marshal.QueryInterface(unknown, ref ShellApi.IID_IColumnManager, out manager);
                    // The raw IUnknown is released here because only the queried interface is
                    // kept.
                    Marshal.Release(unknown);
                    if (manager != IntPtr.Zero) {
                        m_iColumnManager = (IColumnManager)Marshal.GetObjectForIUnknown(manager);
                        // The runtime wrapper keeps its own reference, so the pointer returned by
                        // QueryInterface can be released.
                        Marshal.Release(manager);
                    }
                }
                return m_iColumnManager;
            }
        }

        private List<ShellViewColumn> m_columnCache;

        internal ShellViewColumns(IShellViewProvider pIShellViewProvider, bool pIsSystemListView)
        {
            this.m_iShellViewProvider = pIShellViewProvider;
            this.m_isSystemListView = pIsSystemListView;
        }

        /// <summary>
        /// The next use of m_columns or m_IColumnManager rebuilds them from the shell.
        /// </summary>
        internal void ResetCache()
        {
            this.m_iColumnManager = null;
            this.m_columnCache = null;
        }

        internal void Reset()
        {
            ResetCache();
        }

        /// <summary>
        /// Asks the shell for the count first and then fills an array of that size. pAllColumns
        /// selects every known column instead of only the visible ones.
        /// </summary>
        internal IList<SHCOLUMNID> GetColumnList(bool pAllColumns)
        {
            CM_ENUM_FLAGS flags = pAllColumns ? CM_ENUM_FLAGS.CM_ENUM_ALL : CM_ENUM_FLAGS.CM_ENUM_VISIBLE;
            uint columnCount = 0;
            this.m_IColumnManager.GetColumnCount(flags, out columnCount);

            SHCOLUMNID[] columnIds = new SHCOLUMNID[columnCount];
            this.m_IColumnManager.GetColumns(flags, columnIds, columnCount);
            return new List<SHCOLUMNID>(columnIds);
        }

        /// <summary>
        /// Replaces the shell's displayed columns with the given ids in the given order. It returns
        /// whether the shell reported success.
        /// </summary>
        private bool ApplyColumns(IColumnManager pColumeManager, IList<SHCOLUMNID> pShellColumnIds)
        {
            // Convert SHCOLUMNID list to an array
            SHCOLUMNID[] ids = new SHCOLUMNID[pShellColumnIds.Count];
            pShellColumnIds.CopyTo(ids, 0);

            // Send to shell
            int hr = pColumeManager.SetColumns(ids, (uint)pShellColumnIds.Count);
            return ShellApi.Succeeded(hr);
        }

        internal CM_COLUMNINFO? GetColumnInfo(SHCOLUMNID pShellColumnId, CM_MASK pMask)
        {
            // cbSize must hold the struct size, and dwMask tells the shell which fields to fill.
            CM_COLUMNINFO info = new CM_COLUMNINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.dwMask = (uint)pMask;

            // The id is copied into a local because it is passed by ref. A failed HRESULT returns
            // null.
            SHCOLUMNID shellColumnId = pShellColumnId;
            if (ShellApi.Succeeded(this.m_IColumnManager.GetColumnInfo(ref shellColumnId, ref info))) {
                return info;
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when the shell gives no info for the column.
        /// </summary>
        protected internal int GetColumnWidth(SHCOLUMNID pShellColumnId)
        {
            int width = 0;
            CM_COLUMNINFO? info = GetColumnInfo(pShellColumnId, CM_MASK.CM_MASK_WIDTH);
            if (info != null) {
                width = info.Value.uWidth;
            }
            return width;
        }

        protected internal string GetColumnName(SHCOLUMNID pShellColumnId)
        {
            string name = null;
            CM_COLUMNINFO? info = GetColumnInfo(pShellColumnId, CM_MASK.CM_MASK_NAME);
            if (info != null) {
                name = info.Value.wszName;
            }
            return name;
        }

        /// <summary>
        /// The current info is read first with the width mask, so the struct sent back has its size
        /// and mask set. Only uWidth is changed, and nothing is sent if the read fails.
        /// </summary>
        protected internal void SetColumnWidth(SHCOLUMNID pShellColumnId, int pNewWidth)
        {
            CM_COLUMNINFO? existing = GetColumnInfo(pShellColumnId, CM_MASK.CM_MASK_WIDTH);
            if (existing != null) {
                CM_COLUMNINFO info = existing.Value;
                info.uWidth = pNewWidth;
                SHCOLUMNID shellColumnId = pShellColumnId;
                int hr = this.m_IColumnManager.SetColumnInfo(ref shellColumnId, ref info);
            }
        }

        /// <summary>
        /// A new struct is built that carries only the name mask, so the shell updates just the
        /// name.
        /// </summary>
        protected internal void SetColumnName(SHCOLUMNID pShellColumnId, string pNewName)
        {
            CM_COLUMNINFO info = new CM_COLUMNINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.dwMask = (uint)CM_MASK.CM_MASK_NAME;
            info.wszName = pNewName;
            SHCOLUMNID shellColumnId = pShellColumnId;
            int hr = this.m_IColumnManager.SetColumnInfo(ref shellColumnId, ref info);
        }

        /// <summary>
        /// Shows a column at pNewIndex, or moves it there if it is already shown. An index of -1
        /// places it after the nearest earlier column in the shell's full order that is displayed.
        /// It returns false for a system list view or for an id the shell does not know.
        /// </summary>
        internal bool ValidateAndChangeColumn(SHCOLUMNID pShellColumnId, int pNewIndex)
        {
            IList<SHCOLUMNID> ids = null;
            int allIndex = 0;
            int oldIndex = 0;
            int i = 0;
            int shownIndex = 0;
            int newPos = 0;

            if (m_isSystemListView) {
                return false;
            }

            // Clearing first makes the full list, the cached list and the positions below reflect
            // the shell's current state.
            ResetCache();
            ids = GetColumnList(true);

            //The column must be known to the shell
            allIndex = ids.IndexOf(pShellColumnId);
            if (allIndex == -1) {
                return false;
            }

            // An index past the end is clamped to Count, which appends.
            newPos = pNewIndex;
            if (newPos > this.m_columns.Count) {
                newPos = this.m_columns.Count;
            } else if (newPos == -1) {
                //Place the column behind the nearest preceding column that is displayed
                newPos = 0;
                // Example: the full order is A,B,C,D, the target is C, and A,D are shown. The loop
                // skips B, finds A at 0 and sets newPos to 1, giving A,C,D. If no earlier column
                // is shown, newPos stays 0.
                for (i = allIndex - 1; i >= 0; i--) {
                    shownIndex = IndexOf(ids[i]);
                    if (shownIndex >= 0) {
                        newPos = shownIndex + 1;
                        break;
                    }
                }
            }

            //Move the column if it is displayed already
            oldIndex = IndexOf(pShellColumnId);
            // If the column is already at the target, nothing is sent to the shell.
            if (oldIndex > -1) {
                if (oldIndex == newPos) {
                    return true;
                }
                // Removing the column at oldIndex moves later items down by one. Example: with
                // A,B,C shown and A moved to 3, newPos becomes 2, and removal gives B,C, then
                // insertion gives B,C,A.
                if (oldIndex < newPos) {
                    newPos--;
                }
                this.m_columns.RemoveAt(oldIndex);
            }

            //Add the new item into the columns list and update to the shell.
            this.m_columns.Insert(newPos, new ShellViewColumn(this, pShellColumnId, null));
            bool value = ApplyColumns(this.m_IColumnManager, this.GetSHColumnIds());
            return value;
        }

        /// <summary>
        /// Shows the column after its nearest displayed predecessor in the shell's order.
        /// </summary>
        public bool Show(SHCOLUMNID pShellColumnId)
        {
            return this.ValidateAndChangeColumn(pShellColumnId, -1);
        }

        /// <summary>
        /// The shell is updated first, and the cached list loses the column only after the shell
        /// accepts the new list.
        /// </summary>
        public bool Hide(SHCOLUMNID pShellColumnId)
        {
            IList<SHCOLUMNID> columnIds = null;

            if (m_isSystemListView) {
                return false;
            } else {
                if (Contains(pShellColumnId) == false) {
                    return false;
                }
            }

            columnIds = GetSHColumnIds();
            columnIds.Remove(pShellColumnId);
            if ((ApplyColumns(this.m_IColumnManager, columnIds)) == false) {
                return false;
            }
            return this.m_columns.Remove(this[this.IndexOf(pShellColumnId)]);
        }

        /// <summary>
        /// The cache is dropped whether or not the shell accepted the list, so the next read
        /// re-queries the shell.
        /// </summary>
        public bool SetColumns(IList<SHCOLUMNID> pShellColumnIds)
        {
            bool value = ApplyColumns(this.m_IColumnManager, pShellColumnIds);
            this.m_columnCache = null;
            return value;
        }

        /// <summary>
        /// Returns a new list in cache order, so callers can edit it without touching the cache.
        /// </summary>
        public IList<SHCOLUMNID> GetSHColumnIds()
        {
            IList<SHCOLUMNID> ids = new List<SHCOLUMNID>();
            foreach (ShellViewColumn column in this.m_columns) {
                ids.Add(column.ShellColumnId);
            }
            return ids;
        }

        public int IndexOf(ShellViewColumn item)
        {
            return this.m_columns.IndexOf(item);
        }

        public int IndexOf(SHCOLUMNID pShellColumnId)
        {
            int i = 0;
            for (i = 0; i <= this.m_columns.Count - 1; i++) {
                SHCOLUMNID value = this.m_columns[i].ShellColumnId;
                if ((value.Equals(pShellColumnId))) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only the item's column id is used, and the wrapper passed in is not stored.
        /// </summary>
        public void Insert(int index, ShellViewColumn item)
        {
            Insert(index, item.ShellColumnId);
        }

        public void Insert(int index, SHCOLUMNID pShellColumnId)
        {
            this.ValidateAndChangeColumn(pShellColumnId, index);
        }

        public void RemoveAt(int index)
        {
            this.Hide(this[index].ShellColumnId);
        }

        public bool Remove(SHCOLUMNID pShellColumnId)
        {
            return this.Hide(pShellColumnId);
        }

        /// <summary>
        /// Direct replacement is not supported. Columns are added or moved through Insert and Add.
        /// </summary>
        public ShellViewColumn this[int index] {
            set { throw new NotSupportedException(); }
            get { return this.m_columns[index]; }
        }

        /// <summary>
        /// Passing Count as the index appends the column at the end.
        /// </summary>
        public void Add(ShellViewColumn pColumn)
        {
            this.ValidateAndChangeColumn(pColumn.ShellColumnId, this.Count);
        }

        public void Add(SHCOLUMNID pShellColumnId)
        {
            this.ValidateAndChangeColumn(pShellColumnId, (this.Count));
        }

        /// <summary>
        /// An empty id list is sent to the shell. The cache is emptied in place only if it has been
        /// built.
        /// </summary>
        public void Clear()
        {
            ApplyColumns(this.m_IColumnManager, new List<SHCOLUMNID>());
            if (m_columnCache != null) {
                m_columnCache.Clear();
            }
        }

        public bool Contains(ShellViewColumn item)
        {
            return this.m_columns.Contains(item);
        }

        public bool Contains(SHCOLUMNID pShellColumnId)
        {
            foreach (ShellViewColumn column in this.m_columns) {
                SHCOLUMNID columnID = column.ShellColumnId;
                if (columnID.Equals(pShellColumnId)) {
                    return true;
                }
            }
            return false;
        }

        public void CopyTo(ShellViewColumn[] array, int arrayIndex)
        {
            this.m_columns.CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return this.m_columns.Count; }
        }

        /// <summary>
        /// This reports the same system list view flag that makes Show, Hide and
        /// ValidateAndChangeColumn return false.
        /// </summary>
        public bool IsReadOnly {
            get { return this.m_isSystemListView; }
        }

        public bool Remove(ShellViewColumn item)
        {
            return this.Remove(item.ShellColumnId);
        }

        public IEnumerator<ShellViewColumn> GetEnumerator()
        {
            return this.m_columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            IEnumerator value = ((IEnumerable)this.m_columns).GetEnumerator();
            return value;
        }

    }
}
