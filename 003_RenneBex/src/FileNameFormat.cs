namespace RenneBex
{
    /// <summary>
    /// How the shell controls display file names.
    /// </summary>
    public enum FileNameFormat
    {
        /// <summary>As the shell displays them, with or without extension after the Explorer settings.</summary>
        Default = 0,
        Auto = Default
    }
}
