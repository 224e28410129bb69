namespace RenneBex
{
    /// <summary>
    /// An item of the library's controls (list item, tree node, browser item) that stands for a
    /// shell object.
    /// </summary>
    public interface IShellItem
    {
        /// <summary>The file system path (or parsing name) of the shell object.</summary>
        string FullPath { get; }
    }
}
