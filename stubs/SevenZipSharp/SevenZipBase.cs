// Stand-in for SevenZipSharp's SevenZipBase (the library is not served by NuGet).
// Zip archives are read with System.IO.Compression, so no native library is loaded; the path is
// still checked, as the updater expects a failure when the library file is missing.
using System.IO;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        internal static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            if (!File.Exists(libraryPath))
                throw new FileNotFoundException("The 7-zip library was not found.", libraryPath);
            LibraryPath = libraryPath;
        }
    }
}
