/*
 * Supplies localized display names for new folder, control panel, all control panel items and new
 * shortcut. Each property loads its text from a shell32 resource on first use. When that yields
 * null or empty, it falls back to the library's own Resources. The result is then cached in a
 * static field for later calls.
 */
using System;
using System.Windows.Forms;


namespace RenneBex
{
    internal static class ResourceUtils
    {
        private static string m_ResourceNewFolder;
        private static string m_ResourceControlPanel;
        private static string m_ResourceAllControlPanelElements;
        private static string m_ResourceNewShortcut;


        internal static string ResourceNewFolder
        {
            get
            {
                if (m_ResourceNewFolder == null)
                {
                    int winMajorVersion = System.Environment.OSVersion.Version.Major;

                    // Major version 6 and later read a different resource id for this text than
                    // earlier versions.
                    if (winMajorVersion >= 6) // 6 = Vista    
                        m_ResourceNewFolder = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.NEW_FOLDER_VISTA);
                    else
                        m_ResourceNewFolder = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.NEW_FOLDER);

                    // If the fallback also returns null, the field stays null and the next call
                    // repeats the whole lookup. An empty fallback is cached and returned from then
                    // on.
                    if (string.IsNullOrEmpty(m_ResourceNewFolder))
                        m_ResourceNewFolder = Resources.GetNewFolder();
                }

                return m_ResourceNewFolder;
            }
        }

        internal static string ResourceControlPanel
        {
            get
            {
                if (m_ResourceControlPanel == null)
                {
                    m_ResourceControlPanel = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.CONTROL_PANEL);

                    if (string.IsNullOrEmpty(m_ResourceControlPanel))
                        m_ResourceControlPanel = Resources.GetControlPanel();
                }

                return m_ResourceControlPanel;
            }
        }

        internal static string ResourceAllControlPanelElements
        {
            get
            {
                // Unlike the other properties, this one tests IsNullOrEmpty, so an empty cached
                // value triggers a fresh lookup on every call.
                if (string.IsNullOrEmpty(m_ResourceAllControlPanelElements))
                {
                    m_ResourceAllControlPanelElements = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.ALL_CONTROL_PANEL_ITEMS);

                    if (string.IsNullOrEmpty(m_ResourceAllControlPanelElements))
                        m_ResourceAllControlPanelElements = Resources.GetAllControlPanelItems();
                }

                return m_ResourceAllControlPanelElements;
            }
        }

        internal static string ResourceNewShortcut
        {
            get
            {
                if (m_ResourceNewShortcut == null)
                {
                    m_ResourceNewShortcut = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.NEW_SHORTCUT);

                    if (string.IsNullOrEmpty(m_ResourceNewShortcut))
                        m_ResourceNewShortcut = Resources.GetNewShortcut();
                }

                return m_ResourceNewShortcut;
            }
        }
    }
}
