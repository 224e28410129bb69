namespace RenneBex
{
    using System;
    using System.Threading;

    /// <summary>
    /// A pooled worker that sleeps on an auto-reset event, runs the current work item each time it
    /// is signalled, then reports itself back to the pool.
    /// </summary>
    public class CysarenThread : IDisposable
    {
        private bool isFinished;
        private readonly object syncRoot;
        private readonly WorkerThreadPool threadPool;
        private long busyTimeStamp;
        /// <summary>
        /// Shared by all instances and only used to number thread names; the post-increment is not
        /// atomic.
        /// </summary>
        private static int counter;
        private NativeMethods.Ⴐ nativeMethod;

        public CysarenThread(WorkerThreadPool threadPool)
            : this(threadPool, false)
        {
        }

        public CysarenThread(WorkerThreadPool threadPool, bool initializeCOM)
        {
            this.syncRoot = new object();
            object obj2 = new object();
            this.nativeMethod.Ⴍ = obj2;
            object obj1 = new AutoResetEvent(false);
            this.nativeMethod.ae = obj1 as AutoResetEvent;
            // -1 means "not running a work item"; BusyTime returns -1 in that state.
            this.busyTimeStamp = -1L;
            if (threadPool == null)
            {
                throw new ArgumentNullException("threadPool");
            }
            this.threadPool = threadPool;
            Thread obj3 = new Thread(new ThreadStart(this.Run));
            this.nativeMethod.Ⴓ = obj3;
            // STA is needed only when the work items use COM objects that require a
            // single-threaded apartment, and it must be set before Start.
            this.nativeMethod.Ⴓ.SetApartmentState(initializeCOM ? ApartmentState.STA : ApartmentState.MTA);
            this.nativeMethod.Ⴓ.Name = "CysarenThread (pooled, #" + counter++ + ")";
            this.nativeMethod.Ⴄ = Environment.TickCount;
            this.nativeMethod.Ⴓ.Start();
        }

        public IWorkItem WorkItem
        {
            get
            {
                object syncRoot;
                Monitor.Enter(syncRoot = this.syncRoot);
                try
                {
                    return (IWorkItem) this.nativeMethod.Ⴈ;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
            // Assigning the same item again does nothing, and assigning null does not wake the
            // thread, so only a new non-null item starts a run.
            set
            {
                object syncRoot;
                Monitor.Enter(syncRoot = this.syncRoot);
                try
                {
                    if ((value == this.nativeMethod.Ⴈ))
                    {
                        return;
                    }
                    this.nativeMethod.Ⴈ = (IWorkItem) value;
                    if (value != null)
                    {
                        this.nativeMethod.ae.Set();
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
                // TickCount wraps after about 24.9 days, so the difference can become negative
                // across the wrap.
                return (Environment.TickCount - this.nativeMethod.Ⴄ);
            }
        }

        public long BusyTime
        {
            get
            {
                if (!(this.busyTimeStamp < 0L))
                {
                    return (Environment.TickCount - this.busyTimeStamp);
                }
                return -1L;
            }
        }

        public void Stop()
        {
            this.IsFinished = true;
        }

        public bool Stop(int millis)
        {
            this.IsFinished = true;
            // Returns false if the thread has not exited within millis, for example while a long
            // work item is still running.
            return this.Join(millis);
        }

        public bool Join(int millis)
        {
            return this.nativeMethod.Ⴓ.Join(millis);
        }

        public void Abort()
        {
            this.nativeMethod.Ⴓ.Abort();
        }

        private void Run()
        {
            IWorkItem workItem = null;
            this.nativeMethod.Ⴄ = Environment.TickCount;

            try
            {
                while (true)
                {
                    // Also woken by IsFinished being set, so stopping takes effect only after the
                    // current item returns.
                    this.nativeMethod.ae.WaitOne();

                    if (this.IsFinished)
                    {
                        break;
                    }

                    try
                    {
                        workItem = this.WorkItem;

                        // Set before the item runs so the pool can measure how long it has been
                        // busy, for example to compare against MaxBusyTime.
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

                        this.busyTimeStamp = -1L;

                        this.nativeMethod.Ⴄ = Environment.TickCount;
                        // Handing the thread back to the pool after the idle stamp is set means
                        // the pool sees an accurate idle time.
                        this.threadPool.Ⴓ(this);
                    }
                    finally
                    {
                        // Runs even if the work item throws, so the pool's running count stays
                        // balanced. The pool callback fires only when the count reaches zero.
                        if (Interlocked.Decrement(ref this.threadPool.au) == 0)
                        {
                            this.threadPool.Ⴗ();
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
                Monitor.Enter(syncRoot = this.nativeMethod.Ⴍ);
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
                Monitor.Enter(syncRoot = this.nativeMethod.Ⴍ);
                try
                {
                    this.isFinished = value;
                    // Wakes the waiting thread so it sees the flag and leaves the loop.
                    this.nativeMethod.ae.Set();
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the event is closed; the thread is not stopped, so call Stop before Dispose
                // or a later Set will throw.
                this.nativeMethod.ae.Close();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
