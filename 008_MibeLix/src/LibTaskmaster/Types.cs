// The program's types that FileOperationItem, ConflictDialog and FileSystemHelper name (missing from the tree).
namespace FileEntries
{
    /// <summary> What a path names on disk. </summary>
    public enum EntryKind { Invalid, File, Directory }

    public class FileEntry
    {
        public readonly EntryKind Kind;
        public FileEntry(EntryKind d) => Kind = d;
    }
}

namespace FileConflicts
{
    public enum ConflictResolution { Undefined, Cancel, Overwrite, OverwriteAll, OverwriteAllOlder, Skip, SkipAll, Rename, RenameAll }
}

namespace FileTransfer
{
    public enum TransferJob { EnqueueCopy, EnqueueMove, EnqueueDelete, EnqueueRename, EnqueueNew }
}

namespace Jobs
{
    /// <summary> The state of a job, as the resources name them (Res_Queued … Res_Stopped). </summary>
    public enum TaskResult { Queued, Enumerating, Processing, Completed, Failed, Stopped }
}

// The next three are only the types of FileOperationItem's fields; no member of them is used.
namespace ProgressReporting
{
    public class ProgressReporter { }
}

namespace Flags
{
    public class FlagSet { }
}

namespace Serialization2
{
    public class ExecutionState { }
}
