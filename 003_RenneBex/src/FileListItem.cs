/*
 * Fills a list view row's caption, icon and detail columns for a shell item, renames items, and
 * caches the file size. FillSubitems is the central path. If the owning FileList is not showing
 * columns with its cache flag set, it only updates caption and icon. Otherwise it resolves the
 * item's id list through a ShellBrowser and reads each column's text, falling back to
 * FillColumnValues, which works from the path alone, when the item cannot be resolved. The stored
 * size uses -1 for unknown: setting a new Path resets it, and the FileSize getter computes it
 * lazily.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using RenneBex;

namespace RenneBex
{
    /// <summary>
    /// List view item that represents a shell item inside a file list.
    /// </summary>
    [DebuggerDisplay("Path={Path} FileSize={FileSize} FileCount={FileCount}")]
    [Serializable]
    public class FileListItem : CustomFileListItem
    {
        /// <summary>
        /// Fills all columns once; after a fill has set ColumnInfoAvailable, later calls do
        /// nothing.
        /// </summary>
        internal void EnsureSubitemsFilled()
        {
            if (!ColumnInfoAvailable)
            {
                // -1 asks for every column rather than a single one.
                FillSubitems(-1);
            }
        }

        internal override void FillSubitems()
        {
            FillSubitems(-1);
        }

        /// <summary>
        /// column is one column index to fill, or negative for all columns; index 0 is never
        /// touched by the loop below, which starts at 1.
        /// </summary>
        internal override void FillSubitems(int column)
        {
            FileList fileListLocal = ListView as FileList;
            // When the owner is not a FileList, nothing is updated, not even the image index.
            if (fileListLocal == null) return;

            // Detail text is only computed when columns are visible (details view or tile state)
            // and the list's cache flag is set.
            if (!((fileListLocal.View == View.Details || fileListLocal.ViewState == ViewState.Tile) && fileListLocal.IsCacheFlagSet()))
            {
                if (string.IsNullOrEmpty(Text))
                {
                    Text = Path;
                }

                UpdateImageIndex();
                return;
            }

            PrepareSubitems(fileListLocal);

            // With an invalid id list, path-derived values are used and no ShellBrowser is
            // created.
            if (AbsoluteItemIdList.IsInvalid)
            {
                FillColumnValues();
                return;
            }

            ShellBrowser newShellBrowser = null;

            try
            {
                newShellBrowser = new ShellBrowser();
                // The first fill resolves the id list from Path and stores it, so later fills
                // reuse it instead of parsing the path again.
                if (AbsoluteItemIdList_Internal == null)
                {
                    newShellBrowser.ObjectName = Path;
                    AbsoluteItemIdList_Internal = newShellBrowser.AbsoluteItemIdList;
                }
                else
                {
                    newShellBrowser.AbsoluteItemIdList = AbsoluteItemIdList_Internal;
                }

                // Resolving can still leave the id list null, in which case the path-derived
                // values are used.
                if (AbsoluteItemIdList_Internal == null)
                {
                    FillColumnValues();
                    return;
                }

                RelativeItemIdList_Internal = AbsoluteItemIdList_Internal.LastPart();
            }
            catch (Exception e)
            {
                // A missing file or folder, or an invalid operation, falls back to path-derived
                // values; any other exception propagates.
                if (e is FileNotFoundException || e is DirectoryNotFoundException || e is InvalidOperationException)
                {
                    FillColumnValues();
                    return;
                }

                throw;
            }

            try
            {
                if (string.IsNullOrEmpty(Text))
                {
                    Text = AbsoluteItemIdList_Internal.Name;
                }

                // Caption is tried only when Name also gave an empty string.
                if (string.IsNullOrEmpty(Text))
                {
                    Text = AbsoluteItemIdList_Internal.Caption;
                }

                for (int y = 1; y < fileListLocal.Columns.Count; y++)
                {
                    // When a single column is requested, every other index is skipped.
                    if (column >= 0 && y != column) continue;

                    // Custom columns are not filled from the shell here.
                    if (fileListLocal.IsCustomColumn(y)) continue;

                    int tentativeIndex = -1;

                    // For a drive, only the element type and size columns map to fixed indexes 1
                    // and 2; every other column stays at -1 and is cleared.
                    if (PathCollection.IsDrive(newShellBrowser.FullPath))
                    {
                        if (fileListLocal.Columns[y].ShellColumnId == SHCOLUMNID.ShellColumnElementType)
                        {
                            tentativeIndex = 1;
                        }
                        else if (fileListLocal.Columns[y].ShellColumnId == SHCOLUMNID.ShellColumnSize)
                        {
                            tentativeIndex = 2;
                        }
                    }
                    else if (FullPath.IndexOf("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // Inside a $RECYCLE.BIN path, the index is looked up from the browser by
                        // column id instead of using the column's stored ShellIndex.
                        tentativeIndex = newShellBrowser.GetIndexOfShColumnID(fileListLocal.Columns[y].ShellColumnId);
                    }
                    else
                    {
                        tentativeIndex = fileListLocal.Columns[y].ShellIndex;
                    }

                    // A negative index writes an empty string, so old text in that cell is cleared
                    // rather than kept.
                    string text = string.Empty;
                    if (tentativeIndex >= 0)
                    {
                        text = newShellBrowser.GetColumnText(tentativeIndex, false);
                    }

                    SubItems[y].Text = text;
                }

                ColumnInfoAvailable = true;
                // After a successful fill the browser is disposed here and the reference cleared;
                // the finally block disposes it when the loop throws.
                newShellBrowser.Dispose();
                newShellBrowser = null;
            }
            finally
            {
                if (newShellBrowser != null) newShellBrowser.Dispose();
                // The image index is updated whether the column loop finishes or throws.
                UpdateImageIndex();
            }
        }

        /// <summary>
        /// Works from Path alone and expects the owner to be a FileList, since fileList is used
        /// without a null check.
        /// </summary>
        internal void FillColumnValues()
        {
            FileList fileList = ListView as FileList;
            Text = RenneBex.IO.Path.GetFileName(Path);
            // A value of 0 or less means the list has no In Folder column.
            if (fileList.InFolderColumnIndex > 0)
            {
                SubItems[(int)fileList.InFolderColumnIndex].Text = RenneBex.IO.Path.GetDirectoryName(Path);
            }
            // Columns are looked up by shell column id; null means the list does not show that
            // column.
            if (fileList.Columns[SHCOLUMNID.ShellColumnSize] != null)
            {
                SubItems[fileList.Columns[SHCOLUMNID.ShellColumnSize].Index].Text = ShellApi.NativeMethods.FormatByteSize(RenneBex.IO.File.GetSize(Path), false);
            }
            if (fileList.Columns[SHCOLUMNID.ShellColumnElementType] != null)
            {
                SubItems[fileList.Columns[SHCOLUMNID.ShellColumnElementType].Index].Text = RenneBex.PropertySystemHelper.GetFileType(RenneBex.IO.Path.GetExtension(Path), IsFolder);
            }
            ColumnInfoAvailable = true;
        }

        /// <summary>
        /// Renames the item. When file extensions are hidden, files and zip archives are moved directly.
        /// </summary>
        /// <param name="p_NewName">The new name of the item.</param>
        /// <returns>True if the item was renamed.</returns>
        public override bool Rename(string p_NewName)
        {
            // With extensions shown, the base rename is used. With them hidden, files and zip
            // archives are moved by path, and a typed name without an extension keeps the old one.
            if (!ExplorerSettings.ShellHideExtensions())
            {
                return base.Rename(p_NewName);
            }

            string oldPath = AbsoluteItemIdList.Path;
            using (ShellBrowser shellBrowser = new ShellBrowser(AbsoluteItemIdList))
            {
                // Folders other than zip archives skip this branch and use the base rename below.
                if (!shellBrowser.IsFolder || AbsoluteItemIdList.Path.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        // With extensions hidden, renaming report.txt to "summary" gives
                        // summary.txt, while typing "summary.md" keeps .md.
                        string newName = System.IO.Path.HasExtension(p_NewName) ? p_NewName : p_NewName + RenneBex.IO.Path.GetExtension(oldPath);
                        string newPath = RenneBex.IO.Path.Combine(RenneBex.IO.Path.GetDirectoryName(oldPath), newName);
                        RenneBex.IO.File.Move(oldPath, newPath);
                        // The browser and Path are pointed at the moved item before AfterRename
                        // runs; the Path setter also resets the stored size.
                        shellBrowser.ObjectName = newPath;
                        Path = newPath;
                        AfterRename(shellBrowser, p_NewName, oldPath);
                        return true;
                    }
                    catch (Exception)
                    {
                        // Any failure during the move or afterwards is reported as false instead
                        // of being rethrown.
                        return false;
                    }
                }
            }

            return base.Rename(p_NewName);
        }

        protected internal override void AcquireImageIndecesViaThreadPool()
        {
            // Image and detail acquisition is handed to CompleteDetailsAsync with the owning shell
            // list view.
            CompleteDetailsAsync(ShellListView);
        }

        #region Конструктор FileListItem
        /// <summary>
        /// Creates a new, unnamed file list item.
        /// </summary>
        public FileListItem()
            : base(string.Empty)
        {
        }

        /// <summary>
        /// Creates a new file list item.
        /// </summary>
        /// <param name="p_Caption">Item caption.</param>
        public FileListItem(string p_Caption)
            : base(p_Caption)
        {
        }
        #endregion

        /// <summary>
        /// Returns the raw stored value, where -1 means not yet computed, bypassing the lazy
        /// FileSize getter.
        /// </summary>
        internal long GetStoredFileSize()
        {
            return base.FileSize;
        }

        internal void SetStoredFileSize(long value)
        {
            base.FileSize = value;
        }

        #region public override string Path
        /// <summary>
        /// Gets or sets the item file path.
        /// </summary>
        public override string Path
        {
            get
            {
                return base.Path;
            }
            set
            {
                // Only an actual change resets the size, so assigning the same path keeps the
                // cached value.
                if (base.Path != value)
                {
                    base.Path = value;
                    SetStoredFileSize(-1);
                }
            }
        }
        #endregion

        #region public override long FileSize
        /// <summary>
        /// Retrieves the size of the file; folders report 0.
        /// </summary>
        public override long FileSize
        {
            get
            {
                long size = GetStoredFileSize();

                // A negative value means unknown. For example, after Path changes the stored -1
                // makes the first read fetch the size, say 2048, and cache it; later reads return
                // 2048 without touching the disk. Folders store 0.
                if (size < 0L)
                {
                    SetStoredFileSize(IsFolder ? 0L : RenneBex.IO.File.GetSize(Path));
                }

                return GetStoredFileSize();
            }
        }
        #endregion
    }
}
