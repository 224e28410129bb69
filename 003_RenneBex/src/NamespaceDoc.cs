#region

using System;

#endregion

namespace RenneBex {
    /// <summary>
    ///   The Shell namespace. Used to group all types related to the Shell.
    /// </summary>
    [CLSCompliant(true)]
    internal class NamespaceDoc { }
}
