using System;

namespace RenneBex
{
    /// <summary>
    /// Options for showing a shell context menu.
    /// </summary>
    [Flags]
    public enum ShellContextMenuOptions
    {
        None = 0,
        /// <summary>The before and after command events are raised.</summary>
        Events = 0x1,
        /// <summary>The extended verbs are shown too (as with Shift held).</summary>
        Extended = 0x2,
        /// <summary>Commands that change the items (rename, delete, cut, paste) are left out.</summary>
        ReadOnly = 0x4,
        /// <summary>The menu is the background menu of the one folder given (its view object), not its item menu.</summary>
        Background = 0x8
    }
}
