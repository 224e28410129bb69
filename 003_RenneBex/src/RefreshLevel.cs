/*
 * Refresh kinds numbered 0 to 3; Full is the default zero value.
 */
namespace RenneBex
{
    public enum RefreshLevel
    {
        Full = 0,
        Smart = 1,
        Checkboxes = 2,
        SmartFull = 3
    }
}
