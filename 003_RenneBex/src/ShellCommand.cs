/*
 * Wraps a shell verb string in a value type that converts implicitly to and from string, so verbs
 * can be passed wherever strings are expected. Named constants hold common verbs, and each Is
 * helper compares a string with one of them ordinally while ignoring case, so "Open" and "OPEN"
 * both match Open. An explicit conversion turns a context menu command enum value into its
 * lower-case name.
 */
using System;

namespace RenneBex
{
    public struct ShellCommand
    {
        /// <summary>
        /// A default-constructed ShellCommand has a null verb.
        /// </summary>
        private readonly string verb;

        public ShellCommand(string verb)
        {
            this.verb = verb;
        }

        /// <summary>
        /// Returns the verb itself, so a default-constructed command converts to null rather than
        /// to an empty string.
        /// </summary>
        public static implicit operator string(ShellCommand command)
        {
            return command.verb;
        }

        /// <summary>
        /// A null string converts to a command whose verb is null.
        /// </summary>
        public static implicit operator ShellCommand(string verb)
        {
            return new ShellCommand(verb);
        }

        /// <summary>
        /// A context menu command becomes the verb of the same name in lower case, e.g. OpenWith is "openwith".
        /// </summary>
        public static explicit operator ShellCommand(ShellContextMenuCommand command)
        {
            // ToLowerInvariant keeps the result independent of the current culture.
            return new ShellCommand(command.ToString().ToLowerInvariant());
        }

        public override string ToString()
        {
            // Maps a null verb to an empty string, unlike the implicit conversion to string.
            return verb ?? string.Empty;
        }

        public const string Default = "default";
        public const string Open = "open";
        public const string Copy = "copy";
        public const string Cut = "cut";
        public const string Delete = "delete";
        public const string Paste = "paste";
        public const string Rename = "rename";
        public const string RunAs = "runas";
        public const string Explore = "explore";
        public const string Undelete = "undelete";
        public const string Properties = "properties";
        /// <summary>
        /// The verb "empty" differs from the constant's name; IsEmpty does not test for it.
        /// </summary>
        public const string EmptyBitBucket = "empty";
        public const string PinToHome = "pintohome";

        public static bool IsDefault(string command)
        {
            // Equals is called on the constant, so a null command returns false instead of
            // throwing.
            return ShellCommand.Default.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsOpen(string command)
        {
            return ShellCommand.Open.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCopy(string command)
        {
            return ShellCommand.Copy.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCut(string command)
        {
            return ShellCommand.Cut.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDelete(string command)
        {
            return ShellCommand.Delete.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsUndelete(string command)
        {
            return ShellCommand.Undelete.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsPaste(string command)
        {
            return ShellCommand.Paste.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsRename(string command)
        {
            return ShellCommand.Rename.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsRunAs(string command)
        {
            return ShellCommand.RunAs.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsExplore(string command)
        {
            return ShellCommand.Explore.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsProperties(string command)
        {
            return ShellCommand.Properties.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsPinToHome(string command)
        {
            return ShellCommand.PinToHome.Equals(command, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tests only for a null or zero-length string, not for the "empty" verb; IsEmptyBitBucket
        /// checks that one.
        /// </summary>
        public static bool IsEmpty(string command)
        {
            return string.IsNullOrEmpty(command);
        }

        public static bool IsEmptyBitBucket(string command)
        {
            return ShellCommand.EmptyBitBucket.Equals(command, StringComparison.OrdinalIgnoreCase);
        }
    }
}
