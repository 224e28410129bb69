using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenneBex;

namespace RenneBex
{
	/// <summary>
	/// A listview control that displays available drives in the host and provides percentage bars of the occupied drive
	/// space.
	/// </summary>
	[ToolboxBitmap(typeof(ShellIconSource), "RenneBex.Resources.DriveList.png"),
	ToolboxItem(true),
	Description("Use the DriveList to display available drives in the host")]
	public class DriveList : CustomFileList<DriveListItem>
	{
		private int m_ErrorLevelPercent;
		private int m_WarnLevelPercent;
		private bool m_FullRefresh;
		private string m_ColumnNameText;
		private string m_ColumnSizeText;
		private string m_ColumnFreeText;
		private string m_ColumnFreePercentageText;
		private Color m_PercentBorderColor;
		private Color m_PercentFillColor;
		private Color m_PercentBarColor;
		private Color m_PercentTextColor;
		private Color m_PercentBarWarningColor;
		private Color m_PercentBarErrorColor;

		public DriveList()
		{
			ErrorLevelPercent = 2;
			WarnLevelPercent = 8;
			PercentBorderColor = Color.DarkGray;
			PercentFillColor = Color.WhiteSmoke;
			PercentBarColor = Color.FromArgb(0xFF, 0x00, 0xF0, 0x00);
			PercentTextColor = Color.Black;
			PercentBarWarningColor = Color.Yellow;
			PercentBarErrorColor = Color.Red;

			// The list shows only the children of the Drives folder, and change notifications keep
			// it current.
			ShellBrowser.SpecialFolder = ShellFolder.Drives;
			ShellChangeNotifier.Change += HandleChangeNotification;
			m_AutomaticRefresh = true;
			// Assigned through base because this class hides View with a getter that always
			// returns Details.
			base.View = System.Windows.Forms.View.Details; // sets the 'View' property to 'Details' 
			// Set last so property setters called above do not act on a half-built control.
			m_Initialized = true;
		}

		/// <summary>Returns the view state of the ShellFileListView (Details)</summary>
		protected ViewState ViewState { get { return ViewState.Details; } }

		/// <summary>Returns the <see cref="View"/> of the list view (<see cref="System.Windows.Forms.View.Details"/>)</summary>
		protected System.Windows.Forms.View View { get { return System.Windows.Forms.View.Details; } }

		/// <summary />
		[Description("If the free space on the drive is below this value, the bar will be drawn in yellow."), Category("ShellBrowser"), DefaultValue(8)]
		public int WarnLevelPercent { get { return m_WarnLevelPercent; } set { m_WarnLevelPercent = value; } }

		/// <summary />
		[Description("If the free space on the drive is below this value, the bar will be drawn in red."), Category("ShellBrowser"), DefaultValue(2)]
		public int ErrorLevelPercent { get { return m_ErrorLevelPercent; } set { m_ErrorLevelPercent = value; } }

		/// <summary>The derived class 'DriveList' must override and return false since this instance can't be used for drag and drop</summary>
		[Browsable(false)]
		public override bool AllowDrag { get { return false; } }

		/// <summary>The derived class 'DriveList' must override and return false since this instance can't be used for drag and drop</summary>
		[Browsable(false)]
		public override bool AllowDrop { get { return false; } }

		/// <summary>Performs a full refresh of the views content</summary>
		public override void FullRefresh()
		{
			if (!IsInitializing)
			{
				// When items already exist, only their details are refreshed, so column widths the
				// user has set are kept and the list is never cleared.
				bool blPreserveColumnWidths = (Items.Count > 0);
				if (blPreserveColumnWidths)
				{
					SmartRefresh();
					return;
				}
				InitColumns();

				try
				{
					// While this flag is set, HandleChangeNotification ignores shell notifications
					// so drives being enumerated are not added a second time.
					m_FullRefresh = true;
					BeginUpdate();
					Items.Clear();
					using (ShellBrowser lDrives = new ShellBrowser())
					{
						lDrives.SpecialFolder = ShellFolder.Drives;

						// In case of exceptions while enumerating, e.g. due to an error inside shell32.dll, we ignore all remaining items.
						try
						{
							// enumerate all available items in the host
							while (lDrives.Next())
							{
								// add drives only
								if (PathCollection.IsDrive(lDrives.AbsoluteItemIdList.Path))
									Add(lDrives.AbsoluteItemIdList.Path);
							};
						}
						catch (System.SystemException) { }
					};
				}
				finally
				{
					// Runs even if Add throws, so updating is resumed and change notifications are
					// processed again.
					EndUpdate();
					m_FullRefresh = false;
				}
			}
		}

		/// <summary>Updates all visible columns and items of the current view</summary>
		public override void SmartRefresh()
		{
			foreach (DriveListItem lItem in Items)
				lItem.ResetDetails();
		}

		/// <summary>This method will query data from the host and causes the item to retrieve all missing information</summary>
		/// <remarks>
		/// This routine is called for all views except details and desktop and uses data
		/// from the settings object provided there. The item fetches the rest of the data itself as need based.
		/// </remarks>
		protected override void CompleteDetails(DriveListItem pItem)
		{
			// Null is rejected before the item is asked to fill in its details.
			if (pItem == null)
				throw new ArgumentNullException("pItem");
			pItem.CompleteDetails(this);
		}

		/// <summary>Initializes the columns of the view</summary>
		protected override void InitColumns()
		{
			// Columns are built only once; setting a column text after the columns exist does not
			// change their headers.
			if (!IsInitializing && Columns.Count <= 0)
			{
				BeginUpdate();
				try
				{
					// Column type and column text
					RenneBexColumnHeader lHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnName);
					if (!string.IsNullOrEmpty(ColumnNameText))
						lHeader.Text = ColumnNameText;

					// adjust the column width to the number of the draw percent columns
					if (this.CheckBoxes)
						lHeader.Width = 70;

					lHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFullCapacity);
					if (!string.IsNullOrEmpty(ColumnSizeText))
						lHeader.Text = ColumnSizeText;

					lHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFreeSize);
					if (!string.IsNullOrEmpty(ColumnFreeText))
						lHeader.Text = ColumnFreeText;

					lHeader = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumePercentageOccupied);
					if (!string.IsNullOrEmpty(ColumnFreePercentageText))
						lHeader.Text = ColumnFreePercentageText;
					else
						lHeader.Text = "% " + Columns[2].Text;
					lHeader.TextAlign = HorizontalAlignment.Center;

					// adjust the column width for the the draw percent column
					lHeader.Width = 200;
				}
				finally
				{
					// Without check boxes the widths are fitted to the header texts; with check
					// boxes the fixed widths set above are kept.
					if (!this.CheckBoxes)
						AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
					DoAutoSizeColumn();
					EndUpdate();
				}

				OnCreateColumns();

				// load stored column bitmaps
				UpdateColumnBitmaps();
			}
		}

		/// <summary>Creates a list item and updates the described object in the host</summary>
		/// <returns>The created item.</returns>
		/// <remarks>
		/// <para>
		/// Removes the existing item from the internal collection of the list, if any. Adds missing columns, if any. Updates
		/// the columns due to the CheckIfExists value. Verifies if the really the ShellList is interested in. Detects in
		/// AllowDrop is set to true. Perform default item processing that normally occurs.
		/// </para>
		/// <para>
		/// This method must be called after the item was already added to the host. The methods pushs the created item into
		/// the internal collection of the list. If an error occurs while creating the item a count mismatch can occur!
		/// </para>
		/// </remarks>
		public override DriveListItem Add(string pPath) { return Add(pPath, false, true); }

		/// <summary>Prevents any launch of context menus that are related to the column headers</summary>
		/// <remarks>
		/// There is no need to overwrite the method from version 4.3 since the columns of the derived
		/// drive control are not attachable to the normal <see cref="CustomFileList&lt;T&gt;"/> headers.
		/// </remarks>
		protected override void DisplayHeaderContextMenu(object sender){ }

		/// <summary>A comparision function that sorts two items</summary>
		public override int Compare(object x, object y)
		{
			int lResult = 0;
			DriveListItem lPat = x as DriveListItem;
			// Returns 0, keeping the current order, when no sort column or sort order is set or x
			// is not a DriveListItem.
			if (SortColumn < 0 || Sorting == System.Windows.Forms.SortOrder.None || lPat == null)
				return lResult;

			DriveListItem lArt = y as DriveListItem;
			if (lArt == null)
				return lResult;

			// Flips the sign of every comparison for descending order.
			int lFactor = ((Sorting == System.Windows.Forms.SortOrder.Ascending) ? 1 : -1);

			switch (SortColumn)
			{
				case 1:
					lResult = lFactor * ((lPat.TotalBytes > lArt.TotalBytes) ? 1 : ((lPat.TotalBytes < lArt.TotalBytes) ? -1 : 0));
					break;

				case 2:
					lResult = lFactor * ((lPat.AvailableBytes > lArt.AvailableBytes) ? 1 : ((lPat.AvailableBytes < lArt.AvailableBytes) ? -1 : 0));
					break;

				case 3:
					lResult = lFactor * ((lPat.AvailablePercent > lArt.AvailablePercent) ? 1 : ((lPat.AvailablePercent < lArt.AvailablePercent) ? -1 : 0));
					break;

				default:
					// Missing or empty text always sorts first regardless of direction; if both
					// are empty, x still comes first.
					if ((SortColumn >= lPat.SubItems.Count) || string.IsNullOrEmpty(lPat.SubItems[SortColumn].Text))
						return -1;

					if ((SortColumn >= lArt.SubItems.Count) || string.IsNullOrEmpty(lArt.SubItems[SortColumn].Text))
						return 1;

					// Text starting with a backslash always sorts after text that does not,
					// independent of direction.
					if (lPat.SubItems[SortColumn].Text.StartsWith(@"\", StringComparison.Ordinal) ^ lArt.SubItems[SortColumn].Text.StartsWith(@"\", StringComparison.Ordinal))
						return (lPat.SubItems[SortColumn].Text.StartsWith(@"\", StringComparison.Ordinal) ? 1 : -1);

					lResult = lFactor * string.Compare(lPat.SubItems[SortColumn].Text, lArt.SubItems[SortColumn].Text);
					break;
			}

			return lResult;
		}

		/// <summary>Localizable text in the 'name' column header, if this value is null, a localized Windows system string is used per default</summary>
		[Description("The localizable text in the 'name' column header, if this value is null, a localized windows system string is used per default"),
		Localizable(true), Category("ShellBrowser"), DefaultValue(null)]
		public string ColumnNameText { get { return m_ColumnNameText; } set { m_ColumnNameText = value; InitColumns(); } }

		/// <summary>Localizable text in the 'size' column header, if this value is null, a localized Windows system string is used per default</summary>
		[Description("The localizable text in the 'size' column header, if this value is null, a localized windows system string is used per default"),
		Localizable(true), Category("ShellBrowser"), DefaultValue(null)]
		public string ColumnSizeText { get { return m_ColumnSizeText; } set { m_ColumnSizeText = value; InitColumns(); } }

		/// <summary>Localizable text in the 'free' column header, if this value is null, a localized Windows system string is used per default</summary>
		[Description("The localizable text in the 'free' column header, if this value is null, a localized windows system string is used per default"),
		Localizable(true), Category("ShellBrowser"), DefaultValue(null)]
		public string ColumnFreeText { get { return m_ColumnFreeText; } set { m_ColumnFreeText = value; InitColumns(); } }

		/// <summary>Localizable text in the '% free' column header, if this value is null, a localized Windows system string is used per default</summary>
		[Description("The localizable text in the '% free' column header, if this value is null, a localized windows system string is used per default"),
		Localizable(true), Category("ShellBrowser"), DefaultValue(null)]
		public string ColumnFreePercentageText { get { return m_ColumnFreePercentageText; } set { m_ColumnFreePercentageText = value; InitColumns(); } }

		/// <summary /> 
		[Description("The border color of the percentage bar"), Category("Appearance")]
		public Color PercentBorderColor { get { return m_PercentBorderColor; } set { m_PercentBorderColor = value; } }

		/// <summary /> 
		[Description("The bar color if the percentage is below warning level."), Category("Appearance")]
		public Color PercentBarWarningColor { get { return m_PercentBarWarningColor; } set { m_PercentBarWarningColor = value; } }

		/// <summary /> 
		[Description("The bar color if the percentage is below error level."), Category("Appearance")]
		public Color PercentBarErrorColor { get { return m_PercentBarErrorColor; } set { m_PercentBarErrorColor = value; } }

		/// <summary />
		[Description("The fill color of the free disk space percentage bar"), Category("Appearance")]
		public Color PercentFillColor { get { return m_PercentFillColor; } set { m_PercentFillColor = value; } }

		/// <summary />
		[Description("The fill color of the occupied disk space percentage bar"), Category("Appearance")]
		public Color PercentBarColor { get { return m_PercentBarColor; } set { m_PercentBarColor = value; } }

		/// <summary />
		[Description("The text color of the percentage bar"), Category("Appearance")]
		public Color PercentTextColor { get { return m_PercentTextColor; } set { m_PercentTextColor = value; } }

		// Renamed is implemented as delete and copy
		void PathWasMoved(string pSource, string pDestination)
		{
			// A move onto the same path leaves the list unchanged.
			if (PathCollection.SamePath(pSource, pDestination))
				return;

			int lIndex = this.ShellChangeNotifier.Directories.IndexOf(pSource);

			// The watched directory entry is renamed so later notifications follow the new path.
			if (lIndex >= 0)
				this.ShellChangeNotifier.Directories.PathWasRenamed(pSource, pDestination);

			// The destination is only added when the source was in the list, so moves of unlisted
			// paths add nothing.
			if (Remove(pSource) != null)
				Add(pDestination);
		}

		/// <summary>Internal routine to process change notifications that affects the DriveList</summary>
		internal void HandleChangeNotification(object sender, ChangeNotificationEventArgs pParams)
		{
			// Notifications arriving during FullRefresh are dropped; that enumeration already
			// picks up the current drives.
			if (m_FullRefresh)
				return;

			switch (pParams.Event)
			{
				case NotificationEvents.MediaRemove:
				case NotificationEvents.DriveRemove:
				case NotificationEvents.NetUnshare:
					// With CheckIfExists, all item details are refreshed instead of removing the
					// item by path.
					if (CheckIfExists)
						SmartRefresh();
					else
						Remove(pParams.Path1);
					break;

				case NotificationEvents.MediaInsert:
				case NotificationEvents.DriveAdd:
				case NotificationEvents.NetShare:
				case NotificationEvents.DriveAddGui:
					Add(pParams.Path1);
					break;

				// Free space changes only need the size columns redrawn, not new items.
				case NotificationEvents.FreeSpace:
					SmartRefresh();
					break;

				case NotificationEvents.RenameFolder:
					PathWasMoved(pParams.Path1, pParams.Path2);
					break;
			}
		}

		/// <summary>Simulates a double click event by invoking the associated shell command on the selected item</summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			// Exactly one selected drive is opened with its default shell command; any other
			// selection gets the base behaviour.
			if (this.SelectedItems.Count == 1)
			{
				DriveListItem lItem = this.SelectedItems[0];
				if ((lItem != null) && !ItemIdList.IsNullOrInvalid(lItem.AbsoluteItemIdList))
					using (ShellBrowser lCom = new ShellBrowser(lItem.AbsoluteItemIdList))
						lCom.InvokeContextMenuCommand(ShellCommand.Default);
			}
			else
				base.OnDoubleClick(e);
		}

		/// <summary />
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);

			// Without a connector there is no other control to inform about the selected path.
			if (this.ShellControlConnector == null)
				return;

			if (SelectedItems.Count == 1)
			{
				DriveListItem lItem = SelectedItems[0];
				if (lItem != null)
					this.ShellControlConnector.PathChanged(this, lItem.AbsoluteItemIdList);
			}
		}

		/// <summary>Fix DefaultDraw behaviour</summary>
		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			// With DrawDefault false on the item, the list view raises DrawSubItem for every cell,
			// which is where the percentage bar is painted.
			e.DrawDefault = false;
			base.OnDrawItem(e);
		}

		/// <summary>Custom drawing for the Percentage column items</summary>
		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			int lIndex = e.ColumnIndex;
			// Column 3 is the percentage column added last in InitColumns; all other cells keep
			// the standard drawing.
			if (lIndex != 3)
			{
				e.DrawDefault = true;
				base.OnDrawSubItem(e);
				return;
			}

			e.DrawDefault = false;
			base.OnDrawSubItem(e);
			if (e.Item is DriveListItem)
			{
				DriveListItem lItem = e.Item as DriveListItem;
				if (lItem == null)
					return;

				ListViewItem.ListViewSubItem lSubItem = lItem.SubItems[3];
				var lBounds = lSubItem.Bounds;
				// Inset by one pixel on each side and two at top and bottom so the bar sits inside
				// the cell's grid lines.
				lBounds = new Rectangle(lBounds.Left + 1, lBounds.Top + 2, lBounds.Width - 2, lBounds.Height - 4);
				Graphics g = e.Graphics;

				using (Pen lPen = new Pen(PercentBorderColor))
					g.DrawRectangle(lPen, lBounds);

				Rectangle lRect;
				// Width of the coloured part is proportional to AvailablePercent; for a 198 pixel
				// wide bar at 25 percent, (int)(198 * 0.25) gives 49 pixels.
				int lWidth = (int) (lBounds.Width * (lItem.AvailablePercent / 100.0));
				Color lColor;
				// Error is tested before warning, so with the defaults 2 and 8 a value of 1 is
				// red, 5 is yellow and 8 already uses the normal colour because both tests are
				// strict.
				if (lItem.AvailablePercent < ErrorLevelPercent)
					lColor = PercentBarErrorColor;
				else
				if (lItem.AvailablePercent < WarnLevelPercent)
					lColor = PercentBarWarningColor;
				else
					lColor = PercentBarColor;

				lRect = new Rectangle(lBounds.Left + 1, lBounds.Top + 1, lWidth, lBounds.Height - 1);

				using (Brush lBrush = new SolidBrush(lColor))
					g.FillRectangle(lBrush, lRect);


				// The rest of the bar starts right after the coloured part, so the two fills
				// together span the interior and leave the border drawn above untouched.
				lRect = new Rectangle(lBounds.Left + 1 + lWidth, lBounds.Top + 1, lBounds.Width - 1 - lWidth, lBounds.Height - 1);

				using (Brush lBrush = new SolidBrush(PercentFillColor))
					g.FillRectangle(lBrush, lRect);

				using (Brush lBrush = new SolidBrush(PercentTextColor))
				{
					SizeF lSize = g.MeasureString(lSubItem.Text, this.Font);
					// Shifting by one halves the leftover space to centre the text; a 198 pixel
					// bar with 40 pixel wide text starts it 79 pixels in.
					g.DrawString(lSubItem.Text, this.Font, lBrush, new Point(lBounds.Left + ((lBounds.Width - (int) lSize.Width) >> 1), 1 + lBounds.Top + ((lBounds.Height - (int) lSize.Height) >> 1)));
				}
			}
		}
	}
}
