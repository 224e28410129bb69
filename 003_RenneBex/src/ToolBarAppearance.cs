/*
 * Toolbar look choices; Normal is the zero, default value.
 */
namespace RenneBex
{
    public enum ToolBarAppearance
    {
        Normal = 0,
        Flat = 1
    }
}
