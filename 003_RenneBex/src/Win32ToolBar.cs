using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// A native toolbar (ToolbarWindow32) with the members of the WinForms ToolBar. The button
	/// command identifiers are the button indices, so messages that take a command identifier can
	/// be sent with the index.
	/// </summary>
	[ToolboxItem(false)]
	public partial class Win32ToolBar : Control
	{
		/// <summary>
		/// Reasons of a hot item change (NMTBHOTITEM.dwFlags).
		/// </summary>
		[Flags]
		public enum HICF
		{
			HICF_OTHER = 0x0,
			HICF_MOUSE = 0x1,
			HICF_ARROWKEYS = 0x2,
			HICF_ACCELERATOR = 0x4,
			HICF_DUPACCEL = 0x8,
			HICF_ENTERING = 0x10,
			HICF_LEAVING = 0x20,
			HICF_RESELECT = 0x40,
			HICF_LMOUSE = 0x80,
			HICF_TOGGLEDROPDOWN = 0x100
		}

		/// <summary>
		/// Results of a custom draw notification (CDRF_*).
		/// </summary>
		[Flags]
		public enum CustomDrawReturnFlags
		{
			CDRF_DODEFAULT = 0x0,
			CDRF_NEWFONT = 0x2,
			CDRF_SKIPDEFAULT = 0x4,
			CDRF_DOERASE = 0x8,
			CDRF_NOTIFYPOSTPAINT = 0x10,
			CDRF_NOTIFYITEMDRAW = 0x20,
			CDRF_NOTIFYSUBITEMDRAW = 0x20,
			CDRF_NOTIFYPOSTERASE = 0x40,
			CDRF_SKIPPOSTPAINT = 0x100
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct INITCOMMONCONTROLSEX
		{
			public int dwSize;
			public int dwICC;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct NMTTDISPINFO
		{
			public IntPtr hwndFrom;
			public IntPtr idFrom;
			public int code;
			public IntPtr lpszText;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szText;
			public IntPtr hinst;
			public int uFlags;
			public IntPtr lParam;
		}

		private const int TB_BUTTONSTRUCTSIZE = 0x41E;
		private const int TB_SETBUTTONSIZE = 0x41F;
		private const int TB_DELETEBUTTON = 0x416;
		private const int TB_BUTTONCOUNT = 0x418;
		private const int TB_COMMANDTOINDEX = 0x419;
		private const int TB_SETIMAGELIST = 0x430;
		private const int TB_GETBUTTONSIZE = 0x43A;
		private const int TB_SETBUTTONINFOW = 0x440;
		private const int TB_INSERTBUTTONW = 0x443;
		private const int TB_SETEXTENDEDSTYLE = 0x454;
		private const int TB_GETEXTENDEDSTYLE = 0x455;
		private const int TBSTATE_CHECKED = 0x1;
		private const int TBSTATE_PRESSED = 0x2;
		private const int TBSTATE_ENABLED = 0x4;
		private const int TBSTATE_HIDDEN = 0x8;
		private const int BTNS_BUTTON = 0x0;
		private const int BTNS_SEP = 0x1;
		private const int BTNS_CHECK = 0x2;
		private const int BTNS_DROPDOWN = 0x8;
		private const int BTNS_AUTOSIZE = 0x10;
		private const int I_IMAGENONE = -2;
		private const int TBSTYLE_EX_DRAWDDARROWS = 0x1;
		private const int TBN_DROPDOWN = -710;
		private const int TTN_GETDISPINFOW = -530;
		private const int WM_REFLECT_COMMAND = 0x2111;
		private const int WM_NOTIFY = 0x004E;
		private const int WM_REFLECT_NOTIFY = 0x204E;
		private const int ICC_BAR_CLASSES = 0x4;

		private readonly ToolBarButtonCollection m_Buttons;
		private Size m_ButtonSize = Size.Empty;
		private bool m_Divider = true;
		private bool m_Wrappable = true;
		private bool m_DropDownArrows = false;
		private bool m_ShowToolTips = true;
		private ToolBarTextAlign m_TextAlign = ToolBarTextAlign.Underneath;
		private ToolBarAppearance m_Appearance = ToolBarAppearance.Normal;
		private ImageList m_ImageList;

		public Win32ToolBar()
		{
			// The native control paints itself.
			SetStyle(ControlStyles.UserPaint, false);
			TabStop = false;
			m_Buttons = new ToolBarButtonCollection(this);
		}

		/// <summary>Occurs when a button is clicked.</summary>
		public event EventHandler<ToolBarButtonClickEventArgs> ButtonClick;

		/// <summary>Occurs when the arrow of a drop-down button is clicked.</summary>
		public event EventHandler<ToolBarButtonClickEventArgs> ButtonDropDown;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ToolBarButtonCollection Buttons
		{
			get { return m_Buttons; }
		}

		/// <summary>
		/// The size of the buttons. Unless set, the native toolbar's current button size.
		/// </summary>
		public Size ButtonSize
		{
			get
			{
				if (!m_ButtonSize.IsEmpty)
					return m_ButtonSize;
				if (IsHandleCreated && m_Buttons.Count > 0)
				{
					int size = WindowNative.NativeMethods.SendMessage(Handle, TB_GETBUTTONSIZE, IntPtr.Zero, IntPtr.Zero).ToInt32();
					if (size != 0)
						return new Size(size & 0xFFFF, (size >> 16) & 0xFFFF);
				}
				// The common controls' default: the image plus 7 by 6 pixels of frame.
				return m_ImageList != null ? new Size(m_ImageList.ImageSize.Width + 7, m_ImageList.ImageSize.Height + 6) : new Size(23, 22);
			}
			set
			{
				m_ButtonSize = value;
				if (IsHandleCreated)
					SetNativeButtonSize();
			}
		}

		/// <summary>Whether a divider line is drawn above the toolbar.</summary>
		public bool Divider
		{
			get { return m_Divider; }
			set { SetStyleProperty(ref m_Divider, value); }
		}

		/// <summary>Whether the buttons wrap to the next line when the toolbar is too narrow.</summary>
		public bool Wrappable
		{
			get { return m_Wrappable; }
			set { SetStyleProperty(ref m_Wrappable, value); }
		}

		/// <summary>Whether drop-down buttons show a separate arrow.</summary>
		public bool DropDownArrows
		{
			get { return m_DropDownArrows; }
			set { SetStyleProperty(ref m_DropDownArrows, value); }
		}

		public bool ShowToolTips
		{
			get { return m_ShowToolTips; }
			set { SetStyleProperty(ref m_ShowToolTips, value); }
		}

		public ToolBarTextAlign TextAlign
		{
			get { return m_TextAlign; }
			set
			{
				if (m_TextAlign == value)
					return;
				m_TextAlign = value;
				if (IsHandleCreated)
					RecreateHandle();
			}
		}

		public ToolBarAppearance Appearance
		{
			get { return m_Appearance; }
			set
			{
				if (m_Appearance == value)
					return;
				m_Appearance = value;
				if (IsHandleCreated)
					RecreateHandle();
			}
		}

		public ImageList ImageList
		{
			get { return m_ImageList; }
			set
			{
				m_ImageList = value;
				if (IsHandleCreated)
					WindowNative.NativeMethods.SendMessage(Handle, TB_SETIMAGELIST, IntPtr.Zero, m_ImageList != null ? m_ImageList.Handle : IntPtr.Zero);
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ClassName = "ToolbarWindow32";
				// CCS_NORESIZE | CCS_NOPARENTALIGN: the control's bounds stay as WinForms sets them.
				cp.Style |= 0x4 | 0x8;
				if (!m_Divider)
					cp.Style |= 0x40; // CCS_NODIVIDER
				if (m_Wrappable)
					cp.Style |= 0x200; // TBSTYLE_WRAPABLE
				if (m_ShowToolTips)
					cp.Style |= 0x100; // TBSTYLE_TOOLTIPS
				if (m_Appearance == ToolBarAppearance.Flat)
					cp.Style |= 0x800; // TBSTYLE_FLAT
				if (m_TextAlign == ToolBarTextAlign.Right)
					cp.Style |= 0x1000; // TBSTYLE_LIST
				return cp;
			}
		}

		protected override void CreateHandle()
		{
			INITCOMMONCONTROLSEX icc = new INITCOMMONCONTROLSEX();
			icc.dwSize = Marshal.SizeOf(typeof(INITCOMMONCONTROLSEX));
			icc.dwICC = ICC_BAR_CLASSES;
			InitCommonControlsEx(ref icc);
			base.CreateHandle();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			WindowNative.NativeMethods.SendMessage(Handle, TB_BUTTONSTRUCTSIZE, (IntPtr)Marshal.SizeOf(typeof(TBBUTTON)), IntPtr.Zero);

			int exStyle = WindowNative.NativeMethods.SendMessage(Handle, TB_GETEXTENDEDSTYLE, IntPtr.Zero, IntPtr.Zero).ToInt32();
			exStyle = m_DropDownArrows ? exStyle | TBSTYLE_EX_DRAWDDARROWS : exStyle & ~TBSTYLE_EX_DRAWDDARROWS;
			WindowNative.NativeMethods.SendMessage(Handle, TB_SETEXTENDEDSTYLE, IntPtr.Zero, (IntPtr)exStyle);

			if (m_ImageList != null)
				WindowNative.NativeMethods.SendMessage(Handle, TB_SETIMAGELIST, IntPtr.Zero, m_ImageList.Handle);

			for (int i = 0; i < m_Buttons.Count; i++)
				InsertNativeButton(i);

			if (!m_ButtonSize.IsEmpty)
				SetNativeButtonSize();

			base.OnHandleCreated(e);
		}

		protected virtual void OnButtonClick(ToolBarButtonClickEventArgs e)
		{
			EventHandler<ToolBarButtonClickEventArgs> handler = ButtonClick;
			if (handler != null)
				handler(this, e);
		}

		protected virtual void OnButtonDropDown(ToolBarButtonClickEventArgs e)
		{
			EventHandler<ToolBarButtonClickEventArgs> handler = ButtonDropDown;
			if (handler != null)
				handler(this, e);
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				// The parent reflects the WM_COMMAND of a clicked button; the low word is the
				// command identifier.
				case WM_REFLECT_COMMAND:
				{
					Win32ToolBarButton button = GetButtonByCommand(m.WParam.ToInt32() & 0xFFFF);
					if (button != null)
						OnButtonClick(new ToolBarButtonClickEventArgs(button));
					break;
				}
				// The toolbar's tooltip asks the toolbar itself for the text; the toolbar's own
				// notifications come back reflected by the parent.
				case WM_NOTIFY:
				case WM_REFLECT_NOTIFY:
				{
					NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
					if (m.Msg == WM_REFLECT_NOTIFY && nmhdr.code == TBN_DROPDOWN)
					{
						NMTOOLBAR nmtb = (NMTOOLBAR)m.GetLParam(typeof(NMTOOLBAR));
						Win32ToolBarButton button = GetButtonByCommand(nmtb.iItem);
						if (button != null)
							OnButtonDropDown(new ToolBarButtonClickEventArgs(button));
						m.Result = IntPtr.Zero; // TBDDRET_DEFAULT
					}
					else if (nmhdr.code == TTN_GETDISPINFOW)
					{
						SetToolTipText(ref m);
					}
					else
					{
						base.WndProc(ref m);
					}
					break;
				}
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Answers the tooltip's request with the button's ToolTipText, copied into the
		/// notification's own text buffer. The identifier is the command of the button.
		/// </summary>
		private void SetToolTipText(ref Message m)
		{
			NMTTDISPINFO info = (NMTTDISPINFO)m.GetLParam(typeof(NMTTDISPINFO));
			Win32ToolBarButton button = GetButtonByCommand(info.idFrom.ToInt32());
			string text = button == null ? string.Empty : button.ToolTipText;
			info.szText = text.Length > 79 ? text.Substring(0, 79) : text;
			info.lpszText = m.LParam + Marshal.OffsetOf(typeof(NMTTDISPINFO), "szText").ToInt32();
			info.hinst = IntPtr.Zero;
			Marshal.StructureToPtr(info, m.LParam, false);
		}

		private Win32ToolBarButton GetButtonByCommand(int command)
		{
			int index = WindowNative.NativeMethods.SendMessage(Handle, TB_COMMANDTOINDEX, (IntPtr)command, IntPtr.Zero).ToInt32();
			return index >= 0 && index < m_Buttons.Count ? m_Buttons[index] : null;
		}

		/// <summary>
		/// Called by the collection after a change at the index. A button added at the end is
		/// inserted alone; any other change rebuilds the native buttons so that command identifier
		/// and index stay the same.
		/// </summary>
		internal void ButtonsChanged(int index)
		{
			if (!IsHandleCreated)
				return;
			int nativeCount = WindowNative.NativeMethods.SendMessage(Handle, TB_BUTTONCOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();
			if (index == m_Buttons.Count - 1 && nativeCount == index)
			{
				InsertNativeButton(index);
				return;
			}
			for (int i = nativeCount - 1; i >= 0; i--)
				WindowNative.NativeMethods.SendMessage(Handle, TB_DELETEBUTTON, (IntPtr)i, IntPtr.Zero);
			for (int i = 0; i < m_Buttons.Count; i++)
				InsertNativeButton(i);
		}

		/// <summary>
		/// Passes text, state and style of the button to the native toolbar.
		/// </summary>
		internal void UpdateButton(Win32ToolBarButton button)
		{
			int index = m_Buttons.IndexOf(button);
			if (!IsHandleCreated || index < 0)
				return;
			TBBUTTONINFO info = new TBBUTTONINFO();
			info.cbSize = Marshal.SizeOf(typeof(TBBUTTONINFO));
			info.dwMask = Win32ToolBarButton.TBIF.TBIF_TEXT | Win32ToolBarButton.TBIF.TBIF_STATE | Win32ToolBarButton.TBIF.TBIF_STYLE;
			info.fsState = GetState(button, index);
			info.fsStyle = GetStyle(button);
			info.pszText = Marshal.StringToHGlobalUni(button.Text);
			try
			{
				SendStructure(TB_SETBUTTONINFOW, (IntPtr)index, info);
			}
			finally
			{
				Marshal.FreeHGlobal(info.pszText);
			}
		}

		private void InsertNativeButton(int index)
		{
			Win32ToolBarButton button = m_Buttons[index];
			TBBUTTON tbb = new TBBUTTON();
			tbb.iBitmap = I_IMAGENONE;
			tbb.idCommand = index;
			tbb.fsState = GetState(button, -1);
			tbb.fsStyle = GetStyle(button);
			// The toolbar keeps its own copy of the text.
			tbb.iString = button.Style == ToolBarButtonStyle.Separator ? IntPtr.Zero : Marshal.StringToHGlobalUni(button.Text);
			try
			{
				SendStructure(TB_INSERTBUTTONW, (IntPtr)index, tbb);
			}
			finally
			{
				if (tbb.iString != IntPtr.Zero)
					Marshal.FreeHGlobal(tbb.iString);
			}
		}

		/// <summary>
		/// The state bits of the button; the checked and pressed bits are kept from the native
		/// button, if any.
		/// </summary>
		private byte GetState(Win32ToolBarButton button, int index)
		{
			int state = 0;
			// TB_ISBUTTONCHECKED, TB_ISBUTTONPRESSED
			if (index >= 0 && WindowNative.NativeMethods.SendMessage(Handle, 0x40A, (IntPtr)index, IntPtr.Zero) != IntPtr.Zero)
				state |= TBSTATE_CHECKED;
			if (index >= 0 && WindowNative.NativeMethods.SendMessage(Handle, 0x40B, (IntPtr)index, IntPtr.Zero) != IntPtr.Zero)
				state |= TBSTATE_PRESSED;
			if (button.Enabled)
				state |= TBSTATE_ENABLED;
			if (!button.Visible)
				state |= TBSTATE_HIDDEN;
			return (byte)state;
		}

		/// <summary>
		/// The style bits of the button. Buttons with text size themselves to it; the others take
		/// the toolbar's button size.
		/// </summary>
		private byte GetStyle(Win32ToolBarButton button)
		{
			int autoSize = button.Text.Length > 0 ? BTNS_AUTOSIZE : 0;
			switch (button.Style)
			{
				case ToolBarButtonStyle.Separator:
					return BTNS_SEP;
				case ToolBarButtonStyle.ToggleButton:
					return (byte)(BTNS_CHECK | autoSize);
				case ToolBarButtonStyle.DropDownButton:
					return (byte)(BTNS_DROPDOWN | autoSize);
				default:
					return (byte)(BTNS_BUTTON | autoSize);
			}
		}

		private void SetNativeButtonSize()
		{
			WindowNative.NativeMethods.SendMessage(Handle, TB_SETBUTTONSIZE, IntPtr.Zero, (IntPtr)((m_ButtonSize.Width & 0xFFFF) | (m_ButtonSize.Height << 16)));
		}

		private void SetStyleProperty(ref bool field, bool value)
		{
			if (field == value)
				return;
			field = value;
			if (IsHandleCreated)
				RecreateHandle();
		}

		/// <summary>
		/// Sends a message whose lParam points to a copy of the structure.
		/// </summary>
		private void SendStructure(int msg, IntPtr wParam, object structure)
		{
			IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
			try
			{
				Marshal.StructureToPtr(structure, lParam, false);
				WindowNative.NativeMethods.SendMessage(Handle, msg, wParam, lParam);
			}
			finally
			{
				Marshal.FreeHGlobal(lParam);
			}
		}
	}
}
