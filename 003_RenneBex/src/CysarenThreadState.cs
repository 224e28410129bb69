using System.Threading;

namespace RenneBex
{
    /// <summary>
    /// State of a CysarenThread, held by value in the thread object.
    /// </summary>
    internal struct CysarenThreadState
    {
        /// <summary>The pooled thread.</summary>
        internal Thread Thread;
        /// <summary>Signalled when a work item is assigned or the thread is to end.</summary>
        internal AutoResetEvent WakeEvent;
        /// <summary>Tick count of the last start of work.</summary>
        internal int LastActiveTick;
        /// <summary>The work item being run.</summary>
        internal IWorkItem WorkItem;
        /// <summary>Lock object of the thread.</summary>
        internal object SyncRoot;
    }
}
