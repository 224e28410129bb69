// A short program that starts the control library the way an application does: a folder tree, a folder/drive
// combo, the file list view and a preview pane joined by a ShellControlConnector, with history buttons, a path
// box, a drive list and a file list with search. The folder to show may be given on the command line.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using RenneBex;

namespace Explorer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new ExplorerForm(args.Length > 0 ? args[0] : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));
        }
    }

    class ExplorerForm : Form
    {
        private readonly ShellControlConnector connector = new ShellControlConnector();
        private readonly ShellTreeView tree = new ShellTreeView { Dock = DockStyle.Fill };
        private readonly ShellComboBox combo = new ShellComboBox { Dock = DockStyle.Top };
        private readonly ShellListView list = new ShellListView { Dock = DockStyle.Fill };
        private readonly ShellFilePreview preview = new ShellFilePreview { Dock = DockStyle.Fill };
        private readonly ShellHistoryToolStrip history = new ShellHistoryToolStrip();
        private readonly PathEdit pathBox = new PathEdit { Dock = DockStyle.Top, FolderMode = true };
        private readonly DriveList drives = new DriveList { Dock = DockStyle.Fill };
        private readonly FileList found = new FileList { Dock = DockStyle.Fill };
        private readonly TextBox pattern = new TextBox { Dock = DockStyle.Fill, Text = "*.*" };

        public ExplorerForm(string folder)
        {
            Text = "Explorer";
            Width = 1100;
            Height = 700;

            foreach (Control c in new Control[] { tree, combo, list, history })
                ((ISupportInitialize)c).BeginInit();
            tree.ShellControlConnector = connector;
            combo.ShellControlConnector = connector;
            list.ShellControlConnector = connector;
            preview.ShellControlConnector = connector;
            history.ShellControlConnector = connector;
            list.Path = folder;
            // The tree opens at the folder too: it tells the connector, which the list, combo and history follow.
            tree.SelectedPath = folder;
            pathBox.Button.Text = "...";

            var search = new Button { Text = "Search", Dock = DockStyle.Right };
            search.Click += (s, e) => { found.SearchOptions.Filter = pattern.Text; found.Search(list.Path); };
            var searchBar = new Panel { Dock = DockStyle.Top, Height = search.Height };
            searchBar.Controls.Add(pattern);
            searchBar.Controls.Add(search);
            pathBox.PropertyChanged += (s, e) => { if (e.PropertyName == "Path" && pathBox.Path != list.Path && Directory.Exists(pathBox.Path)) list.Path = pathBox.Path; };
            list.PathChanged += (s, e) => pathBox.Path = list.Path;

            var left = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            left.Panel1.Controls.Add(tree);
            left.Panel2.Controls.Add(drives);
            var right = new SplitContainer { Dock = DockStyle.Fill };
            right.Panel1.Controls.Add(list);
            right.Panel2.Controls.Add(preview);
            var bottom = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            bottom.Panel1.Controls.Add(right);
            bottom.Panel1.Controls.Add(combo);
            bottom.Panel2.Controls.Add(found);
            bottom.Panel2.Controls.Add(searchBar);
            var main = new SplitContainer { Dock = DockStyle.Fill };
            main.Panel1.Controls.Add(left);
            main.Panel2.Controls.Add(bottom);
            Controls.Add(main);
            Controls.Add(pathBox);
            Controls.Add(history);

            foreach (Control c in new Control[] { tree, combo, list, history })
                ((ISupportInitialize)c).EndInit();
            // The splitters are placed once the containers have their size.
            Load += (s, e) =>
            {
                main.SplitterDistance = 280;
                left.SplitterDistance = 400;
                bottom.SplitterDistance = 420;
                right.SplitterDistance = 500;
            };
            Shown += (s, e) => tree.SelectedNode?.EnsureVisible();
        }
    }
}
