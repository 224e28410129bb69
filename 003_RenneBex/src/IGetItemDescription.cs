

namespace RenneBex
{
    /// <summary>
    /// This interface provides methods to get descriptions of shell items like files or folders.
    /// </summary>
    public interface IGetItemDescription
    {
        /// <summary>
        /// Gets the description of a shell item, for example the version info and the type of a file.
        /// </summary>
        /// <param name="pItem">Shell item, for example a file or folder.</param>
        /// <returns>Description of the item.</returns>
        string GetItemDescription(IShellItem pItem);
    }
}
