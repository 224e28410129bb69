namespace RenneBex
{
    /// <summary>
    /// A unit of work run by the WorkerThreadPool.
    /// </summary>
    public interface IWorkItem
    {
        /// <summary>Runs the work on the pool thread.</summary>
        void HandleWorkItem();

        /// <summary>Asks the work to stop; it is no longer wanted.</summary>
        void Terminate();

        /// <summary>Group tag; all items of a tag can be terminated together.</summary>
        int Tag { get; set; }

        /// <summary>Longest time in milliseconds the item may run; 0 or less uses the pool's limit.</summary>
        int MaxBusyTime { get; set; }

        /// <summary>Whether the pool may abort the thread once MaxBusyTime is exceeded.</summary>
        bool AllowAbortUponExceedingTimeLimit { get; }
    }
}
