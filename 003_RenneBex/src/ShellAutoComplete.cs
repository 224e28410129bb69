using System;

namespace RenneBex
{
    /// <summary>
    /// Sources and behaviour of the shell's auto-completion of an edit field (SHACF_*).
    /// </summary>
    [Flags]
    public enum ShellAutoComplete
    {
        None = 0,
        /// <summary>File system paths (SHACF_FILESYSTEM).</summary>
        FileSystem = 0x1,
        /// <summary>URLs of the history (SHACF_URLHISTORY).</summary>
        Url = 0x2,
        /// <summary>The recently typed commands (SHACF_URLMRU).</summary>
        SearchCommandHistory = 0x4,
        /// <summary>The shell namespace, also virtual folders (SHACF_VIRTUAL_NAMESPACE).</summary>
        NativeForListOutput = 0x40,
        /// <summary>The completion is appended to the typed text (SHACF_AUTOAPPEND_FORCE_ON).</summary>
        AppendCompletionToListOutput = 0x40000000
    }
}
