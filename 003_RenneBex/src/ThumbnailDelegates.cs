using System.Drawing;

namespace RenneBex
{
    /// <summary>
    /// Receives a thumbnail fetched in the background: the thumbnail in the requested size, the
    /// bitmap it was made from and the caller's state.
    /// </summary>
    public delegate void GetThumbnailCallback(Image thumbnail, Bitmap source, object userState);

    /// <summary>
    /// Called when the shell has no thumbnail for a file; the handler may supply one of the desired
    /// size, or leave the bitmap null.
    /// </summary>
    public delegate void ThumbnailUnavailableHandler(string path, Size desiredSize, out Bitmap thumbnail);
}
