/*
 * Expands a collection of file and folder paths into a flat sequence of file paths. The
 * constructor builds its own collection, carrying over the duplicate setting, and adds the given
 * entries to it. Enumeration is lazy: each path loses its trailing asterisks, an existing file is
 * yielded as it is, and an existing folder is replaced by every file beneath it. Paths that are
 * neither a file nor a folder are skipped silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenneBex.IO;
using AlphaFSDirectory = RenneBex.IO.Directory;
using AlphaFSFile = RenneBex.IO.File;
using File = System.IO.File;
using Directory = System.IO.Directory;

namespace RenneBex
{
    class FileEnumerator : IEnumerable<string>
    {
        #region Fields (1) 

        private PathCollection m_PathCollection;

        #endregion Fields 

        #region Constructors (1) 

        public FileEnumerator(PathCollection aPathCollection)
        {
            m_PathCollection = new PathCollection();
            m_PathCollection.AllowDuplicates = aPathCollection.AllowDuplicates;
            m_PathCollection.Add(aPathCollection);
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        public IEnumerator<string> GetEnumerator()
        {
            foreach (string path in m_PathCollection)
            {
                // Trailing asterisks act as a folder wildcard, e.g. "C:\Data\*" becomes
                // "C:\Data\", which exists as a folder and is then expanded recursively.
                string sPath = path.TrimEnd('*');
                // The existence checks use the RenneBex.IO types, while the listing below uses
                // System.IO.Directory.
                if (AlphaFSFile.Exists(sPath))
                {
                    yield return sPath;
                }
                else if (AlphaFSDirectory.Exists(sPath))
                {
                    string[] recursive;
                    try
                    {
                        // The pattern "*" with AllDirectories lists the files in the folder and in
                        // all of its subfolders.
                        recursive = Directory.GetFiles(PathCollection.IncludeTrailingPathDelimiter(sPath),
                                                       "*", SearchOption.AllDirectories);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // GetFiles fails as a whole, so one denied subfolder leaves the entire
                        // folder yielding nothing; other exceptions propagate to the caller.
                        recursive = new string[0];
                    }
                    foreach (string r in recursive)
                    {
                        yield return r;
                    }
                }
            }
        }

        #endregion Methods 

        #region IEnumerable Members (1) 

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members 
    }
}
