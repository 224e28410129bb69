namespace RenneBex.IO
{
    /// <summary>
    /// Path operations of the file system used by the library (System.IO or a long-path library).
    /// </summary>
    internal interface IPath
    {
        string Combine(string path1, string path2);

        string GetDirectoryName(string path);

        string GetExtension(string path);

        string GetFileName(string path);

        string GetPathRoot(string path);

        string GetTempPath();

        bool IsPathRooted(string path);
    }
}
