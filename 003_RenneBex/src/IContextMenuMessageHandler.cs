using System;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Window that owns a shell context menu while it is shown and passes the menu's owner-draw
    /// and popup messages on to the shell's IContextMenu2.
    /// </summary>
    internal interface IContextMenuMessageHandler : IWin32Window, IDisposable
    {
    }
}
