/*
 * Represents one toolbar button that reads and changes its own pressed state and width by sending
 * messages to its parent toolbar's handle. Each call finds the button's position with
 * parent.Buttons.IndexOf(this), so the button must be in that collection and the parent's handle
 * must exist.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
	internal class ToolBarButtonItem : Win32ToolBarButton
	{
		private Win32ToolBar parent;

		public ToolBarButtonItem(Win32ToolBar parent)
		{
			this.parent = parent;
		}

		public bool IsPressed()
		{
			// Any nonzero reply counts as pressed.
			IntPtr obj = WindowNative.NativeMethods.SendMessage(parent.Handle, 0x400 + 11, new IntPtr(parent.Buttons.IndexOf(this)), IntPtr.Zero);
			return (obj != IntPtr.Zero);
		}

		public void SetPressed(bool p)
		{
			// Sends 1 or 0 as the state flag.
			WindowNative.NativeMethods.SendMessage(parent.Handle, 0x400 + 3, new IntPtr(parent.Buttons.IndexOf(this)), new IntPtr(ShellApi.NativeMethods.LoWord(p ? 1 : 0)));
		}

		public short GetWidth()
		{
			TBBUTTONINFO tbButtonInfo = new TBBUTTONINFO();
			// cbSize must hold the struct size, and the TBIF_SIZE mask limits the exchange to cx.
			tbButtonInfo.cbSize = Marshal.SizeOf(typeof(TBBUTTONINFO));
			tbButtonInfo.dwMask = TBIF.TBIF_SIZE;
			WindowNative.NativeMethods.SendMessage(parent.Handle, 0x000400 + 63, parent.Buttons.IndexOf(this), ref tbButtonInfo);
			return tbButtonInfo.cx;
		}

		public void SetWidth(short pValue)
		{
			// Negative widths are ignored; zero is still sent.
			if (pValue < 0)
				return;

			TBBUTTONINFO tbButtonInfo = new TBBUTTONINFO();

			tbButtonInfo.cx = pValue;
			tbButtonInfo.cbSize = Marshal.SizeOf(typeof(TBBUTTONINFO));
			tbButtonInfo.dwMask = TBIF.TBIF_SIZE;

			WindowNative.NativeMethods.SendMessage(this.parent.Handle, 0x000400 + 64, this.parent.Buttons.IndexOf(this), ref tbButtonInfo);
		}

		public Win32ToolBar GetToolBar()
		{
			return parent;
		}
	}
}
