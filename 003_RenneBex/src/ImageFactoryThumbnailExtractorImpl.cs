/*
 * Gets a thumbnail bitmap handle from the item's IShellItemImageFactory, returning IntPtr.Zero
 * when the interface is missing or GetImage fails.
 */
using System;
using System.Drawing;

namespace RenneBex
{
	partial class ImageFactoryThumbnailExtractorImpl : IThumbnailExtractor
	{
		public IntPtr GetHBitmap(ItemIdList pItemIdList, Size pSize, bool pIconInstead)
		{
			IntPtr lHBITMAP = IntPtr.Zero;
			SIZE lSize = new SIZE(pSize.Width, pSize.Height);
			IShellItemImageFactory lImageFactory = pItemIdList.ShellItem as IShellItemImageFactory;

			if (lImageFactory == null)
				return IntPtr.Zero;

			SIIGBF lImageFlags = SIIGBF.SIIGBF_RESIZETOFIT;

			// When icons are not allowed, THUMBNAILONLY is added, so an item without a thumbnail
			// gives no image rather than its icon.
			if (!pIconInstead)
				lImageFlags |= SIIGBF.SIIGBF_THUMBNAILONLY;

			int lResult = lImageFactory.GetImage(lSize, lImageFlags, out lHBITMAP);

			if (!ShellApi.Succeeded(lResult))
				return IntPtr.Zero;

			return lHBITMAP;
		}
	}
}
