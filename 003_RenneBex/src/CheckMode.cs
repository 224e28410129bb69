namespace RenneBex
{
    /// <summary>
    /// Check boxes of the explorer browser and the shell system list (FWF_CHECKSELECT, FWF_AUTOCHECKSELECT).
    /// </summary>
    public enum CheckMode
    {
        Off = 0,
        /// <summary>Check boxes on every item.</summary>
        Checkboxes = 1,
        /// <summary>A check box appears on an item when it is hovered or selected.</summary>
        Translucent = 2
    }
}
