using System.ComponentModel;

namespace RenneBex
{
    /// <summary>
    /// Callbacks of the native explorer browser wrapper to the ExplorerBrowser control that hosts it.
    /// </summary>
    internal interface IExplorerBrowserHost
    {
        /// <summary>The default command (double click, Enter) is about to run on the selection; may be cancelled.</summary>
        void DefaultAction(CancelEventArgs e);

        void FullRefresh();

        /// <summary>The browser has navigated to the folder.</summary>
        void NavigationCompleted(ItemIdList folderIdList);

        /// <summary>Shows or hides the panes the host draws itself.</summary>
        void SetPaneVisibility();

        /// <summary>The state of the view changed (selection, focus, ...).</summary>
        void StateChanged(CDBOSC state);

        /// <summary>The view object of the browser was exchanged.</summary>
        void ViewChanged();
    }
}
