/*
 * Forwards path operations unchanged to System.IO.Path, with every member virtual so a subclass
 * can replace a single one.
 */
namespace RenneBex.IO
{
    /// <summary>
    /// IPath over System.IO.Path; the long-path classes override what they do themselves.
    /// </summary>
    internal class SystemIOPath : IPath
    {
        public virtual string Combine(string path1, string path2)
        {
            // When path2 is rooted, path1 is dropped: Combine(@"C:\a", @"D:\b") returns "D:\b".
            return System.IO.Path.Combine(path1, path2);
        }

        public virtual string GetDirectoryName(string path)
        {
            // Returns null for a root such as "C:\".
            return System.IO.Path.GetDirectoryName(path);
        }

        public virtual string GetExtension(string path)
        {
            // The result includes the dot (".txt") and is empty when the name has no extension.
            return System.IO.Path.GetExtension(path);
        }

        public virtual string GetFileName(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        public virtual string GetPathRoot(string path)
        {
            return System.IO.Path.GetPathRoot(path);
        }

        public virtual string GetTempPath()
        {
            return System.IO.Path.GetTempPath();
        }

        public virtual bool IsPathRooted(string path)
        {
            return System.IO.Path.IsPathRooted(path);
        }
    }
}
