namespace RenneBex
{
    /// <summary>
    /// Holds the result of a GUI work item for its completed event args.
    /// </summary>
    internal sealed class WorkItemResult
    {
        internal object Value;
    }
}
