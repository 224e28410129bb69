/*
 * Forwards menu popup-init, measure, draw and menu-char window messages to a wrapped shell context
 * menu, then passes messages to the standard form handling.
 */
using RenneBex;
using RenneBex.Com;
using System.Windows.Forms;

namespace RenneBex {
    sealed class ContextMenuForm : System.Windows.Forms.Form {
        IContextMenu2 contextMenu;

        public ContextMenuForm(IContextMenu menu) {
            // The as cast leaves the field null when the menu lacks IContextMenu2, so forwarding
            // is skipped.
            contextMenu = menu as IContextMenu2;
        }
        
        protected override void WndProc(ref Message m) {
            try
            {
                switch ((ShellApi.WM)m.Msg)
                {
                    case ShellApi.WM.INITMENUPOPUP:
                    case ShellApi.WM.MEASUREITEM:
                    case ShellApi.WM.DRAWITEM:
                    case ShellApi.WM.MENUCHAR:
                        if (contextMenu != null) contextMenu.HandleMenuMsg(m.Msg, m.WParam, m.LParam);
                        break;
                }
            }
            finally
            {
                // Runs even if forwarding throws, but withholds two message codes from base
                // handling.
                if (m.Msg != 0x2B && m.Msg != 0x2C) base.WndProc(ref m);
            }
        }
    }
}
