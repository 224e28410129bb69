/*
 * These tests cover what the shell controls do with files: check boxes shared through a
 * connector's selection list, the preview pane, thumbnails, clipboard commands, renaming, opening
 * folders, the background menu and drops. The helpers make one-colour pictures and test them by
 * their centre pixel, set up list views between BeginInit and EndInit, find and select items, type
 * keys into a form's window with xdotool, and search the screen pixel by pixel for an image. Each
 * test builds its folder with Ui.NewFolder, shows its controls with Ui.Show and waits with Ui.Pump
 * for whatever the controls do after a delay.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    public class ShellOperationsTests
    {
        // A picture of one colour, saved in the format.
        private static string Picture(string folder, string name, Color color, ImageFormat format)
        {
            string path = Path.Combine(folder, name);
            // A 40 by 30 bitmap is cleared to the colour, so every pixel has it, and then saved at
            // the path in the given format.
            using (var bitmap = new Bitmap(40, 30))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(path, format);
            }
            return path;
        }

        // Whether the image is of the colour (at its centre).
        private static bool IsOf(Image image, Color color)
        {
            // A null image gives false, so a pane that shows nothing fails the check instead of
            // throwing. Any other image is read as a Bitmap.
            return image != null && ((Bitmap)image).GetPixel(image.Width / 2, image.Height / 2).ToArgb() == color.ToArgb();
        }

        // The list view showing the folder, initialized as the designer (and examples/Explorer) does.
        private static T List<T>(T list, string folder, ShellControlConnector connector = null, DockStyle dock = DockStyle.Fill) where T : ShellListView
        {
            list.Dock = dock;
            ((System.ComponentModel.ISupportInitialize)list).BeginInit();
            // The connector is set before Path, and both are set between BeginInit and EndInit, as
            // designer code sets them.
            list.ShellControlConnector = connector;
            list.Path = folder;
            ((System.ComponentModel.ISupportInitialize)list).EndInit();
            return list;
        }

        // The list's item of the file, null while the list doesn't show it.
        private static ShellListItem Item(ShellListView list, string name)
        {
            // The item matches by its shown text or by the file name of its full path.
            // FirstOrDefault gives null when neither matches.
            return list.Items.Cast<ShellListItem>().FirstOrDefault(i => i.Text == name || System.IO.Path.GetFileName(i.FullPath) == name);
        }

        // The thumbnail the preview pane shows, null when it shows none.
        private static ThumbnailImage Shown(ShellFilePreview preview)
        {
            // A thumbnail control that is not visible counts as nothing shown.
            return preview.Controls.OfType<ThumbnailImage>().FirstOrDefault(c => c.Visible);
        }

        // Selects the item of the file alone.
        private static void Select(ShellListView list, string name)
        {
            // Every item's Selected is set, true only for the named one, so any earlier selection
            // is cleared.
            foreach (ShellListItem item in list.Items)
                item.Selected = item == Item(list, name);
        }

        // Sends keys to the form's window with xdotool, as a user's typing.
        private static void Keys(Form form, params string[] commands)
        {
            // Runs xdotool with the given arguments, waits for it to exit and returns its trimmed
            // output.
            Func<string, string> run = arguments =>
            {
                using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output.Trim();
                }
            };
            // The form gets a unique title so xdotool can find its window by name. A title made by
            // an earlier call is kept, so later calls find the same window.
            if (!form.Text.StartsWith("keys-"))
                form.Text = "keys-" + Guid.NewGuid().ToString("N");
            string window = null;
            // Waits until xdotool's search finds the window, and keeps its id.
            Assert.True(Ui.Pump(() => (window = run("search --name " + form.Text)).Length > 0));
            foreach (string command in commands)
                run(command.Replace("WINDOW", window));
        }

        // Whether the screen shows the picture, on the control's background, somewhere in the part of the control.
        private static bool Shows(Control control, Rectangle part, Image picture)
        {
            using (var screen = new Bitmap(part.Width, part.Height))
            using (var wanted = new Bitmap(picture.Width, picture.Height))
            {
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(control.PointToScreen(part.Location), Point.Empty, part.Size);
                using (Graphics g = Graphics.FromImage(wanted))
                {
                    // The picture is drawn over the control's background colour, so its
                    // transparent pixels compare the way they look on screen.
                    g.Clear(control.BackColor);
                    g.DrawImage(picture, new Rectangle(Point.Empty, picture.Size));
                }
                // at(x, y) compares every pixel of the drawn picture with the screen copy at that
                // offset. Pixel i lies at column i % width and row i / width.
                Func<int, int, bool> at = (x, y) => Enumerable.Range(0, wanted.Width * wanted.Height).All(i =>
                    screen.GetPixel(x + i % wanted.Width, y + i / wanted.Width).ToArgb() == wanted.GetPixel(i % wanted.Width, i / wanted.Width).ToArgb());
                // Tries every offset where the picture fits wholly inside the part: for a part 50
                // pixels wide and a picture 16 wide, x runs from 0 to 34.
                return Enumerable.Range(0, part.Width - wanted.Width + 1).Any(x => Enumerable.Range(0, part.Height - wanted.Height + 1).Any(y => at(x, y)));
            }
        }

        [Fact]
        public void CheckBoxesAreSharedByTheTreeAndTheList()
        {
            string root = Ui.NewFolder("d/alpha.txt", "d/beta.txt", "d/gamma.txt", "e/");
            string d = Path.Combine(root, "d"), beta = Path.Combine(d, "beta.txt"), gamma = Path.Combine(d, "gamma.txt");
            var connector = new ShellControlConnector();
            // The tree opens at d with check boxes and shares the connector with the list.
            var tree = new ShellTreeView { Dock = DockStyle.Left, Width = 300, ShellControlConnector = connector, CheckBoxes = true, SelectedPath = d };
            ShellListView list = List(new ShellListView { CheckBoxes = true }, d, connector);
            using (Form form = Ui.Show(list, tree))
            {
                // Waits for gamma.txt to show as unchecked, which means the list's check states
                // are loaded.
                Assert.True(Ui.Pump(() => Item(list, "gamma.txt")?.CheckState == CheckState.UnChecked));
                // Space checks the focused item; the tree shows the folder that holds it grayed.
                Select(list, "beta.txt");
                list.FocusedItem = Item(list, "beta.txt");
                list.Focus();
                // The item is selected and focused, and the list holds the focus, so the real
                // space key sent to the window reaches that item.
                Keys(form, "key --window WINDOW space");
                Assert.True(Ui.Pump(() => Item(list, "beta.txt").CheckState == CheckState.Checked));
                // The check is recorded in the connector's selection list under the file's full
                // path.
                Assert.Equal(CheckState.Checked, connector.SelectionList.IsPathSelected(beta));
                // d, selected in the tree, shows grayed because one of its files is checked.
                Assert.True(Ui.Pump(() => tree.SelectedNode.CheckState == CheckState.Grayed));

                // A path checked elsewhere is shown checked in the list.
                connector.SelectionList.AddPathToSelection(gamma);
                // A path added to the selection list shows as checked in the list with nothing
                // done in the list itself.
                Assert.True(Ui.Pump(() => Item(list, "gamma.txt").CheckState == CheckState.Checked));
                // The enumerator yields both checked paths. They are sorted ordinally because
                // their order is not checked.
                Assert.Equal(new[] { beta, gamma }, connector.SelectionList.GetFileEnumerator().OrderBy(p => p, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void ListAndTreeShowTheCheckBoxOfEachState()
        {
            // sub1 will be checked itself, sub2 holds one checked file and alpha.txt stays
            // unchecked. e gives d a sibling in the tree.
            string root = Ui.NewFolder("d/sub1/", "d/sub2/x.txt", "d/sub2/y.txt", "d/alpha.txt", "e/");
            string d = Path.Combine(root, "d");
            var connector = new ShellControlConnector();
            // The tree is rooted at the test's folder, so its top node holds d and e.
            var tree = new ShellTreeView { Dock = DockStyle.Left, Width = 300, ShellControlConnector = connector, CheckBoxes = true, RootedAtFileSystemFolder = root, SelectedPath = d };
            ShellListView list = List(new ShellListView { CheckBoxes = true }, d, connector);
            connector.SelectionList.AddPathToSelection(Path.Combine(d, "sub1"));
            // The checks are made before the controls are shown, so the controls must show them
            // from the start.
            connector.SelectionList.AddPathToSelection(Path.Combine(d, "sub2", "x.txt"));
            using (Ui.Show(list, tree))
            {
                // The check box images: 2 checked, 3 unchecked, 4 checked and dimmed for a folder holding checked items.
                ImageList boxes = list.StateImageList;
                Assert.True(Ui.Pump(() => Item(list, "alpha.txt") != null));
                // Each name paired with the index of the state image it must show.
                foreach (var shown in new[] { Tuple.Create("sub1", 2), Tuple.Create("sub2", 4), Tuple.Create("alpha.txt", 3) })
                {
                    ListViewItem item = Item(list, shown.Item1);
                    // The strip of the row to the left of the item's icon, where the state image
                    // is drawn.
                    var left = new Rectangle(0, item.Bounds.Y, item.GetBounds(ItemBoundsPortion.Icon).X, item.Bounds.Height);
                    // Waits until the image appears in that strip. The item's name is the failure
                    // message.
                    Assert.True(Ui.Pump(() => Shows(list, left, boxes.Images[shown.Item2])), shown.Item1);
                }

                // The tree, rooted at the folder made here: d (holding checked items) with sub1 (checked), and e.
                Func<TreeNode, string, TreeNode> node = (parent, name) => parent.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
                // node finds a child by its text. d sits under the tree's first root node.
                TreeNode folder = node(tree.Nodes[0], "d");
                // sub1 is found under d, and d and e under the root, each with the state image it
                // must show.
                foreach (var shown in new[] { Tuple.Create("sub1", 2), Tuple.Create("d", 4), Tuple.Create("e", 3) })
                    Assert.True(Ui.Pump(() =>
                    {
                        // Expand is called again on every try, so sub1's node exists when it is
                        // measured.
                        folder.Expand();
                        Rectangle text = (shown.Item1 == "sub1" ? node(folder, "sub1") : node(tree.Nodes[0], shown.Item1)).Bounds;
                        // The node's icon is taken to sit just left of its text, at the image
                        // width plus a 3-pixel gap. The check box is searched for in the 24 pixels
                        // left of the icon.
                        int icon = text.X - tree.ImageList.ImageSize.Width - 3;
                        return Shows(tree, new Rectangle(icon - 24, text.Y, 24, text.Height), boxes.Images[shown.Item2]);
                    }), shown.Item1 + " in the tree");
            }
        }

        [Fact]
        public void PreviewShowsSelectedPicture()
        {
            string root = Ui.NewFolder();
            Picture(root, "red.png", Color.Red, ImageFormat.Png);
            Picture(root, "blue.bmp", Color.Blue, ImageFormat.Bmp);
            var connector = new ShellControlConnector();
            ShellListView list = List(new ShellListView(), root, connector, DockStyle.Left);
            var preview = new ShellFilePreview { Dock = DockStyle.Fill, ShellControlConnector = connector };
            AfterLoadedPreviewEventArgs loaded = null;
            // The last AfterPreviewLoaded event is kept, cast to its derived type so Path and
            // Succeeded can be read.
            preview.AfterPreviewLoaded += (s, e) => loaded = (AfterLoadedPreviewEventArgs)e;
            using (Ui.Show(preview, list))
            {
                Assert.True(Ui.Pump(() => Item(list, "blue.bmp") != null));
                Select(list, "red.png");
                // Selecting red.png in the list makes the pane show the red picture, which is
                // checked by its centre pixel.
                Assert.True(Ui.Pump(() => IsOf(Shown(preview)?.Image, Color.Red)));
                // The pane tells that the picture it shows has loaded.
                Assert.True(Ui.Pump(() => loaded != null && loaded.Path == Path.Combine(root, "red.png")));
                Assert.True(loaded.Succeeded);
                // A second selection replaces the shown picture with the blue one.
                Select(list, "blue.bmp");
                Assert.True(Ui.Pump(() => IsOf(Shown(preview)?.Image, Color.Blue)));
            }
        }

        [Fact]
        public void PreviewWithoutItsHandlerFallsBack()
        {
            // The PDF control and COM preview handlers exist on Windows only: the pane takes the thumbnail handler
            // instead, which has no picture for these files and hides itself.
            string root = Ui.NewFolder("notes.pdf", "page.t3x");
            // An entry under .t3x's shellex key, whose value is set to a fresh random class id
            // that names nothing installed.
            string key = @".t3x\shellex\{8895b1c6-b41f-4c1c-a562-0d564250836f}";
            using (Microsoft.Win32.RegistryKey handler = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(key))
                handler.SetValue(null, Guid.NewGuid().ToString("B"));
            try
            {
                var preview = new ShellFilePreview { Dock = DockStyle.Fill };
                // Counts AfterPreviewLoaded events. The count is reset for each file.
                int loaded = 0;
                preview.AfterPreviewLoaded += (s, e) => loaded++;
                using (Ui.Show(preview))
                {
                    foreach (string name in new[] { "notes.pdf", "page.t3x" })
                    {
                        loaded = 0;
                        // ItemIdList.Parse makes the item for the path, and setting it on the pane
                        // starts the preview.
                        preview.ItemIdList = ItemIdList.Parse(Path.Combine(root, name));
                        // The event comes even though the pane ends up showing nothing.
                        Assert.True(Ui.Pump(() => loaded > 0));
                        Assert.Equal(Path.Combine(root, name), preview.ItemIdList.Path);
                        // No visible thumbnail is left for either file.
                        Assert.Null(Shown(preview));
                    }
                }
            }
            finally
            {
                // Removes the whole .t3x key tree made above.
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(".t3x");
            }
        }

        [Fact]
        public void ListShowsThumbnails()
        {
            string root = Ui.NewFolder("text.txt");
            Picture(root, "red.png", Color.Red, ImageFormat.Png);
            ShellListView list = List(new ShellListView(), root);
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Item(list, "red.png") != null));
                list.ViewState = ViewState.Thumbnails;
                Assert.True(Ui.Pump(() =>
                {
                    ShellListItem item = Item(list, "red.png");
                    // The item's image index must be a valid index into the large image list, and
                    // that image must be red. The conditions are checked in order, so an unset
                    // list or index fails the check without throwing.
                    return item != null && item.ImageIndex >= 0 && list.LargeImageList != null && item.ImageIndex < list.LargeImageList.Images.Count
                        && IsOf(list.LargeImageList.Images[item.ImageIndex], Color.Red);
                }));
                // In thumbnail mode the large images have the list's ThumbnailSize.
                Assert.Equal(list.ThumbnailSize, list.LargeImageList.ImageSize);
            }
        }

        [Fact]
        public void CopyCutPasteDeleteNewFolder()
        {
            string root = Ui.NewFolder("src/a.txt", "src/b.txt", "src/c.txt", "dst/");
            string src = Path.Combine(root, "src"), dst = Path.Combine(root, "dst");
            // The source list has no connector and is docked left; the target fills the rest. The
            // two lists are not linked.
            ShellListView list = List(new ShellListView(), src, null, DockStyle.Left);
            ShellListView target = List(new ShellListView(), dst);
            using (Ui.Show(target, list))
            {
                Assert.True(Ui.Pump(() => Item(list, "c.txt") != null));
                Select(list, "a.txt");
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Copy));
                // Copy on the selected file, then Paste in the target's folder. Once Paste
                // returns, the file exists in both places.
                Assert.True(target.InvokeCommandOnFolder(ShellCommand.Paste));
                Assert.True(File.Exists(Path.Combine(src, "a.txt")) && File.Exists(Path.Combine(dst, "a.txt")));
                // The target list shows the new file after a wait.
                Assert.True(Ui.Pump(() => Item(target, "a.txt") != null));

                Select(list, "b.txt");
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Cut));
                Assert.True(target.InvokeCommandOnFolder(ShellCommand.Paste));
                // Cut and then Paste moves the file: it is gone from src and present in dst.
                Assert.True(!File.Exists(Path.Combine(src, "b.txt")) && File.Exists(Path.Combine(dst, "b.txt")));
                // Both lists update: b.txt leaves the source list and appears in the target list.
                Assert.True(Ui.Pump(() => Item(list, "b.txt") == null && Item(target, "b.txt") != null));

                Select(list, "c.txt");
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Delete));
                // Delete removes the file by the time the call returns, as the disk check straight
                // after shows.
                Assert.False(File.Exists(Path.Combine(src, "c.txt")));
                Assert.True(Ui.Pump(() => Item(list, "c.txt") == null));

                // A command can also be given as a verb string. The folder it makes is named "New
                // folder".
                Assert.True(target.InvokeCommandOnFolder("newfolder"));
                Assert.True(Directory.Exists(Path.Combine(dst, "New folder")));
                Assert.True(Ui.Pump(() => Item(target, "New folder") != null));
            }
        }

        [Fact]
        public void RenameByLabelEdit()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            ShellListView list = List(new ShellListView(), root);
            // LabelEdit is on so that the rename verb can open the label editor.
            list.LabelEdit = true;
            using (Form form = Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Item(list, "b.txt") != null));
                Select(list, "a.txt");
                // The rename verb opens the label editor; the new name is typed and Enter pressed.
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Rename));
                // The new name is typed and Enter pressed in the form's window.
                Keys(form, "type --window WINDOW c.txt", "key --window WINDOW Return");
                // The file shows up under its new name after a wait.
                Assert.True(Ui.Pump(() => File.Exists(Path.Combine(root, "c.txt"))));
                Assert.False(File.Exists(Path.Combine(root, "a.txt")));
                Assert.True(Ui.Pump(() => Item(list, "c.txt") != null && Item(list, "a.txt") == null));

                // A name that is taken is refused: both files keep their names and contents (the editor opens again).
                int edits = 0;
                // Counts finished edits, so the test knows when the refused rename has been
                // handled.
                list.AfterLabelEdit += (s, e) => edits++;
                Select(list, "b.txt");
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Rename));
                // c.txt is now taken by the renamed a.txt, so this rename must be refused.
                Keys(form, "type --window WINDOW c.txt", "key --window WINDOW Return");
                Assert.True(Ui.Pump(() => edits > 0));
                Assert.Equal("content of b.txt", File.ReadAllText(Path.Combine(root, "b.txt")));
                // Neither file was overwritten: b.txt and c.txt still hold their original
                // contents.
                Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(root, "c.txt")));
                Assert.NotNull(Item(list, "b.txt"));
            }
        }

        [Fact]
        public void OpeningAFolderShowsItInTheListAndTheTree()
        {
            string root = Ui.NewFolder("sub/x.txt", "c.txt");
            var connector = new ShellControlConnector();
            ShellListView list = List(new ShellListView(), root, connector);
            var tree = new ShellTreeView { Dock = DockStyle.Left, ShellControlConnector = connector, SelectedPath = root };
            using (Ui.Show(list, tree))
            {
                Assert.True(Ui.Pump(() => Item(list, "c.txt") != null));
                // sub sorts first because it is a folder.
                Select(list, "sub");
                // What a double-click or Enter on the folder does.
                Assert.True(list.InvokeCommandOnSelected(ShellCommand.Default));
                // The list enters sub at once, and its Path ends in '/'.
                Assert.Equal(Path.Combine(root, "sub") + "/", list.Path);
                Assert.True(Ui.Pump(() => Item(list, "x.txt") != null));
                // The tree follows the list into sub through the connector.
                Assert.Equal(Path.Combine(root, "sub"), tree.SelectedPath);
            }
        }

        [Fact]
        public void TheBackgroundMenuIsTheShownFoldersOwn()
        {
            string root = Ui.NewFolder("shown/a.txt");
            string shown = Path.Combine(root, "shown");
            // The clipboard is emptied before the menu is shown, because the menu's entries are
            // checked exactly.
            Clipboard.Clear();
            ShellListView list = List(new ShellListView(), shown);
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Item(list, "a.txt") != null));
                // The menu the right-click on the list's background shows: its entries are read and it is closed.
                string[] texts = null;
                // A timer on the UI thread looks every 50 ms for a visible ContextMenuStrip.
                var read = new Timer { Interval = 50 };
                read.Tick += (s, e) =>
                {
                    // ToolStripManager keeps its tool strips in a private static list of weak
                    // references. The menu is found by reading that list through reflection and
                    // taking the first visible ContextMenuStrip.
                    var strips = (System.Collections.Generic.List<WeakReference>)typeof(ToolStripManager)
                        .GetField("toolstrips", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                    ContextMenuStrip menu = strips.Select(r => r.Target).OfType<ContextMenuStrip>().FirstOrDefault(m => m.Visible);
                    if (menu == null)
                        return;
                    // The timer is stopped first so the menu is read and closed only once.
                    read.Stop();
                    texts = menu.Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
                    menu.Close();
                };
                read.Start();
                // The point lies 10 pixels in from the list's left and bottom edges.
                list.DisplayBackgroundContextMenu(new Point(10, list.Height - 10));
                Assert.True(Ui.Pump(() => texts != null));
                // The menu holds only the new-folder entry, with its & access key.
                Assert.Equal(new[] { "New &folder" }, texts);
                // The shown folder still exists after the menu has closed.
                Assert.True(Directory.Exists(shown));
            }
        }

        // The list with its drag events open to the test, which raises them as WinForms does during a drag.
        private sealed class DropList : ShellListView
        {
            /// <summary>
            /// Plays one drag over the list with the files as a FileDrop: enter, then over, then a
            /// drop if an effect was offered or a leave if not. It returns the effect that was
            /// offered.
            /// </summary>
            public DragDropEffects Drag(string[] files, DragDropEffects allowed)
            {
                var data = new DataObject(DataFormats.FileDrop, files);
                // A point over the list's background (off the edges, where a drag scrolls), in screen coordinates.
                Point point = PointToScreen(new Point(ClientSize.Width / 2, ClientSize.Height - 40));
                // No key state is sent. The allowed effects limit what the list may offer, and no
                // effect is chosen yet.
                var e = new DragEventArgs(data, 0, point.X, point.Y, allowed, DragDropEffects.None);
                OnDragEnter(e);
                OnDragOver(e);
                // The effect offered over the list; the drop itself reports none, as the folder did the work.
                DragDropEffects offered = e.Effect;
                if (offered != DragDropEffects.None)
                    OnDragDrop(e);
                else
                    OnDragLeave(EventArgs.Empty);
                return offered;
            }
        }

        [Fact]
        public void DropFilesOntoList()
        {
            string root = Ui.NewFolder("src/a.txt", "src/b.txt", "dst/");
            string src = Path.Combine(root, "src"), dst = Path.Combine(root, "dst");
            DropList list = List(new DropList(), dst);
            using (Ui.Show(list))
            {
                // With only Copy allowed, the list offers Copy and the drop copies the file, so it
                // exists in both folders.
                Assert.Equal(DragDropEffects.Copy, list.Drag(new[] { Path.Combine(src, "a.txt") }, DragDropEffects.Copy));
                Assert.True(File.Exists(Path.Combine(src, "a.txt")) && File.Exists(Path.Combine(dst, "a.txt")));
                // With only Move allowed, the file is moved out of src into dst.
                Assert.Equal(DragDropEffects.Move, list.Drag(new[] { Path.Combine(src, "b.txt") }, DragDropEffects.Move));
                Assert.True(!File.Exists(Path.Combine(src, "b.txt")) && File.Exists(Path.Combine(dst, "b.txt")));
                // The list shows both dropped files after a wait.
                Assert.True(Ui.Pump(() => Item(list, "a.txt") != null && Item(list, "b.txt") != null));
            }
        }
    }
}
