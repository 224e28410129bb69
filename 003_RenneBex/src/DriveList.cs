using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;


namespace RenneBex
{
	/// <summary>
	/// Use the <c>DriveList</c> to display available drives in the host
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.DriveList.png")]
	[System.ComponentModel.ToolboxItem(true)]
	[System.ComponentModel.Description("Use the DriveList to display available drives in the host")]
	public class DriveList : CustomFileList<DriveListItem>
	{
		#region Private fields and constants
		private const int mcValueColumn = 0;
		private const int mcAvailableColumn = 1;
		private const int mcAvailablePercentColumn = 2;
		private const int mcPercentBarColumn = 3;
		private bool mbFiringEvents;
		private string msColumnNameText;
		private string msColumnSizeText;
		private string msColumnFreeText;
		private string msColumnFreePercentText;
		/// <summary>
		/// Error limit in percent of free space. It matches the DefaultValue of ErrorLevelPercent
		/// and should stay below the warning limit for both colours to show.
		/// </summary>
		private int miErrorLevelPercent = 2;
		/// <summary>
		/// Warning limit in percent of free space. It matches the DefaultValue of WarnLevelPercent.
		/// </summary>
		private int miWarnLevelPercent = 8;
		private Color mForeColor = Color.DarkGray;
		private Color mPercentFillColor = Color.WhiteSmoke;
		private Color mPercentBarColor = Color.FromArgb(0, 240, 0);
		private Color mPercentTextColor = Color.Black;
		private Color mPercentBarWarnColor = Color.Yellow;
		private Color mPercentBarErrorColor = Color.Red; 
		#endregion //Private fields
		
		#region Ctor

		/// <summary>
		/// Public constructor
		/// </summary>
		public DriveList()
		{
			this.ShellBrowser.SpecialFolder = ShellFolder.Drives;
			// Drive and media changes reach HandleShellChange through this subscription.
			this.ShellChangeNotifier.Change += HandleShellChange;
			this.AutomaticRefresh_Internal = true;
			base.View = View.Details;
			// Set last, after the browser folder, the notifier and the view are in place.
			this.Initialized_Internal = true;
		}
		#endregion
		#region overrides
		protected ViewState ViewState
		{
			get { return ViewState.Details; }
		}

		protected View View
		{
			get { return View.Details; }
		}
		#endregion

		#region Public properties

		/// <summary>
		/// If the free space on the drive is below this value, the bar
		/// will be drawn in yellow.
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		[System.ComponentModel.Description("If the free space on the drive is below this value, the bar will be drawn in yellow.")]
		[System.ComponentModel.DefaultValue(8)]
		public int WarnLevelPercent
		{
			get { return miWarnLevelPercent; }
			set { miWarnLevelPercent = value; }
		}

		/// <summary>
		/// If the free space on the drive is below this value, the bar will
		/// be drawn in red.
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		[System.ComponentModel.DefaultValue(2)]
		[System.ComponentModel.Description("If the free space on the drive is below this value, the bar will be drawn in red.")]
		public int ErrorLevelPercent
		{
			get { return miErrorLevelPercent; }
			set { miErrorLevelPercent = value; }
		}

		/// <summary>
		/// If this is <c>true</c>, items may be dragged from the control.
		/// Does not apply to DriveList
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public override bool AllowDrag 
		{
			get { return false; }
		}

		/// <summary>
		/// If this is <c>true</c>, the control accepts drop operations
		/// Does not apply to DriveList
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public override bool AllowDrop 
		{
			get { return false; }
		}
		#endregion
		
		#region Overridden methods 

		/// <summary>
		/// Removes all the items
		/// </summary>
		public override void FullRefresh()
		{
			if (IsInitializing)
				return;
			InitColumns();
			// Set before filling so HandleShellChange drops shell notifications raised while the
			// drives are enumerated. The finally block clears it again, so a failed fill never
			// leaves notifications switched off.
			mbFiringEvents = true;
			
			try
			{
				this.BeginUpdate();
				this.Items.Clear();
				
				//Enumerate through drives
				using (ShellBrowser oSB = new ShellBrowser())
				{
					oSB.SpecialFolder = ShellFolder.Drives;
					try
					{
						// Only entries whose path is a drive are added (off Windows every entry,
						// each a mount root). An UnauthorizedAccessException ends the enumeration
						// quietly and keeps the drives added up to that point.
						while (oSB.Next())
							if (!OSVersion.IsWindows || PathCollection.IsDrive(oSB.AbsoluteItemIdList.Path))
								Add(oSB.AbsoluteItemIdList.Path);
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
			}
			finally
			{
				this.EndUpdate();
				mbFiringEvents = false;
			}
		}

		/// <summary>
		/// Updates actual values for all items in the list
		/// </summary>
		public override void SmartRefresh()
		{
			foreach (DriveListItem oDLI in this.Items)
				oDLI.ResetDetailState();
		}

		/// <summary>
		/// Used internally
		/// </summary>
		/// <param name="pItem"></param>
		protected override void CompleteDetails(DriveListItem pItem)
		{
			if (pItem == null)
				throw new ArgumentNullException("pItem");
			// The item completes its own detail values using this list.
			pItem.CompleteDetails(this);
		}

		/// <summary>
		/// Used internally
		/// </summary>
		override protected void InitColumns()
		{
			// Columns are built only once. After that, the Column*Text setters that call this
			// return at once, so their text applies only if set before the columns exist.
			if (IsInitializing || Columns.Count > 0)
				return;
			this.BeginUpdate();
			try
			{
				RenneBexColumnHeader oHeader;
				oHeader = this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnName);
				if (!string.IsNullOrEmpty(ColumnNameText))
					oHeader.Text = ColumnNameText;
				if (this.CheckBoxes)
					oHeader.Width = 70;
				oHeader = this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFullCapacity);
				if (!string.IsNullOrEmpty(ColumnSizeText))
					oHeader.Text = ColumnSizeText;
				oHeader = this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFreeSize);
				if (!string.IsNullOrEmpty(ColumnFreeText))
					oHeader.Text = ColumnFreeText;
				oHeader = this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumePercentageOccupied);
				if (!string.IsNullOrEmpty(ColumnFreePercentageText))
					oHeader.Text = ColumnFreePercentageText;
				else
				{
					// Without its own text, the percent header is built from the free-space header
					// added just above, e.g. "Free" gives "% Free".
					oHeader.Text = "% " + Columns[2].Text;
				}
				oHeader.TextAlign = HorizontalAlignment.Center;
				oHeader.Width = 200;
			}
			finally
			{
				// With check boxes the name column keeps the fixed width of 70 set above, so it is
				// not resized to the header.
				if (!this.CheckBoxes)
					this.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
				this.DoAutoSizeColumn();
				this.EndUpdate();
			}
			// Runs after EndUpdate, once all four columns exist.
			this.OnCreateColumns();
			this.UpdateColumnBitmaps();
		}

		/// <summary>
		/// Adds the drive with the specified logical name.
		/// </summary>
		/// <param name="pPath">The logical name of the drive.</param>
		/// <returns>The DriveListItem added</returns>
		public override DriveListItem Add(string pPath)
		{
			return this.Add(pPath, false, true);
		}

		protected override void DisplayHeaderContextMenu(object sender, EventArgs e)
		{
			//DriveList doesn't have a header menu
		}

		/// <summary>
		/// Sorts the items.
		/// </summary>
		/// <param name="x">One item</param>
		/// <param name="y">Another item</param>
		/// <returns>0 if equal</returns>
		public override int Compare(object x, object y)
		{
			DriveListItem oLI0 = x as DriveListItem;
			DriveListItem oLI1 = y as DriveListItem;
			// Items stay in their current order when no sort column or sort order is set.
			if (SortColumn < 0 || Sorting == SortOrder.None)
				return 0;
			if (oLI0 == null)
				return 0;
			if (oLI1 == null)
				return 0;
			int iResult;
			// Gives 1 for ascending and -1 for descending and reverses every result below except
			// the two fixed rules in the default case.
			int iUpDownFactor = Sorting == SortOrder.Ascending ? 1 : -1;
			switch (SortColumn)
			{
				case 1:
					//total KBytes
					iResult = iUpDownFactor * (oLI0.TotalBytes > oLI1.TotalBytes ? 1 : (oLI0.TotalBytes < oLI1.TotalBytes ? -1 : 0));
					break;
				case 2:
					//Available KBytes
					iResult = iUpDownFactor * (oLI0.AvailableBytes > oLI1.AvailableBytes ? 1 : (oLI0.AvailableBytes < oLI1.AvailableBytes ? -1 : 0));
					break;
				case 3:
					//Available KBytes %
					iResult = iUpDownFactor * (oLI0.AvailablePercent > oLI1.AvailablePercent ? 1 : (oLI0.AvailablePercent < oLI1.AvailablePercent ? -1 : 0));
					break;
				default:
					// In either direction, an item with a missing or empty sub-item sorts first
					// and text starting with a backslash sorts after other text. Only two ordinary
					// texts are compared ordinally and follow the sort direction.
					if (this.SortColumn >= oLI0.SubItems.Count || string.IsNullOrEmpty(oLI0.SubItems[this.SortColumn].Text))
						iResult = -1;
					else if (SortColumn >= oLI1.SubItems.Count || string.IsNullOrEmpty(oLI1.SubItems[this.SortColumn].Text))
						iResult = 1;
					else if ((oLI0.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal)) != (oLI1.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal)))
						iResult = oLI0.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal) ? 1 : -1;
					else
						iResult = iUpDownFactor * string.Compare(oLI0.SubItems[SortColumn].Text, oLI1.SubItems[SortColumn].Text, StringComparison.Ordinal);
					break;
			}
			return iResult;
		}
		#endregion //overridden methods
		#region Localizable text

		/// <summary>
		/// The localizable text in the 'name' column header, if this
		/// value is <c>null</c>, a localized <b>windows</b> system
		/// string is used per default
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		[System.ComponentModel.Description("The localizable text in the 'name' column header, if this value is null, a localized windows system string is used per default")]
		[System.ComponentModel.Localizable(true)]
		[System.ComponentModel.DefaultValue(null)]
		public string ColumnNameText
		{
			get { return msColumnNameText; }
			set
			{
				msColumnNameText = value;
				this.InitColumns();
			}
		}

		/// <summary>
		/// The localizable text in the 'size' column header, if this
		/// value is <c>null</c>, a localized <b>windows</b> system
		/// string is used per default
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		[System.ComponentModel.Description("The localizable text in the 'size' column header, if this value is null, a localized windows system string is used per default")]
		[System.ComponentModel.Localizable(true)]
		[System.ComponentModel.DefaultValue(null)]
		public string ColumnSizeText
		{
			get { return msColumnSizeText; }
			set
			{
				msColumnSizeText = value;
				this.InitColumns();
			}
		}

		/// <summary>
		/// The localizable text in the 'free' column header, if
		/// this value is <c>null</c>, a localized <b>windows</b>
		/// system string is used per default
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		[System.ComponentModel.Description("The localizable text in the 'free' column header, if this value is null, a localized windows system string is used per default")]
		[System.ComponentModel.Localizable(true)]
		[System.ComponentModel.DefaultValue(null)]
		public string ColumnFreeText
		{
			get { return msColumnFreeText; }
			set
			{
				msColumnFreeText = value;
				this.InitColumns();
			}
		}

		/// <summary>
		/// The localizable text in the '% free' column header,
		/// if this value is <c>null</c>, a localized <b>windows</b>
		/// system string is used per default
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		[System.ComponentModel.Description("The localizable text in the '% free' column header, if this value is null, a localized windows system string is used per default")]
		[System.ComponentModel.Localizable(true)]
		[System.ComponentModel.DefaultValue(null)]
		public string ColumnFreePercentageText
		{
			get { return msColumnFreePercentText; }
			set
			{
				msColumnFreePercentText = value;
				this.InitColumns();
			}
		}
		#endregion
		#region Colors
		
		/// <summary>
		/// The border color of the percentage bar
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("The border color of the percentage bar")]
		public Color PercentBorderColor
		{
			get { return mForeColor; }
			set { mForeColor = value; }
		}

		/// <summary>
		/// The bar color if the percentage is below warning level.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("The bar color if the percentage is below warning level.")]
		public Color PercentBarWarningColor
		{
			get { return mPercentBarWarnColor ; }
			set { mPercentBarWarnColor = value; }
		}

		/// <summary>
		/// The bar color if the percentage is below error level.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("The bar color if the percentage is below error level.")]
		public Color PercentBarErrorColor
		{
			get { return mPercentBarErrorColor; }
			set { mPercentBarErrorColor = value; }
		}

		/// <summary>
		/// The fill color of the free disk space percentage bar
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("The fill color of the free disk space percentage bar")]
		public Color PercentFillColor
		{
			get { return mPercentFillColor; }
			set { mPercentFillColor = value; }
		}

		/// <summary>
		/// The fill color of the occupied disk space percentage bar
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("The fill color of the occupied disk space percentage bar")]
		public Color PercentBarColor
		{
			get { return mPercentBarColor; }
			set { mPercentBarColor = value; }
		}

		/// <summary>
		/// The text color of the percentage bar
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("The text color of the percentage bar")]
		public Color PercentTextColor
		{
			get { return mPercentTextColor; }
			set { mPercentTextColor = value; }
		}
		#endregion
		#region Event receivers

		internal void HandleShellChange(object sender, ChangeNotificationEventArgs e)
		{
			// Notifications arriving while FullRefresh fills the list are ignored.
			if (this.mbFiringEvents)
				return;
			NotificationEvents eEvent = e.Event;
			switch ((uint)eEvent)
			{
				case (uint) NotificationEvents.MediaInserted:
				case (uint) NotificationEvents.DriveAdded:
				case (uint) NotificationEvents.NetShare:
				case (uint) NotificationEvents.DriveAddedGui:
					this.Add(e.Path1);
					break;
				case (uint) NotificationEvents.MediaRemoved:
				case (uint) NotificationEvents.DriveRemoved:
				case (uint) NotificationEvents.NetUnshare:
					// With CheckIfExists the details of every item are refreshed; without it the
					// item for the removed path is taken out.
					if (this.CheckIfExists)
						this.SmartRefresh();
					else
						this.Remove(e.Path1);
						break;
				case (uint) NotificationEvents.FolderRenamed:
					//Deal with the item rename event so
					//that it goes directly to the listview
					this.ShellChangeNotifier_Renamed(e.Path1, e.Path2);
					break;
				case (uint) NotificationEvents.FreeSpace:
					//Update drive stats
					this.SmartRefresh();
					break;
				default:
					break;
			}
		}

		void ShellChangeNotifier_Renamed(string pOld, string pNew)
		{
			// Nothing is done when both paths name the same location. The watched directory list
			// is updated before the item, and the new path is added only if an item for the old
			// path was removed.
			bool bSamePath = PathCollection.SamePath(pOld, pNew);
			while (!bSamePath)
			{
				int iPos = this.ShellChangeNotifier.Directories.IndexOf(pOld);
				if (iPos >= 0)
					this.ShellChangeNotifier.Directories.PathWasRenamed(pOld, pNew);
				if (this.Remove(pOld) != null)
					this.Add(pNew);
				break;
			}
		}
		#endregion
		#region Grabbed inheritance from ListView -- we better suppress listview's own handling of these
		/// <summary>
		/// Fires the <c>DoubleClick</c> event.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			// With exactly one item selected, the drive's default shell command runs and the
			// DoubleClick event is not raised. With any other selection the base handler raises
			// it.
			if (this.SelectedItems.Count == 1)
			{
				DriveListItem oLI = this.SelectedItems[0];
				if (oLI != null && !ItemIdList.IsNullOrInvalid(oLI.AbsoluteItemIdList))
				{
					//Send double-click to drive
					using (ShellBrowser oSB = new ShellBrowser(oLI.AbsoluteItemIdList))
					{
						oSB.InvokeContextMenuCommand(ShellCommand.Default);
					}
				}
			}
			else
				base.OnDoubleClick(e);
		}

		/// <summary>
		/// Fires the <c>SelectedIndexChanged</c> event.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			// Without a connector no path is passed on, and only a single selection is reported to
			// it.
			if (this.ShellControlConnector == null)
				return;
			if (this.SelectedItems.Count == 1)
			{
				DriveListItem oLI = this.SelectedItems[0];
				if (oLI == null)
					return;
				this.ShellControlConnector.PathChanged(this,oLI.AbsoluteItemIdList);
			}
		}

		/// <summary>
		/// Inheriting class must implement this to deal with listview's own
		/// item graphics
		/// </summary>
		/// <param name="e"><c>DrawListViewItemEventArgs</c></param>
		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			// Item drawing is left to OnDrawSubItem, which paints every column.
			e.DrawDefault = false;
			base.OnDrawItem(e);
		}

		/// <summary>
		/// Inheriting class must implement this to deal with listview's own
		/// subitem graphics
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			// Every column except the percent column is drawn by the list view.
			if (e.ColumnIndex != 3)
			{
				e.DrawDefault = true;
				base.OnDrawSubItem(e);
				return;
			}
			//4th column - to be drawn as percentage bar
			e.DrawDefault = false;
			base.OnDrawSubItem(e);
			DriveListItem oLI = e.Item as DriveListItem;
			if (oLI == null)
				return;
			//Calculate available space bar
			ListViewItem.ListViewSubItem oH = oLI.SubItems[3];
			Graphics oGfx = e.Graphics;
			Rectangle oR = oH.Bounds;
			// Insets the bar 1 pixel left and right and 2 pixels top and bottom, e.g. a 200 x 20
			// cell gives a 198 x 16 frame.
			oR = new Rectangle(oR.Left + 1, oR.Top + 2, oR.Width - 2, oR.Height - 4);
			using (Pen oP = new Pen(PercentBorderColor))
				oGfx.DrawRectangle(oP, oR);
			// Width of the coloured part, truncated. For example, 198 pixels at 25 % gives 49.5,
			// drawn as 49.
			int iAvail = (int)(oR.Width * (oLI.AvailablePercent / 100.0));
			Color oC = this.PercentBarColor;
			// The error level is tested first, so it wins when a value is below both limits. Both
			// tests are strictly less-than: with the defaults, exactly 2 % is drawn in the warning
			// colour and exactly 8 % in the normal colour.
			if (oLI.AvailablePercent < this.ErrorLevelPercent)
				oC = this.PercentBarErrorColor;
			else if (oLI.AvailablePercent < this.WarnLevelPercent)
				oC = this.PercentBarWarningColor;
			// Starts 1 pixel inside the frame so the border line stays visible.
			Rectangle oR2 = new Rectangle(
				oR.Left + 1, 
				oR.Top + 1, 
				iAvail,
				oR.Height - 1
				);
			using (Brush oB = new SolidBrush(oC))
			{
				oGfx.FillRectangle(oB, oR2);
				// Fills the rest of the frame after the coloured part, e.g. 198 - 1 - 49 = 148
				// pixels starting 50 pixels in.
				oR2 = new Rectangle(
					oR.Left + 1 + iAvail, 
					oR.Top + 1, 
					oR.Width - 1 - iAvail,
					oR.Height - 1
					);
				using (Brush oB2 = new SolidBrush(PercentFillColor))
					oGfx.FillRectangle(oB2, oR2);
				using (Brush oBT = new SolidBrush(PercentTextColor))
				{
					SizeF oS = oGfx.MeasureString(oH.Text, this.Font);
					// Centres the text in the frame by halving the spare width and height with a
					// shift, and moves it down 1 pixel.
					oGfx.DrawString(oH.Text, this.Font, oBT, 
						new Point(
						oR.Left + ((oR.Width - (int)oS.Width) >> 1),
						1 + oR.Top + ((oR.Height - (int)oS.Height) >> 1)));
				}
			}
		}
		#endregion
	} //class DriveList
}
