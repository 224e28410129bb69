namespace RenneBex
{
    /// <summary>
    /// Target of a shell command run by a ShellBrowser: it is told before the command runs (and may
    /// cancel it) and after it ran.
    /// </summary>
    public interface IShellCommandInvokable
    {
        void OnBeforeInvokeCommand(BeforeShellCommandEventArgs e);

        void OnAfterInvokeCommand(ShellCommandEventArgs e);
    }
}
