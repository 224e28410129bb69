using System;

namespace RenneBex
{
    /// <summary>
    /// The IShellFolderNavigation interface implements navigation in a tree of IShellItems, which provides
    /// for example backwards/forwards/upwards navigation, move, remove and insert functions. Navigation functions use RANDOM 
    /// acccess to collections, and so may fail for collections with SEQUENTIAL access modes.
    /// </summary>
    public interface IShellFolderNavigation
    {
        /// <summary>
        /// Provides navigation down the hierarchy of IShellFolders
        /// </summary>
        /// <param name="pPathItem">Folder to navigate to... if null reloads the current folder content.</param>
        /// <returns>Returns true if the navigation was successful.</returns>
        bool NavigateFolder(IShellItem pPathItem);
        /// <summary>
        /// Provides backward navigation using the history of IShellFolders
        /// </summary>
        /// <returns>Returns true if the navigation was successful.</returns>
        bool GoBack();
        /// <summary>
        /// Like NavigateFolder and GoBack, these navigation members report their outcome as a bool.
        /// </summary>
        bool BrowseBack();
        bool GoForward();
        bool BrowseForward();
        bool Upwards();
        bool Refresh();
        string GetToolTipText(int index);
        /// <summary>
        /// Navigation uses random access to collections and may fail for sequential ones.
        /// </summary>
        Exception LastError { get; }
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        bool CanGoUp { get; }
        /// <summary>
        /// The folder that navigation works on. It can also be set directly.
        /// </summary>
        IShellFolder CurrentShellFolder { get; set; }
    }
}
