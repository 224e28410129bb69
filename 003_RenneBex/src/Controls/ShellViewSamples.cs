using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using RenneBex.Controls;
using RenneBex;

namespace RenneBex.Controls
{
	internal class ShellViewSamples
	{
		ShellListView m_ListView = new ShellListView();
		string m_PathLengthColumnName = "Path Length";
		string m_FileTargetColumnName = "Link Target";
		ShellTreeView m_TreeView = new ShellTreeView();
		
		void ShowMusicColumns(object sender, EventArgs e)
		{
			if (m_ListView.SpecialFolder == ShellFolder.MyMusic)
			{
				m_ListView.BeginUpdate();

				m_ListView.Columns.Clear();
				// Columns are cleared first so only these four appear, in this order; BeginUpdate
				// and EndUpdate keep the rebuild to one repaint.
				m_ListView.Columns.Show(SHCOLUMNID.ShellColumnSummaryTitle);
				m_ListView.Columns.Show(SHCOLUMNID.ShellColumnMusicAlbum);
				m_ListView.Columns.Show(SHCOLUMNID.ShellColumnMusicArtist);
				m_ListView.Columns.Add(SHCOLUMNID.ShellColumnMusicGenre);
				
				m_ListView.EndUpdate();
			}
		}
		
		void AccessColumns()
		{
			foreach (RenneBexColumnHeader column in m_ListView.Columns)
			{
			}
			
			// Use an indexer to get a column by its unique column shell ID.
			var col1 = m_ListView.Columns[SHCOLUMNID.ShellColumnAttributes];
			
			// Get a column by its shell index.
			var col2 = m_ListView.Columns.GetColumnByShellIndex(0);
		}
		
		void AddCustomColumns(object sender, EventArgs e)
		{
			RenneBexColumnHeader column = new RenneBexColumnHeader();
			column.Text = m_PathLengthColumnName;
			column.TextAlign = HorizontalAlignment.Right;
			column.Width = 85;
			m_ListView.Columns.Add(column);
			// DisplayIndex is set after Add, so the path length column shows second while keeping
			// its position in the collection.
			column.DisplayIndex = 1;

			//Add another column to the built-in shell columns.
			column = new RenneBexColumnHeader();
			column.Text = m_FileTargetColumnName;
			column.Width = 350;
			m_ListView.Columns.Add(column);
		}

		void AddCustomSubItems(object sender, AddItemEventArgs e)
		{
			//Add the path length and the link target to the above columns
			string pathLength = e.Item.FullPath.Length.ToString(CultureInfo.CurrentCulture);
			// Sub-items must be added in the same order as the custom columns were added, path
			// length before link target.
			e.Item.SubItems.Add(pathLength);
			string targetPath = ShellBrowser.GetLinkTarget(e.Item.FullPath);
			e.Item.SubItems.Add(targetPath);
		}
		
		void FilterListItems(object sender, AddItemEventArgs e)
		{
			ShellFolder spec = e.Item.AbsoluteItemIdList.SpecialFolder;
			if (spec == ShellFolder.MyMusic)
			{
				e.CanAdd = false;
				return;
			}
			// Links are dropped only after the music check has already returned, so any item that
			// is either gets rejected.
			if (e.Item.AbsoluteItemIdList.HasAttributes(SFGAOF.LINK))
			    e.CanAdd = false;
		}
		
		void SetTextFileIcon(object sender, AddItemEventArgs e)
		{
			if ((Path.GetExtension(e.Item.FullPath).ToUpperInvariant() == ".TXT"))
				e.Item.ImageIndex = m_ListView.ActiveImageList.Images.IndexOfKey("document_text.png");
		}
		
		void DrawThumbnailBorder(object sender, ThumbnailUpdatedEventArgs e)
		{
			if (e.Item.IsFolder == false)
			{
				// The border is drawn straight onto the thumbnail bitmap, so it becomes part of
				// the image shown.
				using (Graphics graphics = Graphics.FromImage(e.Thumbnail))
				using (Pen pen = new Pen(SystemBrushes.Control, 1))
					graphics.DrawRectangle(pen, 0, 0, e.Thumbnail.Width - 1, e.Thumbnail.Height - 1);
			}
		}
		
		void FilterTreeNodes(object sender, AddTreeNodeEventArgs e)
		{
			ShellFolder spec = e.Node.AbsoluteItemIdList.SpecialFolder;
			if (spec == ShellFolder.MyMusic)
			{
				e.CanAdd = false;
				return;
			}
			if (e.Node.AbsoluteItemIdList.SpecialFolder == ShellFolder.MyDocuments)
				e.CanAdd = false;
		}
		
		void FilterWordDocuments(object sender, AddTreeNodeEventArgs e)
		{
			// Folders are always kept so the tree can still be browsed; among files, only names
			// ending in .docx, in any case, remain.
			e.CanAdd = e.Node.IsFolder || ".docx".Equals(Path.GetExtension(e.FullPath), StringComparison.OrdinalIgnoreCase);
		}
		
		void SetMusicFolderIcon(object sender, AddTreeNodeEventArgs e)
		{
			ShellFolder spec = e.Node.AbsoluteItemIdList.SpecialFolder;
			if (spec == ShellFolder.MyMusic)
			{
				e.Node.ImageIndex = e.Node.SelectedImageIndex =
				  m_TreeView.ImageList.Images.IndexOfKey("folder_music.png");
			}
			
			// A root node gets the empty icon even when the music check above has just set it.
			if (e.ParentNode == null)
				e.Node.ImageIndex = m_TreeView.EmptyIconIndex;
		}
		
		void ResetTreeRoots(object sender, EventArgs e)
		{
			// Roots are cleared first so repeated calls do not pile up duplicate roots.
			m_TreeView.ClearRoots();

			m_TreeView.AddRoot(ShellFolder.Desktop);
			m_TreeView.AddRoot(@"c:\windows");
		}
		
		void ShowContextMenus()
		{
			//here is a very simple way to display a shell context menu for any path
			using (ShellBrowser shellBrowser = new ShellBrowser(@"C:\Windows"))
			{
				shellBrowser.ShowContextMenu(new Point(100, 100));
			}

			//here is a more complex example
			using (ShellBrowser shellBrowser = new ShellBrowser())
			{
				shellBrowser.Folder = @"C:\Pictures";
				shellBrowser.MultiObjects.Add("Image1.jpg");
				shellBrowser.MultiObjects.Add("Image2.jpg");

				//display the context menu for all the selected files
				shellBrowser.ShowContextMenu(new Point(100, 100));
			}
			
			//here is an example of using a context menu strip instance
			ContextMenuStrip myContextMenu = new ContextMenuStrip();
			using (ShellBrowser shellBrowser = new ShellBrowser(@"C:\Windows"))
			{
				shellBrowser.ShowContextMenu(new Point(100, 100), myContextMenu);
			}
			
			//here is an example of invoking a properties command for a specific file
			using (ShellBrowser shellBrowser = new ShellBrowser(@"C:\Windows"))
			{
				shellBrowser.InvokeContextMenuCommand(ShellCommand.Properties);
				shellBrowser.InvokeContextMenuCommand((ShellCommand)"properties");
			}
			
			//basic method
			using (ShellBrowser shellBrowser = new ShellBrowser(@"c:\windows\explorer.exe"))
			{
				shellBrowser.BeforeShellCommand += delegate(object sender, BeforeShellCommandEventArgs e)
				{   //cancel the default/open command
					if (e.Verb == ShellCommand.Open == true)
						e.Cancel = true;
					//cancel the open with command
					if (e.Verb == (ShellCommand)ShellContextMenuCommand.OpenWith == true)
						e.Cancel = true;

					if (ShellCommand.IsOpen(e.Verb) == true)
						e.Cancel = true;

					ShellCommand.IsEmpty(e.Verb);
				};

				//display the context menu
				shellBrowser.ShowContextMenu(Cursor.Position);
			}

			// The menu strip is disposed here by hand, after the browser that used it has gone.
			myContextMenu.Dispose();
		}
	
		internal class ShellListSorter : CysarenBaseShellListView
		{
			public override int Compare(object x, object y)
			{
				ShellListBaseItem item1 = x as ShellListBaseItem;
				ShellListBaseItem item2 = y as ShellListBaseItem;

				// Anything that is not a list item compares as equal, so its order is left
				// unchanged.
				if (item1 == null || item2 == null)
					return 0;

				// If sorting on a custom column identifier just compare the text information.
				if (SortColumnShellID.IsCustomId())
				{
					if (Sorting == SortOrder.Ascending)
						return item1.SubItems[SortColumn].Text.CompareTo(item2.SubItems[SortColumn].Text);

					// Descending order is made by swapping the operands instead of negating the
					// result.
					return item2.SubItems[SortColumn].Text.CompareTo(item1.SubItems[SortColumn].Text);
				}

				// Relative ID lists are compared through the desktop folder, so they must be
				// relative to it.
				this.ShellBrowser.SpecialFolder = ShellFolder.Desktop;
				if (Sorting == SortOrder.Ascending)
					return this.ShellBrowser.CompareIDs(item1.RelativeItemIdList, item2.RelativeItemIdList, m_SortColumnShellIndex);

				return this.ShellBrowser.CompareIDs(item2.RelativeItemIdList, item1.RelativeItemIdList, m_SortColumnShellIndex);
			}
		} // class ShellListSorter
	} // class ShellViewSamples
}
