/*
 * A hidden form whose window procedure forwards owner-draw and popup messages to a shell context
 * menu while that menu is shown. If the menu does not implement IContextMenu2, nothing is
 * forwarded.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;


namespace RenneBex 
{
    internal sealed class ContextMenuCallBackForm : Form
    {
        private IContextMenu2 m_ShellContextMenu;


        public ContextMenuCallBackForm(IContextMenu c)
        {
            m_ShellContextMenu = c as IContextMenu2;
        }


        protected override void WndProc(ref Message message)
        {
            try
            {
                switch ((ShellApi.WM)(uint)message.Msg)
                {
                    case ShellApi.WM.DRAWITEM:
                    case ShellApi.WM.MEASUREITEM:
                    case ShellApi.WM.INITMENUPOPUP:
                    case ShellApi.WM.MENUCHAR:
                        if (m_ShellContextMenu != null)
                            m_ShellContextMenu.HandleMenuMsg(message.Msg, message.WParam, message.LParam);
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                // Message ids 0x2B and 0x2C stop here. Every other message reaches the base
                // procedure, even when HandleMenuMsg throws.
                if (message.Msg != 0x2B && message.Msg != 0x2C)
                {
                    base.WndProc(ref message);
                }
            }
        }
    }
}
