using System;
using System.Drawing;

namespace RenneBex
{
    /// <summary>
    /// One way of getting a thumbnail from the shell (IExtractImage, IShellItemImageFactory).
    /// </summary>
    internal interface IThumbnailExtractor
    {
        /// <summary>
        /// Returns an HBITMAP of the thumbnail (the caller deletes it), or IntPtr.Zero. With
        /// pIconInstead the item's icon is returned when it has no thumbnail.
        /// </summary>
        IntPtr GetHBitmap(ItemIdList pItemIdList, Size pSize, bool pIconInstead);
    }

    internal static class ThumbnailExtractorExtensions
    {
        /// <summary>
        /// The thumbnail as an image of the given size, plus the bitmap it was made from; null when
        /// the extractor has none.
        /// </summary>
        internal static Image GetImage(this IThumbnailExtractor pExtractor, ItemIdList pItemIdList, Size pSize, bool pIconInstead, out Bitmap pBitmapSource)
        {
            pBitmapSource = null;
            IntPtr hBitmap = pExtractor.GetHBitmap(pItemIdList, pSize, pIconInstead);
            if (hBitmap == IntPtr.Zero)
                return null;
            try
            {
                return ShellControlHelper.FromHbitmap(hBitmap, pSize, out pBitmapSource);
            }
            finally
            {
                ShellApi.NativeMethods.DeleteObject(hBitmap);
            }
        }
    }
}
