/*
 * Walks one or more directory trees on a BackgroundWorker thread with native
 * FindFirstFile/FindNextFileW enumeration. Each entry is tested first against the search options'
 * name filter and then against an injected file matcher. Matches are queued under a lock, so
 * another thread can drain them into a FileList with DequeueAllFilesAvailableTo while the search
 * runs. The constructor hooks the search routine to the worker's DoWork, and Start launches it.
 * Progress reports are throttled to about one per 400 ms and carry the matches found since the
 * last report. When an estimation depth of 1 to 3 is set, they also carry a percentage taken from
 * a preliminary directory count.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using RenneBex.IO;

namespace RenneBex
{
    internal class FileSearcher
    {
        private readonly SearchOptions m_SearchOptions;
        private readonly string[] m_SearchPaths;
        private readonly BackgroundWorker m_SearchWorker;
        private readonly IFileMatcher m_FileMatcher;
        private bool m_ShowErrors;

        /// <summary>
        /// Level whose directories are pre-counted for percentage progress. 0, the default from the
        /// shorter constructor, disables the count, and DoSearchWork ignores values above 3.
        /// </summary>
        private readonly byte m_DirectoryEstimationDepth;

        /// <summary>
        /// Takes everything queued so far in one locked pass and hands it to the list outside the
        /// lock, so the search thread waits only for the copy. An empty queue appends nothing.
        /// </summary>
        protected internal void DequeueAllFilesAvailableTo(FileList fileList)
        {
            var pathsFound = new List<FoundItem>();

            lock (m_QueueOfPathsFound)
            {
                while (m_QueueOfPathsFound.Count > 0)
                {
                    pathsFound.Add(m_QueueOfPathsFound.Dequeue());
                }
            }

            if (pathsFound.Count == 0)
                return;

            fileList.AppendFoundFiles(pathsFound.ToArray());
        }

        protected internal void ClearQueueOfFoundFiles()
        {
            lock (m_QueueOfPathsFound)
            {
                m_QueueOfPathsFound.Clear();
            }
        }

        /// <summary>
        /// Shared between the worker thread, which enqueues matches, and the callers of the dequeue
        /// and clear methods; every access locks on this queue.
        /// </summary>
        private Queue<FoundItem> m_QueueOfPathsFound = new Queue<FoundItem>();

        internal struct FoundItem
        {
            public string Path;
            public bool IsFolder;
            public long FileSize;

            public FoundItem(string pPath, bool pIsFolder, long pFileSize)
            {
                Path = pPath;
                IsFolder = pIsFolder;
                FileSize = pFileSize;
            }
        }

        public FileSearcher(SearchOptions p_SearchOptions, string[] p_SearchPaths,
            BackgroundWorker p_SearchWorker, IFileMatcher p_FileMatcher)
            : this(p_SearchOptions, p_SearchPaths, p_SearchWorker, p_FileMatcher, 0)
        {
        }

        public FileSearcher(SearchOptions p_SearchOptions, string[] p_SearchPaths,
            BackgroundWorker p_SearchWorker, IFileMatcher p_FileMatcher, byte p_DirectoryEstimationDepth)
        {
            m_SearchPaths = p_SearchPaths;
            m_SearchOptions = p_SearchOptions;
            m_SearchWorker = p_SearchWorker;
            m_FileMatcher = p_FileMatcher;
            m_DirectoryEstimationDepth = p_DirectoryEstimationDepth;

            // DoSearchWork runs on the worker's thread once Start calls RunWorkerAsync, which
            // throws if the worker is already busy.
            m_SearchWorker.DoWork += DoSearchWork;
        }

        public void Start()
        {
            m_SearchWorker.RunWorkerAsync();
        }

        public void Cancel()
        {
            // Only raises the worker's cancellation flag (the worker needs
            // WorkerSupportsCancellation). DoSearchWork checks the flag per entry.
            m_SearchWorker.CancelAsync();
        }

        /// <summary>
        /// Counts directories exactly p_Level levels below the given paths; at level 0 each path
        /// counts as one. For example, two roots at level 1 holding 3 and 5 subfolders give 8. An
        /// exception, such as an unreadable folder, abandons the rest of that call's loop and
        /// returns the count so far.
        /// </summary>
        internal int EstimationCountDirectories(string[] p_Paths, int p_Level)
        {
            int s = 0;

            try
            {
                string[] dirs;

                if (p_Level == 0)
                {
                    s = p_Paths.Length;
                    return s;
                }

                foreach (string path in p_Paths)
                {
                    dirs = Directory.GetDirectories(path);
                    s += EstimationCountDirectories(dirs, p_Level - 1);
                }
            }
            catch (Exception)
            {
            }

            return s;
        }

        protected internal void DoSearchWork(object sender, DoWorkEventArgs args)
        {
            var searcher = sender as BackgroundWorker;
            // Drops matches left over from an earlier run.
            ClearQueueOfFoundFiles();

            if (m_SearchPaths.Length == 0)
                return;

            int totalMatchCount = 0;
            long updateInterval = 400; //milliseconds
            var paths = new List<KeyValuePair<int, string>>();
            int totalDirectoriesCount = 0;
            int directoriesProcessed = 0;

            // Outside 1 to 3 there is no pre-count, totalDirectoriesCount stays 0 and progress
            // carries no percentage.
            if (0 < m_DirectoryEstimationDepth && m_DirectoryEstimationDepth < 4)
            {
                totalDirectoriesCount = EstimationCountDirectories(m_SearchPaths, m_DirectoryEstimationDepth);
            }

            // The first report is due half an interval early. With 400 ms it fires after about 600
            // ms, and later ones every 400 ms.
            long nextUpdateStartedTime = Environment.TickCount + (updateInterval >> 1);
            bool hasBeenCanceled = false;

            foreach (string path in m_SearchPaths)
            {
                paths.Add(new KeyValuePair<int, string>(0, PathCollection.IncludeTrailingPathDelimiter(path)));
            }

            do
            {
                string fullPath = null;

                try
                {
                    // paths works as a stack: subfolders are inserted at index 0 and taken from
                    // there, so the walk is depth-first.
                    KeyValuePair<int, string> keyValue = paths[0]; //inner queue (changes while directory is enumerated !!!)
                    paths.RemoveAt(0);
                    int depth = keyValue.Key;
                    string path = keyValue.Value;

                    // Counts folders at depths 0 through estimation depth plus one, more levels
                    // than the pre-count covers, which is why the percentage is capped at 100.
                    if (depth - 1 <= m_DirectoryEstimationDepth)
                        directoriesProcessed++;

                    WIN32_FIND_DATA findData;
                    IntPtr findHandle = PathCollection.FindFirstFile(PathCollection.IncludeTrailingPathDelimiter(path) + "*", out findData);

                    // A handle of -1 means the folder couldn't be opened; continue moves to the
                    // next queued path.
                    if (findHandle == new IntPtr(-1))
                        continue;

                    try
                    {
                        do
                        {
                            // continue in this do-while jumps to the FindNextFileW condition, so
                            // skipped entries still advance the enumeration.
                            if (findData.cFileName.Equals("."))
                                continue;

                            if (findData.cFileName.Equals(".."))
                                continue;

                            // Reparse points such as junctions are neither reported nor descended
                            // into, so link cycles can't loop the walk.
                            if ((findData.dwFileAttributes & System.IO.FileAttributes.ReparsePoint) != 0)
                                continue;

                            fullPath = path + findData.cFileName;

                            // The break leaves this folder, and the outer loop's condition then
                            // ends the search.
                            if (searcher.CancellationPending)
                            {
                                hasBeenCanceled = true;
                                break;
                            }

                            bool directory = ((findData.dwFileAttributes & System.IO.FileAttributes.Directory) != 0);

                            // A folder is pushed for later enumeration but still falls through to
                            // be tested as a match itself.
                            if (directory)
                            {
                                if (m_SearchOptions.RecursiveSearch)
                                {
                                    keyValue = new KeyValuePair<int, string>(1 + depth,
                                        PathCollection.IncludeTrailingPathDelimiter(fullPath));

                                    paths.Insert(0, keyValue);
                                }
                            }

                            string fileName = Path.GetFileName(fullPath);
                            string parentFolderPath = PathCollection.GetParentPathFromPath(fullPath);
                            // Joins the 32-bit halves; the mask keeps the low half within 32 bits.
                            // For example, high 1 and low 0 give 4294967296 bytes.
                            long fileSize = (((long)findData.nFileSizeHigh) << 32) | (findData.nFileSizeLow & 0xFFFFFFFF);

                            try
                            {
                                bool fileMatches = false;

                                // Set before matching so the options hold the current entry's find
                                // data during the checks.
                                m_SearchOptions.CurrentlySearchedItem = findData;

                                if (m_SearchOptions.FilterMatches(fileName))
                                {
                                    fileMatches = m_FileMatcher.FileMatches(m_SearchOptions, fullPath);
                                }

                                if (fileMatches)
                                {
                                    lock (m_QueueOfPathsFound)
                                    {
                                        m_QueueOfPathsFound.Enqueue(new FoundItem(fullPath, directory, fileSize));
                                    }

                                    totalMatchCount++;
                                }
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                                //found asynchronously, but not found when trying to access
                            }

                            // MatchCount is the number found since the previous report, because
                            // the counter resets after each report.
                            if ((Environment.TickCount - nextUpdateStartedTime) > updateInterval)
                            {
                                nextUpdateStartedTime = Environment.TickCount;

                                SearchProgressChangedEventArgs progressArgs;

                                if (m_DirectoryEstimationDepth > 0 && totalDirectoriesCount != 0)
                                {
                                    // For example, 150 folders processed of 600 estimated give 25.
                                    int percentage = (int)(directoriesProcessed * 100d / totalDirectoriesCount);
                                    progressArgs = new SearchProgressChangedEventArgs(fileName, parentFolderPath,
                                        percentage > 100 ? 100 : percentage);
                                }
                                else
                                {
                                    progressArgs = new SearchProgressChangedEventArgs(fileName, parentFolderPath);
                                }

                                progressArgs.MatchCount = totalMatchCount;
                                // The worker must have WorkerReportsProgress set, or this throws.
                                searcher.ReportProgress(0, progressArgs);
                                totalMatchCount = 0;
                            }
                        } while (ShellApi.NativeMethods.FindNextFileW(findHandle, out findData));
                    }
                    finally
                    {
                        // Releases the native find handle even when matching throws or
                        // cancellation breaks the loop.
                        ShellApi.NativeMethods.FindClose(findHandle);
                    }
                }
                catch (Exception e_x)
                {
                    // The path is the last entry reached in this folder, or null if none. The
                    // search goes on with the next queued folder unless a handler marks the
                    // exception permanent. The optional message box is shown from the worker
                    // thread.
                    var exerArgs = new SearchExceptionEventArgs(e_x, fullPath);

                    OnSearchExceptionOccurred(exerArgs);

                    if (ShowErrors)
                    {
                        MessageBox.Show(e_x.Message, e_x.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    if (exerArgs.ExceptionPermanent)
                    {
                        throw;
                    }
                }
            } while (paths.Count > 0 && !hasBeenCanceled);

            // Makes the worker's completion result report Cancelled.
            if (hasBeenCanceled)
            {
                args.Cancel = true;
            }
        }

        public event EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred;

        protected void OnSearchExceptionOccurred(SearchExceptionEventArgs p_EventArgs)
        {
            // Handlers run synchronously on the worker thread, so an ExceptionPermanent they set
            // is seen as soon as this returns.
            SearchExceptionOccurred?.Invoke(this, p_EventArgs);
        }

        public bool ShowErrors { get => m_ShowErrors; set => m_ShowErrors = value; }
    }
}
