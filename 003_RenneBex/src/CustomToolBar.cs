/*
 * Wraps a native toolbar so its custom-draw notifications become managed drawing events, and
 * exposes a few toolbar settings through window messages. WndProc sends both direct and reflected
 * notify messages to WmNotify. For custom draw, WmNotify picks DrawCommonItems or DrawItem by draw
 * stage. Each of these wraps the notification's device context in a Graphics, raises an
 * overridable hook, and reports whether the handler turned off default drawing. HideClippedButtons
 * and DoubleBuffered are only written into the control's extended bits when the handle is created,
 * so changing either one recreates the handle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace RenneBex
{
	[ToolboxItem(false)]
	public class CustomToolBar : Win32ToolBar
	{
		/// <summary>
		/// Read only in OnHandleCreated, which is why the property setter recreates the handle.
		/// </summary>
		private bool bHideClippedButtons = false;
		private bool bOwnerDraw = false;
		private ImageList imagelist = null;
		private int itemHeight = 0;

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams param = base.CreateParams;
				// The bit is ORed in, so every style bit set by the base class is kept.
				param.Style |= 0x2000; //TBSTYLE_CUSTOMERASE.
				return param;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			int wParam;

			base.OnHandleCreated(e);

			// Reads the current bits, sets or clears two of them from the properties, then writes
			// the whole value back with a second message, leaving the other bits as they were.
			IntPtr ret = WindowNative.NativeMethods.SendMessage(this.Handle, 0x400 + 85, IntPtr.Zero, IntPtr.Zero);
			wParam = ret.ToInt32();

			if (HideClippedButtons)
			{
				wParam |= 0x0010;
			}
			else
			{
				// Clears only this bit: a returned 0x0090 with HideClippedButtons false becomes
				// 0x0080.
				wParam &= unchecked(~0x0010);
			}

			if (this.DoubleBuffered)
				wParam |= 0x0080;
			else
				wParam &= unchecked(~0x0080);
			
			WindowNative.NativeMethods.SendMessage(this.Handle, 0x400 + 84, IntPtr.Zero, (IntPtr)wParam);
		}

		protected int IndexOf(int pCommand)
		{
			return ((IntPtr)WindowNative.NativeMethods.SendMessage(this.Handle, 0x400 + 25, new IntPtr(pCommand), (IntPtr)0)).ToInt32();
		}

		/// <summary>
		/// Empty hook; an override clears DrawDefault on the arguments so the native drawing for
		/// this stage is skipped.
		/// </summary>
		protected virtual void OnCustomDraw(CustomDrawEventArgs e)
		{
		}

		protected virtual void OnCustomDrawButton(DrawToolBarButtonEventArgs e)
		{
			// DrawButton is raised only when OwnerDraw is true; otherwise the arguments come back
			// unchanged.
			if (OwnerDraw)
			{
				if (DrawButton != null)
					DrawButton(this, e);
			}
		}

		private bool DrawCommonItems(NMTBCUSTOMDRAW e)
		{
			bool skipDefault;
			// The Graphics is disposed before returning, so handlers must not keep it past the
			// event.
			using (Graphics graphics = Graphics.FromHdcInternal(e.nmcd.hdc))
			{
				CustomDrawEventArgs customDrawEventArgs =
				   new CustomDrawEventArgs(graphics, (Rectangle)e.nmcd.rc, (CustomDrawStage)e.nmcd.dwDrawStage);

				OnCustomDraw(customDrawEventArgs);
				skipDefault = !customDrawEventArgs.DrawDefault;
			}

			return skipDefault;
		}

		private bool DrawItem(NMTBCUSTOMDRAW e)
		{
			// dwItemSpec is used as an index into Buttons; with 5 buttons, an item of 7 returns
			// false, so default drawing runs and no event is raised.
			int item = (int)e.nmcd.dwItemSpec;
			if (item >= this.Buttons.Count)
				return false;

			bool skipDefault;

			using (Graphics graphics = Graphics.FromHdcInternal(e.nmcd.hdc))
			{
				DrawToolBarButtonEventArgs drawToolBarButtonEventArgs = new DrawToolBarButtonEventArgs
				   (this.Buttons[item], graphics, (Rectangle)e.nmcd.rc,
				   (CustomDrawStage)e.nmcd.dwDrawStage, (CustomDrawState)e.nmcd.uItemState);

				OnCustomDrawButton(drawToolBarButtonEventArgs);
				skipDefault = !drawToolBarButtonEventArgs.DrawDefault;
			}
			return skipDefault;

		}

		/// <summary>
		/// Returns true when m.Result is final and the base WndProc must not run; false lets the
		/// base handle the message.
		/// </summary>
		protected virtual bool WmNotify(ref System.Windows.Forms.Message m)
		{
			switch (((NMHDR)m.GetLParam(typeof(NMHDR))).code)
			{
				case -12: //NM_CUSTOMDRAW:
					NMTBCUSTOMDRAW customdraw = (NMTBCUSTOMDRAW)m.GetLParam(typeof(NMTBCUSTOMDRAW));
					// A result of zero is the default answer for any stage not handled below.
					m.Result = IntPtr.Zero;

					switch ((CustomDrawStage)customdraw.nmcd.dwDrawStage)
					{
						case CustomDrawStage.PrePaint:
							if (DrawCommonItems(customdraw))
								m.Result = (IntPtr)(int)CustomDrawReturnFlags.CDRF_SKIPDEFAULT;
							else
								m.Result = (IntPtr)(int)(CustomDrawReturnFlags.CDRF_NOTIFYITEMDRAW | CustomDrawReturnFlags.CDRF_NOTIFYPOSTPAINT | CustomDrawReturnFlags.CDRF_NOTIFYPOSTERASE);
							return true;

						case CustomDrawStage.PostPaint:
						case CustomDrawStage.PreErase:
						case CustomDrawStage.PostErase:
							// The handler runs, but returning false leaves the result to the base
							// WndProc, so DrawDefault has no effect here.
							DrawCommonItems(customdraw);
							return false;

						case CustomDrawStage.ItemPrePaint:
							if (DrawItem(customdraw))
								m.Result = (IntPtr)(int)CustomDrawReturnFlags.CDRF_SKIPDEFAULT;
							else
								m.Result = (IntPtr)(int)CustomDrawReturnFlags.CDRF_NOTIFYPOSTPAINT;
							return true;

						case CustomDrawStage.ItemPostPaint:
						case CustomDrawStage.ItemPreErase:
						case CustomDrawStage.ItemPostErase:
							DrawItem(customdraw);
							return false;

						default:
							break;
					}
					break;
					
				default:
					break;
			}
			return false;
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			switch (m.Msg)
			{
				case 0x004E: //WM_NOTIFY.
				case 0x204E: //WM_REFLECT + WM_NOTIFY.
					// Messages that WmNotify does not fully handle still go to the base class.
					if (!WmNotify(ref m))
						base.WndProc(ref m);
					break;
				default:		
					base.WndProc(ref m);
					break;
			}
		}

		[Category("ShellBrowser"), Description(" Occurs if a button is drawn and OwnerDraw is set to true.")]
		public event EventHandler<DrawToolBarButtonEventArgs> DrawButton;

		[Category("Behavior"), Description("Determines if control supports owner-drawing.")]
		[DefaultValue(false)]
		public bool OwnerDraw
		{
			get { return bOwnerDraw; }
			set
			{
				bOwnerDraw = value;
			}
		}

		[Category("ShellBrowser"), Description("Determines if partial clipped buttons should be hidden or shown.")]
		[DefaultValue(false), Browsable(false)]
		public bool HideClippedButtons
		{
			get { return bHideClippedButtons; }
			set
			{
				if (bHideClippedButtons != value)
				{
					bHideClippedButtons = value;
					// The new value only takes effect through OnHandleCreated on the recreated
					// handle.
					RecreateHandle();
				}
			}
		}

		internal int GetDpiScaledValue()
		{
			int height = 0;
			// Returns 0 at 96 DPI and otherwise 20 pixels scaled to the control's current DPI.
			if (DPIHelper.GetCurrentDPI(this.Handle) != 96)
				height = DPIHelper.ScaledPixels(20, this.Handle);
			return height;
		}

		/// <summary>
		/// Sets the indent of the first button in the control.
		/// </summary>
		/// <param name="pPixels">New indent in pixels.</param>
		public void SetIndent(int pPixels)
		{
			WindowNative.NativeMethods.SendMessage(this.Handle, 0x400 + 47, new IntPtr(pPixels), IntPtr.Zero);
		}

		protected override bool DoubleBuffered
		{
			get
			{
				return base.DoubleBuffered;
			}
			set
			{
				if (base.DoubleBuffered != value)
				{
					base.DoubleBuffered = value;
					RecreateHandle();
				}
			}
		}

		[Category("Layout"), Description("Controls the height of the buttons. If AutoSize is true, controls the height of the entire component.")]
		public int ButtonHeight
		{
			get { return itemHeight; }
			set
			{
				// Zero is ignored. Otherwise a new square ImageList is assigned and the width is
				// set: 24 gives 24x24 images and a Width of 120.
				if (value == 0)
					return;

				itemHeight = value;
				imagelist = new ImageList();
				imagelist.ImageSize = new Size(itemHeight, itemHeight);
				this.ImageList = imagelist;
				Width = value * 5;
			}
		}

		[Category("Layout"), Description("Gets or sets the padding.")]
		public Size Padding
		{
			get
			{
				IntPtr res = WindowNative.NativeMethods.SendMessage(this.Handle, 0x400 + 86, IntPtr.Zero, IntPtr.Zero);
				int val = res.ToInt32();
				// The reply packs the width in the low word and the height in the high word.
				return new Size(ShellApi.NativeMethods.LoWord(val), ShellApi.NativeMethods.HiWord(val));
			}
			set
			{
				// Packs the width into the low 16 bits and the height into the high 16 bits: Width
				// 4 and Height 3 become 0x00030004.
				WindowNative.NativeMethods.SendMessage(this.Handle, 0x400 + 87, IntPtr.Zero, (IntPtr)(ShellApi.NativeMethods.LoWord(value.Width) | (ShellApi.NativeMethods.LoWord(value.Height) << 16)));
			}
		}

		[Category("ShellBrowser"), Description("The current version of the ShellBrowser components."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Version
		{
			get
			{
				return ShellBrowserBase.GetVersion();
			}
		}
	}
}
