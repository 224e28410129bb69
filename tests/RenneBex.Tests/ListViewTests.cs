/*
 * Each test makes a folder with Ui.NewFolder, shows a ShellListView on it through Ui.Show and
 * waits with Ui.Pump until the entries appear, because the list is filled after it is shown. The
 * helpers read the list back: Names leaves out the ".." item so counts cover only real entries,
 * Item picks one entry by its text, and Cells gives an item's column texts. The tests then drive
 * the list through its properties and methods (SortColumn, ViewState, GoUp, CreateDir, ShowHidden,
 * Filter, Path), or change the disk directly, and check what the list shows and what is on disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    // The file list view (ShellListView) on folders the tests make: what it lists, how it sorts and shows
    // them, going up, new folders, renames, filters, automatic refresh and the error paths these rest on.
    public class ListViewTests
    {
        // The names the list shows, in order, without the ".." item that leads to the parent folder.
        private static string[] Names(ShellListView list) =>
            list.Items.Cast<ListViewItem>().Select(i => i.Text).Where(t => t != "..").ToArray();

        /// <summary>
        /// Single throws when no item, or more than one, has the name, so a test fails at once on a
        /// missing or doubled entry.
        /// </summary>
        private static ListViewItem Item(ShellListView list, string name) =>
            list.Items.Cast<ListViewItem>().Single(i => i.Text == name);

        /// <summary>
        /// The texts in column order: index 0 is the name, then Size, Type and Date modified, as
        /// the header check in the first test lists them.
        /// </summary>
        private static string[] Cells(ListViewItem item) =>
            item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();

        [Fact]
        public void ListsFolderWithDetailColumnsFoldersFirstInNaturalOrder()
        {
            // Names ending in '/' are made as folders and the rest as files. a9.txt is then
            // rewritten with 3000 bytes so that its size shows as a nonzero count of kilobytes.
            string root = Ui.NewFolder("b/", "Z/", "a10.txt", "a9.txt");
            File.WriteAllText(Path.Combine(root, "a9.txt"), new string('x', 3000));
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                // The list fills itself after it is shown, so the test waits for all four entries
                // before reading them.
                Assert.True(Ui.Pump(() => Names(list).Length == 4));
                // Folders come before files. Within each group the order is natural and ignores
                // case: b comes before Z, and a9.txt before a10.txt because the digits compare as
                // the numbers 9 and 10, not character by character.
                Assert.Equal(new[] { "b", "Z", "a9.txt", "a10.txt" }, Names(list));
                Assert.Equal(new[] { "Name", "Size", "Type", "Date modified" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));

                // The details are filled in when the items are drawn.
                ListViewItem file = Item(list, "a9.txt"), folder = Item(list, "b");
                // Waits for the file's date and the folder's type, which are filled in only when
                // the rows are drawn.
                Assert.True(Ui.Pump(() => Cells(file)[3] != "" && Cells(folder)[2] != ""));
                // 3000 bytes is about 2.93 KB, which is shown as the whole number 3.
                Assert.Equal("3 KB", Cells(file)[1]);
                Assert.Equal("Text Document", Cells(file)[2]);
                DateTime written = File.GetLastWriteTime(Path.Combine(root, "a9.txt"));
                // The shown date has no seconds. The expected value drops the ticks past the whole
                // minute, so 12:34:56.7 becomes 12:34:00. The shown text is parsed with the
                // current culture.
                Assert.Equal(written.AddTicks(-(written.Ticks % TimeSpan.TicksPerMinute)), DateTime.Parse(Cells(file)[3], CultureInfo.CurrentCulture));
                // A folder's Size cell is empty and its Type cell reads "File folder".
                Assert.Equal(new[] { "b", "", "File folder" }, Cells(folder).Take(3));
            }
        }

        [Fact]
        public void SortsByTheChosenColumnAscendingThenDescending()
        {
            // d is the only folder. small.txt keeps the content it was made with, mid.bmp gets
            // 2000 bytes and big.txt gets 3000, so the sizes rank small, then mid, then big.
            string root = Ui.NewFolder("d/", "small.txt", "big.txt", "mid.bmp");
            File.WriteAllText(Path.Combine(root, "big.txt"), new string('x', 3000));
            File.WriteAllText(Path.Combine(root, "mid.bmp"), new string('x', 2000));
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 4));
                // What a click on the "Size" header does.
                list.SortColumn = 1;
                Assert.Equal(new[] { "d", "small.txt", "mid.bmp", "big.txt" }, Names(list));
                // Setting the same column again flips the order to descending. The whole order
                // reverses, so the folder now comes last.
                list.SortColumn = 1;
                Assert.Equal(SortOrder.Descending, list.Sorting);
                Assert.Equal(new[] { "big.txt", "mid.bmp", "small.txt", "d" }, Names(list));
                // By "Type" the folder stays before the files whatever its type name.
                list.SortColumn = 2;
                // The two .txt files have the same type, so they fall back to name order: big.txt
                // before small.txt.
                Assert.Equal(new[] { "d", "mid.bmp", "big.txt", "small.txt" }, Names(list));
            }
        }

        [Fact]
        public void HoveringAnItemAsksForItsToolTip()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root, ShowItemToolTips = true };
            // Every ItemShowToolTip request is recorded, so the test can look for the one that
            // names b.txt's Size cell.
            var asked = new List<SystemListView.ShowToolTipEventArgs>();
            list.ItemShowToolTip += (s, e) => asked.Add(e);
            // The real pointer position is saved here so that the finally block can put it back.
            Point pointer = Cursor.Position;
            using (Ui.Show(list))
            try
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 2));
                // The mouse comes to rest on b.txt's size.
                ListViewItem b = Item(list, "b.txt");
                // The cell's bounds are in the list's client coordinates. Their centre is turned
                // into screen coordinates because xdotool moves the pointer on the screen.
                Rectangle size = b.SubItems[1].Bounds;
                Point point = list.PointToScreen(new Point(size.X + size.Width / 2, size.Y + size.Height / 2));
                // An outside process moves the pointer, so the list receives real hover messages
                // rather than raised events.
                Ui.Xdotool($"mousemove {point.X} {point.Y}");
                // The check passes only for a request naming item b and sub-item 1 (the Size
                // column), not for the row as a whole.
                Assert.True(Ui.Pump(() => asked.Any(e => e.Item == b && e.SubItemIndex == 1)));
            }
            finally
            {
                // With no window manager, keys go to the window under the pointer: later tests type into their forms.
                Cursor.Position = pointer;
            }
        }

        [Fact]
        public void SwitchesViewModesKeepingTheItems()
        {
            string root = Ui.NewFolder("sub/", "a.txt", "b.png");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 3));
                // The names shown under Details are the reference that every other mode is
                // compared with.
                string[] names = Names(list);
                // Each mode is tried in turn. Details comes last, so the final check sees the list
                // back in that mode.
                foreach (ViewState state in new[] { ViewState.List, ViewState.LargeIcons, ViewState.SmallIcons, ViewState.Tile, ViewState.Thumbnails, ViewState.Details })
                {
                    list.ViewState = state;
                    // The mode's name is the failure message, so a failing mode can be told apart
                    // from the others.
                    Assert.True(Ui.Pump(() => Names(list).Length == 3), state.ToString());
                    Assert.Equal(names, Names(list));
                }
                Assert.Equal(View.Details, list.View);
            }
        }

        [Fact]
        public void GoUpShowsTheParentAndSelectsTheFolderLeft()
        {
            // The folder left holds x.txt, so the list shown first has exactly one entry to wait
            // for.
            string root = Ui.NewFolder("a/", "left/x.txt", "c.txt");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = Path.Combine(root, "left") };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 1));
                Assert.True(list.GoUp());
                // The list's Path ends in '/', while root comes from Ui.NewFolder without one, so
                // the expected value adds it.
                Assert.Equal(root + "/", list.Path);
                Assert.Equal(new[] { "a", "left", "c.txt" }, Names(list));
                // The folder that was just left is the only selected item.
                Assert.Equal(new[] { "left" }, list.SelectedItems.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void GoUpFromAnEmptyFolderAfterFoldersAppearedBeforeTheSelectedFile()
        {
            string root = Ui.NewFolder("f.txt");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 1));
                Item(list, "f.txt").Selected = true;
                // Confirms the selection took hold before the folders are added.
                Assert.Equal(1, list.SelectedItems.Count);
                Directory.CreateDirectory(Path.Combine(root, "a"));
                Directory.CreateDirectory(Path.Combine(root, "b"));
                // The list picks up the two new folders by itself, with no refresh call; they sort
                // before the selected f.txt.
                Assert.True(Ui.Pump(() => Names(list).Length == 3));
                // b is empty, so the list there shows nothing. GoUp from b must still find b in
                // the parent and select b alone.
                list.Path = Path.Combine(root, "b");
                Assert.True(list.GoUp());
                Assert.Equal(new[] { "b" }, list.SelectedItems.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void NewFolderIsNamedByEditingItsLabel()
        {
            string root = Ui.NewFolder("a.txt");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 1));
                // CreateDir makes the folder on disk at once. With true it also selects the new
                // item, as the next checks show.
                list.CreateDir("Fresh", true);
                Assert.True(Directory.Exists(Path.Combine(root, "Fresh")));
                Assert.Equal(new[] { "Fresh" }, list.SelectedItems.Cast<ListViewItem>().Select(i => i.Text));

                // The user types the name into the edit box and leaves it.
                TextBox edit = EditBox(list);
                // The edit box is shown and has the focus, so typing would go into it.
                Assert.True(edit.Visible && edit.Focused);
                edit.Text = "Projects";
                // Giving the focus back to the list ends the edit the way leaving the box does,
                // and that commits the new name.
                list.Focus();
                // Waits for the rename to show. Projects sorts first because it is a folder, and
                // the current names are the failure message.
                Assert.True(Ui.Pump(() => Names(list).SequenceEqual(new[] { "Projects", "a.txt" })), string.Join(",", Names(list)));
                Assert.True(Directory.Exists(Path.Combine(root, "Projects")));
                // The commit renames the folder on disk; it does not make a second one.
                Assert.False(Directory.Exists(Path.Combine(root, "Fresh")));
            }
        }

        // The in-place edit box of Mono's list view (its item control holds it; it is no public child).
        private static TextBox EditBox(ListView list)
        {
            // Both fields are private instance fields reached by reflection: first the list's item
            // control, then the text box it keeps for label editing. If either name is not found,
            // GetField returns null and the next GetValue call throws.
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            object itemControl = typeof(ListView).GetField("item_control", flags).GetValue(list);
            return (TextBox)itemControl.GetType().GetField("edit_text_box", flags).GetValue(itemControl);
        }

        [Fact]
        public void RenameToAnExistingNameFailsAndChangesNothing()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 2));
                // The list's items are ShellListItem objects, and the cast gives access to Rename.
                var item = (ShellListItem)Item(list, "a.txt");
                // Rename reports false because the target name is already taken.
                Assert.False(item.Rename("b.txt"));
                Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(root, "a.txt")));
                // Each file still holds the content Ui.NewFolder wrote into it, so neither file
                // was overwritten or swapped.
                Assert.Equal("content of b.txt", File.ReadAllText(Path.Combine(root, "b.txt")));
                Assert.Equal(new[] { "a.txt", "b.txt" }, Names(list));
            }
        }

        [Fact]
        public void HidesHiddenFilesAndFiltersFilesByPattern()
        {
            // .secret starts with a dot, which marks it hidden on this file system. c.TXT has an
            // upper-case extension so the filter's handling of case can be checked.
            string root = Ui.NewFolder(".secret", "sub/", "a.txt", "b.log", "c.TXT");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                // Hidden entries are shown by default, so all five names appear.
                Assert.True(Ui.Pump(() => Names(list).Length == 5));
                list.ShowHidden = false;
                // Turning ShowHidden off takes effect at once, with no wait, and drops .secret.
                Assert.Equal(new[] { "sub", "a.txt", "b.log", "c.TXT" }, Names(list));
                // Patterns apply to files only; ';' separates them.
                list.Filter = "*.txt";
                // *.txt also takes c.TXT, so the match ignores case. sub stays because folders are
                // not filtered.
                Assert.Equal(new[] { "sub", "a.txt", "c.TXT" }, Names(list));
                list.Filter = "*.log;a.*";
                // A file is kept when any one pattern matches: b.log by the first pattern, a.txt
                // by the second. c.TXT matches neither.
                Assert.Equal(new[] { "sub", "a.txt", "b.log" }, Names(list));
            }
        }

        [Fact]
        public void FollowsChangesInTheShownFolderByItself()
        {
            string root = Ui.NewFolder("a.txt", "b.txt");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = root };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 2));
                // Four changes at once: a file and a folder appear, one file is deleted and
                // another renamed. The test makes no call on the list, so it sees these only
                // through its own watching.
                File.WriteAllText(Path.Combine(root, "new.txt"), "x");
                Directory.CreateDirectory(Path.Combine(root, "dir"));
                File.Delete(Path.Combine(root, "b.txt"));
                File.Move(Path.Combine(root, "a.txt"), Path.Combine(root, "renamed.txt"));
                // Only the set of names is checked, so they are sorted first. The current names
                // are the failure message.
                Assert.True(Ui.Pump(() => Names(list).OrderBy(n => n).SequenceEqual(new[] { "dir", "new.txt", "renamed.txt" })), string.Join(",", Names(list)));
            }
        }

        [Fact]
        public void MissingFolderKeepsTheShownOneAndADeletedShownFolderEmptiesTheList()
        {
            string root = Ui.NewFolder("shown/a.txt", "shown/b.txt");
            string shown = Path.Combine(root, "shown");
            var list = new ShellListView { Dock = DockStyle.Fill, Path = shown };
            using (Ui.Show(list))
            {
                Assert.True(Ui.Pump(() => Names(list).Length == 2));
                // Setting Path to a folder that does not exist throws nothing here and leaves Path
                // and the items as they were.
                list.Path = Path.Combine(root, "missing");
                Assert.Equal(shown + "/", list.Path);
                Assert.Equal(new[] { "a.txt", "b.txt" }, Names(list));

                // The shown folder is deleted together with its files; the list must then show no
                // entries.
                Directory.Delete(shown, true);
                Assert.True(Ui.Pump(() => Names(list).Length == 0), string.Join(",", Names(list)));
            }
        }
    }
}
