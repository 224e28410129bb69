namespace RenneBex
{
    /// <summary>
    /// A window that receives the messages of a shell menu.
    /// </summary>
    internal interface IMenuMessageSink
    {
    }

    /// <summary>
    /// An owner of shell items whose menus are routed through a menu message window; it handles
    /// the menu messages when it is also a menu message handler.
    /// </summary>
    internal interface ITransparentShellItemContainer
    {
    }
}
