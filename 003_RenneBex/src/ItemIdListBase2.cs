using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using RenneBex.IO;


namespace RenneBex
{
	/// <summary>
	/// Represents a Windows Item ID List (PIDL).
	/// The Windows Item List is shell object owned data.
	/// A PIDL consists of a list of Item ID Lists, one for each level in the shell
	/// namespace that must be traversed to get to a particular object.
	/// Each Item ID List, called a PIDL, stores a variable-length block of
	/// information that identifies an object within a folder.
	/// The combined PIDLs stored in a PIDL uniquely identifies an item within the shell namespace.
	/// </summary>
	public abstract class ItemIdListBase2 : IDisposable
	{
		#region -  Fields  -

		internal bool? IsSpecial;
		internal ShellFolder? Root;

		internal IShellFolder RootISF;

		private IntPtr handle;
		private Thread owningThread;

		#endregion


		#region -  Construction & Destruction  -

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemIdListBase2"/> class.
		/// </summary>
		/// <param name="handle">An unmanaged handle, in this case, an ITEMIDLIST, for example.</param>
		protected ItemIdListBase2(IntPtr handle)
		{
			// The base class does not check the value; IsInvalid in the derived class decides what
			// counts as invalid.
			Handle = handle;
			// Records the creating thread so callers can tell whether they are on the thread that
			// obtained the handle.
			owningThread = Thread.CurrentThread;
		}


		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="ItemIdListBase2"/> is reclaimed by garbage collection.
		/// </summary>
		~ItemIdListBase2()
		{
			// Runs on the finalizer thread with disposing false, so ReleaseHandle must work
			// without touching other managed objects, which may already have been finalized.
			Dispose(false);
		}


		/// <summary>
		/// Releases resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Once the handle is released here, the finalizer is suppressed so ReleaseHandle is
			// not reached a second time through it.
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// Releases resources.
		/// </summary>
		/// <param name="disposing">True when called from <see cref="Dispose()"/>, false when called from the finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Called on both the explicit and the finalizer path, and a repeated Dispose call
			// reaches it again, so ReleaseHandle must tolerate being called more than once and on
			// an already invalid handle.
			ReleaseHandle();
		}

		#endregion


		#region -  Public Methods Summary  -

		/// <summary>
		/// When implemented by a derived class, releases a Safe Handle to a managed resource.
		/// </summary>
		/// <returns>True if the Safe Handle was released, otherwise false.</returns>
		protected abstract bool ReleaseHandle();

		#endregion


		#region -  Public Properties  -

		/// <summary>
		/// In a derived class, gets a value indicating whether the handle value is
		/// invalid.
		/// </summary>
		public abstract bool IsInvalid { get; }

		/// <summary>
		/// Gets or sets the unmanaged handle.
		/// </summary>
		internal IntPtr Handle
		{
			get { return handle; }
			set { handle = value; }
		}

		/// <summary>
		/// Gets the thread that created this instance.
		/// </summary>
		internal Thread OwningThread
		{
			get { return owningThread; }
		}

		#endregion
	}
}
