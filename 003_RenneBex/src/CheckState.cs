namespace RenneBex
{
    /// <summary>
    /// Check state of a list item or tree node; the value is the index of its state image.
    /// </summary>
    public enum CheckState
    {
        None = 0,
        Disabled = 1,
        Checked = 2,
        UnChecked = 3,
        Grayed = 4
    }
}
