/*
 * Represents one shell item as a row of a ShellListView. It holds an absolute and a relative item
 * id list plus a folder flag, and fills the detail-column subitem texts from a ShellBrowser,
 * either at once or after a worker-thread item has preloaded some properties. The
 * ColumnInfoAvailable flag stops repeated filling, and UpdateSubitems can reset the column state
 * before refilling. Each SubItems entry has a matching cached value in VariantColumnTexts, and
 * RemoveSubItem keeps the two aligned. GetDetails adds overlay icons and colours for compressed or
 * encrypted items.
 */
using System;
using RenneBex;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using RenneBex.IO;

namespace RenneBex
{
    [DebuggerDisplay("FullPath={FullPath} IsFolder={IsFolder} Checked={CheckState}")]
    public class ShellListItem : ShellListBaseItem, IShellItem
    {
        /// <summary>
        /// True if the overlay icon is set right away rather than loaded in the background.
        /// </summary>
        internal virtual bool UpdateOverlayIndexImmediately { get; set; } = true;

        /// <summary>
        /// Passes a null absolute list; GetItemPidls builds it later from the view's FolderIdList.
        /// </summary>
        public ShellListItem(ItemIdList p_ItemIdList, String p_Text, Boolean p_IsFolder) : this(null, p_ItemIdList, p_Text, p_IsFolder)
        { }

        public ShellListItem(ItemIdList p_AbsoluteItemIdList, ItemIdList p_ItemIdList, String p_Text, Boolean p_IsFolder) : base(p_Text)
        {
            AbsoluteItemIdList_Internal = p_AbsoluteItemIdList;
            RelativeItemIdList_Internal = p_ItemIdList;
            IsFolder = p_IsFolder;
        }

        private Boolean m_StillExists = true;
        public ShellListView ListView { get { return (ShellListView)base.ListView; } }

        public Boolean CreateFolder(String p_FolderName)
        {
            // Returns false only when the item is not a folder or has no view; otherwise the
            // directory is created under FullPath, and any errors are reported according to the
            // view's ShowErrorMessages setting.
            if (!IsFolder || ListView == null) { return false; }
            ShellHelpers.DragDropNative.CreateDirectoryOrWarn(RenneBex.IO.Path.Combine(this.FullPath, p_FolderName), ListView.ShowErrorMessages);
            return true;
        }

        public DataObject GetDataObject()
        {
            // The ShellBrowser is disposed as soon as the data object has been obtained.
            using (ShellBrowser sb = new ShellBrowser(AbsoluteItemIdList)) { return sb.GetDataObject(); }
        }

        internal void UpdateSubitems(Boolean pResetColumnState)
        {
            if (pResetColumnState) { ResetColumnState(); }
            FillSubitems();
        }

        internal override void FillSubitems()
        {
            FillSubitems(-1);
        }

        internal void FillSubitemsAsync(Boolean pAsynchronous)
        {
            // Returns early when the columns are already filled, when there is no view, or when
            // the view has no folder list.
            if (this.ColumnInfoAvailable) { return; }
            ShellListView slv = this.ShellListView;
            if (slv == null) { return; }
            ItemIdList AbsolutePidl = this.ShellListView.FolderIdList;
            if (AbsolutePidl == null) { return; }
            if (!pAsynchronous)
            {
                FillSubitems();
                return;
            }
            // Only one pending work item per item is allowed; eItemIdListWorkItemCompleted clears
            // ItemIdListWorkItem so a later call can queue another.
            if (ItemIdListWorkItem != null) { return; }
            ItemIdList SimplePidl = this.AbsoluteItemIdList;
            Int32 lWorkItemTag = slv.EnsureWorkItemTag();
            // The worker callback only reads the name, size and volume free size properties of the
            // absolute list, warming them so that the refill in eItemIdListWorkItemCompleted finds
            // them; the current SynchronizationContext and the view's work item tag go along with
            // it.
            GUIWaitCallbackWorkItem wi = new GUIWaitCallbackWorkItem(
                SimplePidl,
                lWorkItemTag,
                SynchronizationContext.Current,
                delegate(Object p_PcidlObject)
                {
                    ItemIdList l_PcidlObject = p_PcidlObject as ItemIdList;
                    if (!ItemIdList.IsNullOrInvalid(l_PcidlObject))
                    {
                        l_PcidlObject.GetPropertyValue(SHCOLUMNID.ShellColumnName);
                        l_PcidlObject.GetPropertyValue(SHCOLUMNID.ShellColumnSize);
                        l_PcidlObject.GetPropertyValue(SHCOLUMNID.ShellColumnVolumeFreeSize);
                    }
                }, eItemIdListWorkItemCompleted);
            ItemIdListWorkItem = wi;
            WorkerThreadPool.Instance.AddWorkItem(wi);
        }

        /// <summary>
        /// A pColumnIndex of -1 fills every column, while a value of 0 or more fills only that
        /// column. The flag is still set at the end, so the remaining columns are not filled by
        /// later calls until the column state is reset.
        /// </summary>
        internal override void FillSubitems(Int32 pColumnIndex)
        {
            if (!ColumnInfoAvailable)
            {
                // Leaves ColumnInfoAvailable unset when there is no view or folder list, so a
                // later call can try again.
                if (ShellListView == null || ShellListView.FolderIdList == null) { return; }
                using (ShellBrowser sb = new ShellBrowser(ShellListView.FolderIdList.Concat(this.RelativeItemIdList)))
                {
                    // Other view states fill nothing, yet the flag below is still set.
                    if (ShellListView.ViewState == ViewState.Details || ShellListView.ViewState == ViewState.Tile)
                    {
                        Int32 lColumnNumber;
                        this.PrepareSubitems(ShellListView);
                        // Starts at 1 because column 0 shows the item's own text. Custom columns
                        // are skipped because they have no shell column number.
                        for (Int32 li = 1; li < ShellListView.Columns.Count; li++)
                        {
                            if (pColumnIndex >= 0 && li != pColumnIndex)
                            {
                                continue;
                            }
                            if (ShellListView.IsCustomColumn(li))
                            {
                                continue;
                            }
                            lColumnNumber = (Int32)ShellListView.Columns[li].Tag;       //lColumnNumber is a ShellColumnNumber!
                            if (ShellBrowserBase.IsVistaOrLater)
                            {
                                // On Vista or later, the column number is mapped to an SHCOLUMNID
                                // and the raw value is stored in VariantColumnTexts[li] for
                                // GetVariantValue.
                                SHCOLUMNID lShColumnId = sb.GetShColumnIdFromColumnNumber(lColumnNumber);
                                this.SubItems[li].Text = sb.GetColumnText(lShColumnId, false, out this.VariantColumnTexts[li]);
                            }
                            else
                            {
                                this.SubItems[li].Text = sb.GetColumnText(lColumnNumber, false);
                            }
                        }
                    }
                }
            }
            ColumnInfoAvailable = true;
        }

        protected internal override void RemoveSubItem(Int32 pPosition)
        {
            // Positions outside SubItems are ignored.
            if (pPosition < 0 || pPosition > (SubItems.Count - 1)) { return; }
            SubItems.RemoveAt(pPosition);
            Object[] lVariantColumnsTexts = VariantColumnTexts;
            // Shifts later cached values left by one and shrinks the array, so index i still
            // matches SubItems[i]. For example, removing position 2 from a 5-entry array moves
            // entries 3 and 4 to 2 and 3, leaving 4 entries.
            for (Int32 li = pPosition + 1; li < lVariantColumnsTexts.Length; li++)
            {
                lVariantColumnsTexts[li - 1] = lVariantColumnsTexts[li];
            }
            Array.Resize(ref lVariantColumnsTexts, lVariantColumnsTexts.Length - 1);
            VariantColumnTexts = lVariantColumnsTexts;
        }

        protected override Details GetDetails(CysarenBaseShellListView pListView)
        {
            Details lDetails = base.GetDetails(pListView);
            ShellListView s = pListView as ShellListView;
            if (s != null)
            {
                ShellListView l_ShellListView;
                if ((l_ShellListView = pListView as ShellListView) != null)
                {
                    ItemIdList lAbsPidl = this.AbsoluteItemIdList;
                    // Both overlay indexes are -1 when the view hides overlay icons.
                    lDetails.OverlayIndex = l_ShellListView.ShowOverlayIcons ? SystemImageList.GetOverlayIndex(lAbsPidl) : -1;
                    lDetails.OverlayImageIndex = l_ShellListView.ShowOverlayIcons ? SystemImageList.GetIconIndexOfOverlay(lAbsPidl) : -1;
                    if (l_ShellListView.ShowColorCompressed != Color.Empty && lAbsPidl.HasAttributes(SFGAOF.SFGAO_COMPRESSED))
                    {
                        this.ForeColor = l_ShellListView.ShowColorCompressed;
                    }
                    // Checked after compression, so an item that is both compressed and encrypted
                    // gets the encrypted colour.
                    if (l_ShellListView.ShowColorEncrypted != Color.Empty && lAbsPidl.HasAttributes(SFGAOF.SFGAO_ENCRYPTED))
                    {
                        this.ForeColor = l_ShellListView.ShowColorEncrypted;
                    }
                }
            }
            return (lDetails);
        }

        internal override void GetItemPidls()
        {
            // Builds the absolute list lazily by joining the view's folder list with the relative
            // list; it stays null while the item has no view.
            ItemIdList l_Pidl = this.AbsoluteItemIdList_Internal;
            if (l_Pidl == null)
            {
                if (this.ListView != null)
                {
                    AbsoluteItemIdList_Internal = ListView.FolderIdList.Concat(this.RelativeItemIdList_Internal);
                }
            }
        }
        
        public override object GetVariantValue(SHCOLUMNID pColumnId, Boolean pForceLoading)
        {
            // Returns null before Vista. The name column is answered from Text; other columns
            // return the cached value at the column's index once subitems are filled, else fall
            // back to the base lookup.
            if (!ShellBrowserBase.IsVistaOrLater) { return (null); }
            if (pColumnId == SHCOLUMNID.ShellColumnName) { return (this.Text); }
            if (this.ShellListView != null && this.ShellListView.InternalColumns != null && ColumnInfoAvailable && m_VariantColumnTexts != null)
            {
                Int32 lIndex = -1;
                RenneBexColumnHeader lItemColumn = this.ShellListView.InternalColumns.GetColumnBySHColumnID(pColumnId);
                if (lItemColumn != null)
                {
                    lIndex = lItemColumn.Index;
                }
                if (lIndex >= 0 && m_VariantColumnTexts.Length > lIndex)
                {
                    return (m_VariantColumnTexts[lIndex]);
                }
            }
            return (base.GetVariantValue(pColumnId, pForceLoading));
        }

        public Boolean IsParentFolderItem { get { return (this is PlaceholderShellItem); } }

        public ShellListView ShellListView { get { return base.ShellListView as ShellListView; } }

        internal virtual Boolean StillExists { get { return m_StillExists; } set { m_StillExists = value; } }

        private Boolean m_IsFolder;
        public override Boolean IsFolder { get { return m_IsFolder; } internal set { m_IsFolder = value; } }

        private void eItemIdListWorkItemCompleted(Object p_Sender, GUIWorkItemCompletedEventArgs p_EventArgs)
        {
            // Refills only while the item still belongs to a view, but clears the pending work
            // item in every case.
            ShellListView l_ShellListView = this.ListView;
            if (l_ShellListView != null)
            {
                FillSubitems();
            }
            ItemIdListWorkItem = null;
        }
    }
}
