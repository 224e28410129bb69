namespace RenneBex
{
    /// <summary>
    /// Sizes of the system image list (SHIL_* of SHGetImageList).
    /// </summary>
    public enum SystemImageListSize
    {
        /// <summary>SHIL_LARGE, 32x32 at 96 DPI.</summary>
        LargeIcons = 0,
        Large = LargeIcons,
        /// <summary>SHIL_SMALL, 16x16 at 96 DPI.</summary>
        SmallIcons = 1,
        Small = SmallIcons,
        SmallIcon = SmallIcons,
        /// <summary>SHIL_EXTRALARGE, 48x48 at 96 DPI.</summary>
        ExtraLargeIcons = 2,
        /// <summary>SHIL_JUMBO, 256x256.</summary>
        Jumbo = 4,
        JumboIcons = Jumbo
    }
}
