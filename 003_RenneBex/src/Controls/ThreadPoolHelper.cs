/*
 * Wraps Control.Invoke and Control.BeginInvoke so a worker thread can marshal a call onto a
 * control's UI thread and get a status code back instead of an exception. Each method first
 * reports InvalidState for a null, disposed or handle-less control. It reports NoInvokeRequired,
 * without running the delegate, when the caller is already on the control's thread.
 */
namespace RenneBex.Controls
{
  #region Using Directives

  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  #endregion

  internal class ThreadPoolHelper
  {
    internal static InvokeReturn SafeInvoke(Control control, MethodInvoker method, params object[] args)
    {
      InvokeReturn invokeDone = InvokeReturn.Fail;

      if (control != null)
      {
        if (!control.IsDisposed)
        {
          if (control.IsHandleCreated)
          {
            try
            {
              // On the control's own thread the delegate is not called at all, so a caller that
              // gets NoInvokeRequired must run the method itself.
              if (control.InvokeRequired)
              {
                // Invoke blocks until the UI thread has run the method, and it rethrows the
                // method's exceptions here. An InvalidOperationException from the method is
                // therefore also reported as InvalidState, and other exceptions propagate.
                control.Invoke(method, args);
                invokeDone = InvokeReturn.Ok;
              }
              else
              {
                invokeDone = InvokeReturn.NoInvokeRequired;
              }
            }
            catch (InvalidAsynchronousStateException)
            {
              return InvokeReturn.InvalidState;
            }
            catch (InvalidOperationException)
            {
              return InvokeReturn.InvalidState;
            }
          }
          else
            return InvokeReturn.InvalidState;
        }
        else
          return InvokeReturn.InvalidState;
      }
      else
        return InvokeReturn.InvalidState;
      return invokeDone;
    }


    internal static InvokeReturn SafeBeginInvoke(Control control, Delegate method, params object[] args)
    {
      InvokeReturn invokeDone = InvokeReturn.Fail;

      if (control != null)
      {
        if (!control.IsDisposed)
        {
          if (control.IsHandleCreated)
          {
            try
            {
              if (control.InvokeRequired)
              {
                // BeginInvoke only queues the call and returns at once, so Ok here means the call
                // was queued, not that it has run.
                control.BeginInvoke(method, args);
                invokeDone = InvokeReturn.Ok;
              }
              else
              {
                invokeDone = InvokeReturn.NoInvokeRequired;
              }
            }
            catch (InvalidAsynchronousStateException)
            {
              return InvokeReturn.InvalidState;
            }
            catch (InvalidOperationException)
            {
              return InvokeReturn.InvalidState;
            }
          }
          else
            return InvokeReturn.InvalidState;
        }
        else
          return InvokeReturn.InvalidState;
      }
      else
        return InvokeReturn.InvalidState;
      return invokeDone;
    }
  }
}
