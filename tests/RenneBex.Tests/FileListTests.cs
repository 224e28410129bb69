/*
 * Tests of FileList, the file list control, shown in a real window: adding, checking, removing and
 * renaming items, duplicate handling, and dropping files that are missing or deleted. Other tests
 * cover the background search with its pattern, criteria, progress and cancellation, and the
 * column layout with its header menu. Each test builds its files under a new folder from
 * Ui.NewFolder and pumps the message loop with Ui.Pump to wait for work that finishes later. The
 * helpers Paths, Search and Found give ordered paths, a completed search, and a fresh search with
 * set options, which the tests compare against fixed arrays. Tests that need change notices first
 * run BeginInit and EndInit, as the designer does.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    public class FileListTests
    {
        // The paths the list shows, in order.
        private static string[] Paths(FileList list) => list.Items.Cast<FileListItem>().Select(i => i.Path).OrderBy(p => p, StringComparer.Ordinal).ToArray();

        // Runs a search of the folder and pumps until it completes.
        private static SearchCompletedEventArgs Search(FileList list, string root)
        {
            SearchCompletedEventArgs done = null;
            // The handler is attached before the search starts, so a completion cannot be missed.
            EventHandler<SearchCompletedEventArgs> completed = (s, e) => done = e;
            list.SearchCompleted += completed;
            list.Search(root);
            // Fails the test if no completion arrives before the pump gives up.
            Assert.True(Ui.Pump(() => done != null, 10000));
            // Detached so that later searches in the same test do not replace the result.
            list.SearchCompleted -= completed;
            return done;
        }

        // The paths (relative to the folder) a search of the folder with the options finds.
        private static string[] Found(FileList list, string root, Action<SearchOptions> options)
        {
            // Each call starts from an empty list and default options. The lambda changes only
            // what its case needs.
            list.Clear();
            list.SearchOptions = new SearchOptions();
            options(list.SearchOptions);
            SearchCompletedEventArgs done = Search(list, root);
            Assert.Null(done.Error);
            // Cuts the root and its separator: for root /tmp/r, "/tmp/r/sub/c.txt" becomes
            // "sub/c.txt".
            return Paths(list).Select(p => p.Substring(root.Length + 1)).ToArray();
        }

        [Fact]
        public void AddCheckRemove()
        {
            string root = Ui.NewFolder("a.txt", "b.txt", "c/");
            string a = Path.Combine(root, "a.txt"), b = Path.Combine(root, "b.txt"), c = Path.Combine(root, "c");
            var connector = new ShellControlConnector();
            // With the connector set, checks on items are mirrored into connector.SelectionList.
            var list = new FileList { Dock = DockStyle.Fill, CheckBoxes = true, ShellControlConnector = connector };
            using (Ui.Show(list))
            {
                list.Add(a);
                list.AddStrings(new[] { b, c });
                Assert.Equal(new[] { a, b, c }, Paths(list));

                list.CheckAll();
                Assert.All(list.Items.Cast<FileListItem>(), i => Assert.True(i.Checked));
                Assert.Equal(CheckState.Checked, connector.SelectionList.IsPathSelected(b));
                list.UnCheckAll();
                // After UnCheckAll, one item is checked through its own property. The selection
                // list follows, so a stays UnChecked.
                list.ReturnItemInList(b).Checked = true;
                Assert.Equal(new[] { b }, list.Items.Cast<FileListItem>().Where(i => i.Checked).Select(i => i.Path));
                Assert.Equal(CheckState.UnChecked, connector.SelectionList.IsPathSelected(a));

                // Remove returns the item it took out, and null for a path that is no longer
                // listed.
                Assert.Same(list.ReturnItemInList(b), list.Remove(b));
                Assert.Null(list.Remove(b));
                Assert.Equal(new[] { a, c }, Paths(list));

                // Extensions are hidden here (no Explorer setting): a name typed without one keeps the file's.
                Assert.True(list.ReturnItemInList(a).Rename("renamed"));
                // The name "renamed" was given without an extension, and the file kept .txt.
                Assert.True(File.Exists(Path.Combine(root, "renamed.txt")));
            }
        }

        [Fact]
        public void AddStringsCheckedWithoutAConnector()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            var list = new FileList { Dock = DockStyle.Fill, CheckBoxes = true };
            using (Ui.Show(list))
            {
                // The true argument adds the items checked, even with no connector.
                list.AddStrings(new[] { Path.Combine(root, "a.txt"), Path.Combine(root, "b.txt") }, true);
                // Runs the loop for a while with no stop condition, to let checks applied later
                // take effect.
                Ui.Pump(() => false, 300);
                Assert.All(list.Items.Cast<FileListItem>(), i => Assert.Equal(CheckState.Checked, i.CheckState));
            }
        }

        [Fact]
        public void Duplicates()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            string a = Path.Combine(root, "a.txt"), b = Path.Combine(root, "b.txt");
            var list = new FileList { Dock = DockStyle.Fill };
            using (Ui.Show(list))
            {
                // Allowed by default.
                list.AddStrings(new[] { a, a, b });
                // Duplicates are allowed by default, so a is listed twice.
                Assert.Equal(3, list.Items.Count);
                // Turning them off keeps the first of each path.
                list.AllowDuplicates = false;
                Assert.Equal(new[] { a, b }, Paths(list));
                list.AddStrings(new[] { a, b, a });
                Assert.Equal(new[] { a, b }, Paths(list));
                FileListItem first = list.ReturnItemInList(a);
                // Adding a listed path returns the existing item instead of a new one.
                Assert.Same(first, list.Add(a));
                Assert.Equal(new[] { a, b }, Paths(list));

                // A path that an AddItem handler refuses is not remembered: once allowed, it is added.
                list.Remove(b);
                // Both Add and AddStrings are refused while this handler is attached.
                EventHandler<AddFileItemEventArgs> refuse = (s, e) => e.CanAdd = false;
                list.AddItem += refuse;
                list.Add(b);
                list.AddStrings(new[] { b });
                list.AddItem -= refuse;
                Assert.False(list.IsItemInList(b));
                // With the handler gone, the same path is added normally.
                list.Add(b);
                Assert.Equal(new[] { a, b }, Paths(list));
            }
        }

        [Fact]
        public void MissingFileIsRemoved()
        {
            string root = Ui.NewFolder("a.txt", "gone.txt");
            string a = Path.Combine(root, "a.txt"), gone = Path.Combine(root, "gone.txt");
            // With CheckIfExists on, a path whose file is gone is dropped.
            var list = new FileList { Dock = DockStyle.Fill, CheckIfExists = true };
            using (Ui.Show(list))
            {
                File.Delete(gone);
                list.Add(a);
                list.Add(gone);
                // The drop may come after Add returns, so the test waits for the count to fall to
                // 1.
                Assert.True(Ui.Pump(() => list.Items.Count == 1));
                Assert.Equal(new[] { a }, Paths(list));
            }
        }

        [Fact]
        public void FoundFileDeletedIsRemoved()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            var list = new FileList { Dock = DockStyle.Fill };
            // As the designer does: EndInit starts the change notifier.
            ((System.ComponentModel.ISupportInitialize)list).BeginInit();
            ((System.ComponentModel.ISupportInitialize)list).EndInit();
            using (Ui.Show(list))
            {
                Search(list, root);
                // With no pattern, both files are found.
                Assert.Equal(2, list.Items.Count);
                // The searched folder is watched: a found file that is deleted leaves the list.
                File.Delete(Path.Combine(root, "b.txt"));
                Assert.True(Ui.Pump(() => list.Items.Count == 1));
                Assert.Equal(new[] { Path.Combine(root, "a.txt") }, Paths(list));
            }
        }

        [Fact]
        public void RenamedFoundFileComesBackOnlyIfItMatches()
        {
            // Four files, of which three match *.txt.
            string root = Ui.NewFolder("notes.txt", "todo.txt", "plan.txt", "zz.bin");
            string later = Path.Combine(root, "later.txt");
            var list = new FileList { Dock = DockStyle.Fill };
            ((System.ComponentModel.ISupportInitialize)list).BeginInit();
            ((System.ComponentModel.ISupportInitialize)list).EndInit();
            using (Ui.Show(list))
            {
                list.SearchOptions.Filter = "*.txt";
                Search(list, root);
                // A program renames the found files and tells the shell: only the new name that is still a visible *.txt
                // comes back. (The notice is handled once the loop runs: after the move, before Mono's watcher reports it.)
                foreach (string[] rename in new[] { new[] { "notes.txt", "notes.doc" }, new[] { "todo.txt", ".todo.txt" }, new[] { "plan.txt", "later.txt" } })
                {
                    // The notice goes out before the move, so the list gets the rename notice
                    // before any watcher event.
                    ShellChangeNotifier.SendChangeNotify(NotificationEvents.SHCNE_RENAMEITEM, Path.Combine(root, rename[0]), Path.Combine(root, rename[1]));
                    File.Move(Path.Combine(root, rename[0]), Path.Combine(root, rename[1]));
                }
                Assert.True(Ui.Pump(() => Paths(list).Contains(later)));
                // Extra pumping lets late notices arrive, so the check below also catches a wrong
                // item that turns up late.
                Ui.Pump(() => false, 300);
                Assert.Equal(new[] { later }, Paths(list));
            }
        }

        [Fact]
        public void SearchByName()
        {
            string root = Ui.NewFolder("a.txt", "b.log", "sub/c.txt", "sub/D.TXT");
            var list = new FileList { Dock = DockStyle.Fill };
            using (Ui.Show(list))
            {
                list.SearchOptions.Filter = "*.txt";
                SearchCompletedEventArgs done = Search(list, root);
                Assert.False(done.Cancelled);
                // The *.txt pattern matches D.TXT regardless of case, goes into sub, and leaves
                // b.log out.
                Assert.Equal(new[] { "a.txt", "sub/D.TXT", "sub/c.txt" }, Paths(list).Select(p => p.Substring(root.Length + 1)));

                // A search started while one runs takes its place: one completion, each file once.
                list.Clear();
                int completions = 0;
                // This handler stays attached, and from here on it counts every completion.
                list.SearchCompleted += (s, e) => completions++;
                list.Search(root);
                list.Search(root);
                Assert.True(Ui.Pump(() => completions > 0, 10000));
                // Keeps pumping after the first completion, so a second one would be counted.
                Ui.Pump(() => false, 300);
                Assert.Equal(1, completions);
                Assert.Equal(new[] { "a.txt", "sub/D.TXT", "sub/c.txt" }, Paths(list).Select(p => p.Substring(root.Length + 1)));
            }
        }

        [Fact]
        public void FoundFilesShowInColumns()
        {
            string root = Ui.NewFolder("a.txt", "sub/c.txt");
            var list = new FileList { Dock = DockStyle.Fill };
            using (Ui.Show(list))
            {
                Search(list, root);
                // The shell's default columns, with "In Folder" second: each found file shows its name, folder, size and type.
                Assert.Equal(new[] { SHCOLUMNID.ShellColumnName, SHCOLUMNID.ShellColumnParentFolder, SHCOLUMNID.ShellColumnSize }, list.Columns.Cast<RenneBexColumnHeader>().Take(3).Select(c => c.ShellColumnId));
                Assert.Equal("In Folder", list.Columns[1].Text);
                FileListItem c = list.ReturnItemInList(Path.Combine(root, "sub", "c.txt"));
                // The cells are filled in later, so the test waits until the folder cell has text.
                Assert.True(Ui.Pump(() => c.SubItems.Count > 3 && c.SubItems[1].Text != ""));
                // The folder cell ends in "/", and the size shows in KB.
                Assert.Equal(new[] { "c.txt", Path.Combine(root, "sub") + "/", "1 KB", "Text Document" }, c.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text));
            }
        }

        [Fact]
        public void HeaderMenuHidesAndShowsTheInFolderColumn()
        {
            string root = Ui.NewFolder("a.txt", "sub/c.txt");
            var list = new FileList { Dock = DockStyle.Fill };
            // The pointer is moved by xdotool below. Its position is saved here and restored in
            // finally.
            Point pointer = Cursor.Position;
            using (Ui.Show(list))
            try
            {
                Search(list, root);
                // The sort state before any right-click, to check that opening the menu does not
                // sort.
                var sorted = Tuple.Create(list.SortColumn, list.Sorting);
                foreach (bool shown in new[] { false, true })
                {
                    // A right-click on the header opens the column chooser; a click on "In Folder" flips that column.
                    Point header = list.PointToScreen(new Point(list.Columns[0].Width / 2, 5));
                    Ui.Xdotool($"mousemove {header.X} {header.Y} click 3");
                    Assert.True(Ui.Pump(() => list.HeaderMenuStrip.Visible));
                    Assert.Equal(sorted, Tuple.Create(list.SortColumn, list.Sorting));
                    var inFolder = list.HeaderMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "In Folder");
                    // The menu entry is checked exactly while the column is visible.
                    Assert.Equal(!shown, inFolder.Checked);
                    // The point lies 20 pixels into the entry and at half its height, so the click
                    // lands on the entry itself.
                    Point entry = list.HeaderMenuStrip.PointToScreen(new Point(inFolder.Bounds.X + 20, inFolder.Bounds.Y + inFolder.Bounds.Height / 2));
                    Ui.Xdotool($"mousemove {entry.X} {entry.Y} click 1");
                    // Waits until the column has changed state and the menu has closed.
                    Assert.True(Ui.Pump(() => list.IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder) == shown && !list.HeaderMenuStrip.Visible));
                    // Each cell stands under its column at once, without a click or a resize.
                    foreach (ListViewItem item in list.Items)
                        for (int i = 0; i < list.Columns.Count; i++)
                            Assert.Equal(item.Bounds.X + list.Columns.Cast<ColumnHeader>().Take(i).Sum(h => h.Width), item.SubItems[i].Bounds.X);
                }
                // Shown again, the column holds each file's folder, and the cells after it stay under their columns.
                FileListItem c = list.ReturnItemInList(Path.Combine(root, "sub", "c.txt"));
                // Once shown again, the folder cell is filled in. The trailing "/" is cut before
                // comparing.
                Assert.Equal(Path.Combine(root, "sub"), c.SubItems[1].Text.TrimEnd('/'));
                // The size cell stays at index 2, right after the folder.
                Assert.Equal("1 KB", c.SubItems[2].Text);
            }
            finally
            {
                // With no window manager, keys go to the window under the pointer: later tests type into their forms.
                Cursor.Position = pointer;
            }
        }

        [Fact]
        public void SearchPatternMatchesOtherCharactersAsThemselves()
        {
            string root = Ui.NewFolder("report(1).txt", "report1.txt", "c++.txt", "c.txt");
            var list = new FileList { Dock = DockStyle.Fill };
            using (Ui.Show(list))
            {
                // The parentheses and plus signs match as themselves: "report(1)*" does not match
                // report1.txt, and "c++*" does not match c.txt.
                Assert.Equal(new[] { "report(1).txt" }, Found(list, root, o => o.Filter = "report(1)*"));
                Assert.Equal(new[] { "c++.txt" }, Found(list, root, o => o.Filter = "c++*"));
            }
        }

        [Fact]
        public void SearchCriteria()
        {
            string root = Ui.NewFolder("old.txt", "new.txt", "big.bin", ".hidden", "sub/deep.txt");
            // old.txt gets a 2001 write time. big.bin is rewritten to 5000 bytes, above the
            // 1000-byte bounds used below.
            File.SetLastWriteTime(Path.Combine(root, "old.txt"), new DateTime(2001, 1, 1));
            File.WriteAllBytes(Path.Combine(root, "big.bin"), new byte[5000]);
            var list = new FileList { Dock = DockStyle.Fill };
            using (Ui.Show(list))
            {
                // Without a pattern every name matches; hidden entries only when asked for.
                Assert.Equal(new[] { "big.bin", "new.txt", "old.txt", "sub", "sub/deep.txt" }, Found(list, root, o => o.Filter = ""));
                Assert.Contains(".hidden", Found(list, root, o => o.IncludeHidden = true));
                // FilesOnly drops the sub folder but still searches inside it.
                Assert.Equal(new[] { "big.bin", "new.txt", "old.txt", "sub/deep.txt" }, Found(list, root, o => o.FilesOnly = true));
                // Without recursion, sub is listed but nothing under it.
                Assert.Equal(new[] { "big.bin", "new.txt", "old.txt", "sub" }, Found(list, root, o => o.RecursiveSearch = false));
                // With false, the interval keeps files written before the date, here old.txt from
                // 2001. With true, it keeps files written after the date, the case below.
                Assert.Equal(new[] { "old.txt" }, Found(list, root, o => { o.Filter = "*.txt"; o.LastWriteInterval = new DateTimeInterval(new DateTime(2010, 1, 1), false); }));
                Assert.Equal(new[] { "new.txt", "sub/deep.txt" }, Found(list, root, o => { o.Filter = "*.txt"; o.LastWriteInterval = new DateTimeInterval(DateTime.Now.AddDays(-1), true); }));
                Assert.Equal(new[] { "big.bin" }, Found(list, root, o => { o.FilesOnly = true; o.MinFileSize = 1000; }));
                Assert.Equal(new[] { "new.txt", "old.txt", "sub/deep.txt" }, Found(list, root, o => { o.FilesOnly = true; o.MaxFileSize = 1000; }));
                // A folder that does not exist is rejected at once, with an exception from Search.
                Assert.Throws<ArgumentException>(() => list.Search(Path.Combine(root, "none")));
            }
        }

        [Fact]
        public void SearchProgressAndCancel()
        {
            // Twenty files: f0.txt to f19.txt.
            string root = Ui.NewFolder(Enumerable.Range(0, 20).Select(i => "f" + i + ".txt").ToArray());
            var list = new FileList { Dock = DockStyle.Fill };
            // Each file is slow to rate, so the search runs long enough to report its progress.
            list.SearchFileMatches += (s, e) => System.Threading.Thread.Sleep(100);
            var progress = new List<SearchProgressChangedEventArgs>();
            // Cancels at the first progress report.
            list.SearchProgressChanged += (s, e) => { progress.Add(e); list.SearchCancel(); };
            using (Ui.Show(list))
            {
                SearchCompletedEventArgs done = Search(list, root);
                Assert.True(done.Cancelled);
                // The cancel takes effect before a second report.
                Assert.Single(progress);
                // The folder is reported with a trailing "/", which is cut before comparing.
                Assert.Equal(root, progress[0].CurrentFolder.TrimEnd('/'));
                Assert.True(progress[0].MatchCount > 0);
                // The matches reported with the progress are listed; the later ones are dropped.
                Assert.Equal(progress[0].MatchCount, list.Items.Count);
            }
        }
    }
}
