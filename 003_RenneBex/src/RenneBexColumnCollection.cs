using System;
using System.Linq;
using System.Windows.Forms;

namespace RenneBex
{
    public partial class RenneBexColumnCollection : ListView.ColumnHeaderCollection, IRenneBexColumnCollection
    {
        private readonly CysarenBaseShellListView _owner;
        /// <summary>
        /// Counts only columns added through the AddHeader overloads; Clear resets it and RemoveAt
        /// lowers it for columns with a non-negative ShellIndex.
        /// </summary>
        private int _columnsCount;

        internal int GetShellColumnCount() => _columnsCount;

        /// <summary>
        /// Source of ids for custom columns added without a valid ShellColumnId; it only grows
        /// until Clear.
        /// </summary>
        private int _nextCustomShellIndex = -1;

        /// <summary>
        /// Starts at 0, so the result is 0 for an empty collection or when every ShellIndex is
        /// negative.
        /// </summary>
        internal int GetMaxShellIndex()
        {
            int retVal = 0;
            foreach (RenneBexColumnHeader ch in this)
            {
                if (ch.ShellIndex > retVal)
                    retVal = ch.ShellIndex;
            }

            return retVal;
        }

        /// <summary>
		/// Sets the owner control for this collection to <paramref name="owner"/>.
		/// </summary>
		/// <param name="owner"></param>
		public RenneBexColumnCollection(CysarenBaseShellListView owner)
            : base(owner)
        {
            _nextCustomShellIndex = 0;
            _owner = owner;
        }


        /// <summary>
		/// Overridden, this function just passes <paramref name="pValue" /> to Add(RenneBexColumnHeader pValue). To achieve reliable behaviour, this function
		/// shouldn't be used. Instead, use <see cref="Add(RenneBex.RenneBexColumnHeader)">Add(RenneBexColumnHeader pValue)</see>
		/// </summary>
		/// <param name="pValue"></param>
		/// <returns></returns>
		[Obsolete("Use Add(RenneBexColumnHeader) instead")]
		public override int Add(ColumnHeader pValue)
        {
            RenneBexColumnHeader cysarenHeader = pValue as RenneBexColumnHeader;
            // A plain ColumnHeader is wrapped in a RenneBexColumnHeader and passed back
            // through this method, so it still gets a custom id.
            if (cysarenHeader is null)
            {
                RenneBexColumnHeader newHeader = new RenneBexColumnHeader(pValue);
                return Add(newHeader);
            }

            // Every column added here ends up with a valid id, which the id lookup and Remove rely
            // on.
            if (cysarenHeader.ShellColumnId.IsInvalid())
            {
                // Create custom column
                cysarenHeader.ShellColumnId = SHCOLUMNID.CreateCustomColumnID(_nextCustomShellIndex++);
            }

            return base.Add(pValue);
        }

        /// <summary>
		/// Adds a new column (represented by <paramref name="pValue"/>) to the collection. Another form of Add that is used to add instances of RenneBexColumnHeader to the collection. The next free
		/// free position is used for inserting it.
		/// </summary>
		/// <param name="pValue"></param>
		/// <returns></returns>
		public int Add(RenneBexColumnHeader pValue)
        {
            return Add((ColumnHeader)pValue);
        }

        /// <summary>
		/// Shortcut property to return the column at a certain index in the collection.
		/// </summary>
		public new RenneBexColumnHeader this[int pIndex] => (RenneBexColumnHeader)base[pIndex];

        /// <summary>
		/// Shortcut property to return the item that has a certain name. Matching columns are those whose Text property matches <paramref name="pKey"/>.
		/// </summary>
		public new RenneBexColumnHeader this[string pKey] => (RenneBexColumnHeader)base[pKey];

        /// <summary>
		/// Shortcut property to return a column with a certain shell id. Matching columns are those representing a shell detail
		/// with a certain id.
		/// </summary>
		public RenneBexColumnHeader this[SHCOLUMNID pShellColumnId] => GetColumnBySHColumnID(pShellColumnId);

        /// <summary>
		/// Clears the collection of its elements. Additionally, resets the
		/// custom shell column id.
		/// </summary>
		public override void Clear()
        {
            base.Clear();
            // Custom ids restart from 0 only once no column could still hold an earlier one.
            _nextCustomShellIndex = 0;
            _columnsCount = 0;
        }

        /// <summary>
		/// Removes a column from the container. Does nothing when <paramref name="pIndex"/> is out of range.
		/// </summary>
		/// <param name="pIndex"></param>
		public override void RemoveAt(int pIndex)
        {
            // Runs before the range checks, so an out-of-range index still has this effect.
            _owner.RecreateHandleIfNeeded();
            if (pIndex < 0)
                return;
            if (pIndex > Count - 1)
                return;

            RenneBexColumnHeader col = this[pIndex];
            _owner.BeginUpdate();
            try
            {
                // The remembered width is stored under ShellIndex for the current folder, so
                // reopening that folder can restore it; custom columns with a negative ShellIndex
                // are not stored.
                if (col.ShellIndex >= 0)
                {
                    _owner.GetColumnPropertiesCache().GetState(_owner.ShellBrowser.FolderIdList).GetColumnWidths()[col.ShellIndex] = col.Width;
                    _columnsCount--;
                }

                // The column leaves the list before the sub-items at the same position are removed
                // from each item; the items are laid out at EndUpdate, once both are gone.
                base.RemoveAt(pIndex);

                foreach (ShellListBaseItem item in _owner.Items)
                {
                    item.RemoveSubItem(pIndex);
                }
            }
            finally
            {
                _owner.EndUpdate();
                _owner.FinalizeColumnVisibilityChange();
                _owner.UpdateHeaderContextMenuChecks(col.ShellColumnId);
            }
        }

        /// <summary>
		/// Shows a column by adding or inserting it. Returns null when the callee
		/// attempts to insert a column that is not in the collection and it failed
		// adding it to the collection.
		/// </summary>
		/// <param name="pShellColumnId"></param>
		/// <returns></returns>
		public RenneBexColumnHeader Show(SHCOLUMNID pShellColumnId)
        {
            return Show(pShellColumnId, -1);
        }

        /// <summary>
        /// Returns the column of that id, adding it at pPosition (appended when out of range) if it is not shown.
        /// </summary>
        public RenneBexColumnHeader Show(SHCOLUMNID pShellColumnId, int pPosition)
        {
            RenneBexColumnHeader retVal = GetColumnBySHColumnID(pShellColumnId);
            return retVal ?? AddHeader(pPosition, pShellColumnId);
        }

        public RenneBexColumnHeader Add(SHCOLUMNID pShellColumnId)
        {
            // Passing Count puts the column after the last one.
            return Show(pShellColumnId, Count);
        }

        #region Helper functions

        private RenneBexColumnHeader AddHeader()
        {
            RenneBexColumnHeader retVal = new RenneBexColumnHeader();
            try
            {
                // Goes through Add so a custom id is given if needed; on failure the new header is
                // disposed and the exception rethrown.
                Add(retVal);
            }
            catch
            {
                retVal?.Dispose();
                throw;
            }

            return retVal;
        }

        private RenneBexColumnHeader InsertHeader(int index)
        {
            RenneBexColumnHeader retVal = new RenneBexColumnHeader();
            try
            {
                // Calls the base Insert directly, so the custom id is given here as in Add.
                if (retVal.ShellColumnId.IsInvalid())
                    retVal.ShellColumnId = SHCOLUMNID.CreateCustomColumnID(_nextCustomShellIndex++);
                base.Insert(index, retVal);
            }
            catch
            {
                retVal?.Dispose();
                throw;
            }

            return retVal;
        }

        private RenneBexColumnHeader AddNewOrExistingHeader(int pPosition)
        {
            RenneBexColumnHeader retVal = null;

            // A position below 0 or at or past Count appends; otherwise the column is inserted
            // there. For example, with 3 columns, position 3 or -1 appends and 1 inserts.
            if (pPosition < 0 || pPosition > Count - 1)
                retVal = AddHeader();
            else
                retVal = InsertHeader(pPosition);

            return retVal;
        }

        #endregion

        /// <summary>
        /// Adds a custom column to the end of the column collection.
        /// </summary>
        /// <param name="pShellIndex"></param>
        /// <returns></returns>
        public RenneBexColumnHeader AddHeader(int pShellIndex)
        {
            return AddHeader(-1, pShellIndex);
        }

        /// <summary>
		/// Creates a custom column.
		/// </summary>
		/// <returns></returns>
		public RenneBexColumnHeader AddHeader(int pPosition, int pShellIndex)
        {
            // The header is added before ShellIndex is set, so it receives a custom id while
            // ShellIndex is still unset.
            RenneBexColumnHeader retVal = AddNewOrExistingHeader(pPosition);

            retVal.ShellIndex = pShellIndex;
            _columnsCount++;
            // Initialization ends only once the header's identity is set.
            retVal.SetInitializing(false);
            return retVal;
        }

        public RenneBexColumnHeader AddHeader(SHCOLUMNID pShellColumnId)
        {
            return AddHeader(-1, pShellColumnId);
        }

        public RenneBexColumnHeader AddHeader(int pPosition, SHCOLUMNID pShellColumnId)
        {
            // Returns null for the invalid id and adds nothing.
            if (pShellColumnId == SHCOLUMNID.ShellColumnInvalid)
                return null;

            RenneBexColumnHeader retVal = AddNewOrExistingHeader(pPosition);
            retVal.ShellColumnId = pShellColumnId;

            _columnsCount++;

            retVal.SetInitializing(false);
            return retVal;
        }

        public RenneBexColumnHeader GetColumnByShellIndex(int pShellIndex)
        {
            if (pShellIndex >= 0)
            {
                int i = 0;

                while (true)
                {
                    // Returns null once the scan passes the last column with no match.
                    if (i > Count - 1 || i < 0)
                        return null;

                    if (this[i].ShellIndex == pShellIndex)
                        break;

                    i++;
                }

                return this[i];
            }

            return null;
        }

        public RenneBexColumnHeader GetColumnBySHColumnID(SHCOLUMNID pShellColumnId)
        {
            int num;
            // Scans to the first column with that id; if there is none, num ends at Count and null
            // is returned.
            for (num = 0; (num <= Count - 1) && this[num].ShellColumnId != pShellColumnId; ++num)
            {
            }
            return ((num >= 0) && (num <= Count - 1)) ? this[num] : null;
        }

        public bool HasCustomColumns()
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (IsCustomColumn(i))
                    return true;
            }

            return false;
        }

        public bool IsCustomColumn(int pIndex)
        {
            if (pIndex >= 0)
            {
                if (pIndex <= Count - 1)
                {
                    // A negative ShellIndex marks a custom column; indices out of range count as
                    // not custom.
                    return this[pIndex].ShellIndex < 0;
                }
            }

            return false;
        }

        public RenneBexColumnHeader Insert(int pIndex, SHCOLUMNID pShellColumnId)
        {
            return Show(pShellColumnId, pIndex);
        }

        public void Remove(RenneBexColumnHeader pHeader)
        {
            if (pHeader is null)
                return;
            // The name column is never removed here.
            if (pHeader.ShellColumnId == SHCOLUMNID.ShellColumnName)
                return;

            RemoveAt(pHeader.Index);
        }

        public void Remove(SHCOLUMNID pShellColumnId)
        {
            Remove(this[pShellColumnId]);
        }
    }
}
