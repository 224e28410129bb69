namespace RenneBex
{
    /// <summary>
    /// How two id lists are compared by ItemIdList.Equals and CompareTo.
    /// </summary>
    public enum ItemIdListComparison
    {
        /// <summary>The shell folder compares the items.</summary>
        Default = 0,
        /// <summary>The file system paths are compared when both have one.</summary>
        AbsolutePath = 1,
        /// <summary>The items are compared as they are displayed.</summary>
        Display = 2,
        Description = 3,
        /// <summary>The folders the items are browsed in are compared.</summary>
        BrowsingFolder = 4,
        /// <summary>The bytes of the id lists are compared.</summary>
        ItemIdListSensitive = 5,
        /// <summary>The link targets of the items are compared.</summary>
        RefersToTheSameFolder = 6,
        /// <summary>The file system paths are compared when both have one.</summary>
        ToFileSystem = 7
    }
}
