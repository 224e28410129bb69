using System;
using Microsoft.Win32;

namespace RenneBex
{
    /// <summary>
    /// The user's Windows Explorer settings, read from the registry, so the controls behave like
    /// Explorer's navigation pane and file view.
    /// </summary>
    internal static class ExplorerSettings
    {
        private const string AdvancedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        private const string PinnedValue = "System.IsPinnedToNameSpaceTree";

        /// <summary>"Expand to open folder" of the navigation pane.</summary>
        internal static bool ShellExpandToCurrentFolder()
        {
            return ReadDWord(Registry.CurrentUser, AdvancedKey, "NavPaneExpandToCurrentFolder", 0) != 0;
        }

        /// <summary>"Hide extensions for known file types"; on unless switched off.</summary>
        internal static bool ShellHideExtensions()
        {
            return ReadDWord(Registry.CurrentUser, AdvancedKey, "HideFileExt", 1) != 0;
        }

        /// <summary>"Show all folders" of the navigation pane.</summary>
        internal static bool ShellShowAllFolders()
        {
            return ReadDWord(Registry.CurrentUser, AdvancedKey, "NavPaneShowAllFolders", 0) != 0;
        }

        /// <summary>The favorites (Quick access) node of the navigation pane; shown unless the system hides it.</summary>
        internal static bool ShellShowFavorites()
        {
            return ReadDWord(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Explorer", "HubMode", 0) == 0;
        }

        /// <summary>"Show libraries" of the navigation pane; shown by default before Windows 10.</summary>
        internal static bool ShellShowLibraries()
        {
            return ReadDWord(Registry.CurrentUser, @"Software\Classes\CLSID\{031E4825-7B94-4DC3-B131-E946B44C8DD5}", PinnedValue,
                OSVersion.IsWindows10OrLater ? 0 : 1) != 0;
        }

        /// <summary>The OneDrive node of the navigation pane; present when OneDrive pinned it.</summary>
        internal static bool ShellShowOneDrive()
        {
            return ReadDWord(Registry.CurrentUser, @"Software\Classes\CLSID\{018D5C66-4533-4307-9B53-224DE2ED1FE6}", PinnedValue, 0) != 0;
        }

        private static int ReadDWord(RegistryKey root, string keyPath, string valueName, int defaultValue)
        {
            using (RegistryKey key = root.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value is int ? (int)value : defaultValue;
            }
        }
    }
}
