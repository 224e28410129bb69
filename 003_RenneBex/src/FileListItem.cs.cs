/*
 * Represents a file or folder in a file list: it fills its detail columns from the shell object
 * for its path, loads its icon or thumbnail and colour state off the UI thread, and renames it
 * while keeping a hidden extension. FillSubitems fills columns only in Details view or Tile state
 * when the list shows subitems; otherwise it only makes sure the caption is set. When the item id
 * list is invalid or the shell object cannot be opened, SetFixedColumnTexts builds the name,
 * folder, size and type columns from the path string instead. AcquireImageIndecesViaThreadPool
 * queues AsyncShellPropsHelper, which runs CompleteDetails under a lock on the item so that the
 * details work is done once. The cached file size is cleared whenever Path changes.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using RenneBex.IO;

namespace RenneBex
{
    /// <summary>
    /// A list item representing a file or folder. These are the actual items inside of the different views
    /// of a FileList. All additional properties of the item, such as the size or type, are put in the
    /// SubItems collection.
    /// </summary>
    [Serializable()]
    public partial class FileListItem : CustomFileListItem
    {
        /// <summary>
        /// Creates a simple file list item.
        /// </summary>
        /// <param name="p_Caption">Caption of the item.</param>
        public FileListItem(string p_Caption) : base(p_Caption)
        {
            // -1 means the size has not been read yet; the FileSize getter reads it lazily on
            // first access.
            this.m_iFileSize = -1;
        }

        /// <summary>
        /// ColumnInfoAvailable is set to true by both FillSubitems and SetFixedColumnTexts, so a
        /// later call here does nothing until that flag is cleared.
        /// </summary>
        internal void RefreshSubitemsIfNeeded()
        {
            if (!this.ColumnInfoAvailable)
            {
                this.FillSubitems(-1);
            }
        }

        internal override void FillSubitems()
        {
            // -1 means every column is filled.
            this.FillSubitems(-1);
        }

        /// <summary>
        /// Any negative p_Index fills all columns; otherwise only column p_Index is filled. The
        /// loop starts at 1 because column 0 holds the caption.
        /// </summary>
        internal override void FillSubitems(int p_Index)
        {
            FileList flistView = this.ListView as FileList;
            if (flistView == null)
            {
                return;
            }
            View eView = flistView.View;
            // Outside Details view and Tile state, or when the list hides subitems, only the
            // caption matters, and it falls back to the full path when empty.
            if (!((eView == View.Details) || (flistView.ViewState == ViewState.Tile)) || !flistView.ShowsSubitems())
            {
                if (string.IsNullOrEmpty(this.Text))
                {
                    this.Text = this.Path;
                }
                this.FinishFillSubitems();
                return;
            }
            this.PrepareSubitems(flistView);
            // With no valid id list there is no shell object to query, so the texts come from the
            // path alone.
            if (this.AbsoluteItemIdList.IsInvalid)
            {
                this.SetFixedColumnTexts();
                return;
            }

            ShellBrowser folder = null;
            try
            {
                // Opening the shell object also refreshes the cached id lists; the relative list
                // is the last part of the absolute one.
                folder = new ShellBrowser(this.Path);
                this.m_AbsoluteItemIdList = folder.AbsoluteItemIdList;
                this.m_RelativeItemIdList = this.m_AbsoluteItemIdList.LastPart();
            }
            catch (Exception ex)
            {
                // A missing file or folder, or an invalid operation, falls back to path-derived
                // texts; any other exception propagates to the caller.
                if ((ex is FileNotFoundException) || (ex is DirectoryNotFoundException) || (ex is InvalidOperationException))
                {
                    this.SetFixedColumnTexts();
                    return;
                }
                else
                {
                    throw;
                }
            }
            try
            {
                if (string.IsNullOrEmpty(this.Text))
                {
                    this.Text = folder.ObjectName;
                }
                for (int i = 1; i < flistView.Columns.Count; i++)
                {
                    if ((p_Index < 0) || (i == p_Index))
                    {
                        if (!flistView.IsCustomColumn(i))
                        {
                            int index = -1;
                            // For a drive, only the type and size columns get text, read from
                            // fixed shell indexes 1 and 2; other columns end up empty.
                            if (PathCollection.IsDrive(folder.FullPath))
                            {
                                if (flistView.Columns[i].ShellColumnId == SHCOLUMNID.ShellColumnElementType)
                                {
                                    index = 1;
                                }
                                else
                                {
                                    if (flistView.Columns[i].ShellColumnId == SHCOLUMNID.ShellColumnSize)
                                    {
                                        index = 2;
                                    }
                                }
                            }
                            else if (this.FullPath.IndexOf("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // For paths containing $RECYCLE.BIN, the column index is looked up
                                // by column id on this folder instead of using the column's stored
                                // ShellIndex.
                                index = folder.GetIndexOfShColumnID(flistView.Columns[i].ShellColumnId);
                            }
                            else
                            {
                                index = flistView.Columns[i].ShellIndex;
                            }
                            string result = string.Empty;
                            // A negative index leaves the column text empty rather than querying
                            // the shell.
                            if (index >= 0)
                            {
                                result = folder.GetColumnText(index, false);
                            }
                            this.SubItems[i].Text = result;
                        }
                    }
                }
                this.ColumnInfoAvailable = true;
                folder = null;
            }
            finally
            {
                if (folder != null)
                {
                    folder.Dispose();
                }
                // FinishFillSubitems runs here whether the loop completes or throws.
                this.FinishFillSubitems();
            }
        }

        /// <summary>
        /// Fill subitems from the path of this item.
        /// </summary>
        internal void SetFixedColumnTexts()
        {
            FileList flistView = this.ListView as FileList;
            // The caption is replaced with the file name taken from the path.
            this.Text = ShellPathHelper.GetFileName(this.Path);
            // The in-folder column is filled only when its index is above 0, so it never
            // overwrites the caption column.
            if (flistView.InFolderColumnIndex > 0)
            {
                this.SubItems[(int)flistView.InFolderColumnIndex].Text = ShellPathHelper.GetFolder(this.Path);
            }
            if (flistView.Columns[SHCOLUMNID.ShellColumnSize] != null)
            {
                // The size comes straight from the file system and is formatted as a byte-size
                // string.
                this.SubItems[flistView.Columns[SHCOLUMNID.ShellColumnSize].Index].Text = NativeMethods.ByteSizeFormat.GetFileSizeString(FileOperations.GetFileSize(this.Path), false);
            }
            if (flistView.Columns[SHCOLUMNID.ShellColumnElementType] != null)
            {
                // The type text is looked up from the extension and whether the item is a folder.
                this.SubItems[flistView.Columns[SHCOLUMNID.ShellColumnElementType].Index].Text = SystemImageListHelper.GetFileType(ShellPathHelper.GetExtension(this.Path), this.IsFolder);
            }
            this.ColumnInfoAvailable = true;
        }

        public override bool Rename(string p_NewName)
        {
            bool success = false;
            // When extensions are hidden, the original extension is appended to a new name typed
            // without one for the file name on disk. Folders other than .zip archives go through the base rename.
            if (ShellBrowser.FileExtensionsHidden)
            {
                string oldFullPath = this.AbsoluteItemIdList.Path;
                using (ShellBrowser folder = new ShellBrowser(this.AbsoluteItemIdList))
                {

                    if (!folder.IsFolder ||
                      (this.AbsoluteItemIdList.Path.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        try
                        {
                            // use file system directly
                            string newFileName = ShellPathHelper.Combine(ShellPathHelper.GetFolder(oldFullPath), System.IO.Path.HasExtension(p_NewName) ? p_NewName : p_NewName + System.IO.Path.GetExtension(oldFullPath));
                            FileOperations.MoveFile(oldFullPath, newFileName);
                            // The shell object name and Path are updated only after the move
                            // succeeds; setting Path also clears the cached size.
                            folder.ObjectName = newFileName;
                            this.Path = newFileName;
                            this.AfterRename(folder, p_NewName, oldFullPath);
                            success = true;
                        }
                        catch (Exception)
                        {
                            // Any failure of the move or the follow-up updates is reported as
                            // false instead of being thrown.
                            success = false;
                        }
                        return success;
                    }
                }
            }
            // Reached when extensions are shown or the item is a non-zip folder.
            return base.Rename(p_NewName);
        }

        public override void CompleteDetails(CysarenBaseShellListView listView)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");
            SystemImageListHelper sysil;
            int iconID;
            ImageList il;
            FileListItem thisLock = this;
            bool lockTaken = false;
            try
            {
                // lockTaken records whether the monitor was really entered, so the finally block
                // releases it only in that case.
                System.Threading.Monitor.Enter(thisLock, ref lockTaken);
                // The flag is checked inside the lock, so concurrent callers from the thread pool
                // do the work once.
                if (this.DetailsCompleted)
                {
                    return;
                }
                if (this.AbsoluteItemIdList.IsInvalid)
                {
                    // Without a valid id list, the icon is resolved from the path string and no
                    // other details are set.
                    this.InvokeSetImageIndex(SystemImageListHelper.GetIndexFromPath(this.Path));
                    this.DetailsCompleted = true;
                    return;
                }
                // Path is synced from the id list; if it differs, the cached file size is cleared.
                this.Path = this.AbsoluteItemIdList.Path;
                using (ShellBrowser folder = new ShellBrowser(this.AbsoluteItemIdList))
                {
                    FileList flistView = listView as FileList;
                    sysil = flistView.m_LargeImages;
                    iconID = folder.IconNumber;
                    if (flistView.ViewState == ViewState.Thumbnails)
                    {
                        // In Thumbnails state the icon is drawn as a bitmap at the current image
                        // list's size; the bitmap is disposed once it has been handed on.
                        il = flistView.GetCurrentImageList();
                        using (Image img = sysil.GetIconAsBitmap(iconID, il.ImageSize, flistView.ThumbnailBorderColor, flistView.ViewState == ViewState.ExtraLargeIcons))
                        {
                            this.InvokeSetThumbnailImage(il, img, folder);
                        }
                    }
                    else
                    {
                        this.InvokeSetImageIndex(iconID);
                    }

                    if (flistView != null)
                    {
                        if (flistView.CheckBoxes)
                        {
                            // The check state is refreshed through BeginInvoke, so it runs on the
                            // list's UI thread even though this method may run on a worker thread.
                            flistView.BeginInvoke(new MethodInvoker(this.RefreshCheckState));
                        }
                        if (flistView.ShowColorCompressed != Color.Empty)
                        {
                            if (folder.IsCompressed())
                            {
                                this.ForeColor = flistView.ShowColorCompressed;
                            }
                        }
                        // This test follows the compressed one, so an item that is both compressed
                        // and encrypted ends up in the encrypted colour.
                        if (flistView.ShowColorEncrypted != Color.Empty)
                        {
                            if (folder.IsEncrypted())
                            {
                                this.ForeColor = flistView.ShowColorEncrypted;
                            }
                        }
                        if (flistView.ShowOverlayIcons)
                        {
                            // Ghosted or hidden items are drawn in the cut style.
                            if (folder.HasAttributes(SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN))
                            {
                                this.InvokeSetCut(true);
                            }
                        }
                    }
                }
                this.DetailsCompleted = true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(thisLock);
                }
            }
        }

        protected internal override void AcquireImageIndecesViaThreadPool()
        {
            // Items whose details are already complete queue no work.
            if (this.DetailsCompleted)
            {
                return;
            }
            CysarenBaseShellListView flistView = this.ListView as CysarenBaseShellListView;
            WaitCallback callBack = new WaitCallback(this.AsyncShellPropsHelper);
            // The list supplies the priority that the worker pool uses for this icon work.
            WorkerThreadPool.Instance.QueueUserWorkItem(callBack, null, flistView.GetIconExtractionPriority());
        }

        private void AsyncShellPropsHelper(object state)
        {
            CysarenBaseShellListView flistView = this.ListView as CysarenBaseShellListView;
            // The item may have left its list by the time the worker runs, in which case nothing
            // is done.
            if (flistView != null)
            {
                this.CompleteDetails(flistView);
            }
        }

        #region Properties

        /// <summary>
        /// File size.
        /// </summary>
        public override long FileSize
        {
            get
            {
                // The size is read once and cached; folders report 0 without touching the file
                // system.
                if (this.m_iFileSize < 0)
                {
                    this.m_iFileSize = (this.IsFolder) ? 0 : FileOperations.GetFileSize(this.Path);
                }
                return this.m_iFileSize;
            }
        }

        /// <summary>
        /// Path of this item.
        /// </summary>
        public override string Path
        {
            get
            {
                return base.Path;
            }
            set
            {
                // Assigning the same path returns early, so the cached size survives; any new path
                // clears it.
                if (base.Path != value)
                {
                    base.Path = value;
                }
                else
                {
                    return;
                }
                this.m_iFileSize = -1;
            }
        }
        #endregion

        #region Unused Properties

        /// <summary>
        /// Always returns 0.
        /// </summary>
        [Obsolete("Not supported.")]
        public int FileCount
        {
            get
            {
                return 0;
            }
        }

        #endregion
    }
}
