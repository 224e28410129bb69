/*
 * Shows a single shell object as a list view row, starting from an id list relative to the view's
 * folder and, optionally, an absolute one. The constructor only stores ids and the folder flag.
 * CompleteDetails must run afterwards to set the icon or thumbnail, tooltip, colour, ghosting and
 * column text, and it hands the result to the view through InvokeAddItemArgs. It runs under a lock
 * and does nothing once DetailsCompleted is set. If the icon number comes back as 0 outside a
 * thread pass, the work is re-queued once on the view's UI thread. UpdateColumns fills the
 * sub-items through a ShellBrowser built from the view's FolderIdList plus the relative id, and
 * ColumnInfoAvailable stops it from repeating until Update(true) resets it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using ShellApi;

namespace RenneBex
{
    [DebuggerDisplay("FullPath={FullPath} IsFolder={IsFolder} Checked={CheckState}")]
    public partial class ShellListItem : ShellListBaseItem, IShellItem
    {
        /// <summary>
        /// Passes a null absolute id list, so the absolute list stays unset until
        /// UpdateOverlayIndex derives it from the view's current folder.
        /// </summary>
        public ShellListItem(ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder) : this(null, p_ItemIdList, p_Text, p_IsFolder)
        {            
        }

        /// <summary>
        /// No shell query happens here; only ids, the folder flag and the overlay-update flag are
        /// stored, which keeps construction cheap on the worker thread.
        /// </summary>
        public ShellListItem(ItemIdList p_AbsoluteItemIdList, ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder) : base(p_Text)
        {
            m_UpdateOverlayIndexImmediately = true;

            m_AbsoluteItemIdList = p_AbsoluteItemIdList;

            m_RelativeItemIdList = p_ItemIdList;

            m_IsFolder = p_IsFolder;
        }

        public ShellListView ListView
        {
            // A direct cast, so a null base ListView stays null, but a base list view of any other
            // type throws InvalidCastException.
            get { return (ShellListView)base.ListView; }
        }

        /// <summary>
        /// a new folder is created
        /// </summary>
        /// <param name="p_FolderName"></param>
        public bool CreateFolder(string p_FolderName)
        {
            // Returns false without touching the disk for non-folder items and for items not yet
            // in a view; true only reports that the create call was made.
            if (!IsFolder)
                return false;

            if (ListView== null)
                return false;

            // The new folder goes under this item's path, e.g. FullPath "C:\Data" and name "New"
            // give "C:\Data\New"; the view's ShowErrorMessages setting is passed through to the
            // native call.
            NativeMethods.CreateDirectory(
                System.IO.Path.Combine(FullPath, p_FolderName),
                ListView.ShowErrorMessages);

            return true;
        }

        public DataObject GetDataObject()
        {
            // The ShellBrowser is disposed as soon as it has produced the data object.
            using (ShellBrowser l_ShellBrowser = new ShellBrowser(AbsoluteItemIdList))
                return l_ShellBrowser.GetDataObject();
        }

        /// <summary>
        /// after the shell item is created the next step is to complete the item.
        /// This method must be called during initially populating the list.
        /// 
        /// CompleteDetails is not executed during the constructor because the
        /// constructor is called in the worker thread to populate the list.
        /// </summary>
        public override void CompleteDetails(CysarenBaseShellListView listView)
        {
            // Passes isThread false, so an icon number of 0 makes this first pass re-queue itself
            // through InvokeCompleteDetails.
            CompleteDetails(listView, AbsoluteItemIdList, false);
        }

        /// <summary>
        /// the shell item could change and its details must change, ie: the thumbnail
        /// </summary>
        internal void Update(bool Force)
        {
            // Without the reset, the ColumnInfoAvailable guard in UpdateColumns would return at
            // once and nothing would be refreshed.
            if (Force != false)
                ResetColumnInfo();

            UpdateColumns();
        }

        internal override void UpdateColumns()
        {
            // An index of -1 is never equal to a column number, so every column is refreshed.
            UpdateColumns(-1);
        }

        /// <summary>
        /// A non-negative index limits the refresh to that single column.
        /// </summary>
        internal override void UpdateColumns(int index)
        {
            /// <summary>
            /// if true then the columns have already been refreshed during this refresh
            /// </summary>
            if (ColumnInfoAvailable == true)
                return;

            if (ShellListView == null)
                return;

            if (ShellListView.FolderIdList == null)
                return;

            // The absolute id is rebuilt from the view's folder on each call, so it follows the
            // folder the view currently shows.
            using (ShellBrowser l_ShellBrowser = new ShellBrowser(
                ShellListView.FolderIdList.Concat(RelativeItemIdList)))
            {
                if ((ShellListView.ViewState == ViewState.Details) ||
                    (ShellListView.ViewState == ViewState.Tile))
                {
                    InvokeUpdateFilterThumbnailDecoderInfo(ShellListView);

                    // Starts at 1 because column 0 holds the item text. With index 3, only column
                    // 3 is read, and custom columns are always left to their own code.
                    for (int i = 1; i < ShellListView.Columns.Count; i++)
                    {
                        if (index >= 0)
                        {
                            if (i != index)
                                continue;
                        }

                        if (ShellListView.IsCustomColumn(i))
                            continue;

                        // The column's Tag must hold a boxed int column number, or the unboxing
                        // cast throws.
                        int columnType = (int)ShellListView.Columns[i].Tag;

                        if (ShellBrowser.IsVistaOrLater)
                        {
                            // On Vista or later, the number is mapped to an SHCOLUMNID, and the
                            // raw value is also kept in VariantColumnTexts at the slot
                            // GetVariantColumnTextsIndex gives for this column.
                            SHCOLUMNID l_shColumnID = l_ShellBrowser.GetShColumnIdFromColumnNumber(columnType);
                            SubItems[i].Text =
                                l_ShellBrowser.GetColumnText(l_shColumnID, false, out VariantColumnTexts[GetVariantColumnTextsIndex(i)]);
                        }
                        else
                        {
                            SubItems[i].Text =
                                l_ShellBrowser.GetColumnText(columnType, false);
                        }
                    }
                }

                /// <summary>
                /// set icons
                /// </summary>
                if (ShellListView.ViewState != ViewState.Thumbnails)
                {
                    // Outside thumbnail view, a generic folder or file icon is set; Details and
                    // List use the small image list, and every other view uses the large one.
                    if (l_ShellBrowser.IsFolder)
                    {
                        int folderIconIndex = -1;
                        if ((ShellListView.ViewState == ViewState.Details) ||
                            (ShellListView.ViewState == ViewState.List))
                        {
                            folderIconIndex =
                                SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.SmallIcons);
                        }
                        else
                        {
                            folderIconIndex =
                                SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.LargeIcons);
                        }
                    
                        SetImageIndex(folderIconIndex);
                    }
                    else
                        SetImageIndex(
                            SystemImageListHelper.GetFileDefaultIconNumber());
                }

                if (ShellListView.ShowOverlayIcons)
                {
                    /// <summary>
                    /// OVERLAY INDEX
                    /// </summary>
                    int overlayIndex = l_ShellBrowser.GetOverlayIndex();

                    // Any negative overlay index is stored as -1.
                    if (overlayIndex > -1)
                        OverlayImage = overlayIndex;
                    else
                        OverlayImage = -1;
                }
            }
            // Set even when the view is neither Details nor Tile, so later calls do nothing until
            // Update(true) or ResetColumnInfo clears it.
            ColumnInfoAvailable = true;
        }

        internal override void UpdateOverlayIndex()
        {
            // Only fills a missing absolute id list by joining the view's folder and the relative
            // id; an item with no view keeps it null.
            if (m_AbsoluteItemIdList == null)
            {
                if (ListView == null)
                    return;

                m_AbsoluteItemIdList = ListView.FolderIdList.Concat(m_RelativeItemIdList);
            }
        }

        /// <summary>
        /// Silently drops the retry when there is no view, no window handle, or the view is being
        /// disposed.
        /// </summary>
        private void InvokeCompleteDetails(CysarenBaseShellListView listView, ItemIdList itemIdList)
        {
            if (listView == null)
                return;

            if (listView.IsHandleCreated == false)
                return;

            /// <summary>
            /// WM_DISPOSE
            /// </summary>
            if (listView.Disposing != false)
                return;

            // Calls directly on the UI thread and otherwise posts with BeginInvoke. Either way
            // isThread is true, so a second icon number of 0 is accepted instead of re-queued
            // again.
            if (listView.InvokeRequired == false)
                CompleteDetails(listView, itemIdList, true);
            else
            {
                listView.BeginInvoke(new InvokeCompleteDetailsDelegate(CompleteDetails),
                    new object[] { listView, itemIdList, true });
            }
        }

        /// <summary>
        /// complete details of the item - typically the item has just been added - now the rest of the item
        /// can be completed.
        /// </summary>
        internal void CompleteDetails(CysarenBaseShellListView listView, ItemIdList itemIdList, bool isThread)
        {
            // Unlike the other guards, a null view throws instead of returning.
            if (listView == null)
                throw new ArgumentNullException("listView");

            // The lock keeps the worker-thread and UI-thread passes for this item one at a time.
            // Because DetailsCompleted is checked inside it, the second of two queued passes
            // returns without work.
            lock (this)
            {
                /// <summary>
                /// this can happen within a multi-threaded execution of the form
                /// </summary>
                if (DetailsCompleted != false)
                    return;

                // A view that is not a ShellListView is ignored without setting DetailsCompleted.
                if ((listView as ShellListView) == null)
                    return;

                ShellListBaseItem.Details l_AddItemArgs =
                    new ShellListBaseItem.Details();

                using (ShellBrowser l_ShellBrowser = new ShellBrowser())
                {
                    // A given absolute id wins. Otherwise the folder is read from the view at this
                    // moment and the relative id is resolved inside it.
                    if (itemIdList != null)
                    {
                        l_ShellBrowser.AbsoluteItemIdList = itemIdList;
                    }
                    else
                    {
                        /// <summary>
                        /// NOTE: the ItemIdList set is relative to the FolderIdList, and 
                        ///       the FolderIdList is taken from the listView which can change
                        ///       as this thread is being processed. so we take the FolderIdList
                        ///       of the listView here.
                        /// </summary>
                        l_ShellBrowser.FolderIdList = ((ShellListView)listView).FolderIdList;

                        ///<summary>
                        /// this switches to an item that happens within the folder
                        /// </summary>
                        l_ShellBrowser.ItemIdList = m_RelativeItemIdList;
                    }

                    /// <summary>
                    /// get the icon
                    /// </summary>
                    l_AddItemArgs.ToolTipText = string.Empty;

                    int l_IconIndex = l_ShellBrowser.IconNumber;

                    // An icon number of 0 on the first pass is treated as not ready. Returning
                    // here leaves DetailsCompleted false and releases the lock, so the queued pass
                    // can finish the item.
                    if (l_IconIndex == 0)
                    {
                        if (isThread == false)
                        {
                            InvokeCompleteDetails(listView, itemIdList);
                            return;
                        }
                    }

                    /// <summary>
                    /// get the image lists
                    /// </summary>
                    SystemImageListHelper systemImageListHelper = ((ShellListView)listView).SystemImageListHelper;
                    System.Windows.Forms.ImageList thumbnailImageList = ((ShellListView)listView).ThumbnailImageList;

                    // Ordinary items get an icon or thumbnail, check state, colour and ghosting;
                    // the parent entry only gets a tooltip and a folder image.
                    if (IsParentFolderItem == false)
                    {
                        if (((ShellListView)listView).ViewState == ViewState.Thumbnails)
                        {
                            // The icon is drawn as a bitmap at the thumbnail image list's size,
                            // with the view's border colour.
                            using (Image l_image = systemImageListHelper.GetIconAsBitmap(
                                l_IconIndex,
                                thumbnailImageList.ImageSize,
                                ((ShellListView)listView).ThumbnailBorderColor,
                                ((ShellListView)listView).ViewState == ViewState.ExtraLargeIcons))
                            {
                                /// <summary>
                                /// this makes the listview look at the thumbnails of
                                /// the imagelist, and not the imagelist icon
                                /// </summary>
                                l_AddItemArgs.ImageIndex = -1;

                                // The bitmap is disposed when the using block ends, just after
                                // this call returns.
                                InvokeSetThumbnailImage(
                                    thumbnailImageList,
                                    (l_image as Bitmap),
                                    l_ShellBrowser);
                            }
                        }
                        else
                        {
                            /// <summary>
                            /// show icons
                            /// </summary>
                            l_AddItemArgs.ImageIndex = l_IconIndex;
                        }

                        /// <summary>
                        /// show the check boxes that have been 'checked'
                        /// </summary>
                        if (((ShellListView)listView).CheckBoxes != false)
                        {
                            // Check state is refreshed on the view's thread, posted if this pass
                            // runs elsewhere.
                            if (((ShellListView)listView).InvokeRequired != false)
                            {
                                ((ShellListView)listView).BeginInvoke(
                                    new RefreshCheckStateDelegate(RefreshCheckState));
                            }
                            else
                                RefreshCheckState();
                        }

                        /// <summary>
                        /// Colour Files
                        /// </summary>
                        if (l_ShellBrowser.IsCompressed() != false)
                        {
                            // Color.Empty turns colouring off. Encrypted is checked after
                            // compressed, so an item that is both gets the encrypted colour.
                            if (((ShellListView)listView).ShowColorCompressed != Color.Empty)
                            {
                                ForeColor = ((ShellListView)listView).ShowColorCompressed;
                            }
                        }

                        if (l_ShellBrowser.IsEncrypted() != false)
                        {
                            if (((ShellListView)listView).ShowColorEncrypted != Color.Empty)
                            {
                                ForeColor = ((ShellListView)listView).ShowColorEncrypted;
                            }
                        }

                        // Either attribute, ghosted or hidden, is enough to mark the row ghosted.
                        if (l_ShellBrowser.HasAttributes(
                            SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN) != false)
                        {
                            // does a similar job as 'Uses20PercentTransparency'
                            l_AddItemArgs.Ghosted = true;
                        }
                    }
                    else
                    {
                        /// <summary>
                        /// the .. 'parent folder'...
                        /// </summary>
                        int l_ParentIconIndex = -1;

                        // The tooltip shows the parent's folder path, or the special folder's name
                        // when that path is empty.
                        l_AddItemArgs.ToolTipText =
                            (string.IsNullOrEmpty(l_ShellBrowser.Folder) == false) ?
                                l_ShellBrowser.Folder :
                                l_ShellBrowser.SpecialFolder.ToString();

                        if (((ShellListView)listView).ViewState == ViewState.Thumbnails)
                        {
                            using (Image l_image = systemImageListHelper.GetIconAsBitmap(
                                SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.LargeIcons),
                                thumbnailImageList.ImageSize,
                                ((ShellListView)listView).ThumbnailBorderColor,
                                ((ShellListView)listView).ViewState == ViewState.ExtraLargeIcons))
                            {
                                // If the browser can move to the parent, the thumbnail is set for
                                // it. If not, the generic folder bitmap is added to the thumbnail
                                // list and its new index is used.
                                if (l_ShellBrowser.SelectParent() != false)
                                {
                                    InvokeSetThumbnailImage(
                                        thumbnailImageList,
                                        (Bitmap)l_image,
                                        l_ShellBrowser);
                                }
                                else
                                {
                                    l_ParentIconIndex =
                                        thumbnailImageList.Images.Add(
                                            (Bitmap)l_image,
                                            Color.Transparent);
                                }
                            }
                        }
                        else
                        {
                            // In non-thumbnail views the parent row uses the small folder icon
                            // number.
                            l_ParentIconIndex =
                                SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.SmallIcons);
                        }

                        // Only a positive index is applied, so 0 or -1 leaves ImageIndex at its
                        // default value.
                        if (l_ParentIconIndex > 0)
                        {
                            l_AddItemArgs.ImageIndex = l_ParentIconIndex;
                        }
                    }
                }

                // Column text is filled before the arguments reach the view, so the row shows up
                // complete.
                UpdateColumns(-1);

                /// <summary>
                /// update the list view
                /// </summary>
                InvokeAddItemArgs(listView, l_AddItemArgs);

                // Set only after a full pass, so any early return above leaves the item open to a
                // later call.
                DetailsCompleted = true;
            }
        }

        public bool IsParentFolderItem
        {
            // A type test, true only for ShellListParentFolderItem and types derived from it.
            get { return (this is ShellListParentFolderItem); }
        }

        public ShellListView ShellListView
        {
            // An as-cast, so this is null when the base view is not a ShellListView.
            get { return base.ShellListView as ShellListView; }
        }

        /// <summary>
        /// Virtual so that derived items can fix the value; the parent folder item always returns
        /// true and ignores the setter.
        /// </summary>
        internal virtual bool UpdateOverlayIndexImmediately
        {
            get { return m_UpdateOverlayIndexImmediately; }
            set { m_UpdateOverlayIndexImmediately = value; }
        }

        public bool IsFolder
        {
            get { return m_IsFolder; }
        }

        public object[] VariantColumnTexts
        {
            // Returns the live array that UpdateColumns writes into, not a copy.
            get { return m_VariantColumnTexts; }
        }
    }

    /// <summary>
    /// Event arguments for adding a ShellListItem, passing the item to the generic base.
    /// </summary>
    public class AddItemEventArgs : AddItemEventArgsBase<ShellListItem>
    {
        public AddItemEventArgs(ShellListItem aItem): base(aItem)
        {
        }
    }
}
