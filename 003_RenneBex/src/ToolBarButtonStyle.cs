/*
 * Styles start at 1, so the default value 0 matches no member.
 */
namespace RenneBex
{
    public enum ToolBarButtonStyle
    {
        PushButton = 1,
        ToggleButton = 2,
        Separator = 3,
        DropDownButton = 4
    }
}
