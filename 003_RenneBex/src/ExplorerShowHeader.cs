namespace RenneBex
{
    /// <summary>
    /// Column headers of the ExplorerBrowser's item view.
    /// </summary>
    public enum ExplorerShowHeader
    {
        /// <summary>Headers as the view shows them (in the details view).</summary>
        Show = 0,
        /// <summary>No headers in any view (FWF_NOHEADERINALLVIEWS).</summary>
        Hide = 1
    }
}
