using System;

namespace RenneBex
{
    /// <summary>
    /// State bits of a ShellTreeNode.
    /// </summary>
    [Flags]
    internal enum NodeFlags
    {
        Cut = 0x1,
        FullPathInfoSet = 0x2,
        IconOverlayInfoSet = 0x4,
        IsEnumerable = 0x8,
        IsFolder = 0x10,
        /// <summary>The children were enumerated.</summary>
        ChildrenLoaded = 0x20,
        BrowserAssigned = 0x40,
        /// <summary>The node drops its children when it is collapsed.</summary>
        Removable = 0x80
    }
}
