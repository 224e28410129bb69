/*
 * Declares six public events of the shell list view, each backed by a delegate field of the
 * partial class. Every add and remove accessor updates its field without a lock. It reads the
 * current delegate, builds a combined or reduced delegate from it, and publishes the result with
 * Interlocked.CompareExchange. If another thread changed the field in between, it retries.
 * Handlers attached or detached from several threads at once are therefore never lost.
 */
namespace RenneBex
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	public partial class CysarenBaseShellListView :
		SystemListView,
		IShellControl, IShellControlConnectorTarget,
		ISupportInitialize, ISupportInitializeNotification,
		IComparer,
		IShellCommandInvokable
	{
		/// <summary>
		/// The Category and Description attributes group and describe the event in the Windows
		/// Forms designer's property grid.
		/// </summary>
		[Category("ShellBrowser"), Description("This event is fired for each item in Thumbnail view. It can be used to update the thumbnail.")]
		public event EventHandler<ThumbnailUpdatedEventArgs> ThumbnailUpdated
		{
			add
			{
				// loc holds the snapshot the new delegate is built from; comp holds what the field
				// actually contained when the swap was attempted.
				EventHandler<ThumbnailUpdatedEventArgs> loc;
				EventHandler<ThumbnailUpdatedEventArgs> comp = thumbnailUpdatedHandler;
				do
				{
					loc = comp;
					// Delegate.Combine returns value itself when loc is null, so the first
					// subscriber becomes the whole list. CompareExchange writes only if the field
					// still equals loc. Example: this thread reads null, another thread then
					// stores handler B, so the exchange returns B. Because comp differs from loc,
					// the loop retries and combines onto B, keeping both handlers.
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<ThumbnailUpdatedEventArgs>>(ref thumbnailUpdatedHandler, (EventHandler<ThumbnailUpdatedEventArgs>)Delegate.Combine(loc, value), loc);
				}
				while( comp != loc );
			}
			// Mirrors add, but Delegate.Remove drops the last matching occurrence of value. If
			// value was never added, the result equals loc and one exchange ends the loop.
			// Removing the only handler leaves the field null.
			remove
			{
				EventHandler<ThumbnailUpdatedEventArgs> loc;
				EventHandler<ThumbnailUpdatedEventArgs> comp = thumbnailUpdatedHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<ThumbnailUpdatedEventArgs>>(ref thumbnailUpdatedHandler, (EventHandler<ThumbnailUpdatedEventArgs>)Delegate.Remove(loc, value), loc);
				}
				while( comp != loc );
			}
		}

		/// <summary>
		/// The event's name differs from its backing field operationCompletedHandler; the handlers
		/// stored in that field are the ones this event exposes.
		/// </summary>
		[Category("ShellBrowser"), Description("This event is fired after a FileList executed a shell operation like copying.")]
		public event EventHandler<OperationEventArgs> OperationPerformed
		{
			add
			{
				EventHandler<OperationEventArgs> loc;
				EventHandler<OperationEventArgs> comp = this.operationCompletedHandler;
				do
				{
					loc = comp;
					// This is the same compare-and-swap retry as in ThumbnailUpdated, applied to
					// operationCompletedHandler.
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<OperationEventArgs>>(ref this.operationCompletedHandler, (EventHandler<OperationEventArgs>)Delegate.Combine(loc, value), loc);
				}
				while( comp != loc );
			}
			remove
			{
				EventHandler<OperationEventArgs> loc;
				EventHandler<OperationEventArgs> comp = this.operationCompletedHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<OperationEventArgs>>(ref this.operationCompletedHandler, (EventHandler<OperationEventArgs>)Delegate.Remove(loc, value), loc);
				}
				while( comp != loc );
			}
		}


		/// <summary>
		/// Handlers for this event are kept in beforeColumnChanged.
		/// </summary>
		[Category("ShellBrowser"), Description("This event is fired when a column is selected/deselected from the context menu of the list header.")]
		public event EventHandler<BeforeShellColumnChangedCancelArgs> BeforeShellColumnChanged
		{
			add
			{
				EventHandler<BeforeShellColumnChangedCancelArgs> loc;
				EventHandler<BeforeShellColumnChangedCancelArgs> comp = this.beforeColumnChanged;
				do
				{
					loc = comp;
					// Each accessor must read, build from and exchange against the same field;
					// mixing fields would build the new list from the wrong delegate.
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<BeforeShellColumnChangedCancelArgs>>(ref this.beforeColumnChanged, (EventHandler<BeforeShellColumnChangedCancelArgs>)Delegate.Combine(loc, value), loc);
				}
				while( comp != loc );
			}
			remove
			{
				EventHandler<BeforeShellColumnChangedCancelArgs> loc;
				EventHandler<BeforeShellColumnChangedCancelArgs> comp = this.beforeColumnChanged;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<BeforeShellColumnChangedCancelArgs>>(ref this.beforeColumnChanged, (EventHandler<BeforeShellColumnChangedCancelArgs>)Delegate.Remove(loc, value), loc);
				}
				while( comp != loc );
			}
		}

		/// <summary>
		/// Handlers for this event are kept in beforeDropHandler.
		/// </summary>
		[Category("ShellBrowser"), Description("This event is fired before a ListView that inherits from CysarenBaseShellListView executes a shell drop.")]
		public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop
		{
			add
			{
				EventHandler<BeforeShellDropEventArgs> loc;
				EventHandler<BeforeShellDropEventArgs> comp = this.beforeDropHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<BeforeShellDropEventArgs>>(ref this.beforeDropHandler, (EventHandler<BeforeShellDropEventArgs>)Delegate.Combine(loc, value), loc);
				}
				while( comp != loc );
			}
			remove
			{
				EventHandler<BeforeShellDropEventArgs> loc;
				EventHandler<BeforeShellDropEventArgs> comp = this.beforeDropHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<BeforeShellDropEventArgs>>(ref this.beforeDropHandler, (EventHandler<BeforeShellDropEventArgs>)Delegate.Remove(loc, value), loc);
				}
				while( comp != loc );
			}
		}


		/// <summary>
		/// Handlers are kept in beforeInvokeCommandHandler, whose name differs from the event's.
		/// </summary>
		[Category("ShellBrowser"), Description("This event is fired when a shell command is to be executed, ie. via the context menuIt is possible to permit the execution of the shell command by modifying the BeforeShellCommandEventArgs")]
		public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
		{
			add
			{
				EventHandler<BeforeShellCommandEventArgs> loc;
				EventHandler<BeforeShellCommandEventArgs> comp = this.beforeInvokeCommandHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<BeforeShellCommandEventArgs>>(ref this.beforeInvokeCommandHandler, (EventHandler<BeforeShellCommandEventArgs>)Delegate.Combine(loc, value), loc);
				}
				while( comp != loc );
			}
			remove
			{
				EventHandler<BeforeShellCommandEventArgs> loc;
				EventHandler<BeforeShellCommandEventArgs> comp = this.beforeInvokeCommandHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler<BeforeShellCommandEventArgs>>(ref this.beforeInvokeCommandHandler, (EventHandler<BeforeShellCommandEventArgs>)Delegate.Remove(loc, value), loc);
				}
				while( comp != loc );
			}
		}

		/// <summary>
		/// This is a plain EventHandler carrying EventArgs. Having no Category attribute, it is
		/// listed with the uncategorized members in the designer.
		/// </summary>
		[Description("This event is fired if a ShowOption was changed.")]
		public event EventHandler ShowOptionChanged
		{
			add
			{
				EventHandler loc;
				EventHandler comp = this.showOptionChangedHandler;
				do
				{
					loc = comp;
					comp = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.showOptionChangedHandler, (EventHandler)Delegate.Combine(loc, value), loc);
				}
				while( comp != loc );
			}
			remove
			{
				EventHandler loc;
				EventHandler comp = this.showOptionChangedHandler;
				do
				{
					loc = comp;
					// Once the loop exits, the field no longer holds this occurrence of value,
					// unless value was never subscribed.
					comp = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.showOptionChangedHandler, (EventHandler)Delegate.Remove(loc, value), loc);
				}
				while( comp != loc );
			}
		}
	}
}
