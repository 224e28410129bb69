using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenneBex.IO;

namespace RenneBex
{
    /// <summary>
    /// Creates a list view that shows all drives on the system.
    /// </summary>
    [Description("Use the DriveList to display available drives in the host"), ToolboxItem(true)]
    [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexDriveList16.gif")]
    public class DriveList : CustomFileList<DriveListItem>
    {
        /// <summary>
        /// Creates a list view that shows all drives on the system and sets it as active.
        /// </summary>
        public DriveList()
        {
            // These values must match the DefaultValue attributes of ErrorLevelPercent (2) and
            // WarnLevelPercent (8). Otherwise the designer serializes the defaults as changed
            // values.
            m_AccessKeyInfo =
                new ChangeNotifierCallBackForm.Ⴓ()
                    {
                        Ⴀ = 2,
                        cq = 8,
                        Ⴍ = Color.DarkGray,
                        Ⴅ = Color.WhiteSmoke,
                        Ⴄ = Color.FromArgb(255, 0, 240, 0),
                        Ⴗ = Color.Red
                    };

            // The text and warning colours are kept in separate fields rather than in
            // m_AccessKeyInfo.
            m_PercentTextColor = Color.Black;
            m_PercentBarWarningColor = Color.Yellow;

            // The browser lists the contents of the Drives special folder.
            ShellBrowser.SpecialFolder = ShellFolder.Drives;
            ShellChangeNotifier.Change += ShellChangeNotifierChange;
            AutomaticRefresh = true;
            base.View = View.Details;
            // Set last, after the view and refresh settings above are in place.
            m_Initialized = true;
        }

        /// <summary>
        /// Gets the fixed view of the DriveList.
        /// <returns>The fixed view of the DriveList.</returns>
        /// </summary>
        protected new ViewState ViewState
        {
            get
            {
                return ViewState.DriveList;
            }
        }

        /// <summary>
        /// Gets the fixed view type of the DriveList.
        /// <returns>The fixed view type of the DriveList.</returns>
        /// </summary>
        protected new View View
        {
            get
            {
                return View.Details;
            }
        }

        /// <summary> Gets or sets the boundary in percent for a warning. 
        /// <remarks>
        /// If the free space on the drive is below this value,
        /// the bar will be drawn in yellow.
        /// </remarks>
        /// </summary>
        [DefaultValue(8)]
        [Category("ShellBrowser")]
        [Description("If the free space on the drive is below this value, the bar will be drawn in yellow.")]
        public int WarnLevelPercent
        {
            get
            {
                return m_AccessKeyInfo.cq;
            }

            set
            {
                m_AccessKeyInfo.cq = value;
            }
        }

        /// <summary> Gets or sets the boundary in percent for an error. 
        /// <remarks>
        /// If the free space on the drive is below this value,
        /// the bar will be drawn in red.
        /// </remarks>
        /// </summary>
        [DefaultValue(2)]
        [Category("ShellBrowser")]
        [Description("If the free space on the drive is below this value, the bar will be drawn in red.")]
        public int ErrorLevelPercent
        {
            get
            {
                return m_AccessKeyInfo.Ⴀ;
            }

            set
            {
                m_AccessKeyInfo.Ⴀ = value;
            }
        }

        #region CustomFileList overrides

        /// <summary>
        /// Disables drag by default.
        /// </summary>
        [Browsable(false)]
        public override bool AllowDrag
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Disables drop by default.
        /// </summary>
        [Browsable(false)]
        public override bool AllowDrop
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes the ListView. Remarks: Any detected error is suppressed!
        /// </summary>
        public override void FullRefresh()
        {
            // In the designer the list stays empty.
            if (IsInitializing || DesignMode)
                return;
            // InitColumns builds the headers only while none exist, so calling it on every refresh
            // adds them once.
            InitColumns();
            // Cleared again in the finally block. While it is set, ShellChangeNotifierChange
            // returns at once, so notifications that arrive during the rebuild do not start a
            // nested FullRefresh.
            Ⴄ = true;
            try
            {
                // EndUpdate runs in the finally block, so redrawing resumes even when the rebuild
                // throws.
                BeginUpdate();
                Items.Clear();
                using (var path = new ShellBrowser())
                {
                    path.SpecialFolder = ShellFolder.Drives;
                    // Any SystemException ends the enumeration silently. Items added before the
                    // failure stay in the list.
                    try
                    {
                        DriveListItem driveListItem = null;
                        while (path.Next())
                        {
                            // Entries of the Drives folder that are not drives are skipped.
                            if (!PathCollection.IsDrive(path.AbsoluteItemIdList.Path))
                                continue;
                            driveListItem = new DriveListItem(path.AbsoluteItemIdList.Path);
                            if (!DesignMode)
                                driveListItem.CompleteDetails(this);
                            AddFileItemEventArgs fileItemEventArgs = new AddFileItemEventArgs(driveListItem);
                            // Handlers of the add event can reject a drive by clearing CanAdd.
                            OnAddItem(fileItemEventArgs);
                            if (fileItemEventArgs.CanAdd)
                            {
                                if (driveListItem.TotalBytes > 0L)
                                    Items.Add((ListViewItem) driveListItem);
                                else if (!string.IsNullOrEmpty(driveListItem.Path))
                                {
                                    // A drive that reports no capacity is kept only when its path
                                    // has no colon at index 1. For example, "D:\" with zero
                                    // TotalBytes is dropped, while a path with no drive letter is
                                    // still listed.
                                    if (driveListItem.Path.IndexOf(":", StringComparison.Ordinal) != 1)
                                        Items.Add((ListViewItem) driveListItem);
                                }
                            }
                        }
                    }
                    catch (SystemException)
                    {
                    }
                }
            }
            finally
            {
                EndUpdate();
                Ⴄ = false;
            }
        }

        /// <summary>
        /// Completes additional details for the given item.
        /// </summary>
        /// <param name="aItem">The item to complete.</param>
        protected override void CompleteDetails(DriveListItem aItem)
        {
            if (aItem == null)
                throw new ArgumentNullException("aItem");
            aItem.CompleteDetails(this);
        }

        /// <summary>	Initializiert die in der Collection enthaltenen Header. </summary>
        protected override void InitColumns()
        {
            // The column text setters call this method as well. New header text therefore takes
            // effect only if it is set before the columns are first created.
            if (IsInitializing || Columns.Count > 0)
                return;
            BeginUpdate();
            try
            {
                ColumnHeader columnHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnName);
                if (!string.IsNullOrEmpty(ColumnNameText))
                    columnHeader.Text = ColumnNameText;
                // A narrower name column leaves room for the check boxes. Auto-resizing below is
                // skipped in that case, so this width of 70 stays.
                if (CheckBoxes)
                    columnHeader.Width = 70;
                columnHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFullCapacity);
                if (!string.IsNullOrEmpty(ColumnSizeText))
                    columnHeader.Text = ColumnSizeText;
                columnHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFreeSize);
                if (!string.IsNullOrEmpty(ColumnFreeText))
                    columnHeader.Text = ColumnFreeText;
                columnHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumePercentageOccupied);
                // Columns[2] is the free space column added just above. If its header reads
                // "Free", this header becomes "% Free".
                columnHeader.Text = string.IsNullOrEmpty(ColumnFreePercentageText) ? "% " + Columns[2].Text : ColumnFreePercentageText;
                columnHeader.TextAlign = HorizontalAlignment.Center;
                // Wide enough for the free space bar drawn in OnDrawSubItem.
                columnHeader.Width = 200;
            }
            finally
            {
                if (!CheckBoxes)
                    AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
                DoAutoSizeColumn();
                EndUpdate();
            }
            // Runs after EndUpdate, once all four columns exist.
            OnCreateColumns();
            UpdateColumnBitmaps();
        }

        /// <summary>
        /// Creates a driveitem and adds it to the listview. The item must be an harddrive otherwise an exception is invoked.
        /// </summary>
        /// <param name="p_Path">A valid drive path including backslash e.g. C:\</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="OleException"></exception>
        /// <returns>The newly created item.</returns>
        public override DriveListItem Add(string p_Path)
        {
            // Forwards with fixed arguments to the three-parameter overload.
            return Add(p_Path, false, true);
        }

        /// <summary>
        /// Changes the header context menu behaviour for the DriveList.
        /// </summary>
        /// <param name="sender">The current header sender object.</param>
        protected override void DisplayHeaderContextMenu(object sender)
        {
        }

        /// <summary>	Vergleichsimplementation für den Sortiervorgang. </summary>
        /// <param name="x">	Das erste zu vergleichende Objekt. </param>
        /// <param name="y">	Das zweite zu vergleichende Objekt. </param>
        /// <returns>	Ein Wert für das xToYCompareResult ist kleiner oder größer 0, wenn die Objekte ungleich sind, 0 wenn die Objekte gleich sind. </returns>
        public override int Compare(object x, object y)
        {
            // Known columns: 0 is name, 1 is size, 2 is free space, 3 is free space percentage
            int num;
            var driveListItem1 = x as DriveListItem;
            var driveListItem2 = y as DriveListItem;
            int xToYCompareResult = 0;
            // Without a sort column or a sort order, every pair compares as equal.
            if (SortColumn < 0 || Sorting == SortOrder.None)
                return xToYCompareResult;
            if (driveListItem1 == null || driveListItem2 == null)
                return xToYCompareResult;
            // +1 for ascending, -1 for descending. The numeric columns and the culture string
            // compare are multiplied by it.
            num = Sorting != SortOrder.Ascending ? -1 : 1;
            switch (SortColumn)
            {
                case 1:
                    // The size, free space and percentage columns compare the raw numbers, not the
                    // displayed text.
                    xToYCompareResult = num * ((driveListItem1).TotalBytes > driveListItem2.TotalBytes ? 1 : ((driveListItem1).TotalBytes < driveListItem2.TotalBytes ? -1 : 0));
                    break;
                case 2:
                    xToYCompareResult = num * (driveListItem1.AvailableBytes > driveListItem2.AvailableBytes ? 1 : (driveListItem1.AvailableBytes < driveListItem2.AvailableBytes ? -1 : 0));
                    break;
                case 3:
                    xToYCompareResult = num * (driveListItem1.AvailablePercent > driveListItem2.AvailablePercent ? 1 : (driveListItem1.AvailablePercent < driveListItem2.AvailablePercent ? -1 : 0));
                    break;
                default:
                    // This result is not multiplied by num, so an item with a missing or empty
                    // cell sorts first in both directions.
                    if (SortColumn >= driveListItem1.SubItems.Count ||
                        string.IsNullOrEmpty(driveListItem1.SubItems[SortColumn].Text))
                    {
                        xToYCompareResult = -1;
                    }
                    else if (SortColumn >= driveListItem2.SubItems.Count ||
                             string.IsNullOrEmpty(driveListItem2.SubItems[SortColumn].Text))
                    {
                        xToYCompareResult = 1;
                    }
                    else if (!(driveListItem1.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal) ^
                               driveListItem2.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal)))
                    {
                        xToYCompareResult = num * string.Compare(driveListItem1.SubItems[SortColumn].Text,
                            driveListItem2.SubItems[SortColumn].Text, StringComparison.CurrentCulture);
                    }
                    else
                    {
                        // When only one cell starts with a backslash, that item sorts last in both
                        // directions.
                        if (driveListItem1.SubItems[SortColumn].Text.StartsWith("\\",
                            StringComparison.Ordinal))
                            return 1;
                        return -1;
                    }
                    break;
            }
            return xToYCompareResult;
        }

        #endregion

        #region public properties

        /// <summary> Gets or sets localized text of the content column header.
        /// <remarks>
        /// The localizable text in the 'name' column header, if this value is null,
        /// a localized windows system string is used per default. 
        /// </remarks>
        /// </summary>
        [Localizable(true), DefaultValue((string) null), Category("ShellBrowser")]
        [Description("The localizable text in the 'name' column header, if this value is null, a localized windows system string is used per default")]
        public string ColumnNameText
        {
            get
            {
                return m_AccessKeyInfo.Ⴈ;
            }
            set
            {
                m_AccessKeyInfo.Ⴈ = value;
                // Headers already built keep their text, because InitColumns returns early when
                // columns exist.
                InitColumns();
            }
        }

        /// <summary> Gets or sets localized text of the size column header.
        /// <remarks>
        /// The localizable text in the 'size' column header, if this value is null,
        /// a localized windows system string is used per default. 
        /// </remarks>
        /// </summary>
        [Localizable(true), DefaultValue((string) null), Category("ShellBrowser")]
        [Description("The localizable text in the 'size' column header, if this value is null, a localized windows system string is used per default")]
        public string ColumnSizeText
        {
            get
            {
                return m_ColumnSizeText;
            }
            set
            {
                m_ColumnSizeText = value;
                InitColumns();
            }
        }

        /// <summary> Gets or sets localized text of the free space column header.
        /// <remarks>
        /// The localizable text in the 'free' column header, if this value is null,
        /// a localized windows system string is used per default. 
        /// </remarks>
        /// </summary>
        [Localizable(true), DefaultValue((string) null), Category("ShellBrowser")]
        [Description("The localizable text in the 'free' column header, if this value is null, a localized windows system string is used per default")]
        public string ColumnFreeText
        {
            get
            {
                return m_AccessKeyInfo.Ⴃ;
            }
            set
            {
                m_AccessKeyInfo.Ⴃ = value;
                InitColumns();
            }
        }

        /// <summary> Gets or sets localized text of the free space percentage column header.
        /// <remarks>
        /// The localizable text in the '% free' column header, if this value is null,
        /// a localized windows system string is used per default. 
        /// </remarks>
        /// </summary>
        [Localizable(true), DefaultValue((string) null), Category("ShellBrowser")]
        [Description("The localizable text in the '% free' column header, if this value is null, a localized windows system string is used per default")]
        public string ColumnFreePercentageText
        {
            get
            {
                return m_ColumnFreePercentageText;
            }
            set
            {
                m_ColumnFreePercentageText = value;
                InitColumns();
            }
        }

        /// <summary> Gets or sets the border color of the percentage bar.
        /// <remarks>
        /// The border color of the percentage bar.
        /// </remarks>
        /// </summary>
        [Category("Appearance")]
        [Description("The border color of the percentage bar")]
        public Color PercentBorderColor
        {
            get
            {
                return m_AccessKeyInfo.Ⴍ;
            }

            set
            {
                m_AccessKeyInfo.Ⴍ = value;
            }
        }

        /// <summary> Gets or sets the bar color if the percentage is below warning level.
        /// <remarks>
        /// The bar color if the percentage is below warning level.
        /// </remarks>
        /// </summary>
        [Category("Appearance")]
        [Description("The bar color if the percentage is below warning level.")]
        public Color PercentBarWarningColor
        {
            get
            {
                return m_PercentBarWarningColor;
            }

            set
            {
                m_PercentBarWarningColor = value;
            }
        }

        /// <summary> Gets or sets the bar color if the percentage is below error level.
        /// <remarks>
        /// The bar color if the percentage is below error level.
        /// </remarks>
        /// </summary>
        [Category("Appearance")]
        [Description("The bar color if the percentage is below error level.")]
        public Color PercentBarErrorColor
        {
            get
            {
                return m_AccessKeyInfo.Ⴗ;
            }

            set
            {
                m_AccessKeyInfo.Ⴗ = value;
            }
        }

        /// <summary> Gets or sets the fill color of the free disk space percentage bar.
        /// <remarks>
        /// The fill color of the free disk space percentage bar
        /// </remarks>
        /// </summary>
        [Category("Appearance")]
        [Description("The fill color of the free disk space percentage bar")]
        public Color PercentFillColor
        {
            get
            {
                return m_AccessKeyInfo.Ⴅ;
            }

            set
            {
                m_AccessKeyInfo.Ⴅ = value;
            }
        }

        /// <summary> Gets or sets the fill color of the occupied disk space percentage bar.
        /// <remarks>
        /// The fill color of the occupied disk space percentage bar
        /// </remarks>
        /// </summary>
        [Category("Appearance")]
        [Description("The fill color of the occupied disk space percentage bar")]
        public Color PercentBarColor
        {
            get
            {
                return m_AccessKeyInfo.Ⴄ;
            }

            set
            {
                m_AccessKeyInfo.Ⴄ = value;
            }
        }

        /// <summary> Gets or sets the text color of the percentage bar.
        /// <remarks>
        /// The text color of the percentage bar.
        /// </remarks>
        /// </summary>
        [Category("Appearance")]
        [Description("The text color of the percentage bar")]
        public Color PercentTextColor
        {
            get
            {
                return m_PercentTextColor;
            }

            set
            {
                m_PercentTextColor = value;
            }
        }

        #endregion

        #region event handlers

        /// <summary> Handles the change event of the shell change notifier and refreshes the list when drives or media change.</summary>
        /// <param name="sender">	The object where the event handler is attached. </param>
        /// <param name="e">	The change notification event data. </param>
        internal void ShellChangeNotifierChange(object sender, ChangeNotificationEventArgs e)
        {
            // Notifications are ignored while FullRefresh is rebuilding the list.
            if (Ⴄ)
                return;
            switch (e.Event)
            {
                // Only drive, media and net share events rebuild the list. All other notifications
                // are ignored.
                case NotificationEvents.DriveAdd:
                case NotificationEvents.DriveRemove:
                case NotificationEvents.MediaInsert:
                case NotificationEvents.MediaRemove:
                case NotificationEvents.NetShare:
                    FullRefresh();
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.DoubleClick" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnDoubleClick(EventArgs e)
        {
            // With no selection or several selected items, the normal DoubleClick event is raised.
            if (SelectedItems.Count != 1)
            {
                base.OnDoubleClick(e);
                return;
            }
            CustomFileListItem customFileListItem = SelectedItems[0];
            if (customFileListItem != null)
            {
                // Runs the "default" context menu command of the drive. The base DoubleClick
                // handler is not called on this path.
                using (var shellBrowser = new ShellBrowser((customFileListItem as DriveListItem).AbsoluteItemIdList))
                    (shellBrowser as ShellBrowser).InvokeContextMenuCommand("default");
            }
        }

        /// <summary>
        /// Notifies the connected controls about the selected drive.
        /// </summary>
        /// <param name="e">The ListView SelectedIndexChanged EventArgs.</param>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            // Without a connected control, a selection change only raises the event.
            if (ShellControlConnector == null)
                return;
            int num;
            // The connector is notified only when exactly one DriveListItem is selected.
            if (SelectedItems.Count != 1)
                num = 0;
            else
                num = SelectedItems[0] is DriveListItem ? 1 : 0;
            if (num != 0)
                ShellControlConnector.PathChanged(this, (SelectedItems[0] as DriveListItem).AbsoluteItemIdList);
        }

        /// <summary>	Raises the ListView DrawItem event. </summary>
        /// <param name="e">	Ereignisdaten zum Ausführen des Events. </param>
        /// <remarks>
        /// It overridden by set DrawDefault = false.
        /// </remarks>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // DrawDefault stays false so the ListView raises DrawSubItem for each column, where
            // the free space bar is drawn.
            e.DrawDefault = false;
            base.OnDrawItem(e);
        }

        /// <summary>
        /// Overrides the OnDrawSubItem event and draws a special freespace bar.
        /// </summary>
        /// <param name="e">The ListView default draw event arguments.</param>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            // Only column 3 is drawn by hand. All other cells use default drawing.
            if (e.ColumnIndex != 3)
            {
                e.DrawDefault = true;
                base.OnDrawSubItem(e);
                return;
            }
            e.DrawDefault = false;
            base.OnDrawSubItem(e);
            // For items that are not DriveListItem, this cell stays blank, because DrawDefault is
            // already false.
            if (!(e.Item as DriveListItem != null))
                return;
            var driveListItem = e.Item;

            // The bar always uses column 3, so it depends on the percentage header being the
            // fourth column created in InitColumns.
            var subItem = driveListItem.SubItems[3];
            var name = subItem.Bounds;
            var canvas = e.Graphics;
            // Insets the bar by 1 px on the left and right and 2 px on the top and bottom. For
            // example, a 200x20 cell at (0,0) becomes (1,2,198,16).
            name = new Rectangle(name.Left + 1, name.Top + 2, name.Width - 2, name.Height - 4);
            using (var drawBrush = new Pen(PercentBorderColor))
                canvas.DrawRectangle(drawBrush, name);
            Color percentBarColor = PercentBarColor;
            // The error level is tested before the warning level, so a value below both gets the
            // error colour. Both tests are strict. With the defaults of 2 and 8, exactly 2 percent
            // free gets the warning colour, and exactly 8 gets the normal colour.
            if (((DriveListItem)driveListItem).AvailablePercent < ErrorLevelPercent)
                percentBarColor = PercentBarErrorColor;
            else
            {
                if (((DriveListItem)driveListItem).AvailablePercent < WarnLevelPercent)
                    percentBarColor = PercentBarWarningColor;
            }
            // The coloured part is AvailablePercent of the inset width, truncated. For example,
            // 198 px at 25 percent gives 49 px.
            var num = (int)(name.Width * (((DriveListItem)driveListItem).AvailablePercent / (double)100));
            var rect = new Rectangle(name.Left + 1, name.Top + 1, num, name.Height - 1);
            using (SolidBrush solidBrush = new SolidBrush(percentBarColor))
                canvas.FillRectangle(solidBrush, rect);
            // Covers the remaining width - 1 - num pixels, so both parts together fill the inside
            // of the border.
            rect = new Rectangle(name.Left + 1 + num, name.Top + 1, name.Width - 1 - num, name.Height - 1);
            using (SolidBrush solidBrush = new SolidBrush(PercentFillColor))
                canvas.FillRectangle(solidBrush, rect);

            using (SolidBrush solidBrush = new SolidBrush(PercentTextColor))
            {
                SizeF sizeF = canvas.MeasureString(subItem.Text, Font);
                // The shift binds looser than the subtraction, so this is (Width - textWidth) / 2.
                // For example, a 198 px bar and 40 px text start the text 79 px from the left, and
                // 1 px lower than a vertical centre.
                canvas.DrawString(subItem.Text, Font, solidBrush,
                    new Point(
                        name.Left + (name.Width - (int)sizeF.Width >> 1),
                        1 + name.Top + (name.Height - (int)sizeF.Height >> 1)));
            }
        }

        #endregion

        #region private and protected

        private readonly ChangeNotifierCallBackForm.Ⴓ m_AccessKeyInfo = null;

        private Color m_PercentTextColor;

        private Color m_PercentBarWarningColor;

        private string m_ColumnSizeText;

        private string m_ColumnFreePercentageText;

        #endregion
    }
}
