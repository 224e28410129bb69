using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The controls share one WinForms message loop under Mono: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenneBex.Tests
{
    // What the tests share: a folder of their own, a form that shows the controls, and the message pump.
    internal static class Ui
    {
        // A new folder under the temporary folder holding the given files (relative paths; a trailing '/'
        // makes a folder).
        public static string NewFolder(params string[] entries)
        {
            string root = Path.Combine(Path.GetTempPath(), "rennebex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            foreach (string entry in entries)
            {
                string path = Path.Combine(root, entry);
                if (entry.EndsWith("/"))
                    Directory.CreateDirectory(path);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, "content of " + entry);
                }
            }
            return root;
        }

        // A shown form holding the controls, each docked to fill its own part.
        public static Form Show(params Control[] controls)
        {
            var form = new Form { Width = 900, Height = 600 };
            foreach (Control control in controls)
                form.Controls.Add(control);
            form.Show();
            Pump(() => false, 200);
            return form;
        }

        // Runs xdotool (a user's mouse or keys) and keeps the message loop going until it is done.
        public static void Xdotool(string arguments)
        {
            using (Process process = Process.Start("xdotool", arguments))
                Pump(() => process.HasExited);
        }

        // Runs the message loop until the condition holds or the time is up; returns the condition.
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!until())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
    }
}
