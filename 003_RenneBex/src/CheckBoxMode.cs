namespace RenneBex
{
    /// <summary>
    /// Check boxes of the shell list and tree view.
    /// </summary>
    public enum CheckBoxMode
    {
        /// <summary>No check boxes.</summary>
        Off = 0,
        None = Off,
        /// <summary>Check boxes that each control keeps for itself.</summary>
        Simple = 1,
        Standard = Simple,
        Toggle = Simple,
        /// <summary>Check boxes kept in the selection list of the ShellControlConnector, shared by the connected controls.</summary>
        Synchronized = 2,
        Hierarchy = Synchronized,
        Select = Synchronized,
        /// <summary>Check boxes shared inside the application without a ShellControlConnector.</summary>
        AppInternalSynchronized = 3,
        /// <summary>Check boxes set by the application only.</summary>
        UserControlled = 4
    }
}
