// The program's path and file-system helpers (missing from the tree, written from their callers in
// FileSystemHelper and ConflictDialog). They use System.IO, which also runs off Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.Win32;

namespace LibTaskmaster
{
    public static class FileSystem
    {
        /// <summary> The kind of entry a path names; a malformed or absent path is Invalid. </summary>
        public static FileEntries.FileEntry GetEntry(string d)
            => new FileEntries.FileEntry(FileExists(d) ? FileEntries.EntryKind.File : DirectoryExists(d) ? FileEntries.EntryKind.Directory : FileEntries.EntryKind.Invalid);
        /// <summary> The long-path form of a full path (\\?\C:\… or \\?\UNC\server\share\…); a path already in that form stays as it is. </summary>
        public static string ToLongPath(string d)
            => d.StartsWith(@"\\?\") ? d : d.StartsWith(@"\\") ? @"\\?\UNC\" + d.Substring(2) : @"\\?\" + d;
        public static bool FileExists(string d) => File.Exists(d);
        public static bool DirectoryExists(string d) => Directory.Exists(d);
        /// <summary> Creates the folder with the given attributes, creation time and last write time (UTC). </summary>
        public static void CreateDirectory(string d, FileAttributes f, DateTime n, DateTime o)
        {
            var x = Directory.CreateDirectory(d);
            x.CreationTimeUtc = n;
            x.LastWriteTimeUtc = o;
            x.Attributes = f;
        }
        /// <summary> Date text for the user, in the current culture. </summary>
        public static string FormatDate(DateTime d) => d.ToString("G");
        /// <summary> Size text for the user, such as "1.5 kibytes". </summary>
        public static string FormatSize(long d) => FileSystemUtilities.FileSystemHelper.FormatFileSize(d, false);
    }

    public static class IANA
    {
        public static bool Exists(string d) => File.Exists(d) || Directory.Exists(d);
        /// <summary> True when both names map to the same media (MIME) type. </summary>
        public static bool SameMediaType(string d, string f) => MimeMapping.GetMimeMapping(d) == MimeMapping.GetMimeMapping(f);
    }

    public static class PathTools
    {
        public static class Paths
        {
            public static bool IsRooted(string d) => Path.IsPathRooted(d);
        }
    }

    /// <summary>
    /// The root map: the root of each of the user's mapped network drives ("Z:\") to its share ("\\server\share\").
    /// A process run elevated doesn't see the user's drive mappings, so such paths are invalid there while the share is reachable.
    /// </summary>
    public static class UncleanDirectoryManager
    {
        public static readonly Dictionary<string, string> MappedDriveRoots = ReadMappedDrives();

        static Dictionary<string, string> ReadMappedDrives()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var f = Registry.CurrentUser.OpenSubKey("Network"))
                foreach (var n in f?.GetSubKeyNames() ?? new string[0])
                    using (var o = f.OpenSubKey(n))
                        if (o?.GetValue("RemotePath") is string s)
                            d[n + @":\"] = s.TrimEnd('\\') + @"\";
            return d;
        }
    }

    public static class E_JsonDefaultSettings
    {
        /// <summary> The long-path switch: long paths are passed in their \\?\ form (FileSystem.ToLongPath). On by default where that form exists (Windows). </summary>
        public static bool LongPaths { get; set; } = Path.DirectorySeparatorChar == '\\';
    }
}
