/*
 * Tests that the installer's Uninstall clears this program's registry entries from each user hive
 * under HKEY_USERS but leaves .DEFAULT alone, working in a throwaway Mono registry store. The
 * static constructor points Mono at a new store before the tests touch the registry. Literals
 * reads the value and verb names from the installer's own IL, so the test uses the same strings.
 * Hive seeds one user's Run value, shell verbs and WinE command, and the test seeds three hives,
 * calls Uninstall, then checks what each hive keeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Updaters.Tests
{
    // Mono keeps the registry in files under MONO_REGISTRY_PATH; its installutil never calls
    // Uninstall, so the installer class is called directly.
    public class CustomInstallerTests
    {
        private const string WinE = @"SOFTWARE\Classes\CLSID\{52205fd8-5dfb-447d-801a-d0b52f2e83e1}";

        static CustomInstallerTests()
        {
            // Each test run gets a new, empty store, so keys left by earlier runs cannot change
            // the assertions.
            string store = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
        }

        // The string literals of one of the installer's methods, in IL order: the names it cleans.
        private static string[] Literals(string method)
        {
            MethodInfo m = typeof(CustomInstaller).GetMethod(method);
            byte[] il = m.GetMethodBody().GetILAsByteArray();
            // Finds ldstr (opcode 0x72) whose 4-byte token has top byte 0x70, the user-string
            // table: bytes 72 01 00 00 70 give token 0x70000001, which is resolved to its string;
            // stopping 4 bytes short keeps il[i + 4] in range.
            return Enumerable.Range(0, il.Length - 4)
                .Where(i => il[i] == 0x72 && il[i + 4] == 0x70)
                .Select(i => m.Module.ResolveString(BitConverter.ToInt32(il, i + 1))).ToArray();
        }

        private static void Hive(RegistryKey users, string user, string app, string verb, string defaultVerb)
        {
            using (var run = users.CreateSubKey(user + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Run")) run.SetValue(app, "app.exe");
            foreach (string kind in new[] { "Folder", "Directory", "Drive" })
            {
                // The default value of the shell key names the default verb, which the test uses
                // to decide whether the verbs may be removed.
                using (var shell = users.CreateSubKey(user + @"\SOFTWARE\Classes\" + kind + @"\shell")) shell.SetValue("", defaultVerb);
                users.CreateSubKey(user + @"\SOFTWARE\Classes\" + kind + @"\shell\" + verb).Dispose();
                users.CreateSubKey(user + @"\SOFTWARE\Classes\" + kind + @"\shell\OpenInExplorer").Dispose();
            }
            using (var cmd = users.CreateSubKey(user + @"\" + WinE + @"\shell\opennewwindow\command")) cmd.SetValue("", app.ToLower() + ".exe");
        }

        [Fact]
        public void UninstallCleansEachUserHiveButDefaultAndForeignVerbs()
        {
            // The Run value name is taken to be the only literal without a backslash, since the
            // registry paths all contain one.
            string app = Literals("StartupRunUnregister").Single(s => !s.Contains(@"\"));
            string verb = Literals("UnregisterDefault").First(s => s.StartsWith("OpenIn"));
            using (var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Default))
            {
                // User 1 has this program's verb as default, user 2 has another program's, and
                // .DEFAULT is expected to come through untouched.
                Hive(users, "S-1-5-21-1", app, verb, verb);
                Hive(users, "S-1-5-21-2", app, verb, "OtherProgram");
                Hive(users, ".DEFAULT", app, verb, verb);

                // Uninstall is called directly with no saved state.
                new CustomInstaller().Uninstall(null);

                using (var run = users.OpenSubKey(@"S-1-5-21-1\SOFTWARE\Microsoft\Windows\CurrentVersion\Run")) Assert.Null(run.GetValue(app));
                using (var shell = users.OpenSubKey(@"S-1-5-21-1\SOFTWARE\Classes\Drive\shell"))
                {
                    Assert.Null(shell.GetValue(""));
                    // With its default verb cleared, Drive keeps no verb subkeys either.
                    Assert.Empty(shell.GetSubKeyNames());
                }
                Assert.Null(users.OpenSubKey(@"S-1-5-21-1\" + WinE));

                // Another program's default verb keeps the verbs; the Run value and Win+E still go.
                using (var shell = users.OpenSubKey(@"S-1-5-21-2\SOFTWARE\Classes\Folder\shell"))
                {
                    Assert.Equal("OtherProgram", shell.GetValue(""));
                    // Both verb subkeys that Hive made are still there.
                    Assert.Equal(2, shell.GetSubKeyNames().Length);
                }
                Assert.Null(users.OpenSubKey(@"S-1-5-21-2\" + WinE));

                // The .DEFAULT hive keeps both its Run value and its WinE key.
                using (var run = users.OpenSubKey(@".DEFAULT\SOFTWARE\Microsoft\Windows\CurrentVersion\Run")) Assert.NotNull(run.GetValue(app));
                Assert.NotNull(users.OpenSubKey(@".DEFAULT\" + WinE));
            }
        }
    }
}
