using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace RenneBex
{
	/// <summary>
	/// This ListView Control is specialized to browse and display the system specific items (like a folder on the desktop).
	/// </summary>
	[ToolboxItem(false)]
	public class SystemListView : ListView
	{
		public SystemListView()
		{
			// This matches the DefaultValue(false) declared on the HideSelection property below.
			HideSelection = false;
			this.UseSystemStyles = true;
			this.UseSystemFont = true;
			this.ShellDragDrop = true;
			// Double buffering on the managed side. The native LVS_EX_DOUBLEBUFFER is set
			// separately when system styles are applied.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			// Without EnableNotifyMessage, OnNotifyMessage is never called, and neither tooltips
			// nor header right-clicks would be raised.
			this.SetStyle(ControlStyles.EnableNotifyMessage, true);
			// Mono's header is a managed child control that sends no NM_RCLICK: its right-click is taken
			// from its own MouseUp. It also reports a right-click as a column click, which Windows does not.
			if (!OSVersion.IsWindows)
			{
				Control header = (Control)typeof(ListView).GetField("header_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
				header.MouseDown += (sender, e) => this.HeaderRightButton = e.Button == MouseButtons.Right;
				header.MouseUp += (sender, e) => { if (e.Button == MouseButtons.Right) this.OnHeaderRightClick(); };
			}
		}

		/// <summary>
		/// True while Mono's header handles a right-click.
		/// </summary>
		protected bool HeaderRightButton { get; private set; }

		static SystemListView()
		{
			// Runs once, before the first SystemListView is created. The setting is static, so it
			// applies to WorkerThreadPool beyond this one list.
			WorkerThreadPool.InstanceUsesLIFO = true;
		}

		#region protected methods
		/// <summary>
		/// hitTest is in and out: pt goes in, iItem and iSubItem come back. The native copy is
		/// freed right after use, so the message must not keep the pointer.
		/// </summary>
		void GetInfoTip(ref LVHITTESTINFO hitTest)
		{
			// Allocate some memory block
			var dwItemPtr = Marshal.AllocHGlobal(Marshal.SizeOf(hitTest));
			
			// Copy the structure to the pointer
			Marshal.StructureToPtr(hitTest, dwItemPtr, true);
		
			// Issue the LVM_SUBITEMHITTEST message to find the item and subitem at the given point
			WindowNative.NativeMethods.SendMessage(this.Handle, 0x1039, IntPtr.Zero, dwItemPtr);

			// Get the structure from the memory block
			hitTest = (LVHITTESTINFO) Marshal.PtrToStructure(dwItemPtr, typeof(LVHITTESTINFO));
		
			// Free the allocated memory
			Marshal.FreeHGlobal(dwItemPtr);
		}
		#endregion

		#region ShowToolTip
		/// <summary>
		/// Argument class for an ShowToolTip event that is raised when a tooltip is suppossed to be shown above a listview item.
		/// </summary>
		public class ShowToolTipEventArgs : EventArgs
		{
			private readonly ListViewItem m_Item;
			private readonly int m_SubItemIndex;
			/// <summary>
			/// Initializes a ShowToolTipEventArgs instance with the specified listitem/subitem.
			/// </summary>
			/// <param name="listViewItem">
			/// The listitem of the listview that the mouse hovers above.
			/// </param>
			/// <param name="subItemIndex">
			/// The index of the subitem of the listview that the mouse hovers above.
			/// </param>
			public ShowToolTipEventArgs(ListViewItem listViewItem, int subItemIndex)
			{
				m_Item = listViewItem;
				m_SubItemIndex = subItemIndex;
			}

			/// <summary>
			/// Gets the ListViewItem where the mouse is above.
			/// </summary>
			public ListViewItem Item
			{
				get { return m_Item; }
			}

			/// <summary>
			/// Gets the subitem index of the list item where the mouse is hover above.
			/// </summary>
			public int SubItemIndex
			{
				get { return m_SubItemIndex; }
			}
		} 
	
		/// <summary>
		/// Represents the method that will handle the ItemShowToolTip event raised whenever the mouse hovers above
		/// a listview item for a while.
		/// </summary>
		public delegate void ShowToolTipEventHandler(object sender, ShowToolTipEventArgs e);
		
		/// <summary>
		/// This event checks if a tooltip shoud be shown and may serve the tooltip text.
		/// </summary>
		public event ShowToolTipEventHandler ItemShowToolTip;

		/// <summary>
		/// Raises the <see cref="ItemShowToolTip"/> event.
		/// </summary>
		/// <param name="eventArgs">An <see cref="ShowToolTipEventArgs"/> instance that provides event information.</param>
		protected virtual void OnItemShowToolTip(ShowToolTipEventArgs eventArgs)
		{
			if (this.ItemShowToolTip != null)
			{
				this.ItemShowToolTip(this, eventArgs);
			}
		}
		#endregion

		#region ListviewMessageHandling
		// Mono's list shows its own item tooltip and sends no TTN_GETDISPINFOW: the event is raised when the
		// mouse enters an item or sub-item, before Mono reads the item's ToolTipText.
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!OSVersion.IsWindows && this.ShowItemToolTips)
			{
				ListViewItem item = this.GetItemAt(e.X, e.Y);
				int subItemIndex = item == null ? 0 : Math.Max(0, item.SubItems.IndexOf(this.HitTest(e.Location).SubItem));
				if (item != null && (item != m_ToolTipItem || subItemIndex != m_ToolTipSubItemIndex))
					this.OnItemShowToolTip(new ShowToolTipEventArgs(item, subItemIndex));
				m_ToolTipItem = item;
				m_ToolTipSubItemIndex = subItemIndex;
			}
			base.OnMouseMove(e);
		}

		protected override void OnNotifyMessage(Message m)
		{
			if (m.Msg == 0x4e)
			{
				NMHDR hdr = (NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NMHDR));
				if (hdr.code == -530) // TTN_GETDISPINFOW
				{
					LVHITTESTINFO ht = new LVHITTESTINFO();
					// The mouse position is read now, when the tooltip asks for text, not when the
					// hover began.
					ht.pt = this.PointToClient(Control.MousePosition);

					// Fill the HitTestInfo structure 
					GetInfoTip(ref ht);

					// The hit test sets -1 when the cursor is over no item or sub-item, and
					// Items[-1] would throw.
					if (ht.iItem < 0 || ht.iSubItem < 0)
						return;

					ShowToolTipEventArgs toolTipEventArgs = new ShowToolTipEventArgs(this.Items[ht.iItem], ht.iSubItem);
					this.OnItemShowToolTip(toolTipEventArgs);
				}
				if (hdr.code == NativeConstants.NM_RCLICK)
				{
					// Only notifications whose wParam is 0 are taken as a header right-click.
					// Right-clicks reported with any other wParam are passed on unchanged.
					if ((int)m.WParam == 0)
					{
						this.OnHeaderRightClick();                        
					}
				}
			}

			// The base handler always runs, so raising the tooltip or header event never hides the
			// notification from ListView.
			base.OnNotifyMessage(m);
		}
		#endregion

		#region HeaderRightClick
		/// <summary>
		/// Gets or sets the rectangle that encloses the listview headercontrol in client space.
		/// </summary>
		protected Rectangle HeaderRectangle
		{
			get { return m_HeaderRectangle; }
			set { m_HeaderRectangle = value; }
		}
					
		/// <summary>
		/// Event that is raised if the user clicks the right mouse button on the header control.
		/// </summary>
		public event EventHandler HeaderRightClick;

		/// <summary>
		/// Raises the HeaderRightClick event.
		/// </summary>
		protected virtual void OnHeaderRightClick()
		{
			if (this.HeaderRightClick != null)
			{
				this.HeaderRightClick(this, new EventArgs());
			}
		}
		#endregion

		#region Private/Protected-Members
		private bool m_UseSystemStyles;
		private bool m_UseSystemFont;
		
		private Rectangle m_HeaderRectangle = Rectangle.Empty;

		private ListViewItem m_ToolTipItem;
		private int m_ToolTipSubItemIndex;

		private ContextMenuStrip m_BackgroundContextMenu;

		private bool m_ShellDragDrop;
		#endregion

		#region Protected properties and methods
		/// <summary>
		/// Enables the system skins (i.e. Vista visual styles) of the control (enabled by default).
		/// </summary>
		public void EnableSystemStyles()
		{
			PreserveSystemStyle();
			// FullRowSelect survives only when it was already on, system styles are on and the OS
			// is Vista or later. Otherwise it is cleared.
			this.FullRowSelect = FullRowSelect && this.UseSystemStyles == true && ShellBrowserBase.IsVistaOrLater;
		}

		protected void PreserveSystemStyle()
		{
			if (this.UseSystemStyles == true)
			{
				// The theme and LVS_EX_DOUBLEBUFFER belong to the window handle. This needs a
				// created handle and is redone in OnHandleCreated after each handle re-creation.
				WindowsThemes.NativeMethods.SetWindowThemeChecked(this.Handle, "explorer", null);
				WindowNative.NativeMethods.SendMessage(this.Handle, NativeListView.LVM_SETEXTENDEDLISTVIEWSTYLE, NativeListView.LVS_EX_DOUBLEBUFFER, NativeListView.LVS_EX_DOUBLEBUFFER);
			}	
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The handle is created first by base, because the styles are applied to it.
			if (this.UseSystemStyles == true)
			{
				EnableSystemStyles();
			}
		}
		protected void SetColumnBitmap(int pColIndex, SortOrder pSortOrder)
		{
			ListViewHelpers.SetSortIndicator(this, pColIndex, pSortOrder);
		}

		public int[] GetColumnOrder()
		{
			// Allocate some mememory block
			var dwItemPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * this.Columns.Count);

			// wParam must equal the buffer length in ints. On a zero result the returned array
			// stays all zeros, and it is never null.
			var result = WindowNative.NativeMethods.SendMessage(this.Handle, LVM.LVM_GETCOLUMNORDERARRAY, (IntPtr) this.Columns.Count, dwItemPtr);

			var lista = new int[this.Columns.Count];

			if (result.ToInt32() == 0)
			{
				// Free the allocated memory
				Marshal.FreeHGlobal(dwItemPtr);
				return lista;
			}

			// Copy the block from the pointer to the array
			Marshal.Copy(dwItemPtr, lista, 0, this.Columns.Count);

			// Free the allocated memory
			Marshal.FreeHGlobal(dwItemPtr);

			return lista;
		}

		protected bool SetColumnOrder(int[] newOrder)
		{
			bool result = false;
			this.BeginUpdate();
			try
			{
				// The update is batched so the header redraws once. EndUpdate sits in finally so
				// painting resumes even if the message throws.
				result = ShellApi.Succeeded(((IntPtr) WindowNative.NativeMethods.SendMessage(this.Handle, LVM.LVM_SETCOLUMNORDERARRAY, (IntPtr) newOrder.Length, newOrder)).ToInt32());
			}
			finally
			{
				this.EndUpdate();
			}

			return result;
		}

		protected Rectangle GetSubItemBounds(ListViewItem pItem, int pSubItem)
		{
			Rectangle subItemRect = Rectangle.Empty;
			
			if (pItem == null)
				throw new ArgumentNullException("pItem");

			int[] colOrder = this.GetColumnOrder();
			if (colOrder == null)
				return subItemRect; // error getting column order

			// pSubItem must be below the column count, because it is matched against column
			// indices.
			if (pSubItem >= colOrder.Length)
				throw new ArgumentException("SubItem " + pSubItem.ToString() + " out of range");

			// The X offset starts at the item's left edge, so horizontal scrolling is already
			// counted in.
			Rectangle lviBounds = pItem.GetBounds(ItemBoundsPortion.Entire);
			int subItemX = lviBounds.Left;

			// Calculate the X position of the SubItem.
			// Because the columns can be reordered we have to use the column order
			// to get the visual position of the column.
			ColumnHeader col;
			int i;
			// Widths are added in display order, not index order, so dragged columns are placed
			// where the user sees them.
			for (i = 0; i < colOrder.Length; i++)		
			{
				col = this.Columns[colOrder[i]];
				if(col.Index == pSubItem)
					break;
				subItemX += col.Width;
			}

			// After the loop, i is the visual slot of pSubItem. Example: order [2,0,1] with widths
			// col0=50, col1=60, col2=70 and pSubItem 0 gives X = Left+70 and width 50.
			subItemRect = new Rectangle(subItemX, lviBounds.Top, this.Columns[colOrder[i]].Width, lviBounds.Height);

			return subItemRect;
		}
		#endregion

		#region Public events
		/// <summary>
		/// Event that is raised if the user double-clicks on an item to start the default action.
		/// </summary>
		[Category("ShellBrowser"),
		Description("Assign this event to be able to control the behaviour of the control when the user double-clicks on an item to start the default action")]
		public event EventHandler<InvokeCommandEventArgs> BeforeInvokeCommandOnSelected;

		internal bool RaiseBeforeInvokeCommand(InvokeCommandEventArgs e)
		{
			bool invocationProcessed = false;
			// The delegate is copied first, so a handler removed between the check and the call
			// cannot cause a null call.
			var myEvent = this.BeforeInvokeCommandOnSelected;

			// we may abort the processing.
			if (myEvent != null)
			{
				myEvent(this, e);
				// A handler sets InvocationProcessed to tell the caller that the default action is
				// already handled. Without subscribers the result is false.
				invocationProcessed = e.InvocationProcessed;
			}
			return invocationProcessed;
		}
		#endregion

		#region Public Overrides
		protected override CreateParams CreateParams
		{
			get
			{
				var cp = base.CreateParams;
				// WS_VISIBLE is always added to the window style at creation.
				cp.Style |= 0x10000000; // WS_VISIBLE
				return cp;
			}
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets a value indicating whether the selected item in the control remains highlighted when the control loses focus.
		/// <para>This is a replacement for the HideSelection property of System.Windows.Forms.ListView since it has the wrong default
		/// value (true)!</para>
		/// </summary>
		[Description("Gets or sets a value indicating whether the selected item in the control remains highlighted when the control loses focus."),
		DefaultValue(false)]
		public new bool HideSelection
		{
			get { return base.HideSelection; }
			set { base.HideSelection = value; }
		}

		/// <summary>
		/// Gets or sets the ContextMenuStrip that is displayed if no item of
		/// the listview is under the cursor if the user clicks the right mouse button.
		/// </summary>
		[Category("ShellBrowser"),
		Description("Gets or sets the ContextMenuStrip that is displayed if no item of the listview is under the cursor if the user clicks the right mouse button."),
		DefaultValue(null)]
		public virtual ContextMenuStrip BackgroundContextMenu
		{
			get { return m_BackgroundContextMenu; }
			set { m_BackgroundContextMenu = value; }
		}

		/// <summary>
		/// Gets or sets the shelldragdrop property.
		/// </summary>
		[Category("ShellBrowser"),
		Description("Activates/deactivates the internal drag drop handling of the component."),
		DefaultValue(true)]
		public bool ShellDragDrop
		{
			get { return m_ShellDragDrop; }
			set { m_ShellDragDrop = value; }
		}

		/// <summary>
		/// Gets or sets the value to use the system styles.
		/// </summary>
		/// <remarks>
		/// Enables/Disables the Vista visual styles for the control (the LVS_EX_DOUBLEBUFFER is affected, too).
		/// </remarks>
		[Category("ShellBrowser"),
		Description("Use this property to turn on or off the usage of the system specific design, i.e. enable Vista visual styles of the explorer components."),
		DefaultValue(true)]
		public bool UseSystemStyles
		{
			get { return this.m_UseSystemStyles; }
			set
			{
				if (this.m_UseSystemStyles != value)
				{
					this.m_UseSystemStyles = value;
					// In the designer the related properties are left alone, so design-time values
					// are not overwritten.
					if (this.m_UseSystemStyles == true && this.DesignMode == false)
					{
						// Turning styles off does not reset the font or FullRowSelect. Only the
						// switch to true forces them.
						UseSystemFont = true; // affects the font property (and other properties indirectly, too)
						FullRowSelect = true; // required for Windows Explorer compatible drag drop
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the useDefaultFont property.
		/// </summary>
		/// <remarks>
		/// Use the system font instead. Resets the font to the system font also. It is forced to be true if UseSystemStyles is set to true.
		/// </remarks>
		[Category("ShellBrowser"),
		Description("Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set."),
		DefaultValue(true)]
		public bool UseSystemFont
		{
			get { return this.m_UseSystemFont; }
			set
			{
				// Setting false keeps whatever font is current. Only true replaces it.
				this.m_UseSystemFont = value;
				if (value == true)
				{
					this.SetFont(SystemFonts.IconTitleFont);
				}
			}
		}

		protected void SetFont(Font value)
		{
			base.Font = value;
		}
		#endregion
	}
}
