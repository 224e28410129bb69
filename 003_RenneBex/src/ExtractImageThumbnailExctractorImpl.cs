/*
 * Gets a thumbnail bitmap handle for a shell item through IExtractImage. A ShellBrowserBase is set
 * to the item's absolute id list and asked for the interface. GetLocation passes the size and
 * flags, then Extract produces the handle. A missing interface or a failing result gives
 * IntPtr.Zero, and the COM object is released on every path.
 */
using System;
using System.Runtime.InteropServices;
using RenneBex;

namespace RenneBex
{
	class ExtractImageThumbnailExctractorImpl : IThumbnailExtractor
	{
		private const int E_PENDING = unchecked((int)0x8000000A);

		public IntPtr GetHBitmap(ItemIdList pItemIdList, System.Drawing.Size pSize, bool pIconInstead)
		{
			IntPtr lHBITMAP = IntPtr.Zero;
			using (ShellBrowserBase lUpper = new ShellBrowserBase())
			{
				lUpper.AbsoluteItemIdList = pItemIdList;

				IExtractImage lExtractImage = lUpper.GetUIObject(ShellApi.IID_IExtractImage) as IExtractImage;

				try
				{
					if (lExtractImage == null)
						return IntPtr.Zero;

					int lResult;
					int lPriority = 2;
					int lFlags = (int)(EIEIFLAG.IEIFLAG_ASPECT | EIEIFLAG.IEIFLAG_SCREEN | EIEIFLAG.IEIFLAG_QUALITY);
					SIZE lSize = new SIZE(pSize.Width, pSize.Height);
					System.Text.StringBuilder lLocation = new System.Text.StringBuilder(260);

					// GetLocation runs before Extract, and the 260 passed matches the buffer's
					// capacity; an E_PENDING result still goes on to Extract.
					lResult = lExtractImage.GetLocation(lLocation, 260, ref lPriority, ref lSize, 24, ref lFlags);
					if (!ShellApi.Succeeded(lResult) && lResult != E_PENDING)
						return IntPtr.Zero;

					using (new ChangeErrorMode(ErrorModes.FailCriticalErrors))
					{
						IntPtr lPointer;

						lResult = lExtractImage.Extract(out lPointer);
						if (ShellApi.Failed(lResult))
							lPointer = IntPtr.Zero;
						else
							lHBITMAP = lPointer;
					}
				}
				finally
				{
					if (lExtractImage != null && Marshal.IsComObject(lExtractImage))
						Marshal.ReleaseComObject(lExtractImage);
				}
			}

			return lHBITMAP;
		}
	}
}
