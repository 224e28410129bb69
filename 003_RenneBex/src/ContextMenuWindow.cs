/*
 * Hidden native window that passes owner-draw, measure, popup-init and menu-char messages to the
 * shell menu's IContextMenu2 so it can draw its own items. Messages 43 and 44 are not passed on to
 * the default window procedure.
 */
#pragma warning disable 1591

using System;
using System.Windows.Forms;

namespace RenneBex
{
	internal sealed class ContextMenuWindow : NativeWindow, IContextMenuMessageHandler, IDisposable
	{
		private IContextMenu2 contextMenu;

		public ContextMenuWindow(IContextMenu e)
		{
			// If the menu does not implement IContextMenu2, this stays null and messages are not
			// forwarded.
			this.contextMenu = (e as IContextMenu2);
			base.CreateHandle(new CreateParams { Caption = "" });
		}

		public void Dispose()
		{
			if (OSVersion.IsWindows) base.DestroyHandle(); else base.ReleaseHandle();
		}

		protected override void WndProc(ref Message e)
		{
			try
			{
				ShellApi.WM mess = (ShellApi.WM)e.Msg;
				if (mess == ShellApi.WM.DRAWITEM || mess == ShellApi.WM.MEASUREITEM || mess == ShellApi.WM.INITMENUPOPUP || mess == ShellApi.WM.MENUCHAR)
				{
					IContextMenu2 menu = this.contextMenu;
					if (menu != null)
					{
						menu.HandleMenuMsg(e.Msg, e.WParam, e.LParam);
					}
				}
			}
			finally
			{
				if (e.Msg != 43 && e.Msg != 44)
				{
					base.WndProc(ref e);
				}
			}
		}
	}
}
#pragma warning restore 1591
