/*
 * A flag set of item states with one bit each, so states combine, e.g. Selected | Focus = 17.
 */
using System;

namespace RenneBex
{
    [Flags]
    public enum CustomDrawState
    {
        Selected = 1,
        Grayed = 2,
        Disabled = 4,
        Checked = 8,
        Focus = 16,
        Default = 32,
        Hot = 64,
        Marked = 128,
        Indeterminate = 256,
        ShowKeyboardCues = 512
    }
}
