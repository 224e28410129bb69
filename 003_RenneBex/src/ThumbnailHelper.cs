/*
 * Produces a thumbnail for a shell item. On Vista or later it first asks an
 * IShellItemImageFactory, and it falls back to IExtractImage when there is no factory or the
 * factory gives no bitmap. GetTheThumbnail takes its argument as object, unpacks a ThumbnailInfo,
 * builds the factory from the item's ID list and hands the image to the info's callback.
 * GetThumbnailBitmap frees every HBITMAP it obtains. It also releases the IExtractImage passed to
 * it, so the caller gives up that reference.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RenneBex
{
	internal class ThumbnailHelper
	{
		const int E_PENDING = unchecked( (int) 0x8000000A );

		internal static void GetTheThumbnail( object pThumbInfo )
		{
			ThumbnailInfo ti = (ThumbnailInfo) pThumbInfo;
			Bitmap temp = null;
			// Returns before any COM object is created when nobody would receive the image.
			if ( ti.Callback == null )
				return;
			IShellItemImageFactory thumbFactory = GetIThumbnailProvider( ti.AbsoluteItemIdListPtr );
			try
			{
				Image image = GetThumbnailBitmap( ti.Size, ti.IExtractImage, thumbFactory, out temp, ti.IconsAsThumbnail );
				ti.Callback( image, temp, ti.State );
			}
			finally
			{
				// Sits in finally, so the factory is released even if the callback throws.
				if ( thumbFactory != null && Marshal.IsComObject( thumbFactory ) ) Marshal.ReleaseComObject( thumbFactory );
			}
		}

		internal static IShellItemImageFactory GetIThumbnailProvider( IntPtr ptr )
		{
			// Returns null before Vista, which leaves GetThumbnailBitmap with only the extractor
			// path.
			if ( ! ShellBrowser.IsVistaOrLater ) return null;
			IShellItemNative item = null;
			VistaControl.SHCreateItemFromIDList( ptr, ShellApi.IID_IShellItemImageFactory, out item );
			IShellItemImageFactory factory = item as IShellItemImageFactory;
			return factory;
		}


		internal static Image GetThumbnailBitmap( Size pSize, IExtractImage pIExtractImage,
			IShellItemImageFactory pThumbFactory, out Bitmap pBitmapSource )
		{
			// This overload always allows the icon fallback.
			return GetThumbnailBitmap( pSize, pIExtractImage, pThumbFactory, out pBitmapSource, true );
		}
		internal static Image GetThumbnailBitmap( Size pSize, IExtractImage pIExtractImage,
			IShellItemImageFactory pThumbFactory, out Bitmap pBitmapSource, bool pUseIcons )
		{
			pBitmapSource = null;
			if ( pIExtractImage == null && ShellBrowser.IsVistaOrLater == false )
				return null;

			IntPtr hbmp = IntPtr.Zero;
			try
			{
				SIZE sz = new SIZE();
				// If either side is non-positive, both sides become 200. For example, (0,150)
				// becomes 200x200.
				if(pSize.Width <= 0 || pSize.Height <= 0)
				{
					pSize.Width = 200;
					sz.cx = 200;
					pSize.Height = 200;
					sz.cy = 200;
				}
				else
				{
					sz.cx = pSize.Width;
					sz.cy = pSize.Height;
				}

				int result = 0;
				bool sizeChanged = false;
				if(pThumbFactory != null)
				{
					SIIGBF options = SIIGBF.SIIGBF_THUMBNAILONLY;
					try
					{
						pThumbFactory.GetImage( sz, options, out hbmp );
					}
					catch ( Exception ex )
					{
						// COM or argument errors retry with RESIZETOFIT, capped at 255 per side
						// (300x120 becomes 255x255). When icons are off, hbmp stays zero and the
						// extractor path runs instead. Any other exception except
						// FileNotFoundException is rethrown.
						if ( ex is COMException || ex is ArgumentException )
						{
							if ( pUseIcons )
							{
								if ( sz.cx > 255 || sz.cy > 255 )
								{
									sizeChanged = true;
									sz.cx = sz.cy = 255;
								}
								pThumbFactory.GetImage( sz, SIIGBF.SIIGBF_RESIZETOFIT, out hbmp );
							}
						}
						else if ( ex is FileNotFoundException )
						{
							return null;
						}
						else
							throw;
					}

					if ( hbmp != IntPtr.Zero )
					{
						Image tempImage = ShellControlHelper.FromHbitmap( hbmp, new Size( sz.cx, sz.cy ), out pBitmapSource );
						// Scales back to the requested size, so the tolerance checks below pass
						// and the image is returned.
						if ( sizeChanged )
						{
							sz.cx = pSize.Width;
							sz.cy = pSize.Height;
							tempImage = new Bitmap( tempImage, pSize );
						}

						// Images more than 1% too large are requested again. For 100x100 requested
						// and 300 tall, the integer quotient 100/300 is 0, so sz.cx becomes
						// 300/100*100 = 300.
						if ( tempImage.Height > pSize.Height * 1.01 )
						{
							if ( pSize.Height / tempImage.Height == 0 )
								sz.cx = tempImage.Height / pSize.Height * pSize.Width;
							else
								sz.cx = pSize.Height / tempImage.Height * pSize.Width;
						}
						else if ( tempImage.Width > pSize.Width * 1.01 )
						{
							if ( pSize.Width / tempImage.Width == 0 )
								sz.cy = tempImage.Width / pSize.Width * pSize.Height;
							else
								sz.cy = pSize.Width / tempImage.Width * pSize.Height;
						}
						else
							return tempImage;

						// Frees the first bitmap before hbmp is reused; otherwise finally would
						// free only the second.
						ShellApi.NativeMethods.DeleteObject( hbmp );
						hbmp = IntPtr.Zero;
						// If this retry yields no bitmap, the first image is returned.
						result = pThumbFactory.GetImage( sz, options, out hbmp );
						if ( hbmp != IntPtr.Zero )
							tempImage = ShellControlHelper.FromHbitmap( hbmp, new Size( sz.cx, sz.cy ), out pBitmapSource );
						return tempImage;
					}
				}

				if ( pIExtractImage == null )
					return null;
				int itemPriority = (int)EIEIPRIORITY.IEI_PRIORITY_MAX;
				EIEIFLAG flags = EIEIFLAG.IEIFLAG_SCREEN |
					EIEIFLAG.IEIFLAG_QUALITY |
					EIEIFLAG.IEIFLAG_ASPECT;

				int itemFlags = (int) flags;
				// string is allocated to receive file path
				StringBuilder sb = new StringBuilder( 260 );
				result = pIExtractImage.GetLocation( sb, 260, ref itemPriority, ref sz, 24, ref itemFlags );
				// E_PENDING counts as acceptable here; any other failure returns null.
				if ( ShellApi.Succeeded( result ) == false && result != E_PENDING )
				{
					return null;
				}

				// Disposed in finally even when Extract throws.
				ChangeErrorMode cem = new ChangeErrorMode( ErrorModes.FailCriticalErrors );
				try
				{
					hbmp = IntPtr.Zero;
					result = pIExtractImage.Extract( out hbmp );
					if ( hbmp != IntPtr.Zero && ShellApi.Succeeded( result ) )
					{
						Image img = ShellControlHelper.FromHbitmap( hbmp, pSize, out pBitmapSource );
						return img;
					}
					else
						return null;
				}
				finally
				{
					cem.Dispose();
				}
			}
			finally
			{
				// Runs on every exit, including early returns and rethrown exceptions.
				if(hbmp != System.IntPtr.Zero)
				{
					ShellApi.NativeMethods.DeleteObject(hbmp);
				}

				if(pIExtractImage != null && Marshal.IsComObject(pIExtractImage))
				{
					Marshal.ReleaseComObject(pIExtractImage);
				}
			}
		}
	}
}
