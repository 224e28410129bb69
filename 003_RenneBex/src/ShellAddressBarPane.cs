using System;

namespace RenneBex
{
    /// <summary>
    /// BreadCrumbBar is zero, the empty flag set, so HasFlag(BreadCrumbBar) is always true.
    /// </summary>
    [Flags]
    public enum ShellAddressBarPane
    {
        BreadCrumbBar = 0x00000000,
        History = 0x00000001,
        SearchEdit = 0x00000002
    }
}
