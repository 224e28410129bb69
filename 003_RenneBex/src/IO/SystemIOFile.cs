/*
 * Forwards each file operation unchanged to System.IO.File. Every member is virtual, so a subclass
 * can replace a single operation, such as long-path handling, while the others keep this
 * behaviour.
 */
using System;
using System.IO;

namespace RenneBex.IO
{
    /// <summary>
    /// IFile over System.IO.File; the long-path classes override what they do themselves.
    /// </summary>
    internal class SystemIOFile : IFile
    {
        public virtual bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public virtual void Delete(string path)
        {
            // File.Delete does not throw when the file is already missing; it throws when the file
            // is in use or access is denied.
            System.IO.File.Delete(path);
        }

        public virtual void Copy(string src, string destination)
        {
            // This two-argument overload never overwrites: an existing destination throws an
            // IOException.
            System.IO.File.Copy(src, destination);
        }

        public virtual void Move(string src, string destination)
        {
            System.IO.File.Move(src, destination);
        }

        public virtual FileStream Create(string path)
        {
            // File.Create overwrites an existing file, and the caller owns the returned stream and
            // must dispose it.
            return System.IO.File.Create(path);
        }

        public virtual FileStream Open(string path, FileMode filemode, FileAccess fileAccess, FileShare fileshare)
        {
            return System.IO.File.Open(path, filemode, fileAccess, fileshare);
        }

        public virtual FileAttributes GetAttributes(string path)
        {
            return System.IO.File.GetAttributes(path);
        }

        public virtual DateTime GetCreationTime(string path)
        {
            // For a path that does not exist, these time getters return a fixed default time
            // instead of throwing.
            return System.IO.File.GetCreationTime(path);
        }

        public virtual DateTime GetLastAccessTime(string path)
        {
            return System.IO.File.GetLastAccessTime(path);
        }

        public virtual DateTime GetLastWriteTime(string path)
        {
            return System.IO.File.GetLastWriteTime(path);
        }
    }
}
