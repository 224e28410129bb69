/*
 * Holds the options for one thumbnail request: the wanted size, whether an icon may stand in for a
 * thumbnail, and an optional handler called when no thumbnail is found.
 */
using System.Drawing;

namespace RenneBex
{
	public struct GetThumbnailArgs
	{
		public bool IconInstead;
		public Size DesiredSize;
		public ThumbnailUnavailableHandler OnThumbnailUnavailable;
		/// <summary>Only a thumbnail the shell has cached is wanted.</summary>
		public bool CachedOnly;
		/// <summary>The item's icon is wanted, not a thumbnail.</summary>
		public bool IconOnly;

		/// <summary>
		/// Allows an icon at 64x64, leaves the handler null and both flags false.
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
			CachedOnly = false;
			IconOnly = false;
		}

		/// <summary>
		/// Sets the first three fields through the shorter constructor, then overwrites the two
		/// flags it set to false.
		/// </summary>
		public GetThumbnailArgs(Size pDesiredSize, bool pIconInstead, ThumbnailUnavailableHandler pThumbnailUnavailable, bool pCachedOnly, bool pIconOnly)
			: this(pDesiredSize, pIconInstead, pThumbnailUnavailable)
		{
			CachedOnly = pCachedOnly;
			IconOnly = pIconOnly;
		}
	}
}
