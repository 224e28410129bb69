/*
 * Provides the address combo box of a shell breadcrumb bar, plus a progress bar and an overlay
 * that repaint their child controls. At creation the combo box fills its items from the typed-path
 * history in the registry. Enter or a committed selection parses the text into a shell item, then
 * either navigates the owner or invokes the item's default command. The native drop-down list is
 * wrapped so that string searches become exact matches. After each native paint, part of the frame
 * is drawn over in the back color.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RenneBex;

/// <summary>
/// Invalidates every child control before each WM_PAINT is handled, so overlays placed inside the
/// bar redraw along with it.
/// </summary>
[ToolboxItem(false)]
class InvalidatingProgressBar : ProgressBar
{
    private const int WM_PAINT = 15;

    protected override void WndProc(ref Message e)
    {
        if (e.Msg == WM_PAINT)
        {
            foreach (Control tool in Controls)
                tool.Invalidate();
        }

        base.WndProc(ref e);
    }
}

[ToolboxItem(false)]
class ProgressBarOverlay : Control
{
    private readonly ProgressBar m_ProgressBar;
    /// <summary>
    /// Starts with the system control brush. The brush is replaced whenever the parent's back color
    /// changes.
    /// </summary>
    private readonly BrushBackgroundPainter m_Painter = new BrushBackgroundPainter("Address::ComboBox", 0, 0, SystemBrushes.Control);

    public ProgressBarOverlay(InvalidatingProgressBar observee)
    {
        m_ProgressBar = observee;
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        // A zero value draws with the painter's own brush. Any progress draws the parent's themed
        // background for this control's handle instead.
        if (m_ProgressBar.Value == 0)
            m_Painter.Draw(e.Graphics, e.ClipRectangle);
        else
            m_Painter.DrawThemeParentBackground(e.Graphics, e.ClipRectangle, Handle);
    }

    /// <summary>
    /// Invalidation is passed down so nested children redraw together with the overlay.
    /// </summary>
    protected override void OnInvalidated(InvalidateEventArgs e)
    {
        foreach (Control tool in Controls)
            tool.Invalidate();

        base.OnInvalidated(e);
    }

    protected override void OnParentBackColorChanged(EventArgs e)
    {
        base.OnParentBackColorChanged(e);

        // Needs a parent at this point. The new brush follows the parent color, and visual styles
        // are turned off only when that color matches the window color.
        m_Painter.SetBrush(new SolidBrush(Parent!.BackColor));
        m_Painter.SetVisualStylesEnabled(!ExtensionMethods.SameColor(Parent!.BackColor, SystemColors.Window));
    }

    public bool IsOverlayVisible() => false;
}

sealed class ShellPathItem : ShellComboItem
{
    /// <summary>
    /// A UNC path (leading two backslashes) gets an empty id list instead of being parsed. That id
    /// list, or a failed parse, then takes its icon from the path with System and Directory
    /// attributes.
    /// </summary>
    public ShellPathItem(string path) :
        base(path.StartsWith("\\\\") ? new ItemIdList() : ItemIdList.Parse(path), path, 0)
    {
        if (ItemIdList.IsNullOrInvalid(PIDL))
            IconImageIndex = SystemImageList.GetIconIndexForPath(path, false, FileAttributes.System | FileAttributes.Directory);
    }

    /// <summary>
    /// Returns the caption, which selection commit passes to activation as the path text.
    /// </summary>
    public override string ToString() => Caption;
}

[ToolboxItem(false)]
partial class AddressComboBox : CustomFolderComboBox
{
    private const int WM_PAINT = 15;
    private const int ERROR_PATH_NOT_FOUND = 3;

    /// <summary>
    /// Breadcrumb bar that receives the navigation, the edit-mode changes and the layout sync.
    /// </summary>
    private ShellBreadCrumbBar? m_Owner;
    private bool m_SuppressSelection;
    /// <summary>
    /// Wraps the native list window. It is replaced on every handle creation and released when the
    /// handle is destroyed.
    /// </summary>
    private ComboBoxHandleWindow? m_NativeWindow;

    public AddressComboBox(ShellBreadCrumbBar owner)
    {
        m_Owner = owner;

        AutoCompleteSource = AutoCompleteSource.AllSystemSources;
        AutoCompleteMode = AutoCompleteMode.Suggest;
        DropDownHeight = 200;
        DrawMode = DrawMode.OwnerDrawFixed;
    }

    private void LoadTypedPaths()
    {
        // The key is chosen by OS version. A missing key leaves the items unchanged.
        var autoComplete = ShellBrowserBase.IsWindows7OrLater ?
                           Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\TypedPaths") :
                           Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\TypedURLs");

        if (autoComplete == null)
            return;

        var entries = autoComplete.GetValueNames();

        for (int i = 0, offset; i < entries.Length; i++)
        {
            string s = autoComplete.GetValue(entries[i]).ToString();
            // Stored strings may hold an embedded NUL, so text is cut at the first one. For
            // example, "C:\Temp\0junk" becomes "C:\Temp".
            offset = s.IndexOf('\0');
            if (offset >= 0)
                s = s.Substring(0, offset);

            Items.Add(new ShellPathItem(s));
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);

        // Recreating the handle creates a new list window, so the old wrapper is released before
        // the new list handle is wrapped.
        if (m_NativeWindow is not null)
            m_NativeWindow.ReleaseHandle();

        var nativeBox = ComboBoxNativeMethods.ComboBoxInfo.GetComboBoxInfo(this);
        m_NativeWindow = new ComboBoxHandleWindow(this, nativeBox.ListHandle);
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
        var window = m_NativeWindow;
        if (window != null)
            window.ReleaseHandle();
        m_NativeWindow = null;
        base.OnHandleDestroyed(e);
    }

    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
        // A unit factor changes nothing. Otherwise the left edge survives base scaling, the width
        // stretches to the parent's right edge and the owner re-syncs its layout.
        if (factor.Width == 1 && factor.Height == 1)
            return;

        int left = Left;

        base.ScaleControl(factor, specified);

        Left = left;
        Width = Parent!.Width - left;
        m_Owner!.SyncLayout();
    }

    void ActivateSelectedItemInternal(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        // Pending worker items tagged with this control's hash code are cancelled before the new
        // location is acted on.
        WorkerThreadPool.Instance.TerminateWorkItemsForTag(GetHashCode());

        var parsedItem = ItemIdList.Parse(text);

        // A valid folder becomes the owner's location. Any other valid item gets its default
        // command through a temporary browser that is disposed afterwards. Both cases leave edit
        // mode, while a failed parse shows a path-not-found message and stays in edit mode.
        if (!((ItemIdListBase2)parsedItem).IsInvalid)
        {
            if (parsedItem.IsFolder)
            {
                m_Owner!.AbsoluteItemIdList = parsedItem;
            }
            else
            {
                using var browser = new ShellBrowser { AbsoluteItemIdList = parsedItem };
                browser.InvokeContextMenuCommand(ShellCommand.Default);
            }
            m_Owner!.SetEditMode(false);
        }
        else
        {
            ShellBrowser.ShowErrorMessage(ShellApi.GetErrorMessageText(ERROR_PATH_NOT_FOUND), true, null);
            m_Owner!.SetEditMode(true);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyData == Keys.Enter)
        {
            // Empty Text falls back to the selected text. Empty input of both kinds is ignored by
            // the activation method.
            ActivateSelectedItemInternal(string.IsNullOrEmpty(Text) ? SelectedText : Text);
        }
        else if (e.KeyCode == Keys.Down && e.Modifiers == Keys.Alt)
        {
            // Alt+Down is marked handled, but the base handler still runs below.
            e.Handled = true;
        }
        else if (DroppedDown && (!e.Alt || e.Control) && e.KeyCode != Keys.Down && e.KeyCode != Keys.Up)
        {
            DroppedDown = false;
        }
        base.OnKeyDown(e);
    }

    protected override void OnSelectionChangeCommitted(EventArgs e)
    {
        base.OnSelectionChangeCommitted(e);

        if (SelectedItem is not null)
            ActivateSelectedItemInternal(SelectedItem.ToString()!);
    }

    internal override void ActivateSelectedItem(string editedText)
    {
    }

    protected override void CreateHandle()
    {
        base.CreateHandle();
    }

    protected override void OnCreateControl()
    {
        base.OnCreateControl();

        // Typed paths are loaded only while the item list is empty, so a later control creation
        // does not duplicate them.
        if (Items.Count == 0)
            LoadTypedPaths();
    }

    protected override void WndProc(ref Message e)
    {
        base.WndProc(ref e);

        if (e.Msg != WM_PAINT)
            return;

        // Runs after native painting. For example, Width 200 with a 17-pixel scroll-arrow width
        // gives a 2-pixel rectangle 179 wide at offset (2,2), plus a line down the left edge.
        using var graphics = Graphics.FromHwnd(Handle);

        using (Pen pen = new Pen(BackColor, 2))
            graphics.DrawRectangle(pen, 2, 2, Width - SystemInformation.HorizontalScrollBarArrowWidth - 4, Height - 4);

        using (Pen pen = new Pen(BackColor))
            graphics.DrawLine(pen, 0, Height - 2, 0, 1);
    }

    public bool GetSuppressSelection() => m_SuppressSelection;

    public void SetSuppressSelection(bool suppressSelection)
    {
        m_SuppressSelection = suppressSelection;
    }

    internal static partial class ComboBoxNativeMethods
    {
        /// <summary>
        /// Sequential layout mirrors the native structure. Size must hold the struct size before
        /// the message is sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ComboBoxInfo
        {
            public int Size;
            public RECT ItemBounds;
            public RECT ButtonBounds;
            public int ButtonState;
            public nint ComboHandle;
            public nint EditHandle;
            public nint ListHandle;

            public static ComboBoxInfo GetComboBoxInfo(ComboBox comboBox)
            {
                var info = default(ComboBoxInfo);

                info.Size = Marshal.SizeOf(info);
                // The struct, handle fields included, is filled in place through the out
                // parameter.
                SendMessageW(comboBox.Handle, 356, 0, out info);

                return info;
            }
        }
    }

    internal class ComboBoxHandleWindow : NativeWindow
    {
        private ComboBox m_AddressBox;
        private const int LB_FINDSTRING = 399;
        private const int LB_FINDSTRINGEXACT = 418;

        public ComboBoxHandleWindow(ComboBox box, nint list)
        {
            m_AddressBox = box;
            AssignHandle(list);
        }

        /// <summary>
        /// A prefix search is rewritten into an exact search. After native handling, the first item
        /// that Equals the searched string overrides the result with its index. With no such item,
        /// the native result stays.
        /// </summary>
        protected override void WndProc(ref Message e)
        {
            if (e.Msg == LB_FINDSTRING)
                e.Msg = LB_FINDSTRINGEXACT;

            base.WndProc(ref e);

            if (e.Msg != LB_FINDSTRINGEXACT)
                return;

            var text = Marshal.PtrToStringAuto(e.LParam);

            for (int i = 0; i < m_AddressBox.Items.Count; i++)
            {
                if (m_AddressBox.Items[i]!.Equals(text))
                {
                    e.Result = new IntPtr(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the raw text. ParseItemIdList expands environment variables, such as "%TEMP%", before
    /// parsing and caches the result, and GetItemIdList returns that cache, which stays unset until
    /// ParseItemIdList runs.
    /// </summary>
    private class PathItemIdHolder
    {
        private ItemIdList m_PIDL;
        private string m_Text;

        public PathItemIdHolder(string text) { m_Text = text; }
   
        public ItemIdList ParseItemIdList()
        {
            m_PIDL = ItemIdList.Parse(Environment.ExpandEnvironmentVariables(m_Text));
            return m_PIDL;
        }

        public ItemIdList GetItemIdList() => m_PIDL;

        public string GetPathText() => m_Text;
    }
}
