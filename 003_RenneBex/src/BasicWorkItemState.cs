using System;

namespace RenneBex
{
    /// <summary>
    /// State of a BasicWorkItem.
    /// </summary>
    internal sealed class BasicWorkItemState
    {
        /// <summary>Handlers of Terminated.</summary>
        internal EventHandler Terminated;
        /// <summary>Handlers of WorkDone.</summary>
        internal EventHandler WorkDone;
        /// <summary>MaxBusyTime; -1 for no limit.</summary>
        internal int MaxBusyTime;
        /// <summary>AllowAbortUponExceedingTimeLimit.</summary>
        internal bool AllowAbort;
        /// <summary>IsTerminated.</summary>
        internal bool IsTerminated;
    }
}
