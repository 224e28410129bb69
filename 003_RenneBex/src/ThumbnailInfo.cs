/*
 * A plain container for one thumbnail request: the item's id list, size, extractor, callback and
 * the caller's state.
 */
using System.Drawing;


namespace RenneBex
{
    internal class ThumbnailInfo
    {
        public ItemIdList AbsoluteItemIdListPtr;
        public bool IconsAsThumbnail;
        public object State;
        public GetThumbnailCallback Callback;
        public Size Size;
        public IExtractImage IExtractImage;
    }
}
