using System;
using System.IO;

namespace RenneBex.IO
{
    /// <summary>
    /// File operations of the file system used by the library (System.IO or a long-path library).
    /// </summary>
    internal interface IFile
    {
        bool Exists(string path);

        void Delete(string path);

        void Copy(string src, string destination);

        void Move(string src, string destination);

        FileStream Create(string path);

        FileStream Open(string path, FileMode filemode, FileAccess fileAccess, FileShare fileshare);

        FileAttributes GetAttributes(string path);

        DateTime GetCreationTime(string path);

        DateTime GetLastAccessTime(string path);

        DateTime GetLastWriteTime(string path);
    }
}
