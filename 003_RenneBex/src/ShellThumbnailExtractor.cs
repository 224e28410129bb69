/*
 * Turns shell items into managed Bitmaps, either synchronously or on a worker pool. A single
 * lazily created instance picks one extractor by OS version, and that extractor yields a native
 * bitmap handle. The handle is converted to a Bitmap, keeping partial alpha where it is found, and
 * is then deleted. With an unavailable handler, the first attempt forbids icons so the handler can
 * supply an image before any icon is fetched. Asynchronous requests share one static pool and are
 * grouped by tag.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using RenneBex;

namespace RenneBex
{
	internal class ShellThumbnailExtractor
	{
		private static ShellThumbnailExtractor m_Instance;
		private IThumbnailExtractor m_ThumbnailExtractor;
		/// <summary>
		/// Created by the first asynchronous request and shared by all of them; tag termination
		/// reaches it through a static method.
		/// </summary>
		private static WorkerThreadPool m_WorkerThreadPool;

		public static ShellThumbnailExtractor Instance
		{
			get { return m_Instance == null ? m_Instance = new ShellThumbnailExtractor() : m_Instance; }
		}

		private IThumbnailExtractor GetThumbnailExtractor()
		{
			// The choice is made once and cached: Vista or later uses IShellItemImageFactory,
			// earlier systems use IExtractImage.
			if (m_ThumbnailExtractor == null)
			{
				if (OSVersion.IsVistaOrLater)
					m_ThumbnailExtractor = new ImageFactoryThumbnailExtractorImpl();
				else
					m_ThumbnailExtractor = new ExtractImageThumbnailExctractorImpl();
			}

			return m_ThumbnailExtractor;
		}

		/// <summary>
		/// Returns true at the first pixel whose alpha lies strictly between 0 and 255. Non-32-bit
		/// formats give false, and so do images whose pixels are only fully opaque or fully
		/// transparent. For example, one pixel with alpha 128 is enough, while an image of only 0
		/// and 255 alphas is scanned to the end.
		/// </summary>
		private static bool BitmapHasAlpha(BitmapData bmpData)
		{
			if (bmpData.PixelFormat != PixelFormat.Format32bppArgb && bmpData.PixelFormat != PixelFormat.Format32bppRgb)
				return false;

			for (int lY = 0; lY < bmpData.Height; lY++)
				for (int lX = 0; lX < bmpData.Width; lX++)
				{
					Color pixel = Color.FromArgb(Marshal.ReadInt32(bmpData.Scan0, bmpData.Stride * lY + 4 * lX));
					if (pixel.A > 0 & pixel.A < 255)
						return true;
				}

			return false;
		}

		/// <summary>
		/// Copies row by row, moving |target stride| bytes per row and advancing each side by its
		/// own stride, so rows line up even when the strides differ. The source must have at least
		/// the target's height and row width.
		/// </summary>
		private static void CopyBitmapData(BitmapData sourceData, BitmapData targetData)
		{
			int lOffsetSource = 0;
			int lOffsetDest = 0;
			for (int lScanline = 0; lScanline < targetData.Height; ++lScanline)
			{
				IntPtr p;
				IntPtr p2;
				// The offset is added at the process's pointer width, so 64-bit addresses are not
				// truncated.
				if (IntPtr.Size == 4)
				{
					p = sourceData.Scan0;
					p2 = targetData.Scan0;
					p = (IntPtr)(p.ToInt32() + lOffsetSource);
					p2 = (IntPtr)(p2.ToInt32() + lOffsetDest);
				}
				else
				{
					p = sourceData.Scan0;
					p2 = targetData.Scan0;
					p = (IntPtr)(p.ToInt64() + lOffsetSource);
					p2 = (IntPtr)(p2.ToInt64() + lOffsetDest);
				}
				ShellApi.NativeMethods.CopyMemory(p2, p, Math.Abs(targetData.Stride));
				lOffsetSource = lOffsetSource + sourceData.Stride;
				lOffsetDest = lOffsetDest + targetData.Stride;
			}
		}

		/// <summary>
		/// Copies the locked source pixels raw into a new Format32bppArgb bitmap, so their alpha
		/// bytes act as real alpha; this is done only when partial alpha is found. Otherwise a
		/// fresh bitmap is made from the handle. In both cases one fixed colour is then made
		/// transparent.
		/// </summary>
		private static Bitmap GetBitmapFromHBitmap(IntPtr nativeHBitmap)
		{
			Bitmap bmpInvalidAlpha = null;
			Bitmap bmpValidAlpha = null;
			BitmapData bmpDataSourceInvalidAlpha = null;
			BitmapData bmpDataDestValidAlpha = null;
			try
			{
				bmpInvalidAlpha = System.Drawing.Image.FromHbitmap(nativeHBitmap);
				bmpDataSourceInvalidAlpha = bmpInvalidAlpha.LockBits(new Rectangle(0, 0, bmpInvalidAlpha.Width, bmpInvalidAlpha.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bmpInvalidAlpha.PixelFormat);

				if (BitmapHasAlpha(bmpDataSourceInvalidAlpha))
				{
					bmpValidAlpha = new Bitmap(bmpInvalidAlpha.Width, bmpInvalidAlpha.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					bmpDataDestValidAlpha = bmpValidAlpha.LockBits(new Rectangle(0, 0, bmpInvalidAlpha.Width, bmpInvalidAlpha.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

					CopyBitmapData(bmpDataSourceInvalidAlpha, bmpDataDestValidAlpha);
				}
			}
			finally
			{
				if (bmpInvalidAlpha != null)
				{
					if (bmpDataSourceInvalidAlpha != null)
						bmpInvalidAlpha.UnlockBits(bmpDataSourceInvalidAlpha);
					bmpInvalidAlpha.Dispose();
				}

				if (bmpValidAlpha != null)
					if (bmpDataDestValidAlpha != null)
						bmpValidAlpha.UnlockBits(bmpDataDestValidAlpha);
			}

			if (bmpValidAlpha == null)
				bmpValidAlpha = System.Drawing.Image.FromHbitmap(nativeHBitmap);

			bmpValidAlpha.MakeTransparent(Color.FromArgb(13, 11, 12));

			return bmpValidAlpha;
		}

		/// <summary>
		/// Any exception from the alpha-keeping path is swallowed and replaced by a plain
		/// conversion, where MakeTransparent picks its own default colour.
		/// </summary>
		internal static Image FromHbitmap(IntPtr pHBitmap, Size pSize)
		{
			Bitmap lRetval = null;
			
			try
			{
				lRetval = GetBitmapFromHBitmap(pHBitmap);				
			}
			catch (Exception) { }

			if (lRetval == null)
			{
				Bitmap lRetval2;
				lRetval2 = System.Drawing.Image.FromHbitmap(pHBitmap);
				lRetval2.MakeTransparent();

				lRetval = lRetval2;
			}

			return lRetval;
		}

		public Bitmap GetThumbnail(string pPath, GetThumbnailArgs pArgs)
		{
			if (string.IsNullOrEmpty(pPath))
				throw new ArgumentException("Path must be supplied");

			return GetThumbnail(ItemIdList.Parse(pPath), pArgs);
		}

		public Bitmap GetThumbnail(ItemIdList pItemIdList, GetThumbnailArgs pArgs)
		{
			if (pItemIdList == null)
				throw new ArgumentException("A valid ItemIdList must be supplied");

			if (pItemIdList.IsInvalid)
				throw new ArgumentException("A valid ItemIdList must be supplied");

			// A zero or negative width or height replaces both with 200, so (0, 64) becomes (200,
			// 200); the handler still receives the original DesiredSize.
			Size lSize = pArgs.DesiredSize;
			if (lSize.Width <= 0 || lSize.Height <= 0)
			{
				lSize.Width = 200;
				lSize.Height = 200;
			}

			IntPtr lHBITMAP = IntPtr.Zero;

			// With a handler, the first attempt forbids icons so the handler gets its chance
			// before an icon is fetched.
			if (pArgs.OnThumbnailUnavailable == null)
				lHBITMAP = GetThumbnailExtractor().GetHBitmap(pItemIdList, lSize, pArgs.IconInstead);
			else
				lHBITMAP = GetThumbnailExtractor().GetHBitmap(pItemIdList, lSize, false);

			try
			{
				Bitmap lRetval;

				if (lHBITMAP != IntPtr.Zero)
				{
					// The result is a new Bitmap copied from the converted image, which is then
					// disposed.
					using (Image lImage = FromHbitmap(lHBITMAP, lSize))
						lRetval = new Bitmap(lImage);
				}
				else
				{
					if (pArgs.OnThumbnailUnavailable == null)
						lRetval = null;
					else
					{
						Bitmap bmp = null;
						pArgs.OnThumbnailUnavailable(pItemIdList.Path, pArgs.DesiredSize, out bmp);

						// A handler bitmap is returned as is; only when the handler gives null and
						// icons are allowed is a second extraction made.
						if (bmp != null)
							lRetval = bmp;
						else if (pArgs.IconInstead)
						{
							// Reached only when the first handle was zero, so overwriting it loses
							// nothing; finally then deletes this second handle.
							lHBITMAP = GetThumbnailExtractor().GetHBitmap(pItemIdList, lSize, pArgs.IconInstead);

							if (lHBITMAP != IntPtr.Zero)
							{
								using (Image lImage = FromHbitmap(lHBITMAP, lSize))
									lRetval = new Bitmap(lImage);
							}
							else
								lRetval = null;
						}
						else
							lRetval = null;
					}
				}

				return lRetval;
			}
			finally
			{
				// The native handle is deleted on every path, including when conversion throws.
				if (lHBITMAP != IntPtr.Zero)
					ShellApi.NativeMethods.DeleteObject(lHBITMAP);
			}
		}

		/// <summary>
		/// The caller owns the returned handle and must delete it. The size is passed unchecked.
		/// </summary>
		/// <summary>
		/// Extracts the thumbnail on the extractor's own worker pool and passes it (null if there is none) to
		/// <paramref name="pCallback"/> on <paramref name="pContext"/>. The work is queued under <paramref name="pTag"/>.
		/// </summary>
		public void GetThumbnailAsync(System.Threading.SynchronizationContext pContext, ItemIdList pItemIdList, GetThumbnailArgs pArgs, Action<Image> pCallback, int pTag)
		{
			if (ItemIdList.IsNullOrInvalid(pItemIdList))
				throw new ArgumentException("A valid ItemIdList must be supplied");

			// The id list is copied, so the request does not depend on the caller keeping its own.
			Bitmap[] lResult = new Bitmap[1];
			GUIWaitCallbackWorkItem lWorkItem = new GUIWaitCallbackWorkItem(new ItemIdList(pItemIdList), pTag, pContext,
				delegate(object pState)
				{
					// The copied id list arrives as the work item's state and is disposed once
					// extraction ends.
					using (ItemIdList lItemIdList = (ItemIdList)pState)
						lResult[0] = GetThumbnail(lItemIdList, pArgs);
				},
				delegate(object pSender, GUIWorkItemCompletedEventArgs e) { pCallback(lResult[0]); });

			if (m_WorkerThreadPool == null)
				m_WorkerThreadPool = new WorkerThreadPool(true);
			m_WorkerThreadPool.AddWorkItem(lWorkItem);
		}

		/// <summary>
		/// Stops the queued and running thumbnail requests of the given tag.
		/// </summary>
		public static void TerminateWorkItemsForTag(int pTag)
		{
			// Does nothing until an asynchronous request has created the pool.
			if (m_WorkerThreadPool != null)
				m_WorkerThreadPool.TerminateWorkItemsForTag(pTag);
		}

		internal IntPtr GetThumbnailAsHBitmap(ItemIdList pItemIdList, GetThumbnailArgs pArgs)
		{
			if (pItemIdList == null)
				throw new ArgumentException("A valid ItemIdList must be supplied");

			if (pItemIdList.IsInvalid)
				throw new ArgumentException("A valid ItemIdList must be supplied");
		
			// No size substitution and no handler step: DesiredSize and IconInstead go straight to
			// the extractor.
			return GetThumbnailExtractor().GetHBitmap(pItemIdList, pArgs.DesiredSize, pArgs.IconInstead);
		}
	}
}
