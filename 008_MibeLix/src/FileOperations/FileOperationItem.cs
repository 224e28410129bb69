/*
 * Holds one step of a move or copy operation for display: file name, destination directory, byte
 * progress, status and message, plus the job kind that decides whether the step may continue. Only
 * DestinationDir, Status and Message raise PropertyChanged, so byte counts and PercentDone reach a
 * binding only when it re-reads them.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.ComponentModel;

namespace FileOperations
{
    /// <summary> Encapsulates the data of an intermediate step in a move/copy operation. Used by UI. </summary>
    class FileOperationItem : INotifyPropertyChanged
    {
        #region Variables ... 

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string n)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

        internal FileTransfer.TransferJob Context;
        private FileSystemInfo sourceInfo;
        public string DestinationDir { get => destinationDir; set { destinationDir = value; OnPropertyChanged(nameof(DestinationDir)); } }
        private string destinationDir;
        public string FileName { get => fileName; }
        /// <summary>
        /// Set by the constructors and by the TargetPath setter; FileName reads this same field.
        /// </summary>
        private string fileName;
        public string ParentPath { get => parentPath; }
        private string parentPath;
        protected ProgressReporting.ProgressReporter itemType;
        /// <summary>
        /// Public field backing BytesCopied; writes through either name raise no PropertyChanged.
        /// </summary>
        public long BytesProcessed;
        private long bytesTotal;
        private Jobs.TaskResult status;
        public Flags.FlagSet SourceItem;
        public Serialization2.ExecutionState FileOperation { get; set; }
        private string message;

        #endregion
        #region Constructors
        /// <summary>
        /// Both constructors start ConflictResolution as Undefined and assign DestinationDir
        /// through its setter, which raises PropertyChanged before any handler can be attached.
        /// </summary>
        public FileOperationItem(string fileName, string destinationDir, FileTransfer.TransferJob fileOperation)
            => (ConflictResolution, this.fileName, DestinationDir, Context) = (FileConflicts.ConflictResolution.Undefined, fileName, destinationDir, fileOperation);
        public FileOperationItem(string fileName, string destinationDir, FileTransfer.TransferJob fileOperation, Serialization2.ExecutionState msg)
            => (ConflictResolution, this.fileName, DestinationDir, Context, FileOperation) = (FileConflicts.ConflictResolution.Undefined, fileName, destinationDir, fileOperation, msg);

        #endregion
        #region Methods ... 

        public FileSystemInfo SourceInfo { get => sourceInfo; set => sourceInfo = value; }
        public string SourcePath { get => destinationDir; }
        public string TargetPath { get => fileName; set => fileName = value; }
        public ProgressReporting.ProgressReporter ItemType { get => itemType; }
        public long BytesCopied { get => BytesProcessed; set => BytesProcessed = value; }
        public long BytesTotal { get => bytesTotal; set => bytesTotal = value; }
        /// <summary>
        /// Returns zero when the total is zero, avoiding a division by zero; otherwise gives a
        /// 0–100 value, so 512 of 2048 bytes gives 25.
        /// </summary>
        public double PercentDone => bytesTotal == 0 ? 0 : (double)BytesProcessed / bytesTotal * 100;
        public Jobs.TaskResult Status { get => status; set { status = value; OnPropertyChanged(nameof(Status)); } }
        public FileConflicts.ConflictResolution ConflictResolution { get; set; }
        public string Message { get => message; set { message = value; OnPropertyChanged(nameof(Message)); } }
        /// <summary>
        /// False when destinationDir is null; otherwise true only for the five Enqueue job kinds,
        /// so any other Context value stops the step.
        /// </summary>
        internal bool CanContinue() => (destinationDir == null) ? false : FileTransfer.TransferJob.EnqueueMove == Context || FileTransfer.TransferJob.EnqueueCopy == Context || FileTransfer.TransferJob.EnqueueDelete == Context || FileTransfer.TransferJob.EnqueueRename == Context || FileTransfer.TransferJob.EnqueueNew == Context;

        #endregion
    }
}
