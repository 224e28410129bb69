using System;

namespace RenneBex
{
    partial class ImageFactoryThumbnailExtractorImpl
    {
        /// <summary>
        /// State of a BasicWorkItem.
        /// </summary>
        internal sealed class Ⴃ
        {
            /// <summary>Handlers of Terminated.</summary>
            internal EventHandler Ⴐ;
            /// <summary>Handlers of WorkDone.</summary>
            internal EventHandler Ⴓ;
            /// <summary>MaxBusyTime; -1 for no limit.</summary>
            internal int Ⴈ;
            /// <summary>AllowAbortUponExceedingTimeLimit.</summary>
            internal bool Ⴄ;
            /// <summary>IsTerminated.</summary>
            internal bool Ⴗ;
        }
    }
}
