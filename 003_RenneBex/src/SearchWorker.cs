/*
 * Runs a file search on a BackgroundWorker thread, walking the search directories through the
 * Win32 find-file API and testing each entry with the search options' filter and an IFileMatcher.
 * Hits go into a locked queue that another thread empties with DrainResults and passes to a
 * FileList. The constructor hooks OnDoWork to the worker's DoWork event, so Start must follow
 * construction, and Cancel stops the walk at the next entry. Progress reports, throttled by time,
 * carry the matches found since the last report. Errors are raised through a searchException event
 * whose handlers can ask for the search to end.
 */
namespace RenneBex
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Forms;

    using Cysaren;
    using RenneBex;
    using RenneBex.IO;


    internal class SearchWorker
    {
        /// <summary>
        /// Milliseconds between progress reports, measured against Environment.TickCount.
        /// </summary>
        private const long PROGRESS_INTERVAL = 400;

        /// <summary>
        /// Passes a maxDepth of 0, which turns off the percentage in progress reports.
        /// </summary>
        public SearchWorker(SearchOptions searchOptions, string[] searchDirs,
            BackgroundWorker backgroundWorker, IFileMatcher fileMatcher) : this(searchOptions, searchDirs, backgroundWorker, fileMatcher, 0)
        {
        }

        public SearchWorker(SearchOptions searchOptions, string[] searchDirs, BackgroundWorker backgroundWorker, IFileMatcher fileMatcher
            , byte maxDepth)
        {
            this.searchDirs = searchDirs;

            this.backgroundWorker = backgroundWorker;
            this.backgroundWorker.DoWork += OnDoWork;
            this.fileMatcher = fileMatcher;
            this.searchOptions = searchOptions;

            this.maxDepth = maxDepth;
        }

        public void Start()
        {
            // RunWorkerAsync throws InvalidOperationException if the worker is already busy.
            this.backgroundWorker.RunWorkerAsync();
        }

        public void Cancel()
        {
            // This only sets CancellationPending, which OnDoWork checks once per directory entry.
            this.backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Counts the directories exactly recursive levels below dirs, not the levels in between:
        /// with recursive 1 and one root holding 3 subfolders, the root's 3 subfolders are counted
        /// at level 0, giving 3.
        /// </summary>
        internal int CountDirectories(string[] dirs, int recursive)
        {
            int matchedFileCount = 0;

            try
            {
                if (0 == recursive)
                {
                    return dirs.Length;
                }
                else
                {
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        var di = Directory.GetDirectories(dirs[i]);
                        matchedFileCount += CountDirectories(di, recursive - 1);
                    }
                }
            }
            catch (Exception)
            {
            }

            // An exception anywhere in the loop skips the remaining dirs and returns the sum so
            // far.
            return matchedFileCount;
        }

        ///
        /// <summary>Called by backgroundWorker.DoWork.</summary>
        /// <param name="e">
        /// 本函数没有使用 <c>e.Argument</c> 参数。
        /// </param>
        ///
        protected internal void OnDoWork(object sender, DoWorkEventArgs e)
        {
            var un = sender as BackgroundWorker;

            // Clears hits left over from an earlier run, so DrainResults only sees this run's
            // items.
            ClearQueue();

            if (this.searchDirs.Length <= 0)
            {
                return;
            }

            int matchedCount = 0;
            int processedDirs = 0;

            var ots = new List<KeyValuePair<int, string>>();

            // The directory total used for percentages; it is counted only for maxDepth 1 to 3,
            // and a zero total falls back to reports without a percentage.
            int n = (this.maxDepth > 0 && this.maxDepth < 4) ? CountDirectories(searchDirs, maxDepth) : 0;

            // Starting half an interval in the future delays the first report until about 600 ms,
            // after which reports come every 400 ms.
            long dmr = Environment.TickCount + (PROGRESS_INTERVAL >> 1);

            bool cancelled = false;

            for (int i = 0; i < searchDirs.Length; ++i)
            {
                // With its trailing delimiter, as subfolders are queued, so that "di + cFileName" forms the child path.
                ots.Add(new KeyValuePair<int, string>(0, PathCollection.IncludeTrailingPathDelimiter(searchDirs[i])));
            }

            // ots is used as a stack of (depth, directory) pairs: items are taken from and
            // inserted at index 0.
            while (ots.Count > 0 && false == cancelled)
            {
                string path = null;

                try
                {
#region
                    var level_dir = ots[0];
                    ots.RemoveAt(0);
                    var depth = level_dir.Key; var di = level_dir.Value;
#endregion

                    // Directories deeper than maxDepth + 1 are still searched but not counted
                    // toward the percentage.
                    if (depth <= maxDepth + 1)
                    {
                        ++processedDirs;
                    }

                    IntPtr hFind = PathCollection.FindFirstFile(
                        PathCollection.IncludeTrailingPathDelimiter(di) + "*",
                        out WIN32_FIND_DATA fd);

                    // -1 is INVALID_HANDLE_VALUE; an unreadable directory is skipped without
                    // raising an error.
                    if (hFind == new IntPtr(-1))
                    {
                        continue;
                    }

                    try
                    {
                        do
                        {
                            if (true == fd.cFileName.Equals(".", StringComparison.Ordinal) ||
                                true == fd.cFileName.Equals("..", StringComparison.Ordinal))
                            {
                                // In a do-while, continue jumps to the FindNextFileW condition, so
                                // skipping "." and ".." still moves to the next entry.
                                continue;
                            }

                            path = di + fd.cFileName;

                            // Breaking here still closes the find handle in the finally block, and
                            // the cancelled flag ends the outer loop.
                            if (true ==
                                un.CancellationPending)
                            {
                                cancelled = true;
                                break;
                            }

                            bool isDir = 0 < ((int)fd.dwFileAttributes & (int)System.IO.FileAttributes.Directory);
                            if (true == isDir)
                            {
                                if (true == searchOptions.RecursiveSearch)
                                {
                                    var rec_dir = new KeyValuePair<int, string>(1 + depth, PathCollection.IncludeTrailingPathDelimiter(path));
                                    // Each new subfolder goes to the front, so once the current
                                    // directory is done the last subfolder found is searched next.
                                    // The depth only feeds the progress count.
                                    ots.Insert(0, rec_dir);
                                }
                            }

                            string fileName = Path.GetFileName(path);
                            string parentPath = PathCollection.GetParentPathFromPath(path);
                            // Joins the two 32-bit halves, and the mask keeps the low half to 32
                            // bits. For example, high 1 and low 0x10 give 4294967312.
                            long sizeLong = (((long)fd.nFileSizeHigh) << 32) | (fd.nFileSizeLow & 0xFFFFFFFFL);

                            // A FileNotFoundException from the match calls drops only this entry;
                            // other exceptions leave the current directory through the outer
                            // catch.
                            try
                            {
                                // Set before the two match calls so the current entry's find data
                                // is on the options while they run.
                                this.searchOptions.CurrentlySearchedItem = fd;

                                if (true == this.searchOptions.FilterMatches(fileName) &&
                                    true == this.fileMatcher.FileMatches(this.searchOptions, path))
                                {
                                    // The lock pairs with DrainResults and ClearQueue, which use
                                    // the queue from other threads.
                                    lock (foundItems)
                                    {
                                        this.foundItems.Enqueue(new FoundItem(path, isDir, sizeLong));
                                    }

                                    ++matchedCount;
                                }
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }

                            // Update progress bar.
                            if (Environment.TickCount - dmr > PROGRESS_INTERVAL)
                            {
                                dmr = Environment.TickCount;

                                SearchProgressChangedEventArgs ard;
                                if (this.maxDepth > 0 && 0 != n)
                                {
                                    // For example, 30 processed directories against n = 120 give
                                    // 25; the value is capped at 100 because processedDirs also
                                    // counts levels n does not cover.
                                    var ust = (int)(100d * processedDirs / n);
                                    ard = new SearchProgressChangedEventArgs(fileName, parentPath, ust >
                                        100 ? 100 : ust);
                                }
                                else
                                {
                                    ard = new SearchProgressChangedEventArgs(fileName, parentPath);
                                }

                                ard.MatchCount = matchedCount;
                                un.ReportProgress(0, ard);
                                // Resetting makes each report's MatchCount the number of hits
                                // since the previous report.
                                matchedCount = 0;
                            }
                        } while (NativeMethods.FindNextFileW(hFind, out fd)); // While find.

                    }
                    finally
                    {
                        NativeMethods.FindClose(hFind);
                    }

                }
                catch (Exception ex)
                {
                    // path is the last entry built in this directory, or null if the failure came
                    // before any entry.
                    var sxe = new SearchExceptionEventArgs(ex, path);
                    OnSearchException(sxe);

                    if (true == GetContinueOnError())
                    {
                        MessageBox.Show(ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Rethrowing ends DoWork, and BackgroundWorker hands the exception to
                    // RunWorkerCompleted as Error. Otherwise the loop goes on with the next queued
                    // directory.
                    if (true == sxe.ExceptionPermanent)
                    {
                        throw;
                    }
                }
            }

            if (true == cancelled)
            {
                // Tells the BackgroundWorker the run ended by cancellation.
                e.Cancel = true;
            }
        }

        public void AddExceptionHandler(EventHandler<SearchExceptionEventArgs> handler)
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // delegate it was built from. If another thread changed the field in between, the loop
            // retries with the new value.
            EventHandler<SearchExceptionEventArgs> mevent = searchException;
            EventHandler<SearchExceptionEventArgs> previous;

            do
            {
                previous = mevent;

                var combine = (EventHandler<SearchExceptionEventArgs>)Delegate.Combine(previous, handler);

                mevent = System.Threading.Interlocked.CompareExchange(ref searchException, combine, previous);
            } while (mevent != previous);
        }

        /// <summary>
        /// Same compare-exchange retry as AddExceptionHandler, using Delegate.Remove.
        /// </summary>
        public void RemoveExceptionHandler(EventHandler<SearchExceptionEventArgs> handler)
        {
            EventHandler<SearchExceptionEventArgs> mevent = searchException;
            EventHandler<SearchExceptionEventArgs> previous;
            do
            {
                previous = mevent;

                var remove = (EventHandler<SearchExceptionEventArgs>)Delegate.Remove(previous, handler);

                mevent = Interlocked.CompareExchange(ref searchException, remove, previous);
            } while (mevent != previous);
        }

        protected void OnSearchException(SearchExceptionEventArgs e)
        {
            if (searchException != null)
            {
                this.searchException(this, e);
            }
        }

        public bool GetContinueOnError() { return continueOnError; }
        public void SetContinueOnError(bool e) { continueOnError = e; }

        /// <summary>
        /// Copies the queue under the lock but calls AddSearchResults after releasing it, so the
        /// search thread is not held up while the list is updated. An empty queue makes no call.
        /// </summary>
        protected internal void DrainResults(FileList e)
        {
            var fis = new List<SearchWorker.FoundItem>();
            lock (foundItems)
            {
                while (foundItems.Count > 0)
                {
                    fis.Add(foundItems.Dequeue());
                }
            }

            if (0 == fis.Count)
            {
                return;
            }

            e.AddSearchResults(fis.ToArray());
        }

        protected internal void ClearQueue()
        {
            lock (foundItems)
            {
                foundItems.Clear();
            }
        }

        /// <summary>
        /// One search hit, with its size in bytes taken from the find data's high and low words.
        /// </summary>
        internal struct FoundItem
        {
            public string Path;

            public bool IsDirectory;

            public long Size;
            public FoundItem(string p, bool isDir, long size)
            {
                Path = p;
                IsDirectory = isDir;
                Size = size;
            }
        }

        private readonly SearchOptions searchOptions;

        private readonly string[] searchDirs;
        /// <summary>
        /// Shared between the search thread, which enqueues, and callers of DrainResults and
        /// ClearQueue. Every access locks the queue itself.
        /// </summary>
        private System.Collections.Generic.Queue<SearchWorker.FoundItem> foundItems = new System.Collections.Generic.Queue<SearchWorker.FoundItem>();
        private readonly System.ComponentModel.BackgroundWorker backgroundWorker;
        private readonly IFileMatcher fileMatcher;

        private bool continueOnError;

        /// <summary>
        /// Depth in levels used only for the progress percentage, where 0 means no percentage.
        /// </summary>
        private readonly byte maxDepth;

        /// <summary>
        /// Changed only by the compare-exchange loops in AddExceptionHandler and
        /// RemoveExceptionHandler.
        /// </summary>
        private EventHandler<SearchExceptionEventArgs> searchException;
    }
}
