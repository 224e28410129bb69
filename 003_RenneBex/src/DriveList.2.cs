/*
 * A details-only list control that shows the drives found under the My Computer shell folder, with
 * name, capacity, free-space and percentage columns, and paints the fourth column as a bar.
 * FullRefresh builds the columns once and enumerates drives through a temporary ShellBrowser. Once
 * items exist, it hands off to SmartRefresh, which asks each item to update itself. Shell change
 * notifications add, remove or rename items or trigger SmartRefresh, but they are ignored while
 * m_bIsListRefreshing is set during a rebuild. Compare sorts columns 1 to 3 by the items' numeric
 * values and any other column by text.
 */
namespace RenneBex
{	/// <summary>
	/// Summary description for DriveList.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(DriveList), "RenneBex.Resources.DriveList.png")]
	[System.ComponentModel.ToolboxItem(true),System.ComponentModel.Description("Use the DriveList to display available drives in the host")]	
	public class DriveList : CustomFileList<DriveListItem>
	{
		/// <summary>
		/// Thresholds are compared with DriveListItem.AvailablePercent in OnDrawSubItem, and the
		/// error level is tested first. With the defaults of 2 and 8, a value of 5 gets the warning
		/// color and a value of 1 gets the error color.
		/// </summary>
		private int m_nErrorPercentErrorLevel;
		private int m_nErrorPercentWarningLevel;
		/// <summary>
		/// True only inside FullRefresh's try block, so OnShellChangeNotification ignores events
		/// raised while the list is being rebuilt.
		/// </summary>
		private bool m_bIsListRefreshing;
		private string m_strNameColumnText;
		private string m_strSizeColumnText;
		private string m_strFreeColumnText;
		private string m_strFreePercentColumnText;
		private System.Drawing.Color m_colPercentBorderColor;
		private System.Drawing.Color m_colPercentFillColor;
		private System.Drawing.Color m_colPercentBarColor;
		private System.Drawing.Color m_colPercentTextColor;
		private System.Drawing.Color m_colPercentLevelWarningColor;
		private System.Drawing.Color m_colPercentLevelErrorColor;

		// Constructor Method
		public DriveList()			
		{		
			// These defaults match the DefaultValue attributes on WarnLevelPercent and
			// ErrorLevelPercent.
			m_nErrorPercentWarningLevel = 8;			
			m_nErrorPercentErrorLevel = 2;
			m_colPercentBorderColor = System.Drawing.Color.DarkGray;
			m_colPercentFillColor = System.Drawing.Color.WhiteSmoke;
			m_colPercentBarColor = System.Drawing.Color.FromArgb(255,0,240,0);
			m_colPercentTextColor = System.Drawing.Color.Black;
			m_colPercentLevelWarningColor = System.Drawing.Color.Yellow;
			m_colPercentLevelErrorColor = System.Drawing.Color.Red;
			
			// Set Treeview load value
			this.ShellBrowser.SpecialFolder = ShellFolder.MyComputerFolder;

			// The handler is attached before automatic refresh and initialization are switched on,
			// so no notification can arrive before the handler exists.
			this.ShellChangeNotifier.Change += new System.EventHandler<ChangeNotificationEventArgs>(OnShellChangeNotification);			
			AutomaticRefresh_Internal = true;

			// Set listview type
			base.View = System.Windows.Forms.View.Details;
												
			Initialized_Internal = true;		
		}

		/// <summary>
		/// Both members hide the base ones and always report Details, matching the view forced in
		/// the constructor.
		/// </summary>
		protected ViewState ViewState { get { return ViewState.Details; } }		
		protected new System.Windows.Forms.View View 
		{ 
			get { return System.Windows.Forms.View.Details; } 
		}
		
		#region Properties
		/// <summary>
		/// With this property you can set, when the (free space on the drive &lt; warningcolor) the bar is yellow painted
		/// </summary>
        [System.ComponentModel.DefaultValue(8)]
        [System.ComponentModel.Description("If the free space on the drive is below this value, the bar will be drawn in yellow.")]
        [System.ComponentModel.Category("ShellBrowser")]
		public int WarnLevelPercent
		{
			get { return this.m_nErrorPercentWarningLevel; }
			set { this.m_nErrorPercentWarningLevel = value; }
		}

		/// <summary>
		/// With this property you can set, when the (free space on the drive &lt; errorcolor) the bar is red painted
		/// </summary>
        [System.ComponentModel.DefaultValue(2)]
        [System.ComponentModel.Description("If the free space on the drive is below this value, the bar will be drawn in red.")]
		[System.ComponentModel.Category("ShellBrowser")]
		public int ErrorLevelPercent
		{
			get	{ return this.m_nErrorPercentErrorLevel; }
			set	{this.m_nErrorPercentErrorLevel = value;}
		}

        [System.ComponentModel.Browsable(false)]
        public override bool AllowDrag
        {
            get { return false; }
        }

        [System.ComponentModel.Browsable(false)]
        public override bool AllowDrop
        {
            get { return false; }
        }

		#endregion // Properties

		#region Refresh Methods

		/// <summary>
		/// Totally reinitialize the list
		/// </summary>
		public override void FullRefresh()
		{
			// Nothing is built while the control is still initializing.
			if (IsInitializing)
				return;

			//The listview gets initialized with columns, if it isn't already initilized
			if (Items.Count <= 0)
				InitColumns();
			else
			{
				// A list that already has items is never cleared here; only the free-space values
				// are refreshed.
				SmartRefresh();
				return;
			}

			m_bIsListRefreshing = true;

			try
			{
				// BeginUpdate is paired with EndUpdate in the finally block, so drawing resumes
				// even if enumeration throws.
				this.BeginUpdate();

				// Clear Items
				this.Items.Clear();


				// This DriveList can list all drives
				using(ShellBrowser sb = new ShellBrowser())
				{
					sb.SpecialFolder = ShellFolder.MyComputerFolder;
				
					// Add drives
					try
					{
						// Only children of My Computer whose path PathCollection.IsDrive accepts
						// are added. The catch sits outside the loop, so an
						// UnauthorizedAccessException ends the pass and entries after the failing
						// one are not added.
						while(sb.Next())
						{						
							if(PathCollection.IsDrive(sb.AbsoluteItemIdList.Path))
								this.Add(sb.AbsoluteItemIdList.Path);
						}
					}
					catch(System.UnauthorizedAccessException)
					{
						//happen if not a valid drive e.g. 3.5' floppy diskdrive without a disk. 
					}
				}
				
			}
			finally
			{
				// Clearing the flag in finally lets notifications through again even after a
				// failure.
				this.EndUpdate();
				m_bIsListRefreshing = false;
			}
		}

		/// <summary>
		/// Refresh the free space on the drive.
		/// </summary>
		public override void SmartRefresh()
		{
			// Updates items in place; drives are neither added nor removed by this pass.
			foreach (DriveListItem driveItem in this.Items)
				driveItem.Update();
			
		}

		#endregion // Refresh Methods

		#region Overriden methods
		protected override void CompleteDetails(DriveListItem pItem)
		{
			if (pItem == null)
                throw new System.ArgumentNullException("pItem");

			// The item fills in its own details with this list as context.
			pItem.CompleteDetails(this);
		}

		/// <summary>
		/// Initialize the columns.
		/// </summary>
		protected override void InitColumns()
		{
			if (IsInitializing)
				return;

			// Columns are built once. Header text set later through the Column…Text properties
			// does not change headers that already exist.
			if (Columns.Count > 0)
				return;
			this.BeginUpdate();
			try
			{
				RenneBexColumnHeader column;
				// The four headers are added in a fixed order: 0 name, 1 capacity, 2 free, 3
				// percentage. Compare and OnDrawSubItem depend on these indexes.
				column = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnName);
				if (!string.IsNullOrEmpty(ColumnNameText))
					column.Text = ColumnNameText;
				// A narrower name column is used when checkboxes are shown.
				if(CheckBoxes)
					column.Width = 70;

				column = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFullCapacity);
				if (!string.IsNullOrEmpty(ColumnSizeText))
					column.Text = ColumnSizeText;
				column = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFreeSize);
				if (!string.IsNullOrEmpty(ColumnFreeText))
					column.Text = ColumnFreeText;
				// With no custom text, this header takes the free column's text with a "% "
				// prefix. For example, a free header of "Free Space" gives "% Free Space".
				column = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumePercentageOccupied);
				if (!string.IsNullOrEmpty(ColumnFreePercentageText))
					column.Text = ColumnFreePercentageText;
				else
					column.Text = "% " + Columns[2].Text;
				column.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
				// The wide percentage column holds the bar drawn in OnDrawSubItem.
				column.Width = 200;
			}
			finally
			{
				// Without checkboxes, every column is resized to fit its header text.
				if(!CheckBoxes)
					this.AutoResizeColumns(System.Windows.Forms.ColumnHeaderAutoResizeStyle.HeaderSize);
				this.DoAutoSizeColumn();
				this.EndUpdate();
			}

			// Runs after EndUpdate, once all four headers exist.
			this.OnCreateColumns();
			this.UpdateColumnBitmaps();

		}

		public override DriveListItem Add(string pPath)
		{
			return this.Add(pPath, false, true);
		}

		/// <summary>
		/// Left empty so that no header context menu appears.
		/// </summary>
		protected override void DisplayHeaderContextMenu(object sender, System.EventArgs e)
		{
			// no context menu displayed
		}

		/// <summary>
		/// If the sort order is None, or either argument is not a DriveListItem, the method returns
		/// 0 and the order is left as it is.
		/// </summary>
		public override int Compare(object x, object y)
		{
			DriveListItem dliItemX = x as DriveListItem;
			DriveListItem dliItemY = y as DriveListItem;
			if(this.SortColumn >= 0)
			{
				int nSortOrder;
				int nRes = 0;
				if( this.Sorting==System.Windows.Forms.SortOrder.Ascending ||
					this.Sorting==System.Windows.Forms.SortOrder.Descending )
				{
					nSortOrder = 1;
					if(this.Sorting==System.Windows.Forms.SortOrder.Descending)
						nSortOrder = -1;
				}
				else
				{
					return nRes;
				}

				if(dliItemX==null || dliItemY==null)
					return nRes;

				switch(this.SortColumn)
				{
				// Text columns follow these rules. A missing or empty text on x gives -1 and one
				// on y gives 1, whatever the direction. A text starting with "\" sorts after other
				// texts in both directions; "\\srv" against "C:" gives 1. Other texts are compared
				// ordinally and multiplied by the direction.
				default:
					if( this.SortColumn >= dliItemX.SubItems.Count ||
						string.IsNullOrEmpty(dliItemX.SubItems[this.SortColumn].Text) )
						nRes = -1;
					else if( this.SortColumn >= dliItemY.SubItems.Count ||
								string.IsNullOrEmpty(dliItemY.SubItems[this.SortColumn].Text) )
							 nRes = 1;
					else if(	dliItemX.SubItems[this.SortColumn].Text.StartsWith(@"\", System.StringComparison.Ordinal) ^ 
								dliItemY.SubItems[this.SortColumn].Text.StartsWith(@"\", System.StringComparison.Ordinal) )
						nRes = dliItemX.SubItems[this.SortColumn].Text.StartsWith(@"\", System.StringComparison.Ordinal) ? 1 : -1 ;
					else
						nRes = nSortOrder * string.Compare(dliItemX.SubItems[this.SortColumn].Text, dliItemY.SubItems[this.SortColumn].Text, System.StringComparison.Ordinal);
					break;
				case 1: // Total Capacity
					// Values are compared instead of subtracted, so large byte counts cannot
					// overflow an int. In descending order, with x at 500 GB and y at 1 TB, the
					// result is -1 × -1 = 1, so x comes after y.
					nRes = nSortOrder * (dliItemX.TotalBytes > dliItemY.TotalBytes ? 1 : (dliItemX.TotalBytes < dliItemY.TotalBytes ? -1 : 0));
					break;
				case 2: // Free disk space
					nRes = nSortOrder * (dliItemX.AvailableBytes > dliItemY.AvailableBytes ? 1 : (dliItemX.AvailableBytes < dliItemY.AvailableBytes ? -1 : 0));
					break;
				case 3: // Percent free disk space
					nRes = nSortOrder * (dliItemX.AvailablePercent > dliItemY.AvailablePercent ? 1 : (dliItemX.AvailablePercent < dliItemY.AvailablePercent ? -1 : 0));
					break;
				}
				return nRes;
			}
			return 0;
		}
		#endregion

		#region Title/Header Properties
		
		/// <summary>
		/// Specifies the localizable text in the 'name' column header
		/// If this value is null, a localized windows system string is used per default
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.Localizable(true)]
        [System.ComponentModel.Description("The localizable text in the 'name' column header, if this value is null, a localized windows system string is used per default")]
        [System.ComponentModel.Category("ShellBrowser")]
		public string ColumnNameText
		{
			get { return this.m_strNameColumnText; }
			set 
			{
				// Each header setter calls InitColumns, which only has an effect while no columns
				// exist yet.
				this.m_strNameColumnText = value;
				this.InitColumns();
			}
		}
		
		/// <summary>
		/// Specifies the localizable text in the 'size' column header
		/// If this value is null, a localized windows system string is used per default
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.Localizable(true)]
        [System.ComponentModel.Description("The localizable text in the 'size' column header, if this value is null, a localized windows system string is used per default")]
        [System.ComponentModel.Category("ShellBrowser")]
		public string ColumnSizeText
		{
			get { return this.m_strSizeColumnText; }
			set 
			{
				this.m_strSizeColumnText = value;
				this.InitColumns();
			}
		}
		
		/// <summary>
		/// Specifies the localizable text in the 'free' column header
		/// If this value is null, a localized windows system string is used per default
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.Localizable(true)]
        [System.ComponentModel.Description("The localizable text in the 'free' column header, if this value is null, a localized windows system string is used per default")]
        [System.ComponentModel.Category("ShellBrowser")]
		public string ColumnFreeText
		{
			get { return this.m_strFreeColumnText; }
			set 
			{
				this.m_strFreeColumnText = value;
				this.InitColumns();
			}
		}
		
		/// <summary>
		/// Specifies the localizable text in the '% free' column header
		/// If this value is null, a localized windows system string is used per default
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.Localizable(true)]
        [System.ComponentModel.Description("The localizable text in the '% free' column header, if this value is null, a localized windows system string is used per default")]
        [System.ComponentModel.Category("ShellBrowser")]
		public string ColumnFreePercentageText
		{
			get { return this.m_strFreePercentColumnText; }
			set 
			{
				this.m_strFreePercentColumnText = value;
				this.InitColumns();
			}
		}
		#endregion //Title/Header properties

		#region Style Properties

		/// <summary>
		/// Specifies the border color of the percentage bar
		/// </summary>
		[System.ComponentModel.Description("The border color of the percentage bar")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color PercentBorderColor
		{
			get { return this.m_colPercentBorderColor; }
			set { this.m_colPercentBorderColor = value; }
		}

		/// <summary>
		/// Specifies the color of the percentage bar when free space is below the warninglevel
		/// </summary>
		[System.ComponentModel.Description("The bar color if the percentage is below warning level.")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color PercentBarWarningColor
		{
			get { return this.m_colPercentLevelWarningColor; }
			set { this.m_colPercentLevelWarningColor = value; }
		}

		/// <summary>
		/// Specifies the color of the percentage bar when free space is below the errorlevel
		/// </summary>
		[System.ComponentModel.Description("The bar color if the percentage is below error level.")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color PercentBarErrorColor
		{
			get { return this.m_colPercentLevelErrorColor; }
			set { this.m_colPercentLevelErrorColor = value; }
		}

		/// <summary>
		/// Specifies the fill color of the percentage free disk space bar
		/// </summary>
		[System.ComponentModel.Description("The fill color of the free disk space percentage bar")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color PercentFillColor
		{
			// In OnDrawSubItem this color fills the part of the bar to the right of the
			// available-space part.
			get { return this.m_colPercentFillColor; }
			set { this.m_colPercentFillColor = value; }
		}

		/// <summary>
		/// Specifies the fill color of the percentage bar
		/// </summary>
		[System.ComponentModel.Description("The fill color of the occupied disk space percentage bar")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color PercentBarColor
		{
			// In OnDrawSubItem this color fills the left part of the bar, whose width is
			// proportional to AvailablePercent, when that value is at or above WarnLevelPercent.
			get { return this.m_colPercentBarColor; }
			set { this.m_colPercentBarColor = value; }
		}

		/// <summary>
		/// Specifies the color of the percentage bar text
		/// </summary>
		[System.ComponentModel.Description("The text color of the percentage bar")]
		[System.ComponentModel.Category("Appearance")]
		public System.Drawing.Color PercentTextColor
		{
			get { return this.m_colPercentTextColor; }
			set { this.m_colPercentTextColor = value; }
		}
		#endregion // Style

		#region ShellNotification

		private void ShellCN_RenameOccured(string sOld, string sNew)
		{
			// A move that keeps the same path changes nothing.
			bool isPath = PathCollection.SamePath(sOld, sNew);

			if (isPath)
				return;

			// A watched directory is renamed in the notifier's watch list so notifications keep
			// matching it.
			int index = this.ShellChangeNotifier.Directories.IndexOf(sOld);       

			if (index >= 0) 
			{
				this.ShellChangeNotifier.Directories.PathWasRenamed(sOld, sNew);
			}


			// The new path is added only if an item was actually removed for the old one.
			if (Remove(sOld) != null)
				Add(sNew);
		}

		internal void OnShellChangeNotification(object sender, ChangeNotificationEventArgs e)
		{
			// During FullRefresh the list is being rebuilt anyway, so events are dropped.
			if (m_bIsListRefreshing)
				return;

			switch (e.Event)
			{
				case NotificationEvents.MediaInserted:
				case NotificationEvents.DriveAdded:
				case NotificationEvents.NetShare:
				case NotificationEvents.DriveAddedGui:
					this.Add(e.Path1);
					break;
				case NotificationEvents.ItemMoved:
					this.ShellCN_RenameOccured(e.Path1, e.Path2);
					break;
				case NotificationEvents.MediaRemoved:
				case NotificationEvents.DriveRemoved:
				case NotificationEvents.NetUnshare:
					// When CheckIfExists is set, a removal event only refreshes the values and the
					// item is left in place.
					if( this.CheckIfExists )
						this.SmartRefresh();
					else
						this.Remove(e.Path1);
					break;
				case NotificationEvents.FreeSpace:
					this.SmartRefresh();
					break;
			}
		}

		#endregion // ShellNotification

		#region Shell events

		protected override void OnDoubleClick(System.EventArgs e)
		{
			// With exactly one drive selected, the shell's default command runs on it through a
			// temporary ShellBrowser. The base handler is skipped even when the drive's item id
			// list is invalid.
			if(this.SelectedItems.Count == 1)
			{
				DriveListItem drive = this.SelectedItems[0];
				if(drive != null && !ItemIdList.IsNullOrInvalid(drive.AbsoluteItemIdList))
				{
					using(ShellBrowser sb = new ShellBrowser(drive.AbsoluteItemIdList))
					{
						sb.InvokeContextMenuCommand(ShellCommand.Default);
					}
				}
				return;
			}
				
			base.OnDoubleClick(e);
		}

		protected override void OnSelectedIndexChanged(System.EventArgs e)
		{
            base.OnSelectedIndexChanged(e);
			ShellControlConnector sc = this.ShellControlConnector;
			if (sc == null)
				return;

			// The connector is told about a path only when exactly one drive is selected.
			if (this.SelectedItems.Count != 1)
				return;

			DriveListItem drive = this.SelectedItems[0];
			if (drive == null)
				return;						            

            this.ShellControlConnector.PathChanged(this, drive.AbsoluteItemIdList);            
		}

		#endregion // Shell Events

		#region Private methods

        protected override void OnDrawItem(System.Windows.Forms.DrawListViewItemEventArgs e)
        {
            // Turning off default item drawing routes the painting through OnDrawSubItem for each
            // column.
            e.DrawDefault = false;
            base.OnDrawItem(e);
        }

		protected override void OnDrawSubItem(System.Windows.Forms.DrawListViewSubItemEventArgs e)
		{
			// Only column 3, the percentage column, is painted by hand; the others use default
			// drawing.
			if(e.ColumnIndex != 3)
			{
				e.DrawDefault = true;
				base.OnDrawSubItem(e);
				return;
			}
			e.DrawDefault = false;
			base.OnDrawSubItem(e);

			DriveListItem item = e.Item as DriveListItem;
			if(item == null)
				return;

            System.Windows.Forms.ListViewItem.ListViewSubItem subItem = item.SubItems[3];
			System.Drawing.Rectangle rect = subItem.Bounds;
			System.Drawing.Graphics grfx = e.Graphics;
			// The bar is inset by 1 pixel on each side and 2 pixels at the top and bottom, inside
			// the cell bounds.
			rect = new System.Drawing.Rectangle(rect.Left+1,rect.Top+2,rect.Width-2,rect.Height-4);
			using (System.Drawing.Pen pen = new System.Drawing.Pen(PercentBorderColor))
			{
                grfx.DrawRectangle(pen, rect);
			}

			//draw the % of free megabytes			
			int nWidth = (int)((rect.Width) * (item.AvailablePercent/100.0) );

			System.Drawing.Color col;
			System.Drawing.Rectangle fillRect; 
			// Error is tested before warning, so a value below both levels gets the error color.
			if( item.AvailablePercent < ErrorLevelPercent)
				col = this.PercentBarErrorColor;
			else if(item.AvailablePercent < WarnLevelPercent)
				col = this.PercentBarWarningColor;
			else
				col = this.PercentBarColor;
			// The colored part starts 1 pixel inside the border.
			fillRect = new System.Drawing.Rectangle(rect.Left+1, rect.Top+1, nWidth, rect.Height-1);
			using(System.Drawing.Brush brush = new System.Drawing.SolidBrush(col))
			{
                grfx.FillRectangle(brush, fillRect);
			}

			//draw the % of occupied megabytes
            fillRect = new System.Drawing.Rectangle(rect.Left + 1 + nWidth, rect.Top + 1, rect.Width - 1 - nWidth, rect.Height - 1);
			using(System.Drawing.Brush brush = new System.Drawing.SolidBrush(PercentFillColor))
			{
                grfx.FillRectangle(brush, fillRect);
			}

			//draw the percent values
			using( System.Drawing.Brush brush = new System.Drawing.SolidBrush(this.PercentTextColor))
			{
				// The subitem's text is measured so it can be centered horizontally and vertically
				// over the bar.
				System.Drawing.SizeF size = grfx.MeasureString( subItem.Text, this.Font );
                grfx.DrawString(subItem.Text, this.Font, brush, new System.Drawing.Point(rect.Left + (rect.Width - (int)size.Width) / 2, 1 + rect.Top + (rect.Height - (int)size.Height) / 2));
			}
		}

		#endregion // Private methods

	}
}
