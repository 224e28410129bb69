using System.Diagnostics;
using System;
using Microsoft.Win32;

namespace RenneBex
{
	internal static class Log
	{
        internal static void LogException(string msg, Exception e)
        {
#if DEBUG
			Debug.Print(msg, e.Message);
#endif
        }

        internal static void LogDebugMessage(string msg)
        {
#if DEBUG
            Debug.WriteLine(msg);
#endif
        }

        internal static void LogMessage(string msg)
        {
            Trace.WriteLine(msg);
        }

        internal static string GetNameForGuid(Guid g)
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers");

            return Convert.ToString(regKey.GetValue("{" + g.ToString() + "}"));
        }

	}
}
