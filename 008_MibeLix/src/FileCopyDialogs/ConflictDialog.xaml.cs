/*
 * Shows two conflicting paths side by side with their local last-write times and either their
 * sizes or a directory label. It then records which resolution button was pressed in
 * ConflictChoice and closes with DialogResult true. Clicks are ignored from construction until the
 * first render, which is also when the overwrite button is enabled or disabled by comparing the
 * two file names. A window message hook added at source initialization swallows one specific
 * message, so the caller learns the choice only by reading ConflictChoice after the dialog
 * returns.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FileCopyDialogs
{
    /// <summary> A prompt window asking how to resolve a file name conflict. </summary>
    public partial class ConflictDialog : Window
    {
        #region Variables ... 
        FileInfo A, B;
        /// <summary>
        /// Stays Cancel unless a recognised button is pressed, so read it only after the dialog
        /// returns.
        /// </summary>
        public FileConflicts.ConflictResolution ConflictChoice = FileConflicts.ConflictResolution.Cancel;
        /// <summary>
        /// True from construction until OnContentRendered, so OnChoiceClick drops any click raised
        /// while the window is still being built.
        /// </summary>
        bool isInitializing;
        #endregion
        #region Constructors ... 
        public ConflictDialog(string pathA, string pathB)
        {
            InitializeComponent(); isInitializing = true;

            A = new FileInfo(pathA);
            B = new FileInfo(pathB);

            Path1.Text = A.FullName;
            Date1.Text = LibTaskmaster.FileSystem.FormatDate(A.LastWriteTimeUtc.ToLocalTime());
            Path2.Text = B.FullName;
            Date2.Text = LibTaskmaster.FileSystem.FormatDate(B.LastWriteTimeUtc.ToLocalTime());

            // Only pathA decides the kind, and both rows always get the same treatment: both get
            // the directory label, or both get file sizes.
            if (Directory.Exists(pathA))
            {
                Size1.Text = "Directory";
                Size2.Text = "Directory";
            }
            else
            {
                Size1.Text = $"Size: ({(A as FileInfo).Length}) ({LibTaskmaster.FileSystem.FormatSize((A as FileInfo).Length)})";
                Size2.Text = $"Size: ({(B as FileInfo).Length}) ({LibTaskmaster.FileSystem.FormatSize((B as FileInfo).Length)})";
            }
        }

        #endregion
        #region Methods ... 
        protected override void OnContentRendered(EventArgs e)
        {
            isInitializing = false;
            // Disabled only when the two names match ignoring case but differ in case. For "a.txt"
            // and "A.txt", IsSameName is true and exact equality is false, so the button is off;
            // "a.txt" with "a.txt", or "a.txt" with "b.txt", keeps it enabled.
            BtnOverwrite.IsEnabled = !IsSameName(Path.GetFileName(Path1.Text), Path.GetFileName(Path2.Text))
                || string.Equals(Path.GetFileName(Path1.Text), Path.GetFileName(Path2.Text));

            base.OnContentRendered(e);
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper WIH = new System.Windows.Interop.WindowInteropHelper(this);
            System.Windows.Interop.HwndSource HWNDs = System.Windows.Interop.HwndSource.FromHwnd(WIH.Handle);
            System.Windows.Interop.HwndSourceHook HSH = (IntPtr h, int m, IntPtr wP, IntPtr lP, ref bool b) =>
            {
                // Message 274 whose wParam, with its low four bits cleared, equals 61536 is marked
                // handled and answered with 1, so the default window procedure never acts on it;
                // every other message returns 0 and stays unhandled.
                if (m == 274 && ((int)wP & (~0xF)) == 61536) { b = true; return new IntPtr(1); }
                return new IntPtr(0);
            };
            HWNDs.AddHook(HSH);

            base.OnSourceInitialized(e);
        }
        /// <summary>
        /// Returns true when either name has no dot. Otherwise both suffixes from the last dot must
        /// match exactly, case included, and the media-type check must agree, so "a.TXT" and
        /// "b.txt" differ.
        /// </summary>
        private bool HasSameExtension(string pathA, string pathB)
        {
            if (!pathA.Contains(".")) return true;
            if (!pathB.Contains(".")) return true;
            return (
                string.Equals(pathA.Substring(pathA.LastIndexOf(".")), pathB.Substring(pathB.LastIndexOf(".")))
             && LibTaskmaster.IANA.SameMediaType(pathA, pathB));
        }
        public void ApplyResolution()
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog, and throws
            // otherwise.
            DialogResult = true;

            Close();
        }
        private bool IsSameName(string pathA, string pathB) { return string.Equals(pathA.ToLower(), pathB.ToLower()); }
        private void OnChoiceClick(object sender, RoutedEventArgs e)
        {
            if (isInitializing) return;

            // Matches on the button's Name. An unlisted button leaves ConflictChoice unchanged but
            // still closes the dialog with DialogResult true.
            if ((sender as Button).Name == "BtnOverwrite")
                ConflictChoice = FileConflicts.ConflictResolution.Overwrite;
            else if ((sender as Button).Name == "BtnOverwriteAll")
                ConflictChoice = FileConflicts.ConflictResolution.OverwriteAll;
            else if ((sender as Button).Name == "BtnOverwriteAllOlder")
                ConflictChoice = FileConflicts.ConflictResolution.OverwriteAllOlder;
            else if ((sender as Button).Name == "BtnSkip")
                ConflictChoice = FileConflicts.ConflictResolution.Skip;
            else if ((sender as Button).Name == "BtnSkipAll")
                ConflictChoice = FileConflicts.ConflictResolution.SkipAll;
            else if ((sender as Button).Name == "BtnRename")
                ConflictChoice = FileConflicts.ConflictResolution.Rename;
            else if ((sender as Button).Name == "BtnRenameAll")
                ConflictChoice = FileConflicts.ConflictResolution.RenameAll;

            ApplyResolution();
        }
        #endregion
    }
}
