using System;

namespace RenneBex
{
    /// <summary>
    /// Panes of the ExplorerBrowser control.
    /// </summary>
    [Flags]
    public enum ExplorerPane
    {
        /// <summary>No pane; as the focused pane, the item view.</summary>
        None = 0,
        /// <summary>The navigation tree.</summary>
        Navigation = 0x1,
        /// <summary>The back, forward and up buttons.</summary>
        NavigationButtons = 0x2,
        AddressBar = 0x4,
        SearchBox = 0x8,
        /// <summary>The panes shown by default: navigation tree, address bar and search box.</summary>
        Default = 0x10
    }
}
