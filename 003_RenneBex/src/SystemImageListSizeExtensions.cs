namespace RenneBex
{
    /// <summary>
    /// Pixel sizes of the system image lists.
    /// </summary>
    internal static class SystemImageListSizeExtensions
    {
        /// <summary>The icon size of the list at 96 DPI.</summary>
        internal static int DefaultPixels(this SystemImageListSize size)
        {
            switch (size)
            {
                case SystemImageListSize.SmallIcons: return 16;
                case SystemImageListSize.ExtraLargeIcons: return 48;
                case SystemImageListSize.Jumbo: return 256;
                default: return 32;
            }
        }

        /// <summary>
        /// The icon size of the list on this screen: the system scales the small, large and extra
        /// large lists with the screen DPI; the jumbo list stays 256 pixels.
        /// </summary>
        internal static int ScaledPixels(SystemImageListSize size)
        {
            return size == SystemImageListSize.Jumbo ? DefaultPixels(size) : DPIHelper.ScaledPixels(DefaultPixels(size));
        }

        /// <summary>The smallest list whose icons are at least the given number of pixels.</summary>
        internal static SystemImageListSize FromSize(int pixels)
        {
            if (pixels <= ScaledPixels(SystemImageListSize.SmallIcons))
                return SystemImageListSize.SmallIcons;
            if (pixels <= ScaledPixels(SystemImageListSize.LargeIcons))
                return SystemImageListSize.LargeIcons;
            if (pixels <= ScaledPixels(SystemImageListSize.ExtraLargeIcons))
                return SystemImageListSize.ExtraLargeIcons;
            return SystemImageListSize.Jumbo;
        }
    }
}
