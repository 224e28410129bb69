namespace RenneBex.IO
{
    /// <summary>
    /// Directory operations of the file system used by the library (System.IO or a long-path library).
    /// </summary>
    internal interface IDirectory
    {
        bool Exists(string path);

        void Delete(string path, bool recursive);

        IDirectoryInfo CreateDirectory(string path);

        string[] GetFiles(string path);

        string[] GetFileSystemEntries(string path);

        string[] GetDirectories(string path);

        void SetCurrentDirectory(string path);
    }

    /// <summary>
    /// A directory created through an IDirectory.
    /// </summary>
    internal interface IDirectoryInfo
    {
    }
}
