namespace RenneBex
{
    /// <summary>
    /// A control hosting a shell view; its columns are read from that view.
    /// </summary>
    internal interface IShellViewProvider
    {
        /// <summary>The hosted shell view, or null while there is none.</summary>
        IShellView GetShellView();
    }
}
