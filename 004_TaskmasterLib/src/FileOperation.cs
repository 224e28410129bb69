using System;
using System.Collections.Specialized;
using System.IO;

namespace TaskmasterLib
{
	/// <summary>
	/// Information on a file operation
	/// </summary>
	[Serializable]
    public class FileOperationJob
	{
		/// <summary>
		/// List of files to be operated upon
		/// </summary>
		public StringCollection Files { get; set; }

        /// <summary>
        /// Destination Directory (Copy and move only)
        /// </summary>
        public string Destination { get; set; }

		/// <summary>
		/// Type of file operation
		/// </summary>
		public FileOperations Operation { get; set; }
	}

    /// <summary>
    /// Types of operations supported
    /// </summary>
	[Serializable]
    public enum FileOperations
    {
        /// <summary>
        /// None is zero, so a job whose Operation is never set holds None. Values are numbered
        /// implicitly by position, so inserting or reordering members changes the numbers stored in
        /// serialized jobs; append new operations after CopyDates.
        /// </summary>
        None,			// No operation
        Copy,			// Copy
        Move,			// Move
        Recycle,		// Send to recycle bin
        DeletePerm,		// Permanently delete (with prompt)
        DeletePermSilent,	// Permanently delete (no prompt)
        CreateDir,		// Make Directory
        DeleteIfEmpty,	// Delete directory only if it is empty
        CopyDates		// Copy last modified timestamp over
    }
}
