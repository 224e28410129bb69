/*
 * Turns a WaitCallback and its data into a BasicWorkItem whose completion is reported on a chosen
 * SynchronizationContext. The constructor installs that context on the creating thread, captures
 * an AsyncOperation from it and subscribes to its own WorkDone. A pool thread runs the callback in
 * DoWork, and WorkDone then posts the result through the operation, so Completed handlers run on
 * the captured context.
 */
namespace RenneBex
{
    using RenneBex.Controls;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;

    internal class GUIWaitCallbackWorkItem : BasicWorkItem
    {
        private AsyncOperation m_Operation;
        private EventHandler<GUIWorkItemCompletedEventArgs> m_Completed;

        private readonly WaitCallback m_WaitCallBack;

        private readonly object m_Data;

        internal event EventHandler<GUIWorkItemCompletedEventArgs> Completed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_Completed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_Completed -= value;
            }
        }

        public GUIWaitCallbackWorkItem(WaitCallback waitCallBack, object taskData, SynchronizationContext synchronizationContext)
        {
            // This changes the context of the constructing thread, and the change persists after
            // construction. If null is passed, AsyncOperationManager falls back to a default
            // context that posts to the thread pool.
            SynchronizationContext.SetSynchronizationContext(synchronizationContext);
            m_Operation = AsyncOperationManager.CreateOperation(null);

            // Subscribing in the constructor means every item posts a completion once
            // HandleWorkItem finishes.
            this.WorkDone += new EventHandler(GUIWaitCallbackWorkItem_WorkDone);
            m_WaitCallBack = waitCallBack;
            m_Data = taskData;
        }

        public GUIWaitCallbackWorkItem(WaitCallback waitCallBack, object taskData, int tag, SynchronizationContext synchronizationContext)
        {
            SynchronizationContext.SetSynchronizationContext(synchronizationContext);
            m_Operation = AsyncOperationManager.CreateOperation(null);

            this.WorkDone += new EventHandler(GUIWaitCallbackWorkItem_WorkDone);
            m_WaitCallBack = waitCallBack;
            m_Data = taskData;
            this.Tag = tag;
        }

        public GUIWaitCallbackWorkItem(object taskData, int tag, SynchronizationContext synchronizationContext, WaitCallback waitCallBack, EventHandler<GUIWorkItemCompletedEventArgs> completedHandler)
            : this(waitCallBack, taskData, tag, synchronizationContext)
        {
            Completed += completedHandler;
        }

        public override void DoWork()
        {
            // An item terminated before it runs skips the callback and leaves Result null.
            // WorkDone is still raised, so Completed fires with a null result.
            if (this.IsTerminated)
            {
                return;
            }

            m_WaitCallBack(m_Data);

            // The result is the same data object that was passed in, so the callback reports back
            // only by changing that object.
            this.Result = m_Data;
        }

        private void GUIWaitCallbackWorkItem_WorkDone(object sender, EventArgs e)
        {
            PostCompleted(Result);
        }

        private void PostCompleted(object pResult)
        {
            // PostOperationCompleted ends the operation, so a second post on the same item throws
            // InvalidOperationException.
            m_Operation.PostOperationCompleted(new SendOrPostCallback(RaiseCompleted), pResult);
        }

        protected virtual void OnCompleted(GUIWorkItemCompletedEventArgs e)
        {
            // Copying the delegate to a local first stops a concurrent unsubscribe from nulling it
            // between the check and the call.
            var eventHandler = m_Completed; 
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        void RaiseCompleted(object state)
        {
            OnCompleted(new GUIWorkItemCompletedEventArgs(state));
        }

        internal sealed class CursorHolder
        {
            internal System.Windows.Forms.Cursor Cursor;
        }
    }
}
