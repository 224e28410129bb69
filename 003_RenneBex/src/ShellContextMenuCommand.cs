namespace RenneBex
{
    /// <summary>
    /// Commands of the shell context menu; each is the verb of its name in lower case.
    /// </summary>
    public enum ShellContextMenuCommand
    {
        OpenWith
    }
}
