/*
 * Owns one dedicated thread that waits on an auto-reset event, runs the work item assigned to it,
 * and hands itself back to its WorkerThreadPool through ReInsert. Assigning a non-null WorkItem
 * signals the event. Stop sets the finished flag and signals the same event, so the loop leaves at
 * its next wake. After each non-stop wake the loop decrements the pool's shared m_WorkItemsCount
 * and calls AllDone when that count reaches zero. IdleTime and BusyTime report milliseconds
 * derived from Environment.TickCount.
 */
namespace RenneBex
{
    using System;
    using System.Threading;

    public class CysarenThread : IDisposable
    {
        private bool isFinished;
        /// <summary>
        /// This lock guards WorkItem; the finished flag uses the separate state.SyncRoot.
        /// </summary>
        private readonly object syncRoot;
        private readonly WorkerThreadPool threadPool;
        private long busyTimeStamp;
        /// <summary>
        /// Used only for thread names, and it is post-incremented, so the first thread is named
        /// "#0".
        /// </summary>
        private static int counter;
        private CysarenThreadState state;

        public CysarenThread(WorkerThreadPool threadPool)
            : this(threadPool, false)
        {
        }

        public CysarenThread(WorkerThreadPool threadPool, bool initializeCOM)
        {
            this.syncRoot = new object();
            this.state.SyncRoot = new object();
            this.state.WakeEvent = new AutoResetEvent(false);
            // -1 marks the thread as not busy, and BusyTime passes that value through.
            this.busyTimeStamp = -1L;
            if (threadPool == null)
            {
                throw new ArgumentNullException("threadPool");
            }
            this.threadPool = threadPool;
            this.state.Thread = new Thread(new ThreadStart(this.Run));
            // The apartment must be chosen before Start. Passing true gives STA, which
            // single-threaded COM objects need.
            this.state.Thread.SetApartmentState(initializeCOM ? ApartmentState.STA : ApartmentState.MTA);
            this.state.Thread.Name = "CysarenThread (pooled, #" + counter++ + ")";
            this.state.LastActiveTick = Environment.TickCount;
            // The thread starts here and blocks at once in Run until it is woken.
            this.state.Thread.Start();
        }

        public IWorkItem WorkItem
        {
            get
            {
                object syncRoot;
                Monitor.Enter(syncRoot = this.syncRoot);
                try
                {
                    return this.state.WorkItem;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
            set
            {
                object syncRoot;
                Monitor.Enter(syncRoot = this.syncRoot);
                try
                {
                    // Assigning the same item again returns without signaling, so it does not run
                    // a second time. Assigning null stores null but does not wake the thread.
                    if ((value == this.state.WorkItem))
                    {
                        return;
                    }
                    this.state.WorkItem = value;
                    if (value != null)
                    {
                        this.state.WakeEvent.Set();
                    }
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        public long IdleTime
        {
            get
            {
                // For example, if the thread was last active at tick 10000 and the tick is now
                // 12500, this returns 2500 ms.
                return (Environment.TickCount - this.state.LastActiveTick);
            }
        }

        public long BusyTime
        {
            get
            {
                // It returns the elapsed ms while an item runs (stamp 4000, now 4300 gives 300)
                // and -1 between items.
                if (!(this.busyTimeStamp < 0L))
                {
                    return (Environment.TickCount - this.busyTimeStamp);
                }
                return -1L;
            }
        }

        public void Stop()
        {
            // Returns without waiting; the thread ends once it wakes and sees the flag.
            this.IsFinished = true;
        }

        public bool Stop(int millis)
        {
            this.IsFinished = true;
            // Returns false if the thread is still running after millis, for example while a long
            // item is still executing, because the flag is only read after a wake.
            return this.Join(millis);
        }

        public bool Join(int millis)
        {
            return this.state.Thread.Join(millis);
        }

        public void Abort()
        {
            // Run catches ThreadAbortException, so an abort ends the loop quietly. The finally
            // block in an active pass still decrements the pool count.
            this.state.Thread.Abort();
        }

        private void Run()
        {
            IWorkItem workItem = null;
            this.state.LastActiveTick = Environment.TickCount;

            try
            {
                while (true)
                {
                    // The AutoResetEvent resets itself on release, so each signal allows exactly
                    // one pass of the loop.
                    this.state.WakeEvent.WaitOne();

                    // A stop takes precedence over a pending item. This path leaves before the
                    // decrement below.
                    if (this.IsFinished)
                    {
                        break;
                    }

                    try
                    {
                        // The item is not cleared after it runs, so the setter ignores a later
                        // assignment of the same item.
                        workItem = this.WorkItem;

                        this.busyTimeStamp = Environment.TickCount;

                        if (workItem != null)
                        {
                            try
                            {
                                workItem.HandleWorkItem();
                            }
                            catch (Exception)
                            {
                                // A failing item must not end the pooled thread.
                            }
                        }

                        // Resetting the stamp makes BusyTime read -1 again while the thread is
                        // idle.
                        this.busyTimeStamp = -1L;

                        this.state.LastActiveTick = Environment.TickCount;
                        // The thread is back in the pool before the count is decremented, so it is
                        // already available when AllDone runs.
                        this.threadPool.ReInsert(this);
                    }
                    finally
                    {
                        // Sitting in finally, the decrement happens even if ReInsert throws or the
                        // thread is aborted. With a count of 3, the third finished item brings it
                        // to 0 and triggers AllDone.
                        if (Interlocked.Decrement(ref this.threadPool.m_WorkItemsCount) == 0)
                        {
                            this.threadPool.AllDone();
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        public bool IsFinished
        {
            get
            {
                object syncRoot;
                Monitor.Enter(syncRoot = this.state.SyncRoot);
                try
                {
                    return this.isFinished;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
            private set
            {
                object syncRoot;
                Monitor.Enter(syncRoot = this.state.SyncRoot);
                try
                {
                    this.isFinished = value;
                    // Signaling here lets a thread that is waiting with no work wake, see the flag
                    // and exit.
                    this.state.WakeEvent.Set();
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Only the wake event is closed here; Run waits on that event, so the thread has to be
        /// stopped and joined before disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.state.WakeEvent.Close();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
