namespace RenneBex
{
    /// <summary>
    /// An absolute id list of a shell object, as held by an id list collection.
    /// </summary>
    public interface ICysarenItemIdList
    {
        /// <summary>The file system path of the object, or an empty string.</summary>
        string Path { get; }
    }

    public partial class ItemIdList : ICysarenItemIdList
    {
    }
}
