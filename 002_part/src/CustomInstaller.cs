using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Security;

[RunInstaller(true)]
public class CustomInstaller : Installer
{
    /// <summary>
    /// Install, Commit and Rollback only pass through to the base class; all of the custom cleanup
    /// is in Uninstall.
    /// </summary>
    public override void Install(IDictionary stateSaver)
    {
        base.Install(stateSaver);
    }

    public override void Commit(IDictionary savedState)
    {
        base.Commit(savedState);
    }

    public override void Rollback(IDictionary savedState)
    {
        base.Rollback(savedState);
    }

    public override void Uninstall(IDictionary savedState)
    {
        // Each subkey of the Users hive is treated as one user's registry root, and the three
        // cleanup steps run in order for each user.
        using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Default))
        {
            foreach (String user in hklm.GetSubKeyNames())
            {
                if (!user.Equals(".DEFAULT", StringComparison.OrdinalIgnoreCase))
                {
                    // A SecurityException for one user is swallowed so the remaining users are
                    // still cleaned, but it skips that user's later steps; other exception types
                    // escape and stop the whole loop.
                    try
                    {
                        StartupRunUnregister(hklm, user);
                        UnregisterDefault(hklm, user);
                        UnregisterWinE(hklm, user);
                    }
                    catch (SecurityException) { }
                }
            }
        }

        base.Uninstall(savedState);
    }

    public static void StartupRunUnregister(RegistryKey hklm, string user)
    {


        // Path.Combine joins the user subkey and the relative path with a backslash, e.g. user
        // S-1-5-21-1000 gives S-1-5-21-1000\SOFTWARE\Microsoft\Windows\CurrentVersion\Run.
        string path = Path.Combine(
            user,
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");

        // OpenSubKey returns null when the path is absent, hence the early return; the key is
        // opened writable because a value is deleted from it.
        using (RegistryKey key = hklm.OpenSubKey(path, true))
        {
            if (key == null)
            {
                return;
            }

            key.DeleteValue("OneCommander", throwOnMissingValue: false);
        }
    }

    public static void UnregisterDefault(RegistryKey hklm, string user)
    {
        string path = Path.Combine(
        user,
        @"SOFTWARE\Classes\Directory\shell");

        using (RegistryKey key = hklm.OpenSubKey(path, true))
        {
            // The Directory shell default is the gate for all cleanup below; it must match the
            // verb name exactly and case-sensitively, unlike the case-insensitive check in
            // DelDefaultKey, and a missing key gives null, which skips everything.
            string def = key?.GetValue("") as string;

            // unregister OneCommander
            if (def != null && def == "OpenInOneCommander")
            {
                // Defaults are cleared before the verb subkeys are deleted, so no shell key is
                // left naming a removed verb; each call clears a default only if it still names
                // that verb.
                DelDefaultKey(hklm, user, @"SOFTWARE\Classes\Folder\shell", "OpenInOneCommander");
                DelDefaultKey(hklm, user, @"SOFTWARE\Classes\Directory\shell", "OpenInOneCommander");
                DelDefaultKey(hklm, user, @"SOFTWARE\Classes\Drive\shell", "OpenInOneCommander");

                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\Folder\shell\OpenInOneCommander"), throwOnMissingSubKey: false);
                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\Directory\shell\OpenInOneCommander"), throwOnMissingSubKey: false);
                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\Drive\shell\OpenInOneCommander"), throwOnMissingSubKey: false);
                
                // The OpenInExplorer verbs are removed under the same gate, and a missing subkey
                // is not an error.
                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\Folder\shell\OpenInExplorer"), throwOnMissingSubKey: false);
                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\Directory\shell\OpenInExplorer"), throwOnMissingSubKey: false);
                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\Drive\shell\OpenInExplorer"), throwOnMissingSubKey: false);
            }
        }
    }

    public static void UnregisterWinE(RegistryKey hklm, string user)
    {
        string path = Path.Combine(
        user,
        @"SOFTWARE\Classes\CLSID\{52205fd8-5dfb-447d-801a-d0b52f2e83e1}\shell\opennewwindow\command");

        using (RegistryKey key = hklm.OpenSubKey(path, true))
        {
            // Command text containing the name in any letter case triggers deletion of the whole
            // class key tree, not just the command subkey.
            string def = key?.GetValue("") as string;

            // unregister OneCommander
            if (def != null && def.ToLower().Contains("onecommander"))
            {
                // Delete Win+E Hotkey
                hklm.DeleteSubKeyTree(Path.Combine(user, @"SOFTWARE\Classes\CLSID\{52205fd8-5dfb-447d-801a-d0b52f2e83e1}"), throwOnMissingSubKey: false);
            }
        }
    }

    private static void DelDefaultKey(RegistryKey hklm, String user, string keyToDel, string ifValue)
    {
        string path = Path.Combine(
        user,
        keyToDel);

        using (RegistryKey key = hklm.OpenSubKey(path, true))
        {
            // A missing key yields null and nothing happens; a non-string default, such as a
            // number, fails the pattern match and is kept.
            object obj = key?.GetValue("");

            if (obj != null)
            {
                if (obj is string def &&
                def.Equals(ifValue, StringComparison.OrdinalIgnoreCase))
                {
                    // The value is known to exist at this point, so deleting it without the
                    // missing-value flag cannot throw for absence.
                    key.DeleteValue("");
                }
            }
        }
    }
}
