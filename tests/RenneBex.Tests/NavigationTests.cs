/*
 * Controls that share one ShellControlConnector follow one another: a folder chosen in the tree,
 * the combo, the list or the history strip reaches the rest through it, and the tests check both
 * directions. Folders are made with Ui.NewFolder and shown with Ui.Show. Ui.Pump waits where an
 * update arrives later. Trim drops the trailing '/' that ShellListView.Path carries, so list paths
 * compare with plain ones. Other tests use one control alone: the recently used combo reads an
 * entry written into the registry, the drive list is checked against DriveInfo, and the path box
 * gets keys typed by xdotool and answers its folder picker from a timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using RenneBex.Controls;
using Xunit;

namespace RenneBex.Tests
{
    // Moving between folders: the folder tree, the folder/drive combo, the drive list, the history buttons and the
    // path box with its folder picker, joined by a ShellControlConnector as an application joins them.
    public class NavigationTests
    {
        /// <summary>
        /// The texts of a node's direct children, in display order.
        /// </summary>
        private static string[] Texts(TreeNode node) => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

        /// <summary>
        /// The list's Path ends in '/', while the tree's and the combo's paths do not; trimming
        /// makes them comparable.
        /// </summary>
        private static string Trim(string path) => path.TrimEnd('/');

        [Fact]
        public void TreeExpandsSortedSubfoldersAndFollowsAndLeadsTheList()
        {
            // The names mix case and numbers so the tree's sort order can be checked. c.txt checks
            // that files are left out of the tree.
            string root = Ui.NewFolder("b/", "a10/", "a9/", "B2/", "a/x/", "c.txt");
            var connector = new ShellControlConnector();
            var tree = new ShellTreeView { Dock = DockStyle.Left, Width = 300, ShellControlConnector = connector };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellControlConnector = connector };
            // Set before the tree has a handle: the tree opens there and the list follows.
            tree.SelectedPath = root;
            using (Ui.Show(list, tree))
            {
                // The tree's SelectedPath comes back without a trailing '/'.
                Assert.Equal(root, tree.SelectedPath);
                // The list follows the tree only after a while, so the test waits.
                Assert.True(Ui.Pump(() => Trim(list.Path) == root));

                ShellTreeNode folder = tree.SelectedNode;
                folder.Expand();
                // Only folders appear, in natural order that ignores case: a9 before a10, and b
                // before B2.
                Assert.Equal(new[] { "a", "a9", "a10", "b", "B2" }, Texts(folder));

                // Setting the selected node is what a click does. The list moves to that folder
                // later, so the next check waits.
                tree.SelectedNode = (ShellTreeNode)folder.Nodes[0];
                Assert.True(Ui.Pump(() => Trim(list.Path) == Path.Combine(root, "a")));

                list.Path = Path.Combine(root, "b");
                // In the other direction, setting the list's Path moves the tree's selection at
                // once, with no wait.
                Assert.Equal(Path.Combine(root, "b"), tree.SelectedPath);
            }
        }

        [Fact]
        public void TreeRenameKeepsTheRenamedFolderSelectedAndTheListOnIt()
        {
            // Gamma sorts last and holds g.txt. Once it is renamed to Aardvark it must move to the
            // front of its siblings, and the list must still show g.txt.
            string root = Ui.NewFolder("Alpha/", "Beta/", "Gamma/g.txt");
            var connector = new ShellControlConnector();
            var tree = new ShellTreeView { Dock = DockStyle.Left, Width = 300, ShellControlConnector = connector };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellControlConnector = connector };
            tree.SelectedPath = Path.Combine(root, "Gamma");
            using (Ui.Show(list, tree))
            {
                Assert.True(Ui.Pump(() => list.Items.Cast<ListViewItem>().Any(i => i.Text == "g.txt")));
                // The parent node is kept so its children can be read after the rename.
                ShellTreeNode folder = (ShellTreeNode)tree.SelectedNode.Parent;
                // Rename on the selected node renames the folder and reports success.
                Assert.True(tree.SelectedNode.Rename("Aardvark"));
                Assert.True(Ui.Pump(() => Texts(folder).SequenceEqual(new[] { "Aardvark", "Alpha", "Beta" })), string.Join(",", Texts(folder)));
                // The tree tells the others its selection after a delay.
                Ui.Pump(() => false, 1000);
                // The selection follows the folder under its new name, and the list has moved
                // there as well.
                Assert.Equal(Path.Combine(root, "Aardvark"), tree.SelectedPath);
                Assert.Equal(Path.Combine(root, "Aardvark"), Trim(list.Path));
                Assert.Contains("g.txt", list.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void TreeKeepsSubfoldersSortedWhenOneIsRenamed()
        {
            string root = Ui.NewFolder("a/", "b/", "c/", "d/");
            // The tree stands alone here, with no connector, and opens at root.
            var tree = new ShellTreeView { Dock = DockStyle.Fill, SelectedPath = root };
            using (Ui.Show(tree))
            {
                ShellTreeNode folder = tree.SelectedNode;
                folder.Expand();
                // Renaming a to e must move the node from first place to last.
                Directory.Move(Path.Combine(root, "a"), Path.Combine(root, "e"));
                Assert.True(Ui.Pump(() => Texts(folder).SequenceEqual(new[] { "b", "c", "d", "e" })), string.Join(",", Texts(folder)));
                // Renaming d to a moves the node the other way, from last place to first.
                Directory.Move(Path.Combine(root, "d"), Path.Combine(root, "a"));
                Assert.True(Ui.Pump(() => Texts(folder).SequenceEqual(new[] { "a", "b", "c", "e" })), string.Join(",", Texts(folder)));
            }
        }

        [Fact]
        public void TreeShowsAFolderMadeUnderAnExpandedOneAfterTheSelectionMoved()
        {
            string root = Ui.NewFolder("a/x/", "b/y/");
            var tree = new ShellTreeView { Dock = DockStyle.Fill, SelectedPath = root };
            using (Ui.Show(tree))
            {
                tree.SelectedNode.Expand();
                // The children sort a before b, so index 0 is a and index 1 is b.
                ShellTreeNode a = (ShellTreeNode)tree.SelectedNode.Nodes[0], b = (ShellTreeNode)tree.SelectedNode.Nodes[1];
                a.Expand();
                // The selection moves away from a while a stays expanded. A folder made under a
                // after this must still appear there.
                tree.SelectedNode = b;
                b.Expand();
                Directory.CreateDirectory(Path.Combine(root, "a", "made"));
                // made sorts before x.
                Assert.True(Ui.Pump(() => Texts(a).SequenceEqual(new[] { "made", "x" })), string.Join(",", Texts(a)));
            }
        }

        [Fact]
        public void ComboShowsTheFolderWithItsAncestorsAndTheDrivesAndNavigatesTheList()
        {
            string root = Ui.NewFolder("a/x/");
            var connector = new ShellControlConnector();
            var combo = new ShellComboBox { Dock = DockStyle.Top, ShellControlConnector = connector };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellControlConnector = connector };
            using (Ui.Show(list, combo))
            {
                // The query is lazy, so each later use reads the combo's entries as they are at
                // that moment.
                var items = combo.Items.Cast<ShellComboItem>();
                // The desktop first; the drive "/" one level below Computer.
                Assert.True(items.First().PIDL.IsSpecialFolder(ShellFolder.Desktop));
                ShellComboItem computer = items.Single(i => i.PIDL.IsSpecialFolder(ShellFolder.Computer));
                // The drive "/" sits exactly one indent level deeper than Computer.
                Assert.Equal(computer.Indent + 1, items.Single(i => i.PIDL.Path == "/").Indent);

                string folder = Path.Combine(root, "a", "x");
                list.Path = folder;
                // The combo takes up the list's new folder as soon as Path is set.
                Assert.Equal(folder, combo.SelectedPath);
                // The folder hangs under its ancestors, each one level deeper, from the drive "/" down.
                var ancestors = new[] { folder };
                // Builds the chain from "/" down to the folder by putting each parent in front
                // until the first entry is "/". For /r/a/x the result is /, /r, /r/a, /r/a/x.
                while (ancestors[0] != "/")
                    ancestors = new[] { Path.GetDirectoryName(ancestors[0]) }.Concat(ancestors).ToArray();
                // The combo's entries from the drive "/" to the end. Their paths must equal the
                // chain exactly, so nothing else may sit between or after them.
                ShellComboItem[] chain = items.SkipWhile(i => i.PIDL.Path != "/").ToArray();
                Assert.Equal(ancestors, chain.Select(i => i.PIDL.Path));
                // The indent rises by one per entry, starting one level below Computer.
                Assert.Equal(Enumerable.Range(computer.Indent + 1, chain.Length), chain.Select(i => i.Indent));
                // The shown folder is both the last entry and the selected one.
                Assert.Same(chain.Last(), combo.SelectedItem);

                // Choosing an entry.
                combo.SelectedItem = chain[chain.Length - 2];
                // The entry second from the end is a, the parent of x, so the list moves to a.
                Assert.Equal(Path.Combine(root, "a"), Trim(list.Path));
            }
        }

        [Fact]
        public void RecentlyUsedComboShowsTheEntryOfTheRegistry()
        {
            // The file's item ID list is copied out as raw bytes, the form that the registry entry
            // holds.
            string file = Path.Combine(Ui.NewFolder("used.txt"), "used.txt");
            byte[] bytes;
            using (var pidl = new ItemIdList(file))
            {
                // Walks the list: each item starts with a 16-bit size that counts the item itself,
                // and a size of zero ends the list. size stays 2 bytes ahead of the next item's
                // start, so reading at size - 2 gets that item's size, and the final 2 covers the
                // terminator. Items of 20 and 30 bytes give 2, then 22, then 52, and 52 bytes are
                // copied.
                int size = 2;
                while (Marshal.ReadInt16(pidl.Win32Ptr, size - 2) != 0)
                    size += Marshal.ReadInt16(pidl.Win32Ptr, size - 2);
                bytes = new byte[size];
                Marshal.Copy(pidl.Win32Ptr, bytes, 0, size);
            }

            // One entry in the user's list of recently opened files; what the test makes there is taken away.
            string key = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU\*";
            string[] parts = key.Split('\\');
            // The key path is tried one part at a time, from the first part down. made is the
            // shallowest part that does not exist yet, which is the first one CreateSubKey will
            // have to add. It is null when the whole key already exists.
            string made = Enumerable.Range(1, parts.Length).Select(n => string.Join(@"\", parts.Take(n))).FirstOrDefault(k => Registry.CurrentUser.OpenSubKey(k) == null);
            // CreateSubKey opens the key and makes any missing parts. The entry is written under a
            // value name of the test's own.
            using (RegistryKey mru = Registry.CurrentUser.CreateSubKey(key))
                mru.SetValue("rennebex-test", bytes);
            try
            {
                var combo = new RecentlyUsedComboBox { Dock = DockStyle.Top };
                using (Ui.Show(combo))
                {
                    combo.Filter = "*";
                    // With the filter "*", the combo's items must include the file's full path as
                    // a string.
                    Assert.Contains(file, combo.Items.Cast<object>());
                }
            }
            finally
            {
                // If the test made part of the key, that part and everything below it are deleted.
                // Otherwise only the test's own value is removed, and entries that were there
                // before remain.
                if (made != null)
                    Registry.CurrentUser.DeleteSubKeyTree(made);
                else
                    using (RegistryKey mru = Registry.CurrentUser.OpenSubKey(key, true))
                        mru.DeleteValue("rennebex-test");
            }
        }

        [Fact]
        public void DriveListShowsTheMountRootsWithCapacityAndFreeSpace()
        {
            // A second mount root, a folder bound onto itself (mounting needs root); Computer lists it once the
            // namespace has read the mounts again.
            string second = Ui.NewFolder();
            // The folder is bind-mounted onto itself so it becomes a mount root of its own. The
            // test waits for the process so the mount exists before the checks.
            Process.Start("mount", "--bind " + second + " " + second).WaitForExit();
            try
            {
                // Waits up to six seconds for the folder's item ID list to have two items, the
                // sign that the namespace sees it as a mount root. The failure message names the
                // folder.
                Assert.True(Ui.Pump(() => new ItemIdList(second).Count == 2, 6000), "no mount root " + second);
                var drives = new DriveList { Dock = DockStyle.Fill };
                using (Ui.Show(drives))
                {
                    Assert.Equal(new[] { "Name", "Total Size", "Free Space", "% Free Space" }, drives.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                    DriveListItem rootDrive = null;
                    // Finds the "/" item, keeps it in rootDrive for the checks below, and waits
                    // until its size has been filled in.
                    Assert.True(Ui.Pump(() => (rootDrive = drives.Items.Cast<DriveListItem>().FirstOrDefault(i => i.Text == "/")) != null && rootDrive.TotalBytes > 0));
                    var info = new DriveInfo("/");
                    Assert.Equal(info.TotalSize, rootDrive.TotalBytes);
                    // The total must equal DriveInfo's exactly. Free space can change while the
                    // test runs, so it is only bounded.
                    Assert.InRange(rootDrive.AvailableBytes, 1, info.TotalSize);
                    // The last cell shows AvailablePercent with one decimal and a '%' sign, for
                    // example 42.5%.
                    Assert.Equal(string.Format("{0:0.0}%", rootDrive.AvailablePercent), rootDrive.SubItems[3].Text);
                    Assert.NotEqual("", rootDrive.SubItems[1].Text);

                    // Every mount root is shown with its size; those of no capacity are dropped.
                    string roots = string.Join(",", DriveInfo.GetDrives().Where(d => d.IsReady && d.TotalSize > 0).OrderBy(d => d.Name).Select(d => d.Name + "=" + d.TotalSize));
                    Func<string> shown = () => string.Join(",", drives.Items.Cast<DriveListItem>().OrderBy(i => i.Path).Select(i => i.Path + "=" + i.TotalBytes));
                    // The list may fill in later, so the check waits. Both strings form the
                    // failure message.
                    Assert.True(Ui.Pump(() => shown() == roots), shown() + " / " + roots);
                }
            }
            finally
            {
                // The bind mount is removed even when a check failed.
                Process.Start("umount", second).WaitForExit();
            }
        }

        [Fact]
        public void ComboFollowsTheTreeAndLeadsTreeAndList()
        {
            string root = Ui.NewFolder("a/x/", "b/");
            var connector = new ShellControlConnector();
            var tree = new ShellTreeView { Dock = DockStyle.Left, Width = 300, ShellControlConnector = connector };
            var combo = new ShellComboBox { Dock = DockStyle.Top, ShellControlConnector = connector };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellControlConnector = connector };
            tree.SelectedPath = root;
            using (Ui.Show(list, combo, tree))
            {
                // A click in the tree.
                tree.SelectedNode.Expand();
                // The first child is a.
                tree.SelectedNode = (ShellTreeNode)tree.SelectedNode.Nodes[0];
                string a = Path.Combine(root, "a");
                Assert.True(Ui.Pump(() => Trim(list.Path) == a));
                // The combo follows the tree through the connector.
                Assert.Equal(a, combo.SelectedPath);

                // The drop-down opens and the parent is chosen.
                combo.DroppedDown = true;
                combo.DroppedDown = false;
                // After the drop-down is opened and closed, root's entry is chosen. That must lead
                // both the list and the tree back to root.
                combo.SelectedItem = combo.Items.Cast<ShellComboItem>().Single(i => i.PIDL.Path == root);
                Assert.True(Ui.Pump(() => Trim(list.Path) == root));
                Assert.Equal(root, tree.SelectedPath);
                Assert.Equal(root, combo.SelectedPath);
            }
        }

        [Fact]
        public void HistoryButtonsGoBackAndForward()
        {
            string root = Ui.NewFolder("A/", "B/");
            var connector = new ShellControlConnector();
            var history = new ShellHistoryToolStrip { ShellControlConnector = connector };
            var list = new ShellListView { Dock = DockStyle.Fill, ShellControlConnector = connector };
            using (Ui.Show(list, history))
            {
                list.Path = Path.Combine(root, "A");
                // Two moves in a row make A the step back, with nothing ahead to go forward to.
                list.Path = Path.Combine(root, "B");
                // The newest entry in the back list is A, shown by its folder name alone.
                Assert.Equal("A", history.HistoryBackButton.DropDown.Items[0].Text);
                Assert.False(history.HistoryForwardButton.Enabled);

                // Clicking Back moves the list to A at once, and B becomes the forward entry.
                history.HistoryBackButton.PerformClick();
                Assert.Equal(Path.Combine(root, "A"), Trim(list.Path));
                Assert.Equal("B", history.HistoryForwardButton.DropDown.Items[0].Text);

                history.HistoryForwardButton.PerformClick();
                Assert.Equal(Path.Combine(root, "B"), Trim(list.Path));
                // After going forward again, the connector reports that a move by 1 is no longer
                // possible.
                Assert.False(connector.IsMovePossible(1));
            }
        }

        [Fact]
        public void PathBoxTakesATypedPathAndThePickersChoice()
        {
            string root = Ui.NewFolder("A/", "B/");
            var pathBox = new PathEdit { Dock = DockStyle.Top, FolderMode = true };
            using (Form form = Ui.Show(pathBox))
            {
                form.Activate();
                pathBox.Focus();
                Ui.Pump(() => pathBox.TextBox.Focused);
                // The form is activated and the text box focused so the typed keys reach it. The
                // extra 300 ms lets the focus settle before typing starts.
                Ui.Pump(() => false, 300);
                // The keys are handled while they are typed; on a slow machine they come late, not never: the wait
                // goes on as long as the text still grows.
                string typed = Path.Combine(root, "A"), seen;
                // xdotool types the path into the focused window, with 20 ms between keys.
                Process typing = Process.Start("xdotool", "type --delay 20 " + typed);
                // Waits up to a minute for the typing process to end.
                Ui.Pump(() => typing.HasExited, 60000);
                // Each round notes the current text, then waits until the text is complete or has
                // changed. The loop stops when the text equals the path, or when a wait passes
                // with no change; the assert then reports what arrived.
                do
                    seen = pathBox.Path;
                while (Ui.Pump(() => pathBox.Path == typed || pathBox.Path != seen) && pathBox.Path != typed);
                Assert.Equal(typed, pathBox.Path);
                // The typed folder exists, so the path box counts the path as valid.
                Assert.True(pathBox.IsValidPath);

                // The picker opens at B (off Windows the folder dialog of WinForms); its OK takes B.
                pathBox.FolderBrowserDialog.SelectedPath = Path.Combine(root, "B");
                Form dialog = null;
                // The dialog is modal, so a timer on the UI thread looks for it every 50 ms and
                // clicks its OK button.
                var answer = new Timer { Interval = 50 };
                answer.Tick += (s, e) =>
                {
                    dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog == null)
                        return;
                    // The timer is stopped first so that OK is clicked only once.
                    answer.Stop();
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                };
                answer.Start();
                // PerformClick returns only once the modal dialog has closed, so dialog has been
                // set by then.
                pathBox.Button.PerformClick();
                Assert.NotNull(dialog);
                // OK gives the path box the folder the dialog was opened at.
                Assert.Equal(Path.Combine(root, "B"), pathBox.Path);
            }
        }
    }
}
