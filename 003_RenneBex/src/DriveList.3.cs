using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;


namespace RenneBex
{
	/// <summary>
	/// A control that displays system drives.
	/// </summary>
	[ToolboxBitmap(typeof(ResourceAssemblyMarker), "RenneBex.Resources.DriveList.png"), ToolboxItem(true), Description("Use the DriveList to display available drives in the host")]
	public class DriveList : CustomFileList<DriveListItem>
	{
#region Fields

		/// <summary>
		/// These defaults must stay equal to the DefaultValue attributes on ErrorLevelPercent and
		/// WarnLevelPercent. Otherwise the designer serializes or resets them wrongly.
		/// </summary>
		private int m_ErrorLevelPercent = 2;
		private int m_WarnLevelPercent = 8;
		private bool m_IsRefreshing;
		private string m_ColumnNameText;
		private string m_ColumnSizeText;
		private string m_ColumnFreeText;
		private string m_ColumnFreePercentageText;
		private Color m_PercentBorderColor = Color.DarkGray;
		private Color m_PercentFillColor = Color.WhiteSmoke;
		private Color m_PercentBarColor = Color.FromArgb(255, 0, 240, 0);
		private Color m_PercentTextColor = Color.Black;
		private Color m_PercentBarWarningColor = Color.Yellow;
		private Color m_PercentBarErrorColor = Color.Red;

#endregion

		public DriveList()
		{
			// establish the path to be browsed
			ShellBrowser.SpecialFolder = ShellFolder.Drives;

			// set the control properties for this class
			// expose properties from the base class, enable user configuration
			ShellChangeNotifier.Change += OnShellChangeNotified;
			m_AutomaticRefresh = true;
			// The percentage bar column is visible only in details view. The View and ViewState
			// members below always report Details.
			base.View = System.Windows.Forms.View.Details;
			// This is set last, after the notification handler and view are in place.
			m_Initialized = true;
		}

#region Properties

		/// <summary>
		/// Gets the current view mode.
		/// </summary>
		protected ViewState ViewState
		{
			get
			{
				return ViewState.Details;
			}
		}

		/// <summary>
		/// Gets the current view mode.
		/// </summary>
		protected View View
		{
			get
			{
				return System.Windows.Forms.View.Details;
			}
		}

		/// <summary>
		/// Gets or sets the threshold on the free disk space percent that below which each will be drawn using the warning color instead of fill color.
		/// </summary>
		[DefaultValue(8), Category("ShellBrowser"), Description("If the free space on the drive is below this value, the bar will be drawn in yellow.")]
		public int WarnLevelPercent
		{
			get
			{
				return m_WarnLevelPercent;
			}
			set
			{
				m_WarnLevelPercent = value;
			}
		}

		/// <summary>
		/// Gets or sets the threshold on the free disk space percent that below which each will be drawn using the error color instead of the fill color.
		/// </summary>
		[DefaultValue(2), Category("ShellBrowser"), Description("If the free space on the drive is below this value, the bar will be drawn in red.")]
		public int ErrorLevelPercent
		{
			get
			{
				return m_ErrorLevelPercent;
			}
			set
			{
				m_ErrorLevelPercent = value;
			}
		}

		/// <summary>
		/// Gets a value indicating if drag and drop is allowed.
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
		/// Gets a value indicating if drag and drop is allowed.
		/// </summary>
		[Browsable(false)]
		public override bool AllowDrop
		{
			get
			{
				return false;
			}
		}
#endregion

#region Methods
	public override void FullRefresh()
	{
		if (IsInitializing)
			return;

		// The item list is built only while it is empty. After that, a full refresh only updates
		// the values of the drives already listed.
		if (Items.Count > 0)
		{
			SmartRefresh();
			return;
		}

		InitColumns();

		// While this flag is set, OnShellChangeNotified ignores every notification, so drive
		// events cannot add or remove items during the rebuild. The finally block always clears
		// it, including on the early return below.
		m_IsRefreshing = true;
		try
		{
			BeginUpdate();

			// clear cache and listitems
			Items.Clear();

			using (ShellBrowser browser = new ShellBrowser())
			{
				browser.SpecialFolder = ShellFolder.Drives;
				try
				{
					while (browser.Next())
					{
						// Entries under the drives folder whose path is not a drive are skipped.
						if (PathCollection.IsDrive(browser.AbsoluteItemIdList.Path))
							Add(browser.AbsoluteItemIdList.Path);
					}
				}
				catch (SystemException)
				{
					// Enumeration stops on the first system error. Drives added so far stay in the
					// list, and the finally block still ends the update.
					return;
				}
			}
		}
		finally
		{
			EndUpdate();
			m_IsRefreshing = false;
		}
	}

	public override void SmartRefresh()
	{
		// refresh existing elements
		foreach (DriveListItem item in Items)
			item.Refresh();
	}

#region CompleteDetails

	/// <summary>
	/// Completes the details of a specified item. The item can contain details that were not already filled in.
	/// </summary>
	/// <param name="pItem">The item to complete the details of.</param>
	/// <exception cref="System.ArgumentNullException">
	///		The item is null.
	/// </exception>
	protected override void CompleteDetails(DriveListItem pItem)
	{
		// validate arguments
		if (pItem == null) throw new ArgumentNullException("pItem");

		pItem.CompleteDetails(this);
	}
#endregion
#endregion

#region InternalFileList Implementation

	/// <summary>
	/// Initializes the columns of the shell list.
	/// </summary>
	protected override void InitColumns()
	{
		// only do this once, it's a one time initialization.
		if (IsInitializing || Columns.Count > 0)
		{
			return;
		}

		// avoid refresh, start editing the view.
		BeginUpdate();

		try
		{
			// create and initialize all the shells columns in specific order, add as we go!
			RenneBexColumnHeader header;

			// add the name column (can be configured with ColumnNameText property)
			header = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnName);
			if (!String.IsNullOrEmpty(ColumnNameText))
				header.Text = ColumnNameText;

			// for some reason the name column is automatically set to autosize, (this is a problem when the checkboxes is checked)
			if (CheckBoxes)
				header.Width = 70;

			// add the size column (can be configured with ColumnSizeText property)
			header = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFullCapacity);
			if (!String.IsNullOrEmpty(ColumnSizeText))
				header.Text = ColumnSizeText;

			// add the free column (can be configured with ColumnFreeText property)
			header = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFreeSize);
			if (!String.IsNullOrEmpty(ColumnFreeText))
				header.Text = ColumnFreeText;

			// add the percentage column (can be configured with ColumnFreePercentageText property)
			header = InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumePercentageOccupied);
			// Without a custom text, the header is built from the header of column 2, the free
			// column, e.g. "Free Space" becomes "% Free Space". This depends on the free column
			// being added just before this one.
			if (!String.IsNullOrEmpty(ColumnFreePercentageText))
				header.Text = ColumnFreePercentageText;
			else
				// put an % in front of the basic text
				header.Text = "% " + Columns[2].Text;

			// align the column
			header.TextAlign = HorizontalAlignment.Center;

			// set default size, the third is reserved for a percentage graph.
			header.Width = 200;
		}
		finally
		{
			// put back how it was
			if (!CheckBoxes)
				AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

			DoAutoSizeColumn();

			// start handling user interface refreshes again
			EndUpdate();
		}

		// notifiy user
		OnCreateColumns();

		// set the desired images
		UpdateColumnBitmaps();
	}

	/// <summary>
	/// Adds a new path to the Items collection of the shell list.
	/// </summary>
	/// <param name="pPath"> The path to add to the shell list. </param>
	/// <exception cref="System.ArgumentException">
	///		The path is null or empty.
	///		-or-
	///		The path has a unknown location.
	/// </exception>
	/// <exception cref="System.IO.DirectoryNotFoundException">
	///		The path is not found.
	/// </exception>
	/// <exception cref="System.InvalidOperationException">
	///		The shell list do not contain an Items collection.
	///		-or-
	///		Error adding the item.
	///		-or-
	///		The shell list do not support adding unlisted items.
	///		-or-
	///		The item may not be listed.
	/// </exception>
	public override DriveListItem Add(string pPath)
	{
		// simple parameters, we add a new directory.
		return Add(pPath, false, true);
	}
	#region HeaderContextMenu

	/// <summary>
	/// Displays a header context menu for the columns.
	/// </summary>
	/// <param name="sender">The shell list view column header, owner of the menu.</param>
	protected override void DisplayHeaderContextMenu(object sender)
	{
	}
	#endregion
	#region Internal Data Access

	/// <summary>
	/// Compares two list items.
	/// </summary>
	/// <param name="x">The first item to be compared.</param>
	/// <param name="y">The second item to be compared.</param>
	/// <remarks>
	///    <style type='text/css'>ol {color: inherit;margin: 0px;padding: 0.5em;}</style>
	///    This method is use by sorting operations.
	///    <br/><br/>Expected return values:
	///    <br/><br/>-1 if the first item is less than the second item.
	///    <br/>1 if the first item is greater than the second item.
	///    <br/>0 if the first item is equal the second item.
	/// </remarks>
	public override int Compare(object x, object y)
	{
		int result = 0;

		// make sure the arguments does represent the correct type
		DriveListItem item1 = x as DriveListItem;
		DriveListItem item2 = y as DriveListItem;

		int koeff;

		// The result is 0 when no column is sorted, sorting is off, or either argument is not a
		// DriveListItem.
		if (SortColumn >= 0 && Sorting != SortOrder.None && item1 != null && item2 != null)
		{
			// ascending or decending order is up to the user!
			// ok, let's make the compare
			// NOTE: if it was a value based list we could just return value2 - value1!

			koeff = (Sorting == SortOrder.Ascending) ? 1 : -1;
			// The case labels follow the column order created in InitColumns.
			switch (SortColumn)
			{
			// item name
			default:
				// NOTE: make sure the subitems match the order of the columns!
				if (SortColumn >= item1.SubItems.Count || String.IsNullOrEmpty(item1.SubItems[SortColumn].Text))
				{
					// Missing or empty text sorts first, and a leading backslash sorts last.
					// Neither rule is flipped by the sort direction, since koeff is not applied.
					result = -1;
				}
				else if (SortColumn >= item2.SubItems.Count || String.IsNullOrEmpty(item2.SubItems[SortColumn].Text))
				{
					result = 1;
				}
				else
				{
					// compare items
					if (item1.SubItems[SortColumn].Text.StartsWith(@"\", StringComparison.Ordinal) != item2.SubItems[SortColumn].Text.StartsWith(@"\", StringComparison.Ordinal))
					{
						result = (item1.SubItems[SortColumn].Text.StartsWith(@"\", StringComparison.Ordinal)) ? 1 : -1;
					}
					else
					{
						result = koeff * String.Compare(item1.SubItems[SortColumn].Text, item2.SubItems[SortColumn].Text, StringComparison.CurrentCulture);
					}
				}
				break;

			// size column
			case 1:
				result = koeff * (item1.TotalBytes > item2.TotalBytes ? 1 : (item1.TotalBytes < item2.TotalBytes ? -1 : 0));
				break;

			// free column
			case 2:
				result = koeff * (item1.AvailableBytes > item2.AvailableBytes ? 1 : (item1.AvailableBytes < item2.AvailableBytes ? -1 : 0));
				break;

			// percentage column
			case 3:
				result = koeff * (item1.AvailablePercent > item2.AvailablePercent ? 1 : (item1.AvailablePercent < item2.AvailablePercent ? -1 : 0));
				break;
			}
		}

		return result;
	}
	#endregion

#endregion
#region Additional properties

	[Category("ShellBrowser"), DefaultValue((string)null), Description("The localizable text in the 'name' column header, if this value is null, a localized windows system string is used per default")]
	[Localizable(true)]
	public string ColumnNameText
	{
		get
		{
			return m_ColumnNameText;
		}
		set
		{
			m_ColumnNameText = value;
			// InitColumns returns at once when columns already exist, so a header text set after
			// the first build is stored but not applied here.
			InitColumns();
		}
	}

	[Category("ShellBrowser"), DefaultValue((string)null), Description("The localizable text in the 'size' column header, if this value is null, a localized windows system string is used per default")]
	[Localizable(true)]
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

	[Category("ShellBrowser"), DefaultValue((string)null), Description("The localizable text in the 'free' column header, if this value is null, a localized windows system string is used per default")]
	[Localizable(true)]
	public string ColumnFreeText
	{
		get
		{
			return m_ColumnFreeText;
		}
		set
		{
			m_ColumnFreeText = value;
			InitColumns();
		}
	}

	[Category("ShellBrowser"), DefaultValue((string)null), Description("The localizable text in the '% free' column header, if this value is null, a localized windows system string is used per default")]
	[Localizable(true)]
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

	[Category("Appearance"), Description("The border color of the percentage bar")]
	public Color PercentBorderColor
	{
		get
		{
			return m_PercentBorderColor;
		}
		set
		{
			m_PercentBorderColor = value;
		}
	}

	[Category("Appearance"), Description("The bar color if the percentage is below warning level.")]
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

	[Category("Appearance"), Description("The bar color if the percentage is below error level.")]
	public Color PercentBarErrorColor
	{
		get
		{
			return m_PercentBarErrorColor;
		}
		set
		{
			m_PercentBarErrorColor = value;
		}
	}

	[Category("Appearance"), Description("The fill color of the free disk space percentage bar")]
	public Color PercentFillColor
	{
		get
		{
			return m_PercentFillColor;
		}
		set
		{
			m_PercentFillColor = value;
		}
	}

	[Category("Appearance"), Description("The fill color of the occupied disk space percentage bar")]
	public Color PercentBarColor
	{
		get
		{
			return m_PercentBarColor;
		}
		set
		{
			m_PercentBarColor = value;
		}
	}

	[Category("Appearance"), Description("The text color of the percentage bar")]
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
#region Events Handling

	/// <summary>
	/// Renames an item in the drive list.
	/// </summary>
	/// <param name="pOldPath">old path.</param>
	/// <param name="pNewPath">new path.</param>
	private void RenamePath(string pOldPath, string pNewPath)
	{
		// if they are not the same
		if (!PathCollection.SamePath(pOldPath, pNewPath))
		{
			int pos = ShellChangeNotifier.Directories.IndexOf(pOldPath);
			int stop = 0;

			// check the watch list
			while (pos >= stop)
			{
				// update all watching file lists
				ShellChangeNotifier.Directories.PathWasRenamed(pOldPath, pNewPath);
				break;
			}

			// update item if it exist
			if (Remove(pOldPath) != null)
			{
				// The new path is added only when the old one was listed. The item is created anew
				// rather than renamed in place.
				Add(pNewPath);
			}
		}
	}

	/// <summary>
	/// Handles shell wide change notifications.
	/// </summary>
	/// <param name="sender">Sending object.</param>
	/// <param name="e">Event data passed.</param>
	internal void OnShellChangeNotified(object sender, ChangeNotificationEventArgs e)
	{
		// cancel if we're refreshing the list
		if (m_IsRefreshing)
			return;

		// what did actually happen?
		NotificationEvents @event = e.Event;

		switch (@event)
		{
		case NotificationEvents.MediaRemoved:
		case NotificationEvents.DriveRemoved:
		case NotificationEvents.NetUnshare:
			// With CheckIfExists set, the listed items are refreshed instead of removing the
			// notified path.
			if (CheckIfExists)
				SmartRefresh();
			else
				Remove(e.Path1);
			break;
		case NotificationEvents.MediaInserted:
		case NotificationEvents.DriveAdded:
		case NotificationEvents.NetShare:
		case NotificationEvents.DriveAddGui:
			Add(e.Path1);
			break;
		case NotificationEvents.FreeSpace:
			SmartRefresh();
			break;
		case NotificationEvents.RenameFolder:
			RenamePath(e.Path1, e.Path2);
			break;
		default:
			break;
		}
	}
	#region OnDoubleClick

	protected override void OnDoubleClick(EventArgs e)
	{
		// With exactly one drive selected, a double-click runs its default shell command and skips
		// the base handling. Any other selection falls through to the base class.
		if (SelectedItems.Count == 1)
		{
			DriveListItem item = SelectedItems[0];
			if (item != null && !ItemIdList.IsNullOrInvalid(item.AbsoluteItemIdList))
			{
				using (ShellBrowser browser = new ShellBrowser(item.AbsoluteItemIdList))
				{
					browser.InvokeContextMenuCommand(ShellCommand.Default);
				}
			}

			return;
		}

		base.OnDoubleClick(e);
	}
	#endregion
	#region OnSelectedIndexChanged

	protected override void OnSelectedIndexChanged(EventArgs e)
	{
		// The base event runs first, so handlers see the new selection before the connector is
		// told. Only a single selection is passed on.
		base.OnSelectedIndexChanged(e);

		if (ShellControlConnector == null)
			return;

		// pass new selection path
		if (SelectedItems.Count == 1)
		{
			DriveListItem item = SelectedItems[0];
			if (item != null)
			{
				ShellControlConnector.PathChanged(this, item.AbsoluteItemIdList);
			}	
		}
	}
	#endregion
	#region OnDrawItem
	protected override void OnDrawItem(DrawListViewItemEventArgs e)
	{
		// always draw yourself
		e.DrawDefault = false;
		// The row is owner-drawn. OnDrawSubItem decides per column whether default drawing is
		// used.
		base.OnDrawItem(e);
	}
	#endregion
	#region OnDrawSubItem

	protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
	{
		// we are only intrested in the percentage, according to the columns!
		if (e.ColumnIndex != 3)
		{
			// draw normal
			e.DrawDefault = true;
			base.OnDrawSubItem(e);
			return;
		}

		// Column 3 is painted by hand below, so default drawing is switched off for it only. The
		// index relies on InitColumns adding name, size, free and percentage in that order.
		e.DrawDefault = false;
		base.OnDrawSubItem(e);

		DriveListItem item = e.Item as DriveListItem;
		if (item == null)
			return;

		// ok, let's draw it
		ListViewItem.ListViewSubItem subItem = item.SubItems[3];

		// 1. get drawing surface
		Rectangle rect = subItem.Bounds;
		// Inset the cell by 1 px on each side and 2 px top and bottom so the border sits inside
		// the sub-item. A 200x17 cell becomes 198x13, starting one pixel right and two pixels
		// down.
		rect = new Rectangle(rect.Left + 1, rect.Top + 2, rect.Width - 2, rect.Height - 4);
		Graphics graphics = e.Graphics;

		// 2. draw border
		using (Pen border = new Pen(PercentBorderColor))
			graphics.DrawRectangle(border, rect);

		// 3. fill in the part that already is occupied
		int width = (int)(rect.Width * ((double)item.AvailablePercent / 100));

		// Thresholds are tested with a strict less-than, error first. With the defaults 2 and 8, a
		// drive at 1% gets the error color, 5% the warning color, and exactly 8% the normal bar
		// color. If ErrorLevelPercent is not below WarnLevelPercent, the warning color can never
		// show. The bar width above is the truncated share of the inner width: 198 px at 25% gives
		// (int)49.5 = 49 px.
		Color hue;
		if (item.AvailablePercent < ErrorLevelPercent)
			hue = PercentBarErrorColor;
		else if (item.AvailablePercent < WarnLevelPercent)
			hue = PercentBarWarningColor;
		else
			hue = PercentBarColor;

		// draw percentage occupied with color warningBrush
		Rectangle usedRect = new Rectangle(rect.Left + 1, rect.Top + 1, width, rect.Height - 1);

		// draw
		using (Brush warningBrush = new SolidBrush(hue))
			graphics.FillRectangle(warningBrush, usedRect);

		// 4. fill in the part that is not occuiped
		Rectangle freeRect = new Rectangle(rect.Left + 1 + width, rect.Top + 1, rect.Width - 1 - width, rect.Height - 1);

		// This part starts where the colored part ends, one pixel inside the border. The two
		// widths add up to rect.Width - 1, so the fills cover the inside of the border exactly
		// once.
		using (Brush freeBrush = new SolidBrush(PercentFillColor))
			graphics.FillRectangle(freeBrush, freeRect);

		using (Brush tbrush = new SolidBrush(PercentTextColor))
		{
			SizeF tsize = graphics.MeasureString(subItem.Text, this.Font);
			// Center the text by halving the leftover space (>> 1) after truncating the measured
			// size to whole pixels. If the text is wider or taller than the bar, the offset goes
			// negative and the text spills past the left or top edge.
			graphics.DrawString(subItem.Text, this.Font, tbrush, new Point(rect.Left + ((rect.Width - (int)tsize.Width) >> 1), rect.Top + 1 + ((rect.Height - (int)tsize.Height) >> 1)));
		}
	}

	#endregion

#endregion
}
}
