/*
 * Provides the base for work items that a pool thread runs: a subclass supplies DoWork,
 * HandleWorkItem runs it and then raises WorkDone, and Terminate sets the termination flag and
 * raises Terminated. The event handlers, termination flag, time limit and abort permission are all
 * kept in the one BasicWorkItemState held in the state field. The event accessors lock on the item
 * while they combine or remove delegates. Setting a positive MaxBusyTime also switches on
 * AllowAbortUponExceedingTimeLimit.
 */
namespace RenneBex
{
    using System;

    public abstract class BasicWorkItem : IWorkItem
    {
        private static int counter;
        private int tag;
        private string name;
        private object result;
        private BasicWorkItemState state;

        public abstract void DoWork();

        public void HandleWorkItem()
        {
            // WorkDone is raised only after DoWork returns normally; if DoWork throws, no WorkDone
            // handler runs and the exception passes to the caller.
            this.DoWork();

            if (this.state.WorkDone != null)
            {
                this.state.WorkDone(this, new EventArgs());
            }
        }

        public void Terminate()
        {
            // The flag is set before the handlers run, so Terminated handlers already read
            // IsTerminated as true. A DoWork call that is already running is not stopped; a
            // subclass sees termination only by checking IsTerminated.
            this.IsTerminated = true;

            if (this.state.Terminated != null)
            {
                this.state.Terminated(this, new EventArgs());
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
            // The bool constructor runs first, and then this one gives the item the next counter
            // value as its name, so the first item built this way is named "1" and the next "2".
            // The bool constructor alone leaves the name null.
            this.name = (++counter).ToString();
        }

        protected BasicWorkItem(bool allowAbortUponExceedingTimeLimit)
        {
            this.state = new BasicWorkItemState();
            // The time limit starts at -1, which is not positive, so abort permission comes only
            // from the constructor argument until MaxBusyTime is set above zero.
            this.state.MaxBusyTime = -1;
            this.state.AllowAbort = allowAbortUponExceedingTimeLimit;
        }

        public event EventHandler WorkDone
        {
            // Synchronized locks on this instance, so two threads subscribing at once cannot
            // overwrite each other's combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.state.WorkDone = ((EventHandler) Delegate.Combine(this.state.WorkDone, value));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.state.WorkDone = ((EventHandler) Delegate.Remove(this.state.WorkDone, value));
            }
        }

        public event EventHandler Terminated
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.state.Terminated = ((EventHandler) Delegate.Combine(this.state.Terminated, value));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.state.Terminated = ((EventHandler) Delegate.Remove(this.state.Terminated, value));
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
                return this.state.IsTerminated;
            }
            protected set
            {
                this.state.IsTerminated = value;
            }
        }

        public int MaxBusyTime
        {
            get
            {
                return this.state.MaxBusyTime;
            }
            set
            {
                this.state.MaxBusyTime = value;

                // A non-positive value never clears the permission. For example, setting 5000
                // turns abort on, and a later -1 leaves AllowAbortUponExceedingTimeLimit true.
                if (this.state.MaxBusyTime > 0)
                {
                    this.AllowAbortUponExceedingTimeLimit = true;
                }
            }
        }

        public bool AllowAbortUponExceedingTimeLimit
        {
            get
            {
                return this.state.AllowAbort;
            }
            protected set
            {
                this.state.AllowAbort = value;
            }
        }

        public override string ToString()
        {
            // Returns the Tag as text, so Tag 7 gives "7".
            return this.tag.ToString();
        }
    }
}
