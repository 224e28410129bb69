/*
 * Label placement choices; Underneath is 0, the default value.
 */
namespace RenneBex
{
    public enum ToolBarTextAlign
    {
        Underneath = 0,
        Right = 1
    }
}
