namespace RenneBex
{
    /// <summary>
    /// What ExceptionHandler does with a failure.
    /// </summary>
    public enum ExceptionHandlingType
    {
        /// <summary>The failure is ignored.</summary>
        Ignore = 0,
        None = Ignore,
        Silent = Ignore,
        /// <summary>The exception is thrown.</summary>
        Throw = 1,
        ThrowOnFail = Throw,
        ThrowOnError = Throw,
        Strong = Throw,
        ShellException = Throw,
        /// <summary>A failed HRESULT is thrown as the COM exception it stands for.</summary>
        Comimport = 2,
        /// <summary>The error is shown in a message box.</summary>
        Message = 3,
        FrameworkMessageBox = Message,
        /// <summary>The exception is written to the debug log.</summary>
        Log = 4,
        /// <summary>The error is written to the trace output.</summary>
        LogNotify = 5,
        Warning = LogNotify
    }
}
