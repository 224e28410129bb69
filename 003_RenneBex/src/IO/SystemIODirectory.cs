/*
 * Implements each IDirectory operation as a direct call to the same-named System.IO.Directory
 * method, with every member virtual so subclasses can replace single operations.
 */
namespace RenneBex.IO
{
    /// <summary>
    /// IDirectory over System.IO.Directory; the long-path classes override what they do themselves.
    /// </summary>
    internal class SystemIODirectory : IDirectory
    {
        public virtual bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// With recursive false, System.IO.Directory.Delete throws an IOException for a directory
        /// that is not empty.
        /// </summary>
        public virtual void Delete(string path, bool recursive)
        {
            System.IO.Directory.Delete(path, recursive);
        }

        public virtual IDirectoryInfo CreateDirectory(string path)
        {
            // Directory.CreateDirectory also creates missing parent folders and succeeds on an
            // existing folder; its DirectoryInfo is wrapped for the IDirectoryInfo result.
            return new SystemIODirectoryInfo(System.IO.Directory.CreateDirectory(path));
        }

        public virtual string[] GetFiles(string path)
        {
            return System.IO.Directory.GetFiles(path);
        }

        public virtual string[] GetFileSystemEntries(string path)
        {
            return System.IO.Directory.GetFileSystemEntries(path);
        }

        public virtual string[] GetDirectories(string path)
        {
            return System.IO.Directory.GetDirectories(path);
        }

        public virtual void SetCurrentDirectory(string path)
        {
            System.IO.Directory.SetCurrentDirectory(path);
        }
    }
}
