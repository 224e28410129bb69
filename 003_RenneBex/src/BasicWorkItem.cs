namespace RenneBex
{
    using System;

    /// <summary>
    /// Base for pooled work: the pool calls HandleWorkItem, which runs DoWork and then raises
    /// WorkDone on the same worker thread.
    /// </summary>
    public abstract class BasicWorkItem : IWorkItem
    {
        private static int counter;
        private int tag;
        private string name;
        private object result;
        private ImageFactoryThumbnailExtractorImpl.Ⴃ pointer;

        public abstract void DoWork();

        public void HandleWorkItem()
        {
            this.DoWork();

            // WorkDone is raised only when DoWork returns normally; an exception skips it.
            if (this.pointer.Ⴓ != null)
            {
                this.pointer.Ⴓ(this, new EventArgs());
            }
        }

        public void Terminate()
        {
            // Only sets a flag; DoWork has to check IsTerminated itself, and the Terminated event
            // runs on the caller's thread.
            this.IsTerminated = true;

            if (this.pointer.Ⴐ != null)
            {
                this.pointer.Ⴐ(this, new EventArgs());
            }
        }

        public object Result
        {
            get
            {
                return this.result;
            }
            set
            {
                this.result = value;
            }
        }

        protected BasicWorkItem()
            : this(false)
        {
            // Only this constructor assigns a name; the bool overload leaves it null.
            this.name = (++counter).ToString();
        }

        protected BasicWorkItem(bool allowAbortUponExceedingTimeLimit)
        {
            this.pointer = new ImageFactoryThumbnailExtractorImpl.Ⴃ();
            // -1 means no time limit.
            this.pointer.Ⴈ = -1;
            this.pointer.Ⴄ = allowAbortUponExceedingTimeLimit;
        }

        public event EventHandler WorkDone
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.pointer.Ⴓ = ((EventHandler) Delegate.Combine(this.pointer.Ⴓ, value));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.pointer.Ⴓ = ((EventHandler) Delegate.Remove(this.pointer.Ⴓ, value));
            }
        }

        public event EventHandler Terminated
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.pointer.Ⴐ = ((EventHandler) Delegate.Combine(this.pointer.Ⴐ, value));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.pointer.Ⴐ = ((EventHandler) Delegate.Remove(this.pointer.Ⴐ, value));
            }
        }

        public int Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public bool IsTerminated
        {
            get
            {
                return this.pointer.Ⴗ;
            }
            protected set
            {
                this.pointer.Ⴗ = value;
            }
        }

        public int MaxBusyTime
        {
            get
            {
                return this.pointer.Ⴈ;
            }
            set
            {
                this.pointer.Ⴈ = value;

                // Any positive limit also enables aborting, but a later zero or negative value
                // does not switch it back off.
                if (this.pointer.Ⴈ > 0)
                {
                    this.AllowAbortUponExceedingTimeLimit = true;
                }
            }
        }

        public bool AllowAbortUponExceedingTimeLimit
        {
            get
            {
                return this.pointer.Ⴄ;
            }
            protected set
            {
                this.pointer.Ⴄ = value;
            }
        }

        /// <summary>
        /// Returns the tag rather than the name, so items with the default tag all print as "0".
        /// </summary>
        public override string ToString()
        {
            return this.tag.ToString();
        }
    }
}
