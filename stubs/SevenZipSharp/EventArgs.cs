// Stand-in for SevenZipSharp's event argument classes (the library is not served by NuGet).
using System;

namespace SevenZip
{
    public class PercentDoneEventArgs : EventArgs
    {
        public PercentDoneEventArgs(byte percentDone)
        {
            PercentDone = percentDone;
        }

        /// <summary>Progress from 0 to 100.</summary>
        public byte PercentDone { get; }
    }

    public class ProgressEventArgs : PercentDoneEventArgs
    {
        public ProgressEventArgs(byte percentDone) : base(percentDone) { }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
        public FileOverwriteEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        /// <summary>Set to true to keep the existing file.</summary>
        public bool Cancel { get; set; }
    }
}
