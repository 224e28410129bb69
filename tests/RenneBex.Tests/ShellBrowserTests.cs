/*
 * ShellBrowser is used here without any window. A browser set to a folder is walked with Next, and
 * the current object's name and flags are read at each step. A browser made on a file path answers
 * for that one file. The tests check the walk, the column headers and texts, renaming with the
 * extension kept, and the exception a missing folder raises.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace RenneBex.Tests
{
    // The non-visual ShellBrowser: walking a folder's objects, their attributes and column texts, renaming.
    public class ShellBrowserTests
    {
        [Fact]
        public void EnumeratesTheObjectsOfAFolderWithTheirAttributes()
        {
            string root = Ui.NewFolder("sub/", "a.txt", ".hidden");
            // ln -s makes link a symbolic link to a.txt. The test waits for the process before the
            // browser reads the folder.
            Process.Start("ln", "-s a.txt \"" + Path.Combine(root, "link") + "\"").WaitForExit();
            var browser = new ShellBrowser { Folder = root };
            var seen = new List<string>();
            // Next moves to the following object and returns false after the last one. Each object
            // is recorded as its name plus its flags; "fixed" marks an object that cannot be
            // renamed.
            while (browser.Next())
                seen.Add(browser.ObjectName + ":" + (browser.IsFolder ? "folder" : "") + (browser.IsHidden() ? "hidden" : "")
                    + (browser.IsLink() ? "link" : "") + (browser.CanRename() ? "" : "fixed"));
            // The walk's order is not checked, so the lines are sorted ordinally. Every object can
            // be renamed, and only the dot file is hidden.
            Assert.Equal(new[] { ".hidden:hidden", "a.txt:", "link:link", "sub:folder" }, seen.OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void GivesTheColumnTextsOfTheActiveObject()
        {
            string root = Ui.NewFolder();
            string file = Path.Combine(root, "a.txt");
            File.WriteAllText(file, new string('x', 2500));
            var browser = new ShellBrowser(file);
            // With true, GetColumnText gives the column's header; with false, it gives the active
            // object's value.
            Assert.Equal(new[] { "Name", "Size", "Type", "Date modified" }, Enumerable.Range(0, 4).Select(i => browser.GetColumnText(i, true)));
            // 2500 bytes is about 2.44 KB, shown as 3 KB, so the size is rounded up to whole
            // kilobytes.
            Assert.Equal(new[] { "a.txt", "3 KB", "Text Document" }, Enumerable.Range(0, 3).Select(i => browser.GetColumnText(i, false)));
            DateTime written = File.GetLastWriteTime(file);
            Assert.Equal(written.AddTicks(-(written.Ticks % TimeSpan.TicksPerMinute)), DateTime.Parse(browser.GetColumnText(3, false), CultureInfo.CurrentCulture));
            // The size column can also be asked for by its SHCOLUMNID.
            Assert.Equal("3 KB", browser.GetColumnText(SHCOLUMNID.ShellColumnSize, false));
        }

        [Fact]
        public void RenamesTheActiveObjectKeepingItsExtension()
        {
            string root = Ui.NewFolder("a.txt");
            var browser = new ShellBrowser(Path.Combine(root, "a.txt"));
            // Renaming to "report" keeps the .txt extension and returns the new file name.
            Assert.Equal("report.txt", browser.RenameObject("report"));
            Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(root, "report.txt")));
            Assert.False(File.Exists(Path.Combine(root, "a.txt")));
            // The browser now stands on the renamed file.
            Assert.Equal(Path.Combine(root, "report.txt"), browser.FullPath);
        }

        [Fact]
        public void AMissingFolderThrowsWhenErrorsAreShownAndKeepsTheActiveOne()
        {
            string root = Ui.NewFolder("a.txt");
            var browser = new ShellBrowser { Folder = root, ShowErrorMessages = true };
            // With ShowErrorMessages on, setting a folder that does not exist throws.
            Assert.Throws<DirectoryNotFoundException>(() => browser.Folder = Path.Combine(root, "missing"));
            // Folder keeps the earlier value, with a trailing '/'.
            Assert.Equal(root + "/", browser.Folder);
        }
    }
}
