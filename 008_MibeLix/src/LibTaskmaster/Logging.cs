// The program's log (missing from the tree, written from its callers): levels, two channels and the text preparation.
using System;
using System.Diagnostics;

namespace LibTaskmaster
{
    /// <summary> Log levels, lowest first. </summary>
    public enum LogLevel { Verbose, Event, Warning, Error, Fatal, Critical }

    public static class Log
    {
        // Listeners and level filters of both channels come from the application's configuration file.
        static readonly TraceSource errors = new TraceSource("Errors", SourceLevels.All), trace = new TraceSource("Trace", SourceLevels.All);

        /// <summary> Logs to the error channel: category, source, level, text and an optional exception. </summary>
        public static void Error(string d, string f, LogLevel n, string o, Exception s = null) => Write(errors, d, f, n, o, s);
        /// <summary> Logs to the trace channel: category, source, level, text and an optional exception. </summary>
        public static void Trace(string d, string f, LogLevel n, string o, Exception s = null) => Write(trace, d, f, n, o, s);

        static void Write(TraceSource t, string d, string f, LogLevel n, string o, Exception s)
        {
            var x = n == LogLevel.Verbose ? TraceEventType.Verbose : n == LogLevel.Event ? TraceEventType.Information
                : n == LogLevel.Warning ? TraceEventType.Warning : n == LogLevel.Error ? TraceEventType.Error : TraceEventType.Critical;
            t.TraceEvent(x, (int)n, "{0:O} {1} {2} {3} {4}{5}", DateTime.Now, n, d, f, o, s == null ? "" : Environment.NewLine + s);
            t.Flush();
        }
    }

    public static class LogText
    {
        /// <summary> Prepares a text for the log: one form of line break, no trailing blanks. </summary>
        public static string Prepare(string d) => d.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", Environment.NewLine).TrimEnd();
    }
}
