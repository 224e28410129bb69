using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using RenneBex.Com;

using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Security;
using GdiPlusPixelFormat = System.Drawing.Imaging.PixelFormat;
using WindowNative;

namespace RenneBex
{
	/// <summary>
	/// The ShellControlHelper provides helper functions for developing Explorer-like user interfaces using the 
	/// Shell components.
	/// </summary>
	public sealed class ShellControlHelper
	{
		/// <summary>
		/// All members are static, so the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private ShellControlHelper()
		{
		}

		/// <summary>
		/// Converts a value of the Windows Property-System, for example a date time or a file size, to a readable string. 
		/// </summary>
		/// <param name="pVariant">Value of the Windows Property-System.</param>
		/// <param name="pColumnType">SHCOLUMNID of the column, for example SHCOLUMNID.PKEY_SIZE for a file size column.</param>
		/// <returns>Returns a readable string by converting the Windows Property-System value which was passed in.</returns>
		public static string VariantToString(object pVariant, SHCOLUMNID pColumnType)
		{
			return PropertySystemHelper.VariantToString(pVariant, pColumnType);
		}

		/// <summary>
		/// Gets the currently used DPI.
		/// </summary>
		/// <returns>Returns the currently used DPI. When Windows is configured to use the standard 100% DPI settings, 96 is returned. In all other cases 120 or 144 may be returned.</returns>
		public static int GetCurrentDPI()
		{
			return DPIHelper.GetCurrentDPI();
		}

		/// <summary>
		/// Sets up the shell drag image for a data object, anchored at the current cursor position.
		/// A null data object does nothing.
		/// </summary>
		public static void CreateDragHelper(System.Runtime.InteropServices.ComTypes.IDataObject pForDataObject)
		{
			if (pForDataObject == null)
			{
				return;
			}

			object pDragSourceHelper = null;

			// Create a DragSourceHelper instance (there is none off Windows).
			pDragSourceHelper = OSVersion.IsWindows ? Activator.CreateInstance(System.Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true)) : null;

			if (pDragSourceHelper != null)
			{
				// Only IDragSourceHelper2 is used. If the created object does not expose it, no
				// drag image is set up.
				var pDragSourceHelper2 = pDragSourceHelper as IDragSourceHelper2;
				if (pDragSourceHelper2 != null)
				{
					pDragSourceHelper2.SetFlags(1);
					System.Drawing.Point ptMouse = Cursor.Position;
					pDragSourceHelper2.InitializeFromWindow(System.IntPtr.Zero, ref ptMouse, pForDataObject);
				}
			}
		}

		public static void SetEditableCaption(System.IntPtr pEditControlHandle, string pLabelText)
		{
			WindowNative.NativeMethods.SendMessage(pEditControlHandle, (int)WindowMsgs.WM_SETTEXT, IntPtr.Zero, pLabelText);
		}

		/// <summary>
		/// pLabelText always receives the full caption, even when there is no edit control. Drive
		/// captions are trimmed to the part before the last '(', which also drops the character
		/// just before it. For example, "Local Disk (C:)" gives pos 11 and the label becomes "Local
		/// Disk". The edit control is only updated when a trim happens.
		/// </summary>
		public static void SetEditableCaption(System.IntPtr pEditControlHandle, IShellItem pShellItem, string pCaption, ref string pLabelText)
		{
			pLabelText = pCaption;

			if (pEditControlHandle != IntPtr.Zero)
			{
				if (PathCollection.IsDrive(pShellItem.FullPath) == true)
				{
					int pos = pCaption.LastIndexOf('(');
					// A caption starting with '(' gives pos 0 and stays untrimmed, which also
					// keeps Substring from getting a length of -1.
					if (pos > 0)
					{
						pLabelText = pCaption.Substring(0, pos - 1);

						WindowNative.NativeMethods.SendMessage(pEditControlHandle, (int)WindowMsgs.WM_SETTEXT, IntPtr.Zero, pLabelText);
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty rectangle when GetWindowRect fails. Width is right minus left, so left
		/// 10 and right 110 give 100.
		/// </summary>
		internal static Rectangle GetWindowBounds(IntPtr pWindowHandle)
		{
			RECT rc = new RECT();
			bool Success = WindowNative.NativeMethods.GetWindowRect(pWindowHandle, ref rc);
			if (Success == true)
			{
				return new Rectangle(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);
			}

			return new Rectangle();
		}

		/// <summary>
		/// Converts an Hbitmap and a given size into a new GDI+ Bitmap object.
		/// </summary>
		/// <param name="pHBitmap">Pointer/handle of GDI bitmap.</param>
		/// <param name="pSize">Requested size of the image.</param>
		/// <returns>Returns a new GDI+ Bitmap image.</returns>
		public static Image FromHbitmap(IntPtr pHBitmap, Size pSize, out Bitmap pBitmapSource)
		{
			Image image = null;

			Bitmap BitmapSource = null;
			pBitmapSource = BitmapSource;
			try
			{
				image = FromHimage(pHBitmap, out pBitmapSource);
			}
			catch { }

			if (image == null)
			{
				Bitmap bmp = Image.FromHbitmap(pHBitmap);
				bmp.MakeTransparent();
				image = bmp;
			}

			if (image != null)
			{
				if (image.Width > pSize.Width || image.Height > pSize.Height)
				{
					Bitmap img = new Bitmap(image, pSize);
					image.Dispose();
					image = img;
				}
			}

			return image;
		}


		/// <summary>
		/// Only 32-bit formats are inspected. The result is true at the first pixel whose alpha
		/// lies strictly between 0 and 255. Images with only fully opaque or fully transparent
		/// pixels return false. The pixel offset is Stride * row + 4 * column, so row 2, column 3
		/// with stride 64 is byte 140.
		/// </summary>
		private static bool IsAlpha(BitmapData SourceData)
		{
			if (SourceData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb || SourceData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb)
			{
				// 32 Bit, check the alpha channel
				for (int i = 0; i < SourceData.Height; ++i)
				{
					for (int j = 0; j < SourceData.Width; ++j)
					{
						Color ThisColor = Color.FromArgb(Marshal.ReadInt32(SourceData.Scan0, SourceData.Stride * i + 4 * j));
						if (ThisColor.A > 0 && ThisColor.A < 255) // When there is a pixel with semi-transparenct color ...
						{
							return true;
						}
					}
				}
			}

			// Icon is either 24 bit images with AND-mask for transparency OR 
			// Icon is 32bit images with 1 bit alpha channel (Win2k/XP) => meaning complete Transparency only for all pixels with alpha = 0
			return false;
		}

		/// <summary>
		/// Rows are copied one at a time because the source and destination strides may differ.
		/// Each row copies the absolute destination stride in bytes.
		/// </summary>
		private static void CopyImage(BitmapData SourceData, BitmapData DestinaionData)
		{
			for (int i = 0, SourceY = 0, DestY = 0; i < DestinaionData.Height; ++i, SourceY += SourceData.Stride, DestY += DestinaionData.Stride)
			{
				IntPtr SourceScan;
				IntPtr DestinationScan;
				// The pointer arithmetic matches the process bitness, so 64-bit addresses are not
				// truncated to 32 bits.
				if (IntPtr.Size == 4)
				{
					SourceScan = new IntPtr(SourceData.Scan0.ToInt32() + SourceY);
					DestinationScan = new IntPtr(DestinaionData.Scan0.ToInt32() + DestY);
				}
				else
				{
					SourceScan = new IntPtr(SourceData.Scan0.ToInt64() + SourceY);
					DestinationScan = new IntPtr(DestinaionData.Scan0.ToInt64() + DestY);
				}

				ShellApi.NativeMethods.CopyMemory(DestinationScan, SourceScan, Math.Abs(DestinaionData.Stride));  // Matrix copy
			}
		}


		/// <summary>
		/// Returns a 32bppArgb copy when the bitmap has partial alpha. Otherwise it returns a plain
		/// conversion of the handle. Both bitmaps are unlocked in finally, before MakeTransparent
		/// touches them.
		/// </summary>
		private static Bitmap FromHimage(IntPtr hIcon, out Bitmap pBitmapSource)
		{
			pBitmapSource = null;
			BitmapData SourceData = null;
			BitmapData DestinationData = null;
			Bitmap img = null;
			Bitmap BmpOut = null;
			try
			{
				img = Image.FromHbitmap(hIcon);
				SourceData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, img.PixelFormat);
				if (IsAlpha(SourceData) == true)
				{
					BmpOut = new Bitmap(img.Width, img.Height, GdiPlusPixelFormat.Format32bppArgb);
					DestinationData = BmpOut.LockBits(new Rectangle(0, 0, img.Width, img.Height),
						System.Drawing.Imaging.ImageLockMode.WriteOnly,
						GdiPlusPixelFormat.Format32bppArgb);
					CopyImage(SourceData, DestinationData);
				}
			}
			finally
			{
				if (img != null)
				{
					if (SourceData != null)
					{
						img.UnlockBits(SourceData);
					}
				}

				if (BmpOut != null)
				{
					if (DestinationData != null)
					{
						BmpOut.UnlockBits(DestinationData);
					}
				}
			}


			if (BmpOut == null)
			{
				BmpOut = Image.FromHbitmap(hIcon);
			}

			// The same fixed colour is made transparent on both paths.
			if (BmpOut != null)
				BmpOut.MakeTransparent(Color.FromArgb(13, 11, 12));


			return BmpOut;
		}
	}
}
