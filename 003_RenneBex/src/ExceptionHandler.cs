using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Deals with failed shell calls and caught exceptions as the caller's ExceptionHandlingType says.
    /// </summary>
    internal static class ExceptionHandler
    {
        /// <summary>Handles a failed HRESULT; a succeeded one is passed over.</summary>
        internal static void HandleHResult(int hr, ExceptionHandlingType type)
        {
            if (ShellApi.Succeeded(hr))
                return;
            if (type == ExceptionHandlingType.Comimport)
                Marshal.ThrowExceptionForHR(hr);
            HandleException(Marshal.GetExceptionForHR(hr), type, ShellApi.GetErrorMessageText(hr));
        }

        /// <summary>
        /// Throws, shows, logs or ignores the exception. The message, when not empty, is the text
        /// shown or logged instead of the exception's own message.
        /// </summary>
        internal static void HandleException(Exception exception, ExceptionHandlingType type, string message)
        {
            string text = string.IsNullOrEmpty(message) ? exception.Message : message;
            switch (type)
            {
                case ExceptionHandlingType.Throw:
                case ExceptionHandlingType.Comimport:
                    ExceptionDispatchInfo.Capture(exception).Throw();
                    break;
                case ExceptionHandlingType.Message:
                    MessageBox.Show(text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case ExceptionHandlingType.Log:
                    Log.LogException(text, exception);
                    break;
                case ExceptionHandlingType.LogNotify:
                    Log.LogMessage(text);
                    break;
            }
        }
    }
}
