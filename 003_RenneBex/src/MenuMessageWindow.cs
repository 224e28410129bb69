using System;
using System.Windows.Forms;
using RenneBex.Com;

namespace RenneBex
{
	/// <summary>
	/// Hidden window that passes the messages of a single context menu on to its menu handler.
	/// </summary>
	internal sealed class MenuMessageWindow : NativeWindow, IMenuWindow, IDisposable
	{
		private IMenuHandler pMenuHandler;

		/// <summary>
		/// Used to set text and icons on the menu items, as well as actions executed by the context menu
		/// </summary>
		public MenuMessageWindow( IComObject pComObject )
		{
			// This is null when the COM object does not implement IMenuHandler, and then every
			// menu message falls through to the default handling.
			this.pMenuHandler = pComObject as IMenuHandler;
			CreateHandle( new CreateParams() );
		}

		#region IDisposable Members
		/// <summary>
		/// Cleanup de hWnd.
		/// </summary>
		public void Dispose() { DestroyHandle(); }
		#endregion

		#region WndProc
		protected override void WndProc( ref Message m )
		{
			try
			{
				switch ( (WindowMessages.WM) m.Msg )
				{
					case WindowMessages.WM.DrawItem:
					case WindowMessages.WM.MeasureItem:
					case WindowMessages.WM.InitMenuPopup:
					case WindowMessages.WM.MenuChar:
						{
							IMenuHandler menuHandler = pMenuHandler;
							if ( menuHandler == null )
								break;

							menuHandler.HandleMenuMsg( m.Msg, m.WParam, m.LParam );
							return;
						}
				}
			}
			finally
			{
				// The finally block runs even after the return above, so InitMenuPopup and
				// MenuChar still reach the default handling. DrawItem and MeasureItem never do,
				// even when there is no menu handler.
				if ( m.Msg != (int) WindowMessages.WM.DrawItem && m.Msg != (int) WindowMessages.WM.MeasureItem )
					base.WndProc( ref m );
			}
		}
		#endregion
	}
}
