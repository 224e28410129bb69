using System;

namespace RenneBex
{
    public static class OSVersion
    {
        #region Windows Versions
        // Windows NT 3.51 (Internal version number 3.51)
        // Windows NT 4.0 (Internal version number 4.0)
        // Windows 2000 (Internal version number 5.0)
        // Windows XP (Internal version number 5.1)
        // Windows XP 64-bit Edition (Internal version number 5.2)
        // Windows Server 2003 (Internal version number 5.2)
        // Windows Vista (Internal version number 6.0)
        // Windows Server 2008 (Internal version number 6.0)
        // Windows 7 (Internal version number 6.1)
        // Windows Server 2008 R2 (Internal version number 6.1)
        // Windows 8 (Internal version number 6.2)
        // Windows 8.1 (Internal version number 6.3)
        // Windows 10 https://msdn.microsoft.com/en-us/library/windows/apps/hh824843.aspx
        #endregion
        
        private static Version version;

        /// <summary>Checks if OS is Windows; the version checks below are false on any other OS.</summary>
        internal static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Checks if OS is Windows XP or later.
        /// </summary>
        public static bool IsXpOrLater
        {
            // Version comparison includes build and revision, so 5.1 matches XP and anything
            // newer.
            get { return IsWindows && (Environment.OSVersion.Version >= new Version(5, 1)); }
        }

        /// <summary>
        /// Checks if OS is Windows Vista or later.
        /// </summary>
        public static bool IsVistaOrLater
        {
            // Major version 6 covers Vista and Server 2008; every later release has a higher
            // number.
            get { return IsWindows && (Environment.OSVersion.Version.Major >= 6); }
        }

        /// <summary>
        /// Checks if OS is Windows 7 or later.
        /// </summary>
        public static bool IsWindows7OrLater
        {
            get { return IsWindows && (Environment.OSVersion.Version >= new Version(6, 1)); }
        }

        /// <summary>
        /// Checks if OS is Windows 8 or later.
        /// </summary>
        public static bool IsWindows8OrLater
        {
            get { return IsWindows && (Environment.OSVersion.Version >= new Version(6, 2)); }
        }

        /// <summary>
        /// Checks if OS is Windows 10 or later.
        /// </summary>
        public static bool IsWindows10OrLater
        {
            get 
            {
                // Computed once and cached; later calls reuse the first result.
                if (version == null)
                {
                    // Environment.OSVersion can report 6.2 on Windows 10 for applications without
                    // a matching manifest, so the registry's major number is read first.
                    var value = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
                    if (value == null)
                    {
                        // Older systems lack the value, and the reported OS version is used
                        // instead.
                        version = Environment.OSVersion.Version;
                    }
                    else
                    {
                        // The minor number defaults to 0 when absent; both values are read as
                        // registry DWORDs and cast to int.
                        var minorValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0);

                        version = new Version((int)value, (int)minorValue);
                    }
                }

                return IsWindows && (version >= new Version(10, 0));
            }
        }
    }
}
