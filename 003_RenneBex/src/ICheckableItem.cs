namespace RenneBex
{
    /// <summary>
    /// A list item or tree node with a check box.
    /// </summary>
    public interface ICheckableItem
    {
        CheckState CheckState { get; set; }

        /// <summary>Checks an unchecked or grayed item and unchecks a checked one.</summary>
        void InvertCheckState();

        /// <summary>Reads the check state again from the control's check box mode.</summary>
        void RefreshCheckState();
    }

    /// <summary>
    /// Operations shared by the list items and tree nodes of the shell controls.
    /// </summary>
    public interface IRenneBexItemOperations
    {
        /// <summary>Renames the shell object; false if it could not be renamed.</summary>
        bool Rename(string p_NewName);
    }

    /// <summary>
    /// Visual state shared by the list items and tree nodes of the shell controls.
    /// </summary>
    public interface IRenneBexItemVisuals
    {
        /// <summary>Whether the item is drawn ghosted because it was cut to the clipboard.</summary>
        bool Cut { get; set; }
    }
}
