/*
 * ExtraLargeIcons, Thumbnails and LargerIcons take the implicit values 5, 6 and 7, and Docked is
 * set to 8.
 */
namespace RenneBex
{
    public enum ViewState
    {
        Details = 0,
		LargeIcons = 1,
		SmallIcons = 2,
		List = 3,
        Tile = 4,
        ExtraLargeIcons,
        Thumbnails,
        LargerIcons,
        Docked = 8
    }
}
