/*
 * Fills a file list item's column texts, renames it, and completes its icon and display details.
 * FillSubitems asks the shell for each column's text. When the item cannot be resolved, it falls
 * back to FillShellColumns, which builds the columns from the path alone. Both set
 * ColumnInfoAvailable, which FillSubitemsIfNeeded checks. AcquireImageIndecesViaThreadPool queues
 * CompleteDetailsCallback on a worker thread, and that callback calls CompleteDetails.
 * CompleteDetails sets the icon or thumbnail, the colours and the cut state under a monitor on the
 * item. DetailsCompleted, set only when that work finishes, makes later calls return at once.
 */
namespace RenneBex
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Threading;
    
    [Serializable()]    
    public partial class FileListItem : CustomFileListItem
    {
        /// <summary>
        /// Once FillSubitems or FillShellColumns has finished and set ColumnInfoAvailable, later
        /// calls do no shell work.
        /// </summary>
        internal void FillSubitemsIfNeeded()
        {
            if (!this.ColumnInfoAvailable)
            {
                this.FillSubitems(-1);
            }
        }
        
        /// <summary>
        /// An index of -1 means every column is filled.
        /// </summary>
        internal override void FillSubitems()
        {
            FillSubitems(-1);
        }
        
        /// <summary>
        /// A negative p_Index fills all columns from index 1 up; a non-negative value fills only
        /// that column. Items not hosted in a FileList are left unchanged.
        /// </summary>
        internal override void FillSubitems(int p_Index)
        {
            FileList fl = ListView as FileList;
            if (fl == null)
                return;

            // Shell lookups happen only in Details view or the Tile state, and only when the list
            // still needs column info. Otherwise just the caption defaults and the icon is
            // refreshed.
            if ((fl.View == View.Details || fl.ViewState == ViewState.Tile) &&
                fl.IsColumnInfoNeeded())
            {
                //This gives us the caption and (for some reason) the headings
                PrepareSubitems(fl);

                // An item whose id list is invalid cannot be queried through the shell, so its
                // columns come from the file system.
                if (AbsoluteItemIdList.IsInvalid)
                {
                    FillShellColumns();
                }
                else
                {
                    ShellBrowser sb = null;

                    try
                    {
                        sb = new ShellBrowser();

                        // With no cached id list, the item is resolved from its path and the
                        // result is cached. Otherwise the cached list is handed to the browser.
                        if (m_AbsoluteItemIdList == null)
                        {
                            sb.ObjectName = this.Path;
                            this.m_AbsoluteItemIdList = sb.AbsoluteItemIdList;
                        }
                        else
                        {
                            sb.AbsoluteItemIdList = m_AbsoluteItemIdList;
                        }

                        // Resolving by path can still leave the list null; the item then falls
                        // back to file-system columns.
                        if (m_AbsoluteItemIdList == null)
                        {
                            FillShellColumns();
                            return;
                        }

                        // The relative id list is the last element of the absolute list.
                        this.m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // A missing file or directory, or an invalid state while resolving, falls
                        // back to the file-system columns and skips the shell loop.
                        FillShellColumns();
                        return;
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                        FillShellColumns();
                        return;
                    }
                    catch (InvalidOperationException)
                    {
                        FillShellColumns();
                        return;
                    }


                    try
                    {
                        // An empty caption is taken first from the shell name, then from the
                        // friendly caption.
                        if (String.IsNullOrEmpty(Text))
                        {
                            Text = m_AbsoluteItemIdList.Name;
                        }

                        // No, this is the friendly caption (e.g. "Desktop")
                        if (String.IsNullOrEmpty(Text))
                        {
                            Text = m_AbsoluteItemIdList.Caption;
                        }

                        // The loop starts at 1 because column 0 is the item's own caption, which
                        // is set through Text.
                        for (int i = 1; i < fl.Columns.Count; i++)
                        {
                            int columnIndex;

                            // if column is not specified       or      the column to fill is specified
                            if ((p_Index < 0) || (i == p_Index))
                            {
                                // Custom columns are left untouched here.
                                if (!fl.IsCustomColumn(i))
                                {
                                    columnIndex = -1;

                                    // For a drive, only the type and size columns map to the fixed
                                    // shell indices 1 and 2. Any other column keeps -1 and ends up
                                    // with empty text; for example, a date column shows "" for a
                                    // drive.
                                    if (PathCollection.IsDrive(sb.FullPath))
                                    {
                                        if (fl.Columns[i].ShellColumnId == SHCOLUMNID.ShellColumnElementType)
                                        {
                                            columnIndex = 1;
                                        }
                                        else if (fl.Columns[i].ShellColumnId == SHCOLUMNID.ShellColumnSize)
                                        {
                                            columnIndex = 2;
                                        }
                                    }
                                    else if (FullPath.IndexOf("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        // Inside a recycle bin path, the shell index is looked up
                                        // per item from the column's SHCOLUMNID instead of using
                                        // the column's stored ShellIndex.
                                        columnIndex = sb.GetIndexOfShColumnID(fl.Columns[i].ShellColumnId);
                                    }
                                    else
                                    {
                                        columnIndex = fl.Columns[i].ShellIndex;
                                    }

                                    // Get column text
                                    string colText = String.Empty;

                                    // A negative index leaves the column blank instead of querying
                                    // the shell.
                                    if (columnIndex >= 0)
                                    {
                                        colText = sb.GetColumnText(columnIndex, false);
                                    }

                                    SubItems[i].Text = colText;
                                }
                            }
                        }

                        // This is reached only if the loop finished without an exception, so a
                        // failed fill is retried by FillSubitemsIfNeeded.
                        this.ColumnInfoAvailable = true;
                        // sb is disposed and cleared here so the finally block does not dispose it
                        // again; there it is disposed only when the loop ended early with an exception.
                        sb.Dispose();
                        sb = null;
                    }
                    finally
                    {
                        if (sb != null) sb.Dispose();

                        // The icon is refreshed whether the loop succeeded or threw.
                        RefreshImageIndex();
                    }
                }
            }
            else
            {
                // Outside the detail views, an item with no caption shows its full path.
                if (String.IsNullOrEmpty(Text))
                {
                    Text = Path;
                }

                RefreshImageIndex();
            }
        }
        
        /// <summary>
        /// Builds columns from the path alone: the caption is the file name, the in-folder column
        /// gets the directory, the size comes from the file length, and the type comes from the
        /// extension and the folder flag. Only columns the list actually shows are set.
        /// </summary>
        internal void FillShellColumns()
        {
            FileList fl = ListView as FileList;

            Text = IO.PathHelpers.GetFileName(Path);

            if (fl.InFolderColumnIndex > 0)
            {
                SubItems[(int)fl.InFolderColumnIndex].Text = IO.PathHelpers.GetDirectoryName(Path);
            }

            // Looking up a column by SHCOLUMNID gives null when that column is not in the list, so
            // absent columns are skipped.
            if (fl.Columns[SHCOLUMNID.ShellColumnSize] != null)
            {
                SubItems[fl.Columns[SHCOLUMNID.ShellColumnSize].Index].Text = DataObjectIds.SizeFormatter.GetFileSizeStr(IO.File.GetLength(Path), false);
            }

            if (fl.Columns[SHCOLUMNID.ShellColumnElementType] != null)
            {
                SubItems[fl.Columns[SHCOLUMNID.ShellColumnElementType].Index].Text = SystemImageListHelper.GetFileType(IO.PathHelpers.GetExtension(Path), IsFolder());
            }

            ColumnInfoAvailable = true;
        }
        
        /// <summary>
        /// With extensions hidden, the typed name carries no extension, so files and zip folders
        /// are moved to the name as typed, plus the original extension when it has none; everything else uses the base rename.
        /// </summary>
        public override bool Rename(string p_NewName)
        {
            bool success;

            // When extensions are shown, the typed name is complete and the base rename handles
            // it.
            bool hideExt = ShellBrowser.FileExtensionsHidden;

            if (hideExt)
            {
                string oldName = AbsoluteItemIdList.Path;
                using (ShellBrowser sb = new ShellBrowser(AbsoluteItemIdList))
                {
                    // Ordinary folders fall through to the base rename; only files and .zip
                    // folders are moved here.
                    if ((!sb.IsFolder) || (AbsoluteItemIdList.Path.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        try
                        {
                            // Example: oldName C:\a\report.txt with p_NewName "summary" gives
                            // C:\a\summary.txt, while "summary.md" is used as typed, giving
                            // C:\a\summary.md.
                            string newName = IO.PathHelpers.Combine(IO.PathHelpers.GetDirectoryName(oldName), System.IO.Path.HasExtension(p_NewName) ? p_NewName : p_NewName + IO.PathHelpers.GetExtension(oldName));
                            
                            IO.File.Move(oldName, newName);
                            // The browser and Path are updated after the move, so AfterRename sees
                            // the new name.
                            sb.ObjectName = newName;

                            Path = newName;

                            AfterRename(sb, p_NewName, oldName);

                            success = true;
                        }
                        catch (Exception)
                        {
                            // Any exception from the move or the follow-up calls is reported as
                            // false rather than thrown.
                            success = false;
                        }

                        return success;
                    }
                }
            }

            return base.Rename(p_NewName);
        }
        
        public override void CompleteDetails(CysarenBaseShellListView listView)
        {
            if (listView == null)
            {
                // Callers are the worker callback, which passes only a non-null list, and any
                // direct caller.
                throw new ArgumentNullException("listView");
            }

            // don't "lock (this) {...}" to avoid deadlock
            bool lockTaken = false;
            
            try
            {
                // Passing lockTaken by ref lets the outer finally release the monitor only if it
                // was actually acquired.
                System.Threading.Monitor.Enter((this), ref lockTaken);
                // Checked under the monitor, so when two workers race on the same item, the second
                // waits and then returns without repeating the work.
                if (DetailsCompleted)
                {
                    return;
                }
                
                if (this.AbsoluteItemIdList.IsInvalid)
                {
                    // An item with an invalid id list gets its icon from its path and is marked
                    // complete at once.
                    int iiconppath = SystemImageListHelper.GetIndexFromPath(Path);
                    
                    InvokeSetImageIndex(iiconppath);
                    DetailsCompleted = true;
                }
                else
                {
                    // Path is refreshed from the id list; if it changed, the setter resets the
                    // cached file size.
                    Path = AbsoluteItemIdList.Path;
                    

                    ShellBrowser sb = new ShellBrowser(AbsoluteItemIdList);
                    
                    try
                    {
                        FileList fl = listView as FileList;

                        SystemImageListHelper sil = fl.m_LargeImages;
                        int iIconId = sb.IconNumber;
                            
                        // In the Thumbnails view, the shell icon is drawn as a bitmap sized to the
                        // list's image list and with the thumbnail border colour, and is then
                        // handed on to set the thumbnail.
                        if (fl.ViewState == ViewState.Thumbnails)
                        {
                            // this builds a thumbnail and also sets the icon index
                            ImageList ti = fl.GetColumnUsefullImage();
                            using (Bitmap img = sil.GetIconAsBitmap(iIconId, ti.ImageSize, fl.ThumbnailBorderColor, fl.ViewState == ViewState.ExtraLargeIcons))
                            {
                                InvokeSetThumbnailImage(ti, img, sb);
                            }

                            // img will be disposed here.
                        }
                        else
                        {
                            // Every other view just uses the shell icon index.
                            InvokeSetImageIndex(iIconId);
                        }
                            
                        if (fl != null)
                        {    
                            // BeginInvoke posts the refresh to the list's UI thread without this
                            // worker waiting for it.
                            if (fl.CheckBoxes)
                            {
                                // seams that the underlying list view doesn't support changing the check box at item detail retrieving
                                fl.BeginInvoke(new MethodInvoker(RefreshCheckStateOnUiThread));
                            }

                            // if it's a compressed object, we override the color
                            if (fl.ShowColorCompressed != Color.Empty)
                            {                                
                                if (sb.IsCompressed())
                                {
                                    ForeColor = fl.ShowColorCompressed;
                                }
                            }
                                
                            // Encryption is checked after compression, so an item that is both
                            // compressed and encrypted ends up with the encrypted colour.
                            if (fl.ShowColorEncrypted != Color.Empty)
                            {
                                if (sb.IsEncrypted())
                                {
                                    ForeColor = fl.ShowColorEncrypted;
                                }
                            }
                            
                            // hidden or ghosted objects are grayed out
                            if (fl.ShowOverlayIcons)
                            {
                                if (sb.HasAttributes(SFGAOF.GHOSTED | SFGAOF.HIDDEN))
                                {
                                    InvokeSetCut(true);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // If the icon or thumbnail work throws, the browser is still disposed and
                        // DetailsCompleted stays false, so a later call retries.
                        if (sb != null) sb.Dispose();
                    }

                    // set this only if we have really completed our work
                    DetailsCompleted = true;
                }
            }
            finally
            {
                // The monitor is released only when Enter succeeded, whatever path left the try.
                if (lockTaken)
                    System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// This unlocked check is only a quick exit; CompleteDetails checks again under the
        /// monitor.
        /// </summary>
        protected internal override void AcquireImageIndecesViaThreadPool()
        {
            // if we already did our job, we're outta here!
            if (DetailsCompleted)
            {
                return;
            }
            
            CysarenBaseShellListView lv = ListView as CysarenBaseShellListView;
            
            // queue the thread pool job
            WaitCallback cb = new WaitCallback(CompleteDetailsCallback);
            
            // The job is queued in the list view's worker group with no state; the callback reads
            // ListView again when it runs.
            WorkerThreadPool.Instance.QueueUserWorkItem(cb, null, lv.GetWorkerGroup());
        }
        
        private void CompleteDetailsCallback(object state)
        {
            // By the time the job runs, the item may no longer belong to such a list, and then
            // nothing is done.
            CysarenBaseShellListView tlv = ListView as CysarenBaseShellListView;
            if (tlv != null)
            {
                CompleteDetails(tlv);
            }
        }
        
        /// <summary>
        /// Target for the BeginInvoke in CompleteDetails, so the check state refresh runs on the
        /// list's thread.
        /// </summary>
        private void RefreshCheckStateOnUiThread()
        {
            RefreshCheckState();
        }
    }
}
