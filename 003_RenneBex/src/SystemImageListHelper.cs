using System;
using System.Drawing.Drawing2D;
using System.Threading;
using RenneBex.IO;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace RenneBex
{
	/// <summary>
	/// Helper class to retrieve icons from the operating system.
	/// </summary>
	public class SystemImageListHelper : IDisposable
	{
		private SystemImageList systemImageList;
		private InterpolationMode interpolationMode = InterpolationMode.HighQualityBicubic;
		private static ImageList checkboxImageList;
		private const int CheckboxImageSize = 16;

		/// <summary>
		/// Gets or sets the size of the icon.
		/// </summary>
		/// <value>The size of the icon.</value>
		public SystemImageListSize Size
		{
			get
			{
				return systemImageList.Size;
			}
			set
			{
				systemImageList.Size = value;
			}
		}

		public int ImageWidth
		{
			get
			{
				return systemImageList.ImageWidth;
			}
		}

		public int ImageHeight
		{
			get
			{
				return systemImageList.ImageHeight;
			}
		}

		internal int GetBackColor()
		{
			return systemImageList.BackColor;
		}

		internal void SetBackColor(int backColor)
		{
			systemImageList.BackColor = backColor;
		}

		protected SystemImageList SysImageList_Internal
		{
			get
			{
				return systemImageList;
			}
			set
			{
				systemImageList = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemImageListHelper"/> class.
		/// </summary>
		public SystemImageListHelper()
		{
			systemImageList = new SystemImageList();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemImageListHelper"/> class.
		/// </summary>
		/// <param name="aSize">A size.</param>
		public SystemImageListHelper(SystemImageListSize aSize) : this(aSize, false)
		{
		}

		/// <summary>
		/// With useSharedInstance the helper wraps the shared list for that size instead of
		/// creating its own.
		/// </summary>
		internal SystemImageListHelper(SystemImageListSize size, bool useSharedInstance)
		{
			if (useSharedInstance)
			{
				systemImageList = SystemImageList.GetInstance(size);
				return;
			}
			systemImageList = new SystemImageList();
			// Size is set after the list is created because the setter forwards the value to it.
			Size = size;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources;
		/// <c>false</c> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Only the managed SystemImageList is released, and only on an explicit Dispose.
			if (!disposing)
			{
				return;
			}
			SystemImageList list = systemImageList;
			if (list != null)
			{
				list.Dispose();
			}
		}

		/// <summary>
		/// Disposes the current instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns the icon number of a special icons representing a physical path.
		/// </summary>
		/// <param name="pPath">The path to get the icon number of.</param>
		/// <returns>The index of the icon in the system image list.</returns>
		public static int GetIndexFromPath(string pPath)
		{
			// A negative index means the shell gave no icon for the path. The fallback is then the
			// generic folder icon, or the icon for the file's extension, which also covers paths
			// that do not exist.
			int result = SystemImageList.GetIconIndexForPath(pPath, false, 0);
			if (result < 0)
			{
				if (Directory.Exists(pPath))
				{
					result = SystemImageList.GetFolderIconNumber(false);
				}
				else
				{
					result = SystemImageList.GetIndexFromExtension(Path.GetExtension(pPath));
				}
			}
			return result;
		}

		internal static Bitmap CreateIconBitmap(int dpi, int iconIndex, SystemImageListSize size = SystemImageListSize.SmallIcons)
		{
			// The pixel size is scaled for the dpi first, and the nearest list size is then chosen
			// from those pixels. The resulting bitmap is exactly pixels by pixels.
			int pixels = DPIHelper.ScaledPixels(SystemImageListSizeExtensions.DefaultPixels(size), dpi);
			// A shared per-size list is used here, so disposing this helper at the end of the
			// using block goes through SystemImageList.Dispose on that shared instance.
			using (SystemImageListHelper systemImageListHelper = new SystemImageListHelper(SystemImageListSizeExtensions.FromSize(pixels), true))
			{
				return systemImageListHelper.GetIconAsBitmap(iconIndex, new Size(pixels, pixels), Color.Transparent);
			}
		}

		/// <summary>
		/// Gets the file icon.
		/// </summary>
		/// <param name="pName">The name of the file.</param>
		/// <param name="pSize">The size of the icon.</param>
		/// <param name="pLinkOverlay">if set to <c>true</c> the link overlay is included.</param>
		/// <returns>A copy of the icon.</returns>
		[Obsolete("Retrieve the icon handle using SystemImageList and convert it using "
			+ "Icon.FromHandle"
		+ "")]
		public static Icon GetFileIcon(string pName, SystemImageListSize pSize, bool pLinkOverlay)
		{
			IntPtr fileIconHandle = SystemImageList.GetFileIconHandle(pName, pSize, pLinkOverlay, false);
			// The icon is cloned before the handle is destroyed, so the returned Icon stays valid
			// after DestroyIcon.
			Icon result = (Icon)Icon.FromHandle(fileIconHandle).Clone();
			NativeImageList.NativeMethods.DestroyIcon(fileIconHandle);
			return result;
		}

		/// <summary>
		/// Gets the file type.
		/// </summary>
		/// <param name="pExtension">The file extension.</param>
		/// <returns>The descriptive name of the file type.</returns>
		[Obsolete("Use PropertySystemHelper.GetFileType instead")]
		public static string GetFileType(string pExtension)
		{
			return PropertySystemHelper.GetFileType(pExtension, false);
		}

		/// <summary>
		/// Gets the file type.
		/// </summary>
		/// <param name="pExtension">The file extension.</param>
		/// <param name="pIsFolder">
		/// if set to <c>true</c> the descriptive string for a generic folder is returned.
		/// </param>
		/// <returns>The descriptive name of the file type.</returns>
		[Obsolete("Use PropertySystemHelper.GetFileType instead")]
		public static string GetFileType(string pExtension, bool pIsFolder)
		{
			return PropertySystemHelper.GetFileType(pExtension, pIsFolder);
		}

		/// <summary>
		/// Runs on a WorkerThreadPool thread, so the callback is invoked off the UI thread. A null
		/// or invalid item id list ends the work without calling the callback.
		/// </summary>
		internal static void LoadIconWorkItem(object state)
		{
			int overlayIndex = -1;
			int newIndex = 0;
			ShellIconRequest request = (ShellIconRequest)state;
			ItemIdList itemIdList = request.GetItemIdList();
			if (ReferenceEquals(itemIdList, null) || itemIdList.IsInvalid)
			{
				return;
			}
			// For overlay requests both the icon and the overlay index are fetched. Otherwise the
			// overlay index stays -1 and the opened flag selects the icon.
			if (request.GetOverlay())
			{
				newIndex = SystemImageList.GetIconIndexOfOverlay(itemIdList);
				overlayIndex = SystemImageList.GetOverlayIndex(itemIdList);
			}
			else
			{
				newIndex = SystemImageList.GetIndexFromItemIdList(itemIdList, request.GetOpened());
			}
			SetIconDelegate callback = request.GetCallback();
			if (callback != null)
			{
				callback(newIndex, request.GetOverlay(), overlayIndex);
			}
		}

		/// <summary>
		/// Fetches the icon of a given file from the system image list in background and calls a
		/// callback method. This function returns immediately.
		/// </summary>
		public static void FetchIconAsync(ItemIdList itemIdList, bool opened, bool overlay, SystemImageListSize size, SystemImageListHelper.SetIconDelegate callback, int workItemTag)
		{
			// The request is a struct, so it is boxed into the work item's state and read back by
			// LoadIconWorkItem.
			ShellIconRequest state = new ShellIconRequest(callback, itemIdList, opened, overlay, size);
			WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(LoadIconWorkItem), state, workItemTag);
		}

		/// <summary>
		/// Gets the icon number of a special folder.
		/// </summary>
		/// <param name="pSpecialFolder">The special folder. E.g. My Documents</param>
		/// <param name="pOpened">if set to <c>true</c> the "opened" verion of the icon is
		/// returned.</param>
		/// <returns>Index of the icon either in the system image list.</returns>
		public static int GetSpecialFolderIcon(Environment.SpecialFolder pSpecialFolder, bool pOpened)
		{
			return SystemImageList.GetIconIndexForPath(Environment.GetFolderPath(pSpecialFolder), pOpened, 0);
		}

		/// <summary>
		/// Gets the icon number of a special folder.
		/// </summary>
		/// <param name="pSpecialFolder">The special folder. E.g. My Documents.</param>
		/// <returns>Index of the icon either in the system image list.</returns>
		public static int GetSpecialFolderIcon(Environment.SpecialFolder pSpecialFolder)
		{
			return SystemImageListHelper.GetSpecialFolderIcon(pSpecialFolder, false);
		}

		/// <summary>
		/// Converts the ViewState to SystemImageListSize.
		/// </summary>
		/// <param name="viewState">The view state to obtain an icon size from.</param>
		/// <returns>Icon size suitable for the view state.</returns>
		[Obsolete("Handled in BaseShellListView.")]
		public static SystemImageListSize SizeForViewState(ViewState viewState)
		{
			switch (viewState)
			{
			case ViewState.LargeIcons:
			case ViewState.Tile:
			case ViewState.Thumbnails:
				return SystemImageListSize.LargeIcons;
			case ViewState.ExtraLargeIcons:
				return SystemImageListSize.Jumbo;
			case ViewState.LargerIcons:
				return SystemImageListSize.ExtraLargeIcons;
			default:
				return SystemImageListSize.SmallIcons;
			}
		}

		/// <summary>
		/// Sets the system image list on a ListView control.
		/// </summary>
		/// <param name="aListView">A list view.</param>
		public void SetSystemImageList(ListView aListView)
		{
			if (aListView == null)
			{
				throw new ArgumentNullException("aListView");
			}
			// The wParam picks which list slot of the list view is set: 1 for the small-icon size
			// and 0 for every other size.
			int iconVisibility = (Size == SystemImageListSize.SmallIcons) ? 1 : 0;
			WindowNative.NativeMethods.SendMessage(aListView.Handle, LVM.SETIMAGELIST, new IntPtr(iconVisibility), systemImageList.Handle);
		}

		/// <summary>
		/// Sets the system image list on a TreeView control.
		/// </summary>
		/// <param name="aTreeView">A tree view.</param>
		public void SetSystemImageList(TreeView aTreeView)
		{
			if (aTreeView == null)
			{
				throw new ArgumentNullException("aTreeView");
			}
			int iconVisibility = 0;
			WindowNative.NativeMethods.SendMessage(aTreeView.Handle, TVM.SETIMAGELIST, new IntPtr(iconVisibility), systemImageList.Handle);
		}

		/// <summary>
		/// Gets or sets the interpolation mode to use when scaling icons.
		/// </summary>
		[DefaultValue(InterpolationMode.HighQualityBicubic)]
		public InterpolationMode InterpolationMode
		{
			get
			{
				return interpolationMode;
			}
			set
			{
				interpolationMode = value;
			}
		}

		/// <summary>
		/// Returns the icon indicated by the icon number as a bitmap.
		/// </summary>
		/// <param name="iconNumber">The index of the icon in the system image list.</param>
		/// <returns>The Icon as Bitmap.</returns>
		public Bitmap GetIconAsBitmap(int iconNumber)
		{
			return GetIconAsBitmap(iconNumber, new Size(systemImageList.ImageWidth, systemImageList.ImageHeight), Color.Transparent);
		}

		/// <summary>
		/// Returns the icon specified by the icon number as Bitmap of the specified size. If the specified size is
		/// larger than the icon itself then the icon is centered. A frame of the specified color is drawn around
		/// the Bitmap unless the color is empty or transparent.
		/// </summary>
		/// <param name="pIconNumber">The icon.</param>
		/// <param name="pSize">The size of the returned Bitmap.</param>
		/// <param name="pFrameColor">The color of the frame drawn around the Bitmap.</param>
		/// <returns>The Icon as Bitmap.</returns>
		public Bitmap GetIconAsBitmap(int pIconNumber, Size pSize, Color pFrameColor)
		{
			return GetIconAsBitmap(pIconNumber, pSize, pFrameColor, false);
		}

		/// <summary>
		/// Returns the icon indicated by the icon number as Bitmap of the specified size.
		/// </summary>
		/// <param name="pIconNumber">The icon.</param>
		/// <param name="pSize">The size of the returned Bitmap.</param>
		/// <param name="pFrameColor">The color of the frame drawn around the Bitmap.</param>
		/// <param name="pStretch">if set to <c>true</c> the icon is stretched to the size of the Bitmap.</param>
		/// <returns>The Icon as Bitmap.</returns>
		public Bitmap GetIconAsBitmap(int pIconNumber, Size pSize, Color pFrameColor, bool pStretch)
		{
			// The bitmap is made transparent before drawing, so areas the icon does not cover stay
			// transparent.
			Bitmap bitmap = new Bitmap(pSize.Width, pSize.Height, PixelFormat.Format32bppRgb);
			bitmap.MakeTransparent();
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				IntPtr icon = IntPtr.Zero;
				try
				{
					// The handle is a new icon owned by this method and must be released with
					// DestroyIcon. The flags are passed through unchanged.
					icon = NativeImageList.NativeMethods.ImageList_GetIcon(systemImageList.Handle, pIconNumber, 4097);
					using (Icon icon2 = Icon.FromHandle(icon))
					{
						graphics.InterpolationMode = InterpolationMode;
						Rectangle rectangle = new Rectangle(0, 0, pSize.Width, pSize.Height);
						// Unless stretching is requested, an icon smaller than the bitmap is drawn
						// at its own size and centered. A 16x16 icon in a 24x24 bitmap lands at
						// (4, 4). Integer division drops the odd pixel, so a 16x16 icon in 25x25
						// lands at (4, 4) as well.
						if (!pStretch && (icon2.Width < pSize.Width || icon2.Height < pSize.Height))
						{
							rectangle.Width = icon2.Width;
							rectangle.Height = icon2.Height;
							rectangle.X = Convert.ToInt32((pSize.Width - icon2.Width) / 2);
							rectangle.Y = Convert.ToInt32((pSize.Height - icon2.Height) / 2);
						}
						graphics.DrawIcon(icon2, rectangle);
					}
				}
				finally
				{
					if (icon != IntPtr.Zero)
					{
						NativeImageList.NativeMethods.DestroyIcon(icon);
					}
				}
				// No frame is drawn for Color.Empty or Color.Transparent, which is the value the
				// shorter overloads pass.
				if (pFrameColor != Color.Empty && pFrameColor != Color.Transparent)
				{
					using (Pen pen = new Pen(pFrameColor))
					{
						// Width and height are reduced by one because DrawRectangle includes the
						// right and bottom edges. Without that, the frame would fall outside the
						// bitmap.
						graphics.DrawRectangle(pen, new Rectangle(0, 0, bitmap.Width - 1, bitmap.Height - 1));
					}
				}
			}
			return bitmap;
		}

		/// <summary>
		/// This function replaces the icon with the corresponding index in the specified <see cref="ImageList" /> with a
		/// thumbnail image. Returned <see cref="Image" /> is then displayed instead of the generic default icon. This
		/// function also disposes both <see cref="Image" /> parameters.
		/// </summary>
		public static void ReplaceIconByThumbnail(ImageList pImageList, int pImageIndex, Image pThumbnail, Image pBitmapSource)
		{
			try
			{
				// A null thumbnail still reaches the finally block, so pBitmapSource is disposed
				// in every case.
				if (pThumbnail == null)
				{
					return;
				}
				Size imageSize = pImageList.ImageSize;
				// The old image at the index is disposed before it is replaced. If the list is
				// empty or the index is past the end, nothing is replaced and only the images are
				// disposed.
				if (!pImageList.Images.Empty && pImageIndex < pImageList.Images.Count)
				{
					pImageList.Images[pImageIndex].Dispose();
				}
				else
				{
					pThumbnail.Dispose();
					return;
				}
				// A thumbnail smaller than the list's image size is centered on a transparent
				// canvas so the list does not stretch it. A 32x24 thumbnail in a 48x48 list is
				// drawn at (8, 12).
				if (pThumbnail.Width < imageSize.Width || pThumbnail.Height < imageSize.Height)
				{
					Bitmap bitmap = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format32bppArgb);
					bitmap.MakeTransparent();
					using (Graphics graphics = Graphics.FromImage(bitmap))
					{
						int x = (imageSize.Width - pThumbnail.Width) / 2;
						int y = (imageSize.Height - pThumbnail.Height) / 2;
						graphics.DrawImage(pThumbnail, x, y);
					}
					pThumbnail.Dispose();
					pThumbnail = bitmap;
				}
				// The list takes its own copy of the image, so the finally block may still dispose
				// pThumbnail, which is either the caller's image or the padded bitmap.
				pImageList.Images[pImageIndex] = pThumbnail;
			}
			finally
			{
				if (pBitmapSource != null)
				{
					pBitmapSource.Dispose();
				}
				if (pThumbnail != null)
				{
					pThumbnail.Dispose();
				}
			}
		}

		/// <summary>
		/// Built lazily on first call and then cached for the whole process; the method has no
		/// locking. Index 0 is a blank image, and indexes 1 to 4 follow the order of the Add calls
		/// below.
		/// </summary>
		public static ImageList GetCheckboxImageList()
		{
			if (SystemImageListHelper.checkboxImageList == null)
			{
				SystemImageListHelper.checkboxImageList = new ImageList();
				SystemImageListHelper.checkboxImageList.Images.Add(new Bitmap(CheckboxImageSize, CheckboxImageSize));
				SystemImageListHelper.checkboxImageList.Images.Add(SystemImageListHelper.GetCheckboxBitmap(CheckBoxState.UncheckedDisabled));
				SystemImageListHelper.checkboxImageList.Images.Add(SystemImageListHelper.GetCheckboxBitmap(CheckBoxState.CheckedNormal));
				SystemImageListHelper.checkboxImageList.Images.Add(SystemImageListHelper.GetCheckboxBitmap(CheckBoxState.UncheckedNormal));
				SystemImageListHelper.checkboxImageList.Images.Add(SystemImageListHelper.GetCheckboxBitmap(CheckBoxState.CheckedDisabled));
			}
			return SystemImageListHelper.checkboxImageList;
		}

		/// <summary>
		/// With visual styles the bitmap is rebuilt at the glyph width plus 3, which leaves room
		/// for the 1-pixel offset at which the glyph is drawn. Without visual styles it stays
		/// 16x16.
		/// </summary>
		protected static Bitmap GetCheckboxBitmap(CheckBoxState cbstate)
		{
			Bitmap bitmap = new Bitmap(CheckboxImageSize, CheckboxImageSize);
			Graphics graphics = Graphics.FromImage(bitmap);
			if (Application.RenderWithVisualStyles)
			{
				Size glyphSize = CheckBoxRenderer.GetGlyphSize(graphics, cbstate);
				int size = glyphSize.Width + 3;
				// This replaces the 16x16 bitmap and its Graphics. Neither earlier object is
				// disposed, and the final Graphics is also not disposed.
				bitmap = new Bitmap(bitmap, size, size);
				graphics = Graphics.FromImage(bitmap);
			}
			CheckBoxRenderer.DrawCheckBox(graphics, new Point(1, 1), cbstate);
			return bitmap;
		}

		/// <summary>
		/// Contains all the data for fetching an icon from the system image list.
		/// </summary>
		internal struct ShellIconRequest
		{
			private SystemImageListHelper.SetIconDelegate callback;

			private ItemIdList itemIdList;

			private bool opened;

			private bool overlay;

			private SystemImageListSize size;

			public SystemImageListHelper.SetIconDelegate GetCallback()
			{
				return this.callback;
			}

			public void SetCallback(SystemImageListHelper.SetIconDelegate value)
			{
				this.callback = value;
			}

			public ItemIdList GetItemIdList()
			{
				return this.itemIdList;
			}

			public void SetItemIdList(ItemIdList value)
			{
				this.itemIdList = value;
			}

			public bool GetOpened()
			{
				return this.opened;
			}

			public void SetOpened(bool value)
			{
				this.opened = value;
			}

			public bool GetOverlay()
			{
				return this.overlay;
			}

			public void SetOverlay(bool value)
			{
				this.overlay = value;
			}

			public SystemImageListSize GetSize()
			{
				return this.size;
			}

			public void SetSize(SystemImageListSize value)
			{
				this.size = value;
			}

			/// <summary>
			/// The this() call zero-fills every field before the setters run, which a struct
			/// constructor needs before it can call instance methods.
			/// </summary>
			public ShellIconRequest(SystemImageListHelper.SetIconDelegate callback, ItemIdList itemIdList, bool opened, bool overlay, SystemImageListSize size) : this()
			{
				this.SetCallback(callback);
				this.SetItemIdList(itemIdList);
				this.SetOpened(opened);
				this.SetSize(size);
				this.SetOverlay(overlay);
			}
		}

		/// <summary>
		/// Defines the signature of the callback methods for
		/// <see cref="SystemImageListHelper.FetchIconAsync"/>.
		/// </summary>
		/// <param name="pNewIndex">Index of the new icon in the system image list.</param>
		/// <param name="pIsOverlay">True if the icon was requested together with its overlay, false otherwise.</param>
		/// <param name="pOverlayIndex">Index of the overlay, or -1 if no overlay was requested.</param>
		public delegate void SetIconDelegate(int pNewIndex, bool pIsOverlay, int pOverlayIndex = -1);
	}
}
