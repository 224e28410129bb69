/*
 * Event data for a finished shell operation: the control that ran it, the operation kind, the
 * affected paths, the destination and any exception. Values are fixed in the internal constructor
 * and exposed read-only.
 */
using System;

namespace RenneBex
{
	#region [Documentation]
	/// <summary>Provides data for the OperationCompleted event.</summary>
	#endregion
	public class OperationEventArgs : EventArgs
	{
		private IShellControl shellControl;
		private ShellOperation operation;
		private PathCollection affectedObjects;
		private string destination;
		private Exception error;
		
		
		internal OperationEventArgs(IShellControl shellControl, ShellOperation operation, PathCollection affectedObjects, string destination, Exception exception)
		{
			this.shellControl = shellControl;
			this.operation = operation;
			this.affectedObjects = affectedObjects;
			this.destination = destination;
			this.error = exception;
		}

		public IShellControl ShellControl
		{
			get
			{
				return this.shellControl;
			}
		}

		public ShellOperation Operation
		{
			get
			{
				return this.operation;
			}
		}

		public PathCollection AffectedObjects
		{
			get
			{
				return this.affectedObjects;
			}
		}

		public string Destination
		{
			get
			{
				return this.destination;
			}
		}

		/// <summary>
		/// Success is not stored separately; it is true exactly when the constructor received a
		/// null exception, so passing an exception marks failure.
		/// </summary>
		public bool OperationSucceeded
		{
			get
			{
				return this.error == null;
			}
		}

		public Exception Error
		{
			get
			{
				return this.error;
			}
		}
	}
}
