using System.Drawing;

namespace RenneBex
{
	/// <summary>
	/// Options for a thumbnail request. A zero or negative size is replaced by 200x200 when the
	/// request is made.
	/// </summary>
	public struct GetThumbnailArgs
	{
		public bool IconInstead;
		public Size DesiredSize;
		public ThumbnailUnavailableHandler OnThumbnailUnavailable;

		/// <summary>
		/// A new struct leaves the handler null, so the icon fallback applies straight away.
		/// </summary>
		public static GetThumbnailArgs Default()
		{
			GetThumbnailArgs lRetval = new GetThumbnailArgs();
			lRetval.IconInstead = true;
			lRetval.DesiredSize = new Size(64, 64);
			return lRetval;
		}
		
		public GetThumbnailArgs(Size pDesiredSize, bool pIconInstead, ThumbnailUnavailableHandler pThumbnailUnavailable)
		{
			DesiredSize = pDesiredSize;
			IconInstead = pIconInstead;
			OnThumbnailUnavailable = pThumbnailUnavailable;
		}
	}
}
