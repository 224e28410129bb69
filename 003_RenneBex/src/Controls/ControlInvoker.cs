/*
 * Wraps calls onto a WinForms control and reports how they went as an InvokeResult. Each method
 * first turns away a null, disposed or handle-less control. It then catches
 * InvalidAsynchronousStateException and InvalidOperationException, which Invoke and BeginInvoke
 * can raise when the control's thread or handle is gone. InvokeMethod and BeginInvokeDelegate
 * marshal only when InvokeRequired is true, while InvokeAction never marshals.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenneBex.Controls
{
    /// <summary>
    /// Encapsulate the call to Control.Invoke/Control.BeginInvoke in another method to
    /// avoid ObjectDisposedException
    /// </summary>
    /// <remarks>
    /// Wrap operations on the UI in these calls instead of calling Invoke(..)
    /// or BeginInvoke(..) hollus-bollus.
    /// </remarks>
    internal class ControlInvoker
    {
        /// <summary>
        /// Runs method synchronously on the control's thread only when called from another thread.
        /// On the control's own thread it does not run method at all and returns InvokeNotRequired,
        /// so the caller must then run it directly.
        /// </summary>
        internal static InvokeResult InvokeMethod(Control control, MethodInvoker method, params object[] args)
        {
            InvokeResult ret = InvokeResult.CalledSuccessful;

            if( control != null && !control.IsDisposed )
            {
                if(control.IsHandleCreated)
                {
                    try
                    {
                        if( control.InvokeRequired == true )
                        {
                            control.Invoke( method, args );
                            ret = InvokeResult.CalledSuccessful;
                        }
                        else
                        {
                            ret = InvokeResult.InvokeNotRequired;
                        }
                    }
                    catch(InvalidAsynchronousStateException)
                    {
                        // Both caught exception types give the same result as a disposed control,
                        // so callers cannot tell these cases apart.
                        return InvokeResult.ObjectDisposed;
                    }
                    catch(InvalidOperationException)
                    {
                        return InvokeResult.ObjectDisposed;
                    }
                }
                else
                {
                    return InvokeResult.ObjectDisposed;
                }
            }
            else
            {
                return InvokeResult.ObjectDisposed;
            }

            return ret;
        }

        /// <summary>
        /// Unlike the other two methods, the action runs on the calling thread with no marshaling.
        /// It returns nothing, and the two caught exceptions are dropped silently.
        /// </summary>
        internal static void InvokeAction(Control control, Action action)
        {
            if( control != null && !control.IsDisposed )
            {
                if(control.IsHandleCreated)
                {
                    try
                    {
                        action();
                    }
                    catch(InvalidAsynchronousStateException)
                    {
                    }
                    catch(InvalidOperationException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// BeginInvoke queues the delegate and returns at once, so CalledSuccessful here means
        /// queued, not finished; the other results follow the same rules as InvokeMethod.
        /// </summary>
        internal static InvokeResult BeginInvokeDelegate(Control control, Delegate method, params object[] args)
        {
            InvokeResult ret = InvokeResult.CalledSuccessful;
            if( control != null && !control.IsDisposed )
            {
                if(control.IsHandleCreated)
                {
                    try
                    {
                        if( control.InvokeRequired == true )
                        {
                            control.BeginInvoke( method, args );
                            ret = InvokeResult.CalledSuccessful;
                        }
                        else
                        {
                            ret = InvokeResult.InvokeNotRequired;
                        }
                    }
                    catch(InvalidAsynchronousStateException)
                    {
                        return InvokeResult.ObjectDisposed;
                    }
                    catch(InvalidOperationException)
                    {
                        return InvokeResult.ObjectDisposed;
                    }
                }
                else
                {
                    return InvokeResult.ObjectDisposed;
                }
            }
            else
            {
                return InvokeResult.ObjectDisposed;
            }

            return ret;
        }
    }
}
