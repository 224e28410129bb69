#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
#endregion

namespace RenneBex
{
    /// <summary>
    ///     Tool bar that shows the current address as breadcrumb buttons.
    /// </summary>
    internal class AddressBar : CustomToolBar
    {
        // Current address
        private ItemIdList _address;

        // Flags
        private bool _created;          // Control has been created
        private bool _updating;         // Internal update

        // Breadcrumbs that don't fit and are listed in the drop down menu
        private readonly List<ItemIdList> _hiddenBreadcrumbs;

        // DropDown menu
        private AddressEditor _dropDown;                // Our button drop down menu
        private SearchFolderButton _activeButton;       // Button whose drop down menu is shown
        private bool _dropDownShown;                    // DropDown menu popped up

        // Notify
        private readonly ShellChangeNotifier _notifier;

        // Mouse position of the previous HotItemChange
        private Point _lastMousePosition;

        // Drop down menu setting
        private bool _dropDownFlag;

        // Our parent breadcrumb bar
        private ShellBreadCrumbBar _breadCrumbBar;

        // Delegates
        private EventHandler _breadcrumbClicked;
        private EventHandler _addressBarClicked;
        private EventHandler _addressChanged;

        // ToolBar custom draw
        private readonly BrushBackgroundPainter _backgroundPainter = new BrushBackgroundPainter("Address::ComboBox", 0, 0, SystemBrushes.Control);

        // Breadcrumb arrow painters: normal, hot and pressed
        private readonly TextBackgroundPainter _arrowNormalPainter = new TextBackgroundPainter("BreadcrumbBarComposited::BreadcrumbBar", 1, 1, "«", Color.Black);
        private readonly TextBackgroundPainter _arrowHotPainter = new TextBackgroundPainter("BreadcrumbBarComposited::BreadcrumbBar", 1, 2, "«", Color.Black);
        private readonly TextBackgroundPainter _arrowPressedPainter = new TextBackgroundPainter("BreadcrumbBarComposited::BreadcrumbBar", 1, 3, "«", Color.Black);

        // Our settings
        private bool _breadcrumbsEnabled = true;    // Breadcrumb sizes are calculated
        private int _reservedWidth = 30;            // Space kept free right of the last breadcrumb
        private int _buttonWidth = 70;              // Button size
        private int _minVisibleButtons = 2;         // Breadcrumbs that are never hidden

        // Pidl monitoring
        private ItemIdList _rootPidl = ItemIdList.DESKTOP_ITEMIDLIST;

        // Fonts
        private IntPtr _fontHandle = IntPtr.Zero;

        // Drop down menu settings
        private bool _dropDownShowTips = true;
        private int _dropDownSize = 18;

        /// <summary>
        ///     Creates the address bar for the given breadcrumb bar.
        /// </summary>
        /// <param name="breadCrumbBar">The owning breadcrumb bar</param>
        public AddressBar(ShellBreadCrumbBar breadCrumbBar)
        {
            // Accessibility
            SetStyle(ControlStyles.UseTextForAccessibility, true);

            // Default control settings
            Appearance = ToolBarAppearance.Flat;                   // Flat buttons
            Divider = false;                                       // Set default divider
            DoubleBuffered = true;
            TextAlign = ToolBarTextAlign.Right;
            Wrappable = false;                                     // Breadcrumbs can't wrap
            DropDownArrows = true;
            ShowToolTips = false;                                  // Default to false to prevent dropdown tooltips

            // Raised event
            this.ButtonClick += OnBreadcrumbClick;

            Font = SystemFonts.IconTitleFont;                      // Load icon font

            // List of hidden breadcrumbs for the drop down menu
            _hiddenBreadcrumbs = new List<ItemIdList>();

            // By default, show My Computer
            _address = new ItemIdList(ShellFolder.MyComputer);

            // Shell Notifications on Desktop folder
            _notifier = new ShellChangeNotifier();
            _notifier.SetPIDL(ItemIdList.DESKTOP_ITEMIDLIST);

            // Shell folder changed notification
            _notifier.ChangePIDL += OnShellChange;
            _notifier.EventFilter = NotificationEvents.MkDir | NotificationEvents.RmDir | NotificationEvents.RenameFolder;
            _notifier.Enabled = true;

            // Our ToolBar
            _breadCrumbBar = breadCrumbBar;
        }

        // A folder has been created, removed or renamed
        private void OnShellChange(object sender, ChangeNotificationPidlEventArgs args)
        {
            NotificationEvents p = args.Event;

            // A folder has been created
            if (p == NotificationEvents.MkDir)
            {
                // The folder being viewed got a new subfolder
                if (GetAddress().Equals(args.Pidl1.Parent))
                {
                    RebuildButtons();
                }
            }
            // A folder has been removed
            else if (p == NotificationEvents.RmDir)
            {
                // The folder being viewed has been removed
                if (GetAddress().Equals(args.Pidl1))
                {
                    // When the folder being viewed is removed, the address moves to its parent.
                    // That still goes through SetAddress and its checks.
                    SetAddress(args.Pidl1.Parent);
                }
                // A subfolder of the folder being viewed has been removed
                else if (GetAddress().Equals(args.Pidl1.Parent))
                {
                    RebuildButtons();
                }
            }
            // A folder has been renamed
            else if (p == NotificationEvents.RenameFolder)
            {
                // Only the first button whose folder matches is handled, and the method returns
                // once it has rebuilt the buttons.
                for (var x = 0; x < Buttons.Count; x++)
                {
                    // Button folder was renamed
                    if ((Buttons[x] as SearchFolderButton).GetItemIdList().Equals(args.Pidl1))
                    {
                        // Update address pidl
                        var y = GetAddress().Equals(args.Pidl1) ? args.Pidl2 : args.Pidl2.Concat(GetAddress().GetPart(_rootPidl.Count + x, GetAddress().Count - _rootPidl.Count - x));

                        // Correct the address pidl for a folder renamed in the desktop directory
                        var desktopDirectory = ItemIdList.GetForSpecialFolder(ShellFolder.DesktopDirectory);
                        // A folder renamed inside the desktop directory can be reported under its
                        // file system path, while the address is rooted at the desktop. The
                        // desktop directory prefix is removed, so for example a new pidl of count
                        // 5 under a directory of count 3 keeps items 3 to 4.
                        if (desktopDirectory.IsParentOf(args.Pidl1) &&
                            desktopDirectory.IsParentOf(GetAddress()) == false)
                        {
                            var count = ItemIdList.GetForSpecialFolder(ShellFolder.DesktopDirectory).Count;

                            if (args.Pidl2.Count > count)
                            {
                                y = args.Pidl2.GetPart(count, args.Pidl2.Count - count);
                            }
                        }

                        // Update address
                        _address = y;
                        RebuildButtons();
                        return;
                    }
                }
            }
        }

        // Breadcrumb clicked
        private void OnBreadcrumbClick(object sender, ToolBarButtonClickEventArgs args)
        {
            // The address button was clicked
            if (args.Button is EmptyTextFolderButton)
            {
                // The handler is copied to a local first, so it cannot become null between the
                // check and the call when it is removed at the same moment.
                var handler = _breadcrumbClicked;

                if (handler == null)
                {
                    return;
                }

                handler(this, new EventArgs());
                return;
            }

            // Change the address to the breadcrumb itemidlist
            SetAddress((args.Button as SearchFolderButton).GetItemIdList());
        }

        /// <summary>
        ///     Recreates all breadcrumb buttons for the current address.
        /// </summary>
        public void RebuildButtons()
        {
            // Recursivity due to the NotifyHandler update
            if (_updating)
            {
                return;
            }

            // This guard also stops the rebuild from running again when Buttons.Clear or
            // Buttons.Add cause invalidation, because OnInvalidated calls back into this method.
            _updating = true;

            // Remove all existing buttons
            Buttons.Clear();

            // Accessible text with the address
            Text = string.Format(CultureInfo.InvariantCulture, NativeResources.GetResourceString(13829, "ExplorerFrame.dll", "Address: %s").Replace("%s", "{0}"), _address.DisplayPath);

            // The address button that holds the icon
            Buttons.Add(new EmptyTextFolderButton(this, _rootPidl));

            // Add all breadcrumb buttons
            for (var i = _rootPidl.Count + 1; i <= _address.Count; i++)
            {
                Buttons.Add(new SearchFolderButton(this, _address.GetPart(0, i)));
            }

            // The flag has to be cleared before RecalculateButtonSizes, because that method
            // returns at once while the flag is set.
            _updating = false;

            // The new buttons all start as shown, so the previous hidden list no longer matches
            // them.
            _hiddenBreadcrumbs.Clear();

            // Recalculate our button sizes
            RecalculateButtonSizes();

            // An address button without text only gets the DPI-scaled indent. A button with text
            // gets a fixed 18 scaled pixels.
            if (string.IsNullOrWhiteSpace(Buttons[0].Text))
            {
                SetIndent(GetDpiScaledValue());
            }
            else
            {
                SetIndent(CommonHelpFunctions.ScaledPixels(18));
            }
        }

        // Finish setting up the control for use
        /// <summary>
        ///     Sets theme, font and image list of the tool bar.
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Use the breadcrumb bar theme
            WindowsThemes.NativeMethods.SetWindowThemeChecked(Handle, "BBComposited", null);

            // The font handle created here is freed in OnHandleDestroyed. A new handle is created
            // every time the window handle is recreated.
            _fontHandle = Font.ToHfont();

            // Set the Icon title font (WM_SETFONT)
            WindowNative.NativeMethods.SendMessage(Handle, 0x0030, _fontHandle, System.IntPtr.Zero);

            // Remove the tool bar image list (TB_SETIMAGELIST)
            WindowNative.NativeMethods.SendMessage(Handle, 0x0430, System.IntPtr.Zero, System.IntPtr.Zero);
        }

        // Remove the font
        /// <summary>
        ///     Frees the font handle.
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            // Free the storage for the handle
            ShellApi.NativeMethods.DeleteObject(_fontHandle);
        }

        // Draw the icon of the current address
        private void DrawAddressIcon(Graphics graphics, Win32ToolBarButton button, Rectangle bounds)
        {
            // Retrieve the icon index of the address
            var iconIndex = SystemImageList.GetIndexFromItemIdList(_address, true);

            var dpi = DPIHelper.GetCurrentDPI(Parent.Handle);
            var icon = SystemImageListHelper.CreateIconBitmap(dpi, iconIndex, SystemImageListSize.SmallIcons);

            try
            {
                // Render the icon
                var left = DPIHelper.ScaledPixels(4, Handle);
                var top = (Height - icon.Size.Height) / 2;
                var iconBounds = new Rectangle(new Point(left, top), icon.Size);
                graphics.DrawImage(icon, iconBounds);
            }
            finally
            {
                icon?.Dispose();
            }
        }

        // Custom draw the address button
        /// <summary>
        ///     Draws the address button.
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnCustomDrawButton(DrawToolBarButtonEventArgs e)
        {
            base.OnCustomDrawButton(e);

            if (!e.DrawDefault)
            {
                return;
            }
            // Only the address button is custom drawn
            if (!(e.Button is EmptyTextFolderButton))
            {
                return;
            }
            // Drop down arrow rectangle
            var m = default(RECT);

            // Button rectangle without the drop down arrow
            var p = e.Button.Rectangle;
            if (e.Button.Style == ToolBarButtonStyle.DropDownButton)
            {
                // This gets the rectangle of the drop-down arrow of the address button, which is
                // then taken off the width of the button area.
                WindowNative.NativeMethods.SendMessage(Handle, 0x467, Buttons.IndexOf(e.Button), ref m);
                p.Width -= m.right - m.left;
            }

            switch (e.Stage)
            {
                case CustomDrawStage.ItemPrePaint:
                {
                    // Only with visual styles
                    if (ThemeRenderer.AreVisualStylesSupported() == false)
                    {
                        return;
                    }

                    // Only when breadcrumbs are hidden
                    if (_hiddenBreadcrumbs.Count <= 0)
                    {
                        return;
                    }

                    // Breadcrumb arrow boundaries
                    var y = new Rectangle(new Point(GetDpiScaledValue() + p.Width, p.Y), new Size(m.right - m.left, p.Height));

                    // Draw breadcrumb arrow background
                    if (((EmptyTextFolderButton)e.Button).IsPressed())
                    {
                        _arrowPressedPainter.Draw(e.Graphics, y);
                    }
                    else if (e.State == CustomDrawState.Selected || e.State == CustomDrawState.Focus || e.State == CustomDrawState.Hot)
                    {
                        _arrowHotPainter.Draw(e.Graphics, y);
                    }
                    else
                    {
                        _arrowNormalPainter.Draw(e.Graphics, y);
                    }

                    // Draw background
                    _backgroundPainter.DrawThemeParentBackground(e.Graphics, p, Handle);

                    // Draw address icon
                    DrawAddressIcon(e.Graphics, e.Button, p);

                    // The default drawing is switched off so that the toolbar doesn't paint over
                    // the arrow, the background and the icon.
                    e.DrawDefault = false;
                    return;
                }
                case CustomDrawStage.ItemPostPaint:
                {
                    // Without visual styles only the icon is drawn
                    if (ThemeRenderer.AreVisualStylesSupported() == false)
                    {
                        DrawAddressIcon(e.Graphics, e.Button, p);
                        return;
                    }
                    _backgroundPainter.DrawThemeParentBackground(e.Graphics, p, Handle);

                    if (_breadCrumbBar.IsUpdating())
                    {
                        // Draw border around the editor
                        using (var pen = new Pen(SystemColors.Highlight))
                        {
                            e.Graphics.DrawLine(pen, 0, 0, _breadCrumbBar.Editor.Left + 2, 0);
                            e.Graphics.DrawLine(pen, 0, _breadCrumbBar.Editor.Height - 1, _breadCrumbBar.Editor.Left + 2, _breadCrumbBar.Editor.Height - 1);
                            e.Graphics.DrawLine(pen, 0, 0, 0, _breadCrumbBar.Editor.Height);
                        }
                    }

                    // Draw address icon
                    DrawAddressIcon(e.Graphics, e.Button, p);

                    // Draw the button text vertically centered
                    if (string.IsNullOrWhiteSpace(e.Button.Text) == false)
                    {
                        // The text height is measured from Buttons[0], which is the address button
                        // itself, because only that button gets this far.
                        var top = (e.Rectangle.Height - TextRenderer.MeasureText(Buttons[0].Text, Font).Height) / 2;
                        var location = new Point(e.Rectangle.X, top);
                        e.Graphics.DrawString(e.Button.Text, Font, Brushes.Black, new Rectangle(location, e.Rectangle.Size));
                    }
                    return;
                }
            }
        }

        // Set a variable that indicates whether the control has been created
        /// <summary>
        ///     Marks the control as created.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _created = true;
        }

        // Recalculate button sizes
        /// <summary>
        ///     Recalculates the button sizes.
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Update display
            RecalculateButtonSizes();
        }

        // Rebuild the buttons
        /// <summary>
        ///     Rebuilds the buttons unless they are being updated.
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);

            // Updating our display?
            if (_updating || _created == false)
            {
                return;
            }
            RebuildButtons();
        }

        // Recalculate button sizes
        private void RecalculateButtonSizes()
        {
            // Being calculated or switched off?
            if (_updating || GetBreadcrumbsEnabled() == false)
            {
                return;
            }

            // Only if the control has been created
            if (_created == false || Width <= 0)
            {
                // Before the control is created, or while it has no width, the button bounds have
                // no meaning.
                return;
            }

            // No breadcrumbs besides the address button
            if (Buttons == null || Buttons.Count - 1 <= 0)
            {
                return;
            }
            // Setting this flag makes RebuildButtons and any nested recalculation return at once
            // while button widths change. It must be cleared at the end, or all later layout
            // stops.
            _updating = true;

            // Last breadcrumb
            var lastButton = Buttons[Buttons.Count - 1] as SearchFolderButton;

            var p = lastButton.GetBounds();

            // The last breadcrumb's right edge plus the reserved width must fit inside the
            // control; if it overflows, breadcrumbs are hidden from the left, otherwise they are
            // restored from the right.
            if (p.Right + GetReservedWidth() > Width)
            {
                // Number of visible breadcrumbs
                var x = Buttons.Count - 1;

                // Hide breadcrumbs from the left until the rest fits
                for (var y = 1; y < Buttons.Count; y++)
                {
                    var button = Buttons[y] as SearchFolderButton;

                    // A breadcrumb that is already hidden only lowers the visible count, so it is
                    // never added to the hidden list a second time.
                    if (button.IsShown() == false)
                    {
                        x--;
                    }
                    else if (x > GetMinVisibleButtons())
                    {
                        // Move breadcrumb to the drop down menu
                        _hiddenBreadcrumbs.Insert(0, button.GetItemIdList());
                        button.SetShown(false);
                        x--;

                        // The bounds are read again after each breadcrumb is hidden, because
                        // hiding it shifts the last breadcrumb to the left.
                        p = lastButton.GetBounds();
                        if (p.Right + GetReservedWidth() <= Width)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Shrink the breadcrumbs that are never hidden
                        var widthChange = (short)(Width - lastButton.GetBounds().Right - GetReservedWidth());

                        // Zero means the breadcrumbs fit exactly, so there is nothing left to
                        // shrink.
                        if (widthChange == 0)
                        {
                            break;
                        }
                        button.AdjustWidth(button.GetWidth2() + widthChange);
                    }
                }
            }
            else
            {
                // Restore breadcrumbs from the right while there is room
                for (var x = Buttons.Count - 1; x > 0; x--)
                {
                    var button = Buttons[x] as SearchFolderButton;
                    if (button.IsShown())
                    {
                        // Breadcrumb has been shrunk
                        if (button.GetWidthOffset() != 0)
                        {
                            // A positive value is the free space available. Math.Min stops a
                            // breadcrumb from growing by more than the amount it was shrunk (its
                            // width offset).
                            var widthChange = (short)(Width - lastButton.GetBounds().Right - GetReservedWidth());

                            if (widthChange == 0)
                            {
                                break;
                            }
                            button.SetWidth2((short)(button.GetWidth2() + Math.Min(widthChange, button.GetWidthOffset())));
                        }
                    }
                    else
                    {
                        // A hidden breadcrumb other than the last one needs its own width added to
                        // the current layout. The last breadcrumb is checked against its own right
                        // edge only.
                        var requiredWidth = ReferenceEquals(lastButton, button) == false
                            ? button.GetBounds().Width + lastButton.GetBounds().Right + GetReservedWidth()
                            : lastButton.GetBounds().Right;

                        if (requiredWidth > Width)
                        {
                            break;
                        }

                        // Remove breadcrumb from the dropdown list
                        _hiddenBreadcrumbs.RemoveAt(0);
                        button.SetShown(true);
                    }
                }
            }

            // Ensure there's no remaining space
            Padding = new Size(0, Padding.Height);

            SetIndent(GetDpiScaledValue());

            // Widen drop down buttons on high dpi
            foreach (SearchFolderButton button in Buttons)
            {
                // Already widened
                if (button.IsDirty())
                {
                    continue;
                }
                // A drop-down breadcrumb is widened by 2 pixels above 96 DPI. The dirty flag
                // limits this to once per button, because this method runs on every resize.
                if ((button is EmptyTextFolderButton) == false && button.Style == ToolBarButtonStyle.DropDownButton && DPIHelper.GetCurrentDPI(Handle) > 96)
                {
                    button.SetWidth2((short)(button.GetWidth2() + 2));
                    button.SetDirty(true);
                }
            }

            // Completed calculation
            _updating = false;
        }

        // Show the drop down menu of a breadcrumb, or close it for null
        internal void ShowDropDown(SearchFolderButton button)
        {
            // Hidden breadcrumbs have no drop down menu
            if (button != null && button.IsShown() == false)
            {
                return;
            }

            // Release the previously pressed breadcrumb
            if (_activeButton != null)
            {
                // The active button stays pressed when the same breadcrumb is shown again. Only a
                // different breadcrumb releases it.
                if (_activeButton.IsPressed() && ReferenceEquals(button, _activeButton) == false)
                {
                    _activeButton.SetPressed(false);
                }
            }

            // Closing the drop down menu
            if (button == null)
            {
                _dropDownShown = false;
                return;
            }

            // The menu object is created on first use and reused after that. Its settings are
            // pushed to it each time it is shown.
            if (_dropDown == null)
            {
                // Create our drop down menu
                _dropDown = new AddressEditor(this);
            }
            _dropDown.Font = Font;

            _dropDown.SetShowHidden(GetDropDownFlag());
            _dropDown.SetShowTips(GetDropDownShowTips());
            _dropDown.SetMaxVisibleItems(GetDropDownSize());

            // Associate breadcrumb with menu
            _dropDown.ShowBelow(button);

            // Activate the breadcrumb
            button.SetPressed(true);

            // Set as current breadcrumb
            _activeButton = button;
            _dropDownShown = true;
        }

        // Handle breadcrumb drop down, hot item, drag and click notifications
        /// <summary>
        ///     Processes tool bar notifications.
        /// </summary>
        /// <param name="e">e</param>
        protected override bool WmNotify(ref Message e)
        {
            switch (((NMHDR)e.GetLParam(typeof(NMHDR))).code)
            {
                // TBN_DROPDOWN
                case -710:
                {
                    var m = (NMTOOLBAR)e.GetLParam(typeof(NMTOOLBAR));
                    var p = Buttons[m.iItem];

                    if (p == null)
                    {
                        throw new InvalidOperationException("Invalid breadcrumb");
                    }
                    OnButtonDropDown(new ToolBarButtonClickEventArgs(p));

                    var x = p as SearchFolderButton;
                    Select();

                    // Clicking the open breadcrumb closes its drop down menu
                    if (ReferenceEquals(_activeButton, x))
                    {
                        ShowDropDown(null);
                        _activeButton = null;
                    }
                    else
                    {
                        ShowDropDown(x);
                    }

                    return true;
                }
                // TBN_HOTITEMCHANGE
                case -713:
                {
                    var y = (NMTBHOTITEM)e.GetLParam(typeof(NMTBHOTITEM));

                    if (y.dwFlags == HICF.HICF_MOUSE)
                    {
                        // Mouse is in the same position
                        if (_lastMousePosition == System.Windows.Forms.Control.MousePosition)
                        {
                            e.Result = (IntPtr)1;
                            return true;
                        }
                    }
                    _lastMousePosition = System.Windows.Forms.Control.MousePosition;

                    if (y.dwFlags == HICF.HICF_ARROWKEYS || y.dwFlags == (HICF.HICF_ARROWKEYS | HICF.HICF_ENTERING) ||
                        y.dwFlags == HICF.HICF_MOUSE || y.dwFlags == (HICF.HICF_MOUSE | HICF.HICF_ENTERING))
                    {
                        // Both indices must be valid, which means the hot item moved from one
                        // breadcrumb to another rather than entering or leaving the bar.
                        if (y.idOld >= 0 && y.idNew >= 0)
                        {
                            // Move the open drop down menu to the new breadcrumb
                            if (_dropDownShown)
                            {
                                ShowDropDown(Buttons[IndexOf(y.idNew)] as SearchFolderButton);
                                return true;
                            }
                            _activeButton = null;
                        }
                    }
                    return false;
                }
                // TBN_DRAGOUT
                case -714:
                {
                    var by = (NMTOOLBAR)e.GetLParam(typeof(NMTOOLBAR));
                    var button = Buttons[by.iItem] as SearchFolderButton;
                    var browser = new ShellBrowser();
                    try
                    {
                        // Create the data object of the breadcrumb folder
                        browser.AbsoluteItemIdList = button.GetItemIdList();
                        var dataObject = browser.GetUIObject(ShellApi.IID_IDataObject) as IDataObject;

                        // Set drag image
                        ShellControlHelper.CreateDragHelper(dataObject);

                        int effect;
                        // An HRESULT that reports failure is turned into an exception. The browser
                        // is still disposed in the finally block.
                        Marshal.ThrowExceptionForHR(ShellHelpers.DragDropNative.DoDragDrop(Handle, dataObject, null, 0x4, out effect));
                    }
                    finally
                    {
                        browser?.Dispose();
                    }

                    return true;
                }
                // NM_LDOWN
                case -20:
                {
                    var mouse = (NMMOUSE)e.GetLParam(typeof(NMMOUSE));

                    // Clicked in the display area but not on a breadcrumb
                    if (_addressBarClicked != null && mouse.dwItemSpec.ToInt32() == -1)
                    {
                        _addressBarClicked(this, new EventArgs());
                        return true;
                    }
                    return false;
                }
                default:
                    return base.WmNotify(ref e);
            }
        }

        // Add a handler for a click on the address button
        internal void AddBreadcrumbClicked(EventHandler value)
        {
            var current = _breadcrumbClicked;
            EventHandler previous;
            // This is a lock-free add. The compare-exchange only succeeds when the field still
            // holds the snapshot that was combined, and otherwise the loop tries again with the
            // newer value.
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref _breadcrumbClicked, combined, previous);
            }
            while (current != previous);
        }

        // Remove a handler for a click on the address button
        internal void RemoveBreadcrumbClicked(EventHandler value)
        {
            var current = _breadcrumbClicked;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref _breadcrumbClicked, remaining, previous);
            }
            while (current != previous);
        }

        // Add a handler for a click in the empty area of the bar
        internal void AddAddressBarClicked(EventHandler value)
        {
            var current = _addressBarClicked;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref _addressBarClicked, combined, previous);
            }
            while (current != previous);
        }

        // Remove a handler for a click in the empty area of the bar
        internal void RemoveAddressBarClicked(EventHandler value)
        {
            var current = _addressBarClicked;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref _addressBarClicked, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        ///     Adds a handler that is called when the address changed.
        /// </summary>
        /// <param name="value">The handler</param>
        public void AddAddressChanged(EventHandler value)
        {
            var current = _addressChanged;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref _addressChanged, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        ///     Removes a handler that is called when the address changed.
        /// </summary>
        /// <param name="value">The handler</param>
        public void RemoveAddressChanged(EventHandler value)
        {
            var current = _addressChanged;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref _addressChanged, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        ///     Gets the current address.
        /// </summary>
        /// <returns>ItemIdList.</returns>
        public ItemIdList GetAddress()
        {
            return _address;
        }

        /// <summary>
        ///     Sets the current address.
        /// </summary>
        /// <param name="itemIdList">The new address</param>
        public void SetAddress(ItemIdList itemIdList)
        {
            // Is a valid itemidlist
            if (ItemIdList.IsNullOrInvalid(itemIdList))
            {
                return;
            }
            // Is not the same as the existing address
            if (_address.CompareTo(itemIdList, ItemIdListComparison.AbsolutePath) == 0)
            {
                return;
            }
            // Is in the folder being shown
            if (_rootPidl.IsParentOf(itemIdList) == false)
            {
                return;
            }
            // And hasn't been disallowed
            if (_breadCrumbBar.ConfirmPathChange(itemIdList) == false)
            {
                return;
            }

            if (itemIdList.IsFolder)
            {
                _address = itemIdList;
                var handler = _addressChanged;
                if (handler != null)
                {
                    handler(this, new EventArgs());
                }

                _breadCrumbBar.NotifyPathSelected();
            }
            else
            {
                // If the itemidlist is a file, use its parent folder
                if (itemIdList.Parent == null)
                {
                    return;
                }
                _address = itemIdList.Parent;

                var handler = _addressChanged;
                if (handler != null)
                {
                    handler(this, new EventArgs());
                }

                _breadCrumbBar.NotifyPathSelected();
            }

            RebuildButtons();
        }

        // Is monitoring the folders?
        /// <summary>
        ///     Gets whether shell changes are monitored.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool IsMonitoring()
        {
            return _notifier.Enabled;
        }

        // Stop/Start monitoring the folders
        /// <summary>
        ///     Sets whether shell changes are monitored.
        /// </summary>
        /// <param name="enabled">Enabled</param>
        public void SetMonitoring(bool enabled)
        {
            _notifier.Enabled = enabled;
        }

        /// <summary>
        ///     Gets the root folder of the breadcrumbs.
        /// </summary>
        /// <returns>ItemIdList.</returns>
        public ItemIdList GetRootPidl()
        {
            return _rootPidl;
        }

        /// <summary>
        ///     Sets the root folder of the breadcrumbs and updates the address.
        /// </summary>
        /// <param name="itemIdList">The root folder</param>
        public void SetRootPidl(ItemIdList itemIdList)
        {
            // Is a valid itemidlist
            if (ItemIdList.IsNullOrInvalid(itemIdList))
            {
                return;
            }
            // Is not the same
            if (_rootPidl.CompareTo(itemIdList, ItemIdListComparison.AbsolutePath) == 0)
            {
                return;
            }
            if (itemIdList.IsFolder)
            {
                _rootPidl = itemIdList;
            }
            else if (itemIdList.Parent != null)
            {
                // Use the parent folder of a file
                _rootPidl = itemIdList.Parent;
            }
            else
            {
                return;
            }

            // The address stays if it is below the new root
            if (_rootPidl.IsParentOf(GetAddress()))
            {
                RebuildButtons();
            }
            else
            {
                SetAddress(_rootPidl);
            }
        }

        /// <summary>
        ///     Gets whether breadcrumb sizes are calculated.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool GetBreadcrumbsEnabled()
        {
            return _breadcrumbsEnabled;
        }

        /// <summary>
        ///     Sets whether breadcrumb sizes are calculated.
        /// </summary>
        /// <param name="enabled">Enabled</param>
        public void SetBreadcrumbsEnabled(bool enabled)
        {
            if (_breadcrumbsEnabled != enabled)
            {
                _breadcrumbsEnabled = enabled;
                RebuildButtons();
            }
        }

        /// <summary>
        ///     Gets the button width.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetButtonWidth()
        {
            return _buttonWidth;
        }

        /// <summary>
        ///     Sets the button width, at least 40.
        /// </summary>
        /// <param name="width">The width</param>
        public void SetButtonWidth(int width)
        {
            if (_buttonWidth != width)
            {
                // Widths under 40 are ignored and leave the current value unchanged.
                if (width >= 40)
                {
                    _buttonWidth = width;
                    RecalculateButtonSizes();
                }
            }
        }

        /// <summary>
        ///     Gets the number of breadcrumbs that are never hidden.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetMinVisibleButtons()
        {
            return _minVisibleButtons;
        }

        /// <summary>
        ///     Sets the number of breadcrumbs that are never hidden.
        /// </summary>
        /// <param name="count">Breadcrumb Count</param>
        public void SetMinVisibleButtons(int count)
        {
            if (_minVisibleButtons != count)
            {
                // Zero or negative counts are ignored, so at least one breadcrumb always stays
                // eligible to be shrunk instead of hidden.
                if (count > 0)
                {
                    _minVisibleButtons = count;
                    RecalculateButtonSizes();
                }
            }
        }

        /// <summary>
        ///     Gets the space kept free right of the last breadcrumb.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetReservedWidth()
        {
            return _reservedWidth;
        }

        /// <summary>
        ///     Sets the space kept free right of the last breadcrumb.
        /// </summary>
        /// <param name="width">The width</param>
        public void SetReservedWidth(int width)
        {
            if (_reservedWidth != width)
            {
                if (width >= 0)
                {
                    _reservedWidth = width;
                    RecalculateButtonSizes();
                }
            }
        }

        /// <summary>
        ///     Gets the tips setting of the drop down menu.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool GetDropDownShowTips()
        {
            return _dropDownShowTips;
        }

        /// <summary>
        ///     Sets the tips setting of the drop down menu.
        /// </summary>
        /// <param name="value">The setting</param>
        public void SetDropDownShowTips(bool value)
        {
            _dropDownShowTips = value;
        }

        /// <summary>
        ///     Gets the flag passed to the drop down menu.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool GetDropDownFlag()
        {
            return _dropDownFlag;
        }

        /// <summary>
        ///     Sets the flag passed to the drop down menu.
        /// </summary>
        /// <param name="value">The flag</param>
        public void SetDropDownFlag(bool value)
        {
            _dropDownFlag = value;
        }

        /// <summary>
        ///     Gets the drop down menu size.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetDropDownSize()
        {
            return _dropDownSize;
        }

        /// <summary>
        ///     Sets the drop down menu size.
        /// </summary>
        /// <param name="value">The size</param>
        public void SetDropDownSize(int value)
        {
            _dropDownSize = value;
        }

        // The settings as the breadcrumb bar reads and writes them
        internal ItemIdList RootedAtItem { get { return GetAddress(); } set { SetAddress(value); } }
        internal ItemIdList RootedAtLocation { get { return GetRootPidl(); } set { SetRootPidl(value); } }
        internal bool ShowHiddenItems { get { return GetDropDownFlag(); } set { SetDropDownFlag(value); } }
        internal bool AutoRefresh { get { return IsMonitoring(); } set { SetMonitoring(value); } }
        internal bool ShowErrorMessages { get; set; }
        internal int MaxDropDownCount { get { return GetDropDownSize(); } set { SetDropDownSize(value); } }
        internal bool CanOverflow { get { return GetBreadcrumbsEnabled(); } set { SetBreadcrumbsEnabled(value); } }
        internal int MinOverflowButtonWidth { get { return GetButtonWidth(); } set { SetButtonWidth(value); } }
        internal int MinOverflowButtonCount { get { return GetMinVisibleButtons(); } set { SetMinVisibleButtons(value); } }
        internal int OverflowThreshold { get { return GetReservedWidth(); } set { SetReservedWidth(value); } }
        internal event EventHandler PathChanged { add { AddAddressChanged(value); } remove { RemoveAddressChanged(value); } }
        internal void RefreshBreadCrumbs() { RebuildButtons(); }
        internal void AddBackgroundClickHandler(EventHandler value) { AddAddressBarClicked(value); }
        internal void AddIconClickHandler(EventHandler value) { AddBreadcrumbClicked(value); }

        // Returns the list of hidden breadcrumbs
        internal List<ItemIdList> GetHiddenBreadcrumbs()
        {
            return _hiddenBreadcrumbs;
        }
    }
}
