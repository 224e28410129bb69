/*
 * Produces a thumbnail image for a shell item given by an absolute item ID list. A thread
 * procedure unpacks a ThumbnailInfo, builds an instance from its size, icon flag and ID list,
 * extracts the image, and hands both outputs plus the caller's state to the callback. The
 * extractor is created lazily and kept in a static field shared across instances.
 */
using System;
using System.Drawing;

using RenneBex;

namespace RenneBex
{
	internal class ShellThumbnail
	{
		private Size	m_Size;

		private bool	m_IconsInstead;

		private	ItemIdList		m_AbsoluteItemIdList;

		private static IThumbnailExtractor m_ThumbnailExtractor;

		internal ItemIdList AbsoluteItemIdList
		{ get { return m_AbsoluteItemIdList; }
		  set { m_AbsoluteItemIdList = value; }
		}

		public ShellThumbnail(Size pSize, bool pIconsInstead, ItemIdList pAbsoluteItemIdList)
		{
			m_Size					= pSize;
			m_IconsInstead			= pIconsInstead;
			m_AbsoluteItemIdList	= pAbsoluteItemIdList;
		}

		internal static void ThumbnailThreadProc(Object pThumbInfo)
		{
			ThumbnailInfo	thumbInfo = (ThumbnailInfo)pThumbInfo;

			Bitmap	bitmap = null;

			// Without a callback there is nowhere to deliver the result, so no extraction is done.
			if( thumbInfo.Callback != null)
			{
				ShellThumbnail thisInstance = new ShellThumbnail(
						thumbInfo.Size,
						thumbInfo.IconsAsThumbnail,	
						thumbInfo.AbsoluteItemIdListPtr);

				Image bmp = thisInstance.GetThumbnailBitmap(out bitmap);

				thumbInfo.Callback( bmp, bitmap, thumbInfo.State);
			}
		}

		internal Image GetThumbnailBitmap(out Bitmap		pBitmapSource)
		{
			return this.GetThumbnailExtractor().GetImage(
				m_AbsoluteItemIdList,
				m_Size, 
				m_IconsInstead,
                out pBitmapSource);
		}
	
		private IThumbnailExtractor GetThumbnailExtractor()
		{
			// Picks the image-factory implementation on Vista or later, otherwise the
			// extract-image one.
			if( m_ThumbnailExtractor == null)
			{			
				if( ShellBrowser.IsVistaOrLater == true)
				{
					m_ThumbnailExtractor = new ImageFactoryThumbnailExtractorImpl();
				}else
				{
					m_ThumbnailExtractor = new ExtractImageThumbnailExctractorImpl();
				}
			}			
 
			return m_ThumbnailExtractor;
		}

	}
}
