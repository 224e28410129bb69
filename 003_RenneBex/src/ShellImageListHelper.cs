using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;

namespace RenneBex
{
    /// <summary>
    /// Keeps a managed 32-bit ImageList that is filled on demand from the system image list, shell
    /// thumbnails and caller-given images, and maps system icon numbers to indices in it. The list
    /// is built on the first GetOrCreateImageList call, so source images must be set before that if
    /// they are to take the first indices.
    /// </summary>
    internal class ShellImageListHelper : SystemImageListHelper
    {
        /// <summary>
        /// Key of the blank image. Its presence tells CreateImageList not to add a second one, and
        /// GetEmptyIconIndex finds it by this key.
        /// </summary>
        private const string EmptyIconKey = "EMPTY_ICON";
        private SystemImageListSize size;
        /// <summary>
        /// Pixel size of each image. It stays null until a caller gives it, Rescale sets it, or
        /// CreateImageList derives a square from the size setting.
        /// </summary>
        private Size? imageSize;
        private bool thumbnailsEnabled;
        private ImageList imageList;
        private ImageList sourceImages;
        /// <summary>
        /// Maps a system icon number to its index in imageList, so each system icon is copied in
        /// once. The thumbnail path of GetIconIndex neither reads nor fills it.
        /// </summary>
        private Dictionary<int, int> iconIndexCache;
        /// <summary>
        /// Maps an overlay number to the image index registered as that overlay in the native list.
        /// </summary>
        private Dictionary<int, int> overlayIndexCache;
        private Color backColor;

        public ShellImageListHelper(SystemImageListSize size) : this(size, null)
        {
        }

        /// <summary>
        /// Passing EmptySize makes CreateScaled use the default pixel count of the size setting
        /// instead of an explicit size.
        /// </summary>
        public static ShellImageListHelper CreateForDpi(SystemImageListSize size, int dpi, ImageList sourceImages)
        {
            return CreateScaled(size, EmptySize, dpi, sourceImages);
        }

        public static ShellImageListHelper CreateScaled(SystemImageListSize size, Size requestedSize, int dpi, ImageList sourceImages)
        {
            int pixels;
            Size scaledSize;
            if (requestedSize == EmptySize)
            {
                pixels = DPIHelper.ScaledPixels(SystemImageListSizeExtensions.DefaultPixels(size), dpi);
                scaledSize = new Size(pixels, pixels);
            }
            else
            {
                pixels = DPIHelper.ScaledPixels(requestedSize.Height, dpi);
                scaledSize = new Size(DPIHelper.ScaledPixels(requestedSize.Width, dpi), pixels);
            }
            // The caller's size setting is replaced by the one matching the scaled height, so the
            // system list used fits the pixels actually drawn.
            size = SystemImageListSizeExtensions.FromSize(pixels);
            ShellImageListHelper helper = new ShellImageListHelper(size, scaledSize);
            // Source images are set before any list exists, so the first GetOrCreateImageList
            // copies them in at indices 0 to n-1.
            helper.SetSourceImages(sourceImages);
            return helper;
        }

        public ShellImageListHelper(SystemImageListSize size, Size? imageSize) : base(size, true)
        {
            this.size = size;
            this.imageSize = imageSize;
            iconIndexCache = new Dictionary<int, int>();
            overlayIndexCache = new Dictionary<int, int>();
        }

        /// <summary>
        /// Only the height factor decides the early return, so a factor with height 1 and another
        /// width does nothing. Otherwise the list is rebuilt at the new size, and every cached
        /// index is dropped and must be fetched again.
        /// </summary>
        public void Rescale(SizeF factor)
        {
            if (factor.Height == 1f)
                return;
            if (!imageSize.HasValue)
            {
                // The list is built here only to learn its size. It is disposed a few lines below.
                imageSize = GetOrCreateImageList().ImageSize;
            }
            if (imageList != null)
            {
                imageList.Images.Clear();
                imageList.Dispose();
            }
            imageList = null;
            imageSize = ExtensionMethods.Scale(imageSize.Value, factor);
            // The size setting and the system list instance follow the new height, so later icons
            // come from a matching system list.
            size = SystemImageListSizeExtensions.FromSize(imageSize.Value.Height);
            SysImageList_Internal = SystemImageList.GetInstance(size);
            iconIndexCache.Clear();
            overlayIndexCache.Clear();
            CreateImageList();
        }

        /// <summary>
        /// Expects imageList to be null or emptied, as in Rescale and ClearCaches. Source images
        /// are appended on every call.
        /// </summary>
        private void CreateImageList()
        {
            if (imageList == null)
            {
                if (!imageSize.HasValue)
                {
                    // With no explicit size, the image size is a square of the setting's scaled
                    // pixel count.
                    int pixels = SystemImageListSizeExtensions.ScaledPixels(size);
                    imageSize = new Size(pixels, pixels);
                }
                imageList = new ImageList();
                imageList.ColorDepth = ColorDepth.Depth32Bit;
                imageList.ImageSize = imageSize.Value;
                // The handle is made at once: without one, Mono's list keeps the added images by reference,
                // and they are disposed right after they are added.
                IntPtr handle = imageList.Handle;
            }
            if (sourceImages != null)
            {
                for (int i = 0; i <= sourceImages.Images.Count - 1; i++)
                {
                    AddImage(sourceImages.Images[i], sourceImages.Images.Keys[i]);
                }
            }
            // imageList is already assigned here, so GetEmptyIconIndex does not call back into
            // this method. On a fresh list the blank image lands right after the source images.
            if (GetEmptyIconIndex() == -1)
            {
                Size listSize = imageList.ImageSize;
                using (Bitmap bitmap = new Bitmap(listSize.Width, listSize.Height))
                {
                    // The new bitmap has only transparent pixels. Icon.FromHandle does not take
                    // ownership of the handle, so DestroyIcon releases it after the list has taken
                    // the icon.
                    IntPtr iconHandle = bitmap.GetHicon();
                    Icon emptyIcon = Icon.FromHandle(iconHandle);
                    imageList.Images.Add(EmptyIconKey, emptyIcon);
                    emptyIcon.Dispose();
                    NativeImageList.NativeMethods.DestroyIcon(iconHandle);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && imageList != null)
            {
                imageList.Images.Clear();
                imageList.Dispose();
            }
            base.Dispose(disposing);
        }

        private SystemImageList GetSystemImageList()
        {
            // The system list for the current size setting is fetched on first need. Rescale
            // replaces it directly.
            if (SysImageList_Internal == null)
            {
                SysImageList_Internal = SystemImageList.GetInstance(size);
            }
            return SysImageList_Internal;
        }

        public ImageList GetOrCreateImageList()
        {
            if (imageList == null)
            {
                CreateImageList();
            }
            return imageList;
        }

        public ImageList GetSourceImages()
        {
            return sourceImages;
        }

        public void SetSourceImages(ImageList images)
        {
            sourceImages = images;
        }

        public SystemImageListSize GetIconSize()
        {
            return size;
        }

        public int GetEmptyIconIndex()
        {
            return GetOrCreateImageList().Images.IndexOfKey(EmptyIconKey);
        }

        public bool GetThumbnailsEnabled()
        {
            return thumbnailsEnabled;
        }

        public void SetThumbnailsEnabled(bool enabled)
        {
            thumbnailsEnabled = enabled;
        }

        public Color GetBackColor2()
        {
            return backColor;
        }

        public void SetBackColor(Color color)
        {
            backColor = color;
        }

        /// <summary>
        /// With thumbnails enabled, every call renders the icon again and appends it uncached, so
        /// the list grows until ClearCaches. Otherwise the result is cached by icon number, and
        /// forOverlay has no effect on that path.
        /// </summary>
        internal int GetIconIndex(int iconIndex, bool forOverlay, ItemIdList itemIdList = null)
        {
            int index;
            if (GetThumbnailsEnabled())
            {
                Size iconSize = GetOrCreateImageList().ImageSize;
                Color background = forOverlay ? Color.Transparent : GetBackColor2();
                Bitmap bitmap = GetIconAsBitmap(iconIndex, iconSize, background, false);
                if (forOverlay)
                {
                    // An overlay is drawn into the lower-left square of half the width. For
                    // example, with 32x32 images the icon fills 16x16 at (0,16), and the rest
                    // stays transparent.
                    int overlaySize = iconSize.Width / 2;
                    Bitmap overlayBitmap = new Bitmap(iconSize.Width, iconSize.Height, PixelFormat.Format32bppRgb);
                    overlayBitmap.MakeTransparent();
                    using (Graphics graphics = Graphics.FromImage(overlayBitmap))
                    {
                        graphics.DrawImage(bitmap, new Rectangle(0, iconSize.Height - overlaySize, overlaySize, overlaySize));
                    }
                    bitmap.Dispose();
                    bitmap = overlayBitmap;
                }
                GetOrCreateImageList().Images.Add(bitmap, Color.Transparent);
                bitmap.Dispose();
                index = GetOrCreateImageList().Images.Count - 1;
                return index;
            }

            if (iconIndexCache.TryGetValue(iconIndex, out index))
                return index;

            // Jumbo lists with a valid item id take a thumbnail from the shell cache only, with
            // IconOnly set, instead of the system icon.
            if (Size == SystemImageListSize.Jumbo && !ItemIdList.IsNullOrInvalid(itemIdList))
            {
                GetThumbnailArgs args = GetThumbnailArgs.Default();
                args.DesiredSize = GetOrCreateImageList().ImageSize;
                args.CachedOnly = true;
                args.IconOnly = true;
                Bitmap thumbnail = ShellThumbnailExtractor.Instance.GetThumbnail(itemIdList, args);
                GetOrCreateImageList().Images.Add(thumbnail);
            }
            else
            {
                IntPtr iconHandle = GetSystemImageList().GetIconHandle(iconIndex);
                Icon icon = Icon.FromHandle(iconHandle);
                GetOrCreateImageList().Images.Add(icon);
                // The icon handle from the system list is destroyed once the list has taken the
                // icon.
                NativeImageList.NativeMethods.DestroyIcon(iconHandle);
            }
            index = GetOrCreateImageList().Images.Count - 1;
            iconIndexCache.Add(iconIndex, index);
            return index;
        }

        internal int GetOverlayIndex(int iconIndex, int overlayIndex)
        {
            int index;
            // The cache is keyed by overlay number alone. A later call with the same overlay
            // number but another iconIndex returns the first image.
            if (overlayIndexCache.TryGetValue(overlayIndex, out index))
                return index;
            index = GetIconIndex(iconIndex, true);
            overlayIndexCache.Add(overlayIndex, index);
            // Registers the image as overlay number overlayIndex in the native list, so items can
            // refer to it by that number.
            NativeImageList.NativeMethods.ImageList_SetOverlayImage(GetOrCreateImageList().Handle, index, overlayIndex);
            return index;
        }

        /// <summary>
        /// The image handed in is disposed in the finally block when used as it is. When it is
        /// smaller, the centered copy is disposed instead and the caller's image is left alone.
        /// </summary>
        internal void ReplaceImage(int index, Image image)
        {
            try
            {
                if (image == null)
                    return;
                Size listSize = GetOrCreateImageList().ImageSize;
                // The old image is disposed only when index is below Count.
                if (!GetOrCreateImageList().Images.Empty && index < GetOrCreateImageList().Images.Count)
                {
                    GetOrCreateImageList().Images[index].Dispose();
                }
                // The image is centered if either side is smaller. For example, a 16x16 image in a
                // 32x32 list is drawn at (8,8), and a 48x20 image is drawn at (-8,6), so it is
                // cropped left and right.
                if (image.Width < listSize.Width || image.Height < listSize.Height)
                {
                    Bitmap centered = new Bitmap(listSize.Width, listSize.Height, PixelFormat.Format32bppArgb);
                    centered.MakeTransparent();
                    using (Graphics graphics = Graphics.FromImage(centered))
                    {
                        int left = (listSize.Width - image.Width) / 2;
                        int top = (listSize.Height - image.Height) / 2;
                        graphics.DrawImage(image, left, top);
                    }
                    image = centered;
                }
                GetOrCreateImageList().Images[index] = image;
            }
            finally
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the new index as Count - 1, or -1 for null. Unlike ReplaceImage, it leaves
        /// disposal of the image to the caller.
        /// </summary>
        internal int AddImage(Image image, string key = null)
        {
            if (image == null)
                return -1;
            Size listSize = GetOrCreateImageList().ImageSize;
            if (image.Width < listSize.Width || image.Height < listSize.Height)
            {
                Bitmap centered = new Bitmap(listSize.Width, listSize.Height, PixelFormat.Format32bppArgb);
                centered.MakeTransparent();
                using (Graphics graphics = Graphics.FromImage(centered))
                {
                    int left = (listSize.Width - image.Width) / 2;
                    int top = (listSize.Height - image.Height) / 2;
                    graphics.DrawImage(image, left, top);
                }
                image = centered;
            }
            GetOrCreateImageList().Images.Add(key, image);
            return GetOrCreateImageList().Images.Count - 1;
        }

        internal void ClearCaches()
        {
            // Only the thumbnail path appends without limit, so nothing is cleared without
            // thumbnails. iconIndexCache is not touched because that path never uses it.
            if (!thumbnailsEnabled)
                return;
            GetOrCreateImageList().Images.Clear();
            overlayIndexCache.Clear();
            // Refills the emptied list so the source images and the blank image get their indices
            // back.
            CreateImageList();
        }

        public bool IsIndexInRange(int index)
        {
            // In range means the blank image or one of the source images, the only indices that
            // survive ClearCaches and Rescale.
            if (index == GetEmptyIconIndex())
                return true;
            if (sourceImages != null)
                return index < sourceImages.Images.Count;
            return false;
        }

        /// <summary>
        /// Index in this list for a system icon. With a list of custom images given, indices of its images refer
        /// to them (they are the first images of this list) and are kept as they are.
        /// </summary>
        internal int MapImageIndex(int iconIndex, bool forOverlay, ImageList customImages)
        {
            if (customImages != null && iconIndex >= 0 && iconIndex < customImages.Images.Count)
                return iconIndex;
            // Negative icon numbers fall back to the closed folder icon.
            return iconIndex < 0 ? GetDefaultImageIndex() : GetIconIndex(iconIndex, forOverlay);
        }

        /// <summary>
        /// Index of the closed folder icon, used until a node's own icon is known.
        /// </summary>
        internal int GetDefaultImageIndex()
        {
            // The folder icon number for the current size goes through GetIconIndex. With
            // thumbnails enabled, each call appends another copy.
            return GetIconIndex(SystemImageList.GetFolderIconNumber(false, GetIconSize()), false);
        }

        internal void SetOverlayIndex(int iconIndex, int overlayIndex)
        {
            // Registers the overlay and discards the index.
            GetOverlayIndex(iconIndex, overlayIndex);
        }

        /// <summary>
        /// A marker for "no explicit size" that CreateScaled compares with ==. As a static field it
        /// is set before any static method runs.
        /// </summary>
        private static Size EmptySize = new Size(0, 0);
    }
}
