namespace RenneBex
{
    /// <summary>
    /// An item that can be shown as the target of a drag and drop operation.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>Shows or removes the drop highlight of the item.</summary>
        bool IsDropTarget { set; }
    }
}
