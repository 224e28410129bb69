namespace RenneBex.Controls
{
    /// <summary>
    /// Outcome of a ControlInvoker call.
    /// </summary>
    public enum InvokeResult
    {
        /// <summary>The method was invoked on the control's thread.</summary>
        CalledSuccessful,
        /// <summary>The caller is on the control's thread; nothing was invoked.</summary>
        InvokeNotRequired,
        /// <summary>The control is disposed; nothing was invoked.</summary>
        ObjectDisposed
    }

    /// <summary>
    /// Outcome of a ThreadPoolHelper call.
    /// </summary>
    public enum InvokeReturn
    {
        Ok,
        Fail,
        /// <summary>The caller is on the right thread; nothing was invoked.</summary>
        NoInvokeRequired,
        /// <summary>The target is not in a state to be invoked on.</summary>
        InvalidState
    }
}
