// Stand-in for SevenZipSharp's SevenZipExtractor (the library is not served by NuGet): lists and
// unpacks zip archives with System.IO.Compression, raising the events the updater handles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SevenZip
{
    public struct ArchiveFileInfo
    {
        public int Index { get; internal set; }
        public string FileName { get; internal set; }
        public bool IsDirectory { get; internal set; }
    }

    public sealed class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly ZipArchive _archive;

        public SevenZipExtractor(string archiveFullName)
        {
            _archive = ZipFile.OpenRead(archiveFullName);
            ArchiveFileData = new ReadOnlyCollection<ArchiveFileInfo>(_archive.Entries.Select((e, i) => new ArchiveFileInfo
            {
                Index = i,
                FileName = e.FullName,
                IsDirectory = e.FullName.EndsWith("/") || e.FullName.EndsWith("\\")
            }).ToList());
        }

        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData { get; }

        /// <summary>When false, every file lands directly in the target folder.</summary>
        public bool PreserveDirectoryStructure { get; set; } = true;

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// The archive is disposed at the end of this method, so the extractor serves a single
        /// call; a second ExtractFiles throws ObjectDisposedException, unlike SevenZipSharp's
        /// extractor, which stays open for more extractions until it is disposed. ArchiveFileData
        /// stays readable, as it was copied in the constructor.
        /// </summary>
        public void ExtractFiles(string directory, params int[] indexes)
        {
            string root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
            List<int> wanted = indexes.Distinct().ToList();
            for (int n = 0; n < wanted.Count; n++)
            {
                ZipArchiveEntry entry = _archive.Entries[wanted[n]];
                string name = entry.FullName.Replace('\\', '/');
                if (!PreserveDirectoryStructure) name = Path.GetFileName(name.TrimEnd('/'));
                string target = Path.GetFullPath(Path.Combine(root, name));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Entry is outside the target folder: " + entry.FullName);

                if (ArchiveFileData[wanted[n]].IsDirectory)
                    Directory.CreateDirectory(target);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    var overwrite = new FileOverwriteEventArgs(target);
                    if (File.Exists(target)) FileExists?.Invoke(this, overwrite);
                    if (!overwrite.Cancel) entry.ExtractToFile(target, true);
                }
                Extracting?.Invoke(this, new ProgressEventArgs((byte)((n + 1) * 100 / wanted.Count)));
            }
            // The archive is released first, so that a handler can delete it.
            _archive.Dispose();
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
