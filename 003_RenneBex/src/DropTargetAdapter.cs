/*
 * Bridges OLE drag-and-drop on a window handle to a wrapped object. The adapter registers itself
 * as the handle's drop target. On each drag callback it first runs an optional Windows Forms
 * handler with a DragEventArgs, copies back the Effect that handler chose, then forwards the call
 * with that effect to the wrapped object. If the wrapped object is not an IDragDropTarget, the
 * callback returns a failure HRESULT and no handler runs.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Timers;
using System.Windows.Forms;
namespace RenneBex
{
  class DropTargetAdapter : IDragDropTarget
  {
    /// <summary>
    /// Receives every forwarded callback, but only when it implements IDragDropTarget.
    /// </summary>
    private object target;
    private DragEventHandler dragEnterHandler;
    private DragEventHandler dragOverHandler;
    private EventHandler dragLeaveHandler;
    private DragEventHandler dropHandler;

    public DropTargetAdapter(IntPtr handle, object target) {
      // Any earlier registration on the handle is revoked first, with errors ignored because there
      // may be none. The registration that follows throws if it returns a failing HRESULT.
      ExceptionHandler.HandleHResult(ShellHelpers.DragDropNative.RevokeDragDrop(handle), ExceptionHandlingType.Ignore);
      ExceptionHandler.HandleHResult(ShellHelpers.DragDropNative.RegisterDragDrop(handle, this), ExceptionHandlingType.Throw);
      this.target = target;
    }

    public int DragEnter(System.Runtime.InteropServices.ComTypes.IDataObject dataObject, int keyState, POINTL point, ref DragDropEffects effect) {
      if (this.target is IDragDropTarget) {
        if (this.GetDragEnterHandler() != null) {
          // The incoming effect fills both the allowed and the current effect, so with Copy|Move
          // the handler sees both and may narrow Effect to Copy. That value then replaces the ref
          // effect handed to the target.
          DragEventArgs args = new DragEventArgs(dataObject as System.Windows.Forms.IDataObject, keyState, point.X, point.Y, effect, effect);
          this.GetDragEnterHandler().Invoke(this, args);
          effect = args.Effect;
        }

        return (target as IDragDropTarget).DragEnter(dataObject, keyState, point, ref effect);
      }
      else {
        return unchecked((int)0x80004005);
      }
    }

    public int DragOver(int keyState, POINTL point, ref DragDropEffects effect) {
      if (this.target is IDragDropTarget) {
        if (this.GetDragOverHandler() != null) {
          // The COM DragOver callback supplies no data object, so these args carry null data.
          DragEventArgs args = new DragEventArgs(null, keyState, point.X, point.Y, effect, effect);
          this.GetDragOverHandler().Invoke(this, args);
          effect = args.Effect;
        }

        return (target as IDragDropTarget).DragOver(keyState, point, ref effect);
      }
      else {
        return unchecked((int)0x80004005);
      }
    }

    public int DragLeave() {
      if (this.target is IDragDropTarget) {
        if (this.GetDragLeaveHandler() != null)
          this.GetDragLeaveHandler().Invoke(this, new EventArgs());
        return (target as IDragDropTarget).DragLeave();
      }
      else {
        return unchecked((int)0x80004005);
      }
    }

    public int Drop(System.Runtime.InteropServices.ComTypes.IDataObject dataObject, int keyState, POINTL point, ref DragDropEffects effect) {
      if (this.target is IDragDropTarget) {
        if (this.GetDropHandler() != null) {
          DragEventArgs args = new DragEventArgs(dataObject as System.Windows.Forms.IDataObject, keyState, point.X, point.Y, effect, effect);
          this.GetDropHandler().Invoke(this, args);
          effect = args.Effect;
        }

        return (target as IDragDropTarget).Drop(dataObject, keyState, point, ref effect);
      }
      else {
        return unchecked((int)0x80004005);
      }
    }

    internal DragEventHandler GetDragEnterHandler() {
      return this.dragEnterHandler;
    }

    /// <summary>
    /// Setting null removes the hook, and the callback then goes straight to the target.
    /// </summary>
    internal void SetDragEnterHandler(DragEventHandler handler) {
      this.dragEnterHandler = handler;
    }

    internal DragEventHandler GetDragOverHandler() {
      return this.dragOverHandler;
    }

    internal void SetDragOverHandler(DragEventHandler handler) {
      this.dragOverHandler = handler;
    }

    internal EventHandler GetDragLeaveHandler() {
      return this.dragLeaveHandler;
    }

    internal void SetDragLeaveHandler(EventHandler handler) {
      this.dragLeaveHandler = handler;
    }

    internal DragEventHandler GetDropHandler() {
      return this.dropHandler;
    }

    internal void SetDropHandler(DragEventHandler handler) {
      this.dropHandler = handler;
    }
  }
}
