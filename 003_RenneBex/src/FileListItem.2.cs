using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

using RenneBex;
using RenneBex.IO;

using ShellApi;

namespace RenneBex
{
	/// <summary>
	/// List item suitable for our FileList. The item loads its details
	/// in a thread pool thread.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Path={Path} FileSize={FileSize} FileCount={FileCount}")]
	public class FileListItem : CustomFileListItem
	{
		/// <summary>
		/// Retrieves the column details unless they are already available.
		/// </summary>
		internal void CompleteDetailsIfNeeded()
		{
			if (!ColumnInfoAvailable)
				CompleteDetails(-1);
		}

		internal override void CompleteDetails()
		{
			CompleteDetails(-1);
		}

		/// <summary>
		/// Retrieve the details from the file and set the sub-items of the columns.
		/// If <paramref name="p_ColumnIndex"/> is not negative, only this column is retrieved.
		/// If the item can't be resolved via the shell, the details are retrieved
		/// via <see cref="CompleteDetails_New"/>.
		/// </summary>
		internal override void CompleteDetails(int p_ColumnIndex)
		{
			FileList fileList = ListView as FileList;

			if (fileList == null)
				return;

			if (fileList.View != View.Details)
			{
				// Outside Details view, only the caption is needed, unless the tile view shows
				// detail lines.
				if (fileList.ViewState != ViewState.Tile || !fileList.TileDetailsVisible)
				{
					if (String.IsNullOrEmpty(Text))
						Text = Path;

					UpdateItem();
					return;
				}
			}

			InitializeItem(fileList);

			// Items without a valid ID list cannot be opened through the shell, so the file system
			// is used instead.
			if (AbsoluteItemIdList.IsInvalid)
			{
				CompleteDetails_New();
				return;
			}

			ShellBrowser shellBrowser = null;
			try
			{
				shellBrowser = new ShellBrowser(Path);
				m_AbsoluteItemIdList = shellBrowser.AbsoluteItemIdList;
				m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
			}
			catch (System.IO.FileNotFoundException)
			{
				CompleteDetails_New();
				return;
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				CompleteDetails_New();
				return;
			}
			catch (System.InvalidOperationException)
			{
				CompleteDetails_New();
				return;
			}

			try
			{
				if (String.IsNullOrEmpty(Text))
				{
					Text = shellBrowser.ObjectName;
				}

				//
				// The first shown header column is the 2nd column in our FileList.
				//
				int shellIndex;

				// Starts at 1 because column 0 holds the item name (Text).
				for (int i = 1; i < fileList.Columns.Count; i++)
				{
					// A non-negative index limits the pass to that one column.
					if (p_ColumnIndex >= 0 && i != p_ColumnIndex)
						continue;

					if (fileList.IsCustomColumn(i))
						continue;

					shellIndex = -1;
					// Drives use fixed shell indices for type (1) and size (2) instead of the
					// column's usual index.
					if (PathCollection.IsDrive(shellBrowser.FullPath) && fileList.Columns[i].ShellColumnId == SHCOLUMNID.ShellColumnElementType)
						shellIndex = 1;
					else if (PathCollection.IsDrive(shellBrowser.FullPath) && fileList.Columns[i].ShellColumnId == SHCOLUMNID.ShellColumnSize)
						shellIndex = 2;
					else
					{
						// Recycle bin items have their own column layout, so the shell index is
						// looked up per item instead of using the column's cached index.
						if (FullPath.IndexOf("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase) >= 0)
							shellIndex = shellBrowser.GetIndexOfShColumnID(fileList.Columns[i].ShellColumnId);
						else
							shellIndex = fileList.Columns[i].ShellIndex;
					}

					// If no shell index is found, the column is set to empty text, so an old value
					// is not left behind.
					string columnText = String.Empty;
					if (shellIndex >= 0)
						columnText = shellBrowser.GetColumnText(shellIndex, false);

					SubItems[i].Text = columnText;
				}

				ColumnInfoAvailable = true;
				// Clearing the local skips the Dispose in the finally block on the success path,
				// so only a failed column pass disposes the browser here.
				shellBrowser = null;
			}
			finally
			{
				if (shellBrowser != null)
					shellBrowser.Dispose();

				UpdateItem();
			}
		}

		/// <summary>
		/// For incomplete items during InFolders scan, we retrieve the file details via the file system.
		/// </summary>
		internal void CompleteDetails_New()
		{
			FileList fileList = ListView as FileList;

			Text = RenneBex.IO.Path.GetFileName(Path);

			if (fileList.InFolderColumnIndex > 0)
				this.SubItems[(int)fileList.InFolderColumnIndex].Text = RenneBex.IO.Path.GetDirectoryName(Path);

			if (fileList.Columns[SHCOLUMNID.ShellColumnSize] != null)
				SubItems[fileList.Columns[SHCOLUMNID.ShellColumnSize].Index].Text = NativeMethods.FormatByteSize(RenneBex.IO.File.GetSize(Path), false);

			if (fileList.Columns[SHCOLUMNID.ShellColumnElementType] != null)
				SubItems[fileList.Columns[SHCOLUMNID.ShellColumnElementType].Index].Text = SystemImageListHelper.GetFileType(RenneBex.IO.Path.GetExtension(Path), IsFolder);

			ColumnInfoAvailable = true;
		}

		public override bool Rename(string p_NewName)
		{
			ShellBrowser shellBrowser = null;
			string fullPath = "";
			string origFullPath = "";
			bool retval = true;

			if (ShellBrowser.FileExtensionsHidden)
			{
				origFullPath = this.AbsoluteItemIdList.Path;

				shellBrowser = new ShellBrowser(this.AbsoluteItemIdList);
				try
				{
					// With extensions hidden, files and .zip folders are moved directly. p_NewName
					// is joined to the current directory, with the old extension when it has none,
					// and other folders go through the base rename.
					if (!shellBrowser.IsFolder || AbsoluteItemIdList.Path.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase))
					{
						try
						{
							string tmp = RenneBex.IO.Path.GetDirectoryName(origFullPath);
							fullPath = RenneBex.IO.Path.Combine(tmp, System.IO.Path.HasExtension(p_NewName) ? p_NewName : p_NewName + RenneBex.IO.Path.GetExtension(origFullPath));
							RenneBex.IO.File.Move(origFullPath, fullPath);
							shellBrowser.ObjectName = fullPath;
							Path = fullPath;

							AfterRename(shellBrowser, p_NewName, origFullPath);
						}
						catch (Exception)
						{
							retval = false;
						}
						// Any failure during the move is reported as false. No exception reaches
						// the caller.
						return retval;
					}
				}
				finally
				{
					if (shellBrowser != null)
						shellBrowser.Dispose();
				}
			}

			return base.Rename(p_NewName);
		}

		/// <summary>
		/// Retrieves the icon or thumbnail, the colors and the cut state of the item.
		/// </summary>
		public override void CompleteDetails(CysarenBaseShellListView listView)
		{
			if (listView == null)
				throw new ArgumentNullException("listView");

			// Several pool work items can reach this item, so the flag is checked inside the lock
			// and a second caller returns without redoing the work.
			lock (this)
			{
				if (DetailsCompleted)
					return;

				if (AbsoluteItemIdList.IsInvalid)
				{
					// Without a shell item, the icon comes from the path alone, and colours and
					// cut state are skipped.
					InvokeSetImageIndex(SystemImageListHelper.GetIndexFromPath(Path));
					DetailsCompleted = true;
					return;
				}

				Path = AbsoluteItemIdList.Path;
				using (ShellBrowser shellBrowser = new ShellBrowser(AbsoluteItemIdList))
				{
					FileList fileList = listView as FileList;
					SystemImageListHelper imageListHelper = fileList.ImageListHelper;
					int iconIndex = shellBrowser.IconNumber;

					if (fileList.ViewState == ViewState.Thumbnails)
					{
						ImageList imageList = fileList.ThumbnailImageList;
						using (Bitmap bitmap = imageListHelper.GetIconAsBitmap(iconIndex, imageList.ImageSize, fileList.ThumbnailBorderColor, fileList.ViewState == ViewState.ExtraLargeIcons))
						{
							InvokeSetThumbnailImage(imageList, bitmap, shellBrowser);
						}
					}
					else
					{
						InvokeSetImageIndex(iconIndex);
					}

					if (fileList != null)
					{
						// This runs on a pool thread, so the check state is refreshed on the UI
						// thread through BeginInvoke.
						if (fileList.CheckBoxes)
							fileList.BeginInvoke(new MethodInvoker(RefreshCheckStateCallback));

						if (fileList.ShowColorCompressed != Color.Empty && shellBrowser.IsCompressed())
							this.ForeColor = fileList.ShowColorCompressed;

						// This is set after the compressed colour, so an item that is both
						// compressed and encrypted shows the encrypted colour.
						if (fileList.ShowColorEncrypted != Color.Empty && shellBrowser.IsEncrypted())
							this.ForeColor = fileList.ShowColorEncrypted;

						// Hidden or ghosted items are drawn in the cut, dimmed style.
						if (fileList.ShowOverlayIcons && shellBrowser.HasAttributes(SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN))
							InvokeSetCut(true);
					}
				}

				DetailsCompleted = true;
			}
		}

		public override void AcquireImageIndecesViaThreadPool()
		{
			// This only avoids queuing needless work. The queued callback checks the flag again
			// under the lock.
			if (DetailsCompleted)
				return;

			CysarenBaseShellListView listView = ListView as CysarenBaseShellListView;
			WaitCallback callback = new WaitCallback(CompleteDetailsCallback);
			WorkerThreadPool.Instance.QueueUserWorkItem(callback, null, listView.ThreadPoolGroup);
		}

		private void CompleteDetailsCallback(object p_State)
		{
			// The item may have left its list before the queued work runs; ListView is then null
			// and nothing is done.
			CysarenBaseShellListView listView = ListView as CysarenBaseShellListView;
			if (listView != null)
				CompleteDetails(listView);
		}

		public FileListItem(string p_Caption)
			: base(p_Caption)
		{
			// -1 means the size has not been read yet.
			m_FileSize = -1L;
		}

		public override string Path
		{
			get
			{
				return base.Path;
			}
			set
			{
				if (base.Path == value)
					return;

				base.Path = value;
				// A new path makes the cached size stale, so it is marked as not read.
				m_FileSize = -1L;
			}
		}

		/// <summary>Gets the file size of the file.</summary>
		/// <remarks>
		/// The property uses caching. The cached value is reset when the
		/// <see cref="Path"/> changes.
		/// </remarks>
		public override long FileSize
		{
			get
			{
				if (m_FileSize < 0L)
					m_FileSize = IsFolder ? 0 : RenneBex.IO.File.GetSize(Path);

				return m_FileSize;
			}
		}

		/// <summary>
		/// Gets the number of files in this folder list item.
		/// </summary>
		/// <value>Always 0.</value>
		[Obsolete("Not supported.")]
		public int FileCount => 0;

		private void RefreshCheckStateCallback()
		{
			RefreshCheckState();
		}
	}
}
