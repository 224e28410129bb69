namespace RenneBex
{
    public partial class ShellBrowserBase
    {
        /// <summary>
        /// Outcome of one step of enumerating the active folder.
        /// </summary>
        public enum AsyncResult
        {
            /// <summary>The next object is the active object.</summary>
            Normal = 1,
            /// <summary>The folder has no more objects.</summary>
            Free = 2,
            /// <summary>There is no folder to enumerate.</summary>
            ErrorFolderNotFound = 3,
            /// <summary>Access to the folder was denied.</summary>
            ErrorUnauthorizedAccess = 4
        }
    }
}
