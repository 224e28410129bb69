/*
 * Each operation flag is a distinct bit, so values combine, e.g. Cut | Paste = 48.
 */
using System;

namespace RenneBex
{
    [Flags]
    public enum ShellOperation
    {
        Copy = 1,
        Move = 2,
        Drag = 4,
        Drop = 8,
        Cut = 16,
        Paste = 32,
        Delete = 64,
        Remove = 128,
        Add = 256,
        Rename = 512
    }
}
