namespace RenneBex
{
    /// <summary>
    /// Ids of strings in the string table of shell32.dll.
    /// </summary>
    public enum RES_ID_SHELL32 : uint
    {
        CONTROL_PANEL = 4161,
        NEW_FOLDER_VISTA = 16888,
        NEW_FOLDER = 30320,
        NEW_SHORTCUT = 30397,
        ALL_CONTROL_PANEL_ITEMS = 32012
    }
}
