using System;
using System.Windows.Forms;
using RenneBex;

namespace RenneBex
{
    /// <summary>
    /// Hidden native window that receives the owner-draw and popup messages
    /// of a shell context menu and passes them on to a menu message handler.
    /// </summary>
    internal sealed class MenuMessageWindow : NativeWindow, IMenuMessageSink, IDisposable
    {
        const int WM_DRAWITEM = 0x2B;
        const int WM_MEASUREITEM = 0x2C;
        const int WM_INITMENUPOPUP = 0x117;
        const int WM_MENUCHAR = 0x120;

        IContextMenu2 menuHandler;
        public MenuMessageWindow(ITransparentShellItemContainer c)
        {
            // A container that is not a menu handler leaves this null, and menu messages are then
            // only given to the default procedure.
            menuHandler = c as IContextMenu2;
            
            // Default create parameters give a hidden window used only to receive messages.
            CreateHandle(new CreateParams { Caption = "" });
        }

        /// <summary>
        /// Destroy the window if it hasn't already been done
        /// </summary>
        public void Dispose()
        {
            if (OSVersion.IsWindows) DestroyHandle(); else ReleaseHandle();
        }

        /// <summary>
        /// Passes the menu messages on to the menu handler. Owner-draw messages
        /// are not given to the standard WndProc, all others are.
        /// </summary>
        /// <param name="message">message to be Processed</param>
        protected override void WndProc(ref Message message)
        {
            try {
                int msg = message.Msg;
                // Only these four menu messages go to the handler; all others skip it.
                if (msg == WM_DRAWITEM || msg == WM_MEASUREITEM || msg == WM_INITMENUPOPUP || msg == WM_MENUCHAR) {
                    if (menuHandler != null)
                        menuHandler.HandleMenuMsg(message.Msg, message.WParam, message.LParam);
                }
            } finally {
                // In the finally block, so even when the handler throws, every message other than
                // the two owner-draw ones still reaches the default procedure.
                if (message.Msg != WM_DRAWITEM && message.Msg != WM_MEASUREITEM) {
                    base.WndProc(ref message);
                }
            }
        }
    }
}
