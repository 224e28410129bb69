using System.Threading;

namespace RenneBex
{
    internal static partial class NativeMethods
    {
        /// <summary>
        /// State of a CysarenThread, held by value in the thread object.
        /// </summary>
        internal struct Ⴐ
        {
            /// <summary>The pooled thread.</summary>
            internal Thread Ⴓ;
            /// <summary>Signalled when a work item is assigned or the thread is to end.</summary>
            internal AutoResetEvent ae;
            /// <summary>Tick count of the last start of work.</summary>
            internal int Ⴄ;
            /// <summary>The work item being run.</summary>
            internal IWorkItem Ⴈ;
            /// <summary>Lock object of the thread.</summary>
            internal object Ⴍ;
        }
    }
}
