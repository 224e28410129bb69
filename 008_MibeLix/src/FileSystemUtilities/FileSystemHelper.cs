/*
 * Static helpers for string-level path checks, attribute tests, entry lookups with drive-root
 * rerouting, preparing a target file or folder, size formatting and copying. GetDirectoryInfo and
 * GetFileInfo fall back to a mapped-drive table when the first lookup reports an invalid entry.
 * ComposeUniqueName keeps or removes an existing target and hands folders on to ComposeBackupName.
 * ComposeBackupName deletes a folder's top-level entries, creates the directory with the given
 * attributes and times, and waits for it to be empty. Both preparation methods log and swallow
 * failures and return the input path either way.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Resources;

namespace FileSystemUtilities
{
    /// <summary> A class to provide extra file and directory methods. </summary>
    internal class FileSystemHelper
    {
        /// <summary>
        /// Raw Win32 call returning a path's attribute bits; on failure Win32 returns all bits set,
        /// and SetLastError keeps the error code retrievable.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetFileAttributes", CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static UInt32 GetFileAttributes(string path);
        /// <summary>
        /// True when the string holds none of the invalid path characters; nothing is checked on
        /// disk.
        /// </summary>
        public static bool IsFile(string d) => d.IndexOfAny(Path.GetInvalidPathChars()) == -1;
        /// <summary>
        /// Stricter than IsFile, because separators count as invalid file-name characters, so
        /// "a\\b" returns false.
        /// </summary>
        public static bool IsDirectory(string d) => d.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        public static bool IsReadable(string d) => d.Contains("%");
        public static bool IsWritable(string d) => d.Contains(":%");
        public static bool IsHidden(string d) => d.Contains("*");
        internal static string NormalizePath(string d, bool f = false)
        {
            // Null, empty or whitespace input returns an empty string. With f set, separators are
            // stripped too, because they are invalid in file names.
            if (string.IsNullOrWhiteSpace(d)) return string.Empty;
            if (f)
                return new string(d.Where(a => !Path.GetInvalidFileNameChars().ToList().Contains(a)).ToArray());
            else
                return new string(d.Where(a => !Path.GetInvalidPathChars().ToList().Contains(a)).ToArray());
        }
        public static bool IsRooted(string d) => LibTaskmaster.PathTools.Paths.IsRooted(d);
        public static bool IsSamePath(string d, string f)
        {
            // Returns false and logs when every bit of the attribute named by f is set on d. A
            // failed lookup returns all bits set, so a missing path also gives false. Enum.Parse
            // throws when f names no attribute.
            var n = GetFileAttributes(d);
            var o = (uint)(System.IO.FileAttributes)Enum.Parse(typeof(System.IO.FileAttributes), f);
            if ((n & o) == o)
            {
                LibTaskmaster.Log.Error("[FILE]", "[FileSystemUtilities]", LibTaskmaster.LogLevel.Verbose, LibTaskmaster.LogText.Prepare($"FORBIDDEN [{f}] - Attribs -> {(System.IO.FileAttributes)n} == {(System.IO.FileAttributes)o} : {d}\n{Environment.StackTrace}"));
                return false;
            }
            return true;
        }
        public static string GetFullPath(string d)
        {
            // Removes at most one trailing separator: "C:\\dir\\" becomes "C:\\dir" and "C:\\"
            // becomes "C:".
            if ((d.Length >= 1 && d[d.Length - 1] == Path.DirectorySeparatorChar) ||
                    (d.Length >= 1 && d[d.Length - 1] == Path.AltDirectorySeparatorChar))
                return d.Substring(0, d.Length - 1);
            else
                return d;
        }
        public static FileEntries.FileEntry GetDirectoryInfo(string d)
        {
            FileEntries.FileEntry f = LibTaskmaster.FileSystem.GetEntry(d);

            if (f.Kind == FileEntries.EntryKind.Invalid)
            {
                // Key n is the three characters after the long-path prefix, or else the first
                // three, e.g. "X:\\" from "X:\\a\\b". Offset r skips the prefix plus those three,
                // leaving "a\\b" to append to the mapped root. Paths shorter than three characters
                // keep the placeholder key.
                var n = "-1?";
                var r = d.Contains("\\\\?\\") ? "\\\\?\\".Length + 3 : 3;

                if (d.Length >= 3)
                    n = d.Contains("\\\\?\\") ? d.Substring("\\\\?\\".Length, 3) : d.Substring(0, 3);

                if (LibTaskmaster.UncleanDirectoryManager.MappedDriveRoots.ContainsKey(n))
                {
                    LibTaskmaster.Log.Trace("[PATHS]", "SubSubComponentCompanion", LibTaskmaster.LogLevel.Event, "Rerouting ROOTED but INVALID path to Managed one ... " + d + "  -->  " + n + d.Substring(r));
                    f = LibTaskmaster.FileSystem.GetEntry(LibTaskmaster.UncleanDirectoryManager.MappedDriveRoots[n] + d.Substring(r));
                }

                // Shown whether or not a mapped root was found; a rerouted entry is returned
                // without being checked again.
                LibTaskmaster.TMStatic.HUD.Snack.Message($"PATH IS INVALID !! {Environment.NewLine}{d}");
            }
            return f;
        }
        public static FileEntries.FileEntry GetFileInfo(string d)
        {
            FileEntries.FileEntry f = LibTaskmaster.FileSystem.GetEntry(d);

            // Same reroute as GetDirectoryInfo; only the message shown differs.
            if (f.Kind == FileEntries.EntryKind.Invalid)
            {
                var n = "-1?";
                var r = d.Contains("\\\\?\\") ? "\\\\?\\".Length + 3 : 3;

                if (d.Length >= 3)
                    n = d.Contains("\\\\?\\") ? d.Substring("\\\\?\\".Length, 3) : d.Substring(0, 3);

                if (LibTaskmaster.UncleanDirectoryManager.MappedDriveRoots.ContainsKey(n))
                {
                    LibTaskmaster.Log.Trace("[PATHS]", "SubSubComponentCompanion", LibTaskmaster.LogLevel.Event, "Rerouting ROOTED but INVALID path to Managed one ... " + d + "  -->  " + n + d.Substring(r));
                    f = LibTaskmaster.FileSystem.GetEntry(LibTaskmaster.UncleanDirectoryManager.MappedDriveRoots[n] + d.Substring(r));
                }
                LibTaskmaster.TMStatic.HUD.Snack.Message($"PATH IS SYSTEM32 !! {Environment.NewLine}{d}");
            }
            return f;
        }
        public static bool Exists(string d) => LibTaskmaster.IANA.Exists(d);
        public static string ComposeBackupName(string d, string f, DateTime n, DateTime o, System.IO.FileAttributes s = System.IO.FileAttributes.Normal)
        {
            // Paths of 260 characters or more are passed through FileSystem.ToLongPath when LongPaths is set, which
            // relates to the classic MAX_PATH limit.
            var t = d.Length >= 260 && LibTaskmaster.E_JsonDefaultSettings.LongPaths ? LibTaskmaster.FileSystem.ToLongPath(d) : d;
            try
            {
                // Deletes one entry, recursively for directories and in long form when LongPaths
                // is set. Failures are swallowed and logged only when IsSamePath reports the entry
                // still exists without the ReparsePoint attribute.
                void v(string x)
                {
                    try
                    {
                        var z = LibTaskmaster.E_JsonDefaultSettings.LongPaths ? LibTaskmaster.FileSystem.ToLongPath(x) : x;

                        if (LibTaskmaster.FileSystem.FileExists(z))
                            Alphaleonis.Win32.Filesystem.File.Delete(z, true);
                        else if (LibTaskmaster.FileSystem.DirectoryExists(z))
                            Alphaleonis.Win32.Filesystem.Directory.Delete(z, true);
                    }
                    catch (Exception exc_INNER)
                    {
                        if (!string.IsNullOrEmpty(x) && IsSamePath(x, $"{System.IO.FileAttributes.ReparsePoint}"))
                            LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Verbose, "KERNEL ERROR!\t" + x, exc_INNER);
                    }
                }

                // Lists only the top level of d; each pass below enumerates it again through
                // ToList.
                var found = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(d, "*", System.IO.SearchOption.TopDirectoryOnly);

                int tryCount = 0;


                // Makes at most three passes while t exists. Each pass deletes d's top-level
                // entries and swallows any failure, then carries on whether or not the entries are
                // gone.
                while (Alphaleonis.Win32.Filesystem.Directory.Exists(t) && tryCount < 3)
                {
                    try
                    {
                        foreach (var entry in found.ToList())
                            v(entry);
                    }
                    catch
                    {

                    }
                    tryCount++;
                    s |= System.IO.FileAttributes.Normal;
                }
                // The new directory gets attributes s and the two timestamps n and o.
                LibTaskmaster.FileSystem.CreateDirectory(t, s, n, o);
                int waitCount = 0;
                // Polls every 100 ms, at most 50 times (about five seconds), until t has no
                // entries; after that it proceeds even if entries remain.
                while (Alphaleonis.Win32.Filesystem.Directory.GetFileSystemEntries(t).Length > 0 && waitCount++ < 50)
                    Thread.Sleep(100);

                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(d)) // Try renaming the folder before making a new one. This handles tricky issues regarding name edge cases.
                {
                    try
                    {
                        LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Verbose, $"CREATING DIRECTORY! {d}");
                        Alphaleonis.Win32.Filesystem.Directory.Move(t, d);
                    }
                    catch (Exception exc) { LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Verbose, "TrashTrueDir rename prep\t" + d + "\r\n" + exc); }
                }

                return d;
            }
            catch
            {
                // Any failure outside the inner handlers is logged according to whether t exists,
                // and d is returned just as on success, so callers cannot tell the two apart.
                if (!LibTaskmaster.FileSystem.DirectoryExists(t)) LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Verbose, "TrashTrueDir x1\t" + d);
                else if (d != null) LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Verbose, "TrashTrueDir x4b?\t" + d, null);
                return d;
            }
        }
        public static string ComposeUniqueName(string d, DateTime f, DateTime n, System.IO.FileAttributes o = System.IO.FileAttributes.Normal)
        {
            var s = d.Length >= 260 && LibTaskmaster.E_JsonDefaultSettings.LongPaths ? LibTaskmaster.FileSystem.ToLongPath(d) : d;
            try
            {
                // An existing file is reset to Normal attributes with times f and n and kept. If
                // that fails, the file is deleted and the backup path runs instead. An existing
                // directory is first renamed to "<path>.subsequent".
                if (LibTaskmaster.FileSystem.FileExists(s))
                    try
                    {
                        Alphaleonis.Win32.Filesystem.File.SetAttributes(s, System.IO.FileAttributes.Normal);
                        Alphaleonis.Win32.Filesystem.File.SetCreationTimeUtc(s, f);
                        Alphaleonis.Win32.Filesystem.File.SetLastWriteTimeUtc(s, n);
                        return d;
                    }
                    catch
                    {
                        Alphaleonis.Win32.Filesystem.File.Delete(s);
                    }
                else if (LibTaskmaster.FileSystem.DirectoryExists(s))
                    Alphaleonis.Win32.Filesystem.Directory.Move(s, $"{s}.subsequent");

                // Times f and n arrive as ComposeBackupName's n and o, which it passes on to
                // CreateDirectory.
                return ComposeBackupName(d, null, f, n, o);
            }
            catch
            {
                if (!LibTaskmaster.FileSystem.DirectoryExists(s)) LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Verbose, "TrashTrueFile x1\t" + d);
                else if (d != null) LibTaskmaster.Log.Trace("KERNEL", "FileSystemUtilities.FileSystemHelper", LibTaskmaster.LogLevel.Warning, "TrashTrueFile x4b?\t" + d);
                return d;
            }
        }
        internal static string FormatFileSize(long d, bool f)
        {
            string n = "bytes";

            if (f)
                n = n.ToUpper();

            string[] x = { "K", "M", "G", "T" };

            // Divides by 1024 until the magnitude is below 1024 or the T unit is reached. 1536
            // gives "1.5 KiBYTES" with f true and "1.5 kibytes" with f false; 512 gives "512
            // bytes". Negative sizes scale by their absolute value.
            double o = d;
            int s = -1;

            while (Math.Abs(o) >= 1024 && s < x.Length - 1)
            {
                o /= 1024;
                s++;
            }

            if (s < 0)
                return $"{o} {n}";

            var t = f ? x[s] : x[s].ToLower();
            // Math.Round uses banker's rounding by default, so an exact midpoint goes to the even
            // tenth.
            return $"{Math.Round(o, 1)} {t}i{n}";
        }
        public static void CopyFile(string d, string f, string n = null)
        {
            // With n null the copy goes to f itself; otherwise it goes into f's directory under
            // the name n, so f "D:\\x\\a.txt" with n "b.txt" gives "D:\\x\\b.txt". An existing
            // target is overwritten.
            var t = n == null ? f : Path.Combine(Path.GetDirectoryName(f), n);
            Alphaleonis.Win32.Filesystem.File.Copy(d, t, true);
        }
    }
}
