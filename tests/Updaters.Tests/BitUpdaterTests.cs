using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Updaters.Tests
{
    // bitupdater's Main ends in Environment.Exit, so it runs as its own process under Mono, and its
    // message boxes are answered with xdotool as a user would press Enter.
    public class BitUpdaterTests
    {
        private static string NewFolderWithUpdater()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bitupdater-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bitupdater.exe"), Path.Combine(dir, "bitupdater.exe"));
            return dir;
        }

        private static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        // Starts the updater and presses Enter on each dialog it shows, until it exits. Returns the
        // captions of the windows that were answered.
        private static string RunUpdater(string dir)
        {
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "bitupdater.exe") + "\"") { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardError = true });
            var stderr = p.StandardError.ReadToEndAsync();
            string captions = "";
            var answered = new System.Collections.Generic.Dictionary<string, TimeSpan>();
            var watch = Stopwatch.StartNew();
            while (!p.WaitForExit(500) && watch.Elapsed < TimeSpan.FromSeconds(90))
            {
                foreach (string w in Run("xdotool", "search --onlyvisible --name \"\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A window is answered again only if it is still there two seconds later.
                    if (answered.TryGetValue(w, out TimeSpan at) && watch.Elapsed - at < TimeSpan.FromSeconds(2)) continue;
                    answered[w] = watch.Elapsed;
                    captions += Run("xdotool", "getwindowname " + w);
                    Run("xdotool", "key --window " + w + " Return");
                }
            }
            Assert.True(p.HasExited, "the updater did not exit");
            Assert.True(p.ExitCode == 0, stderr.Result);
            return captions;
        }

        [Fact]
        public void UnpacksUpdateZipSkippingItsOwnFilesAndRefusingEscapes()
        {
            string dir = NewFolderWithUpdater();
            using (var zip = ZipFile.Open(Path.Combine(dir, "update.zip"), ZipArchiveMode.Create))
            {
                foreach (var e in new[] { "sub/dir/nested.txt", "top.txt", "tools/bitupdater.exe.config", "../escaped.txt" })
                    using (var w = new StreamWriter(zip.CreateEntry(e).Open())) w.Write("content of " + e);
            }
            File.WriteAllText(Path.Combine(dir, "top.txt"), "old");

            string captions = RunUpdater(dir);

            Assert.Contains("bitUpdater", captions);
            Assert.Equal("content of sub/dir/nested.txt", File.ReadAllText(Path.Combine(dir, "sub", "dir", "nested.txt")));
            Assert.Equal("content of top.txt", File.ReadAllText(Path.Combine(dir, "top.txt")));
            Assert.False(Directory.Exists(Path.Combine(dir, "tools")));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dir), "escaped.txt")));
            string[] log = File.ReadAllLines(Path.Combine(dir, "update.log"));
            Assert.Equal("Entry is outside the program folder: ../escaped.txt", log[0]);
            // The main application is not in the folder, so starting it is the second error.
            Assert.Equal(2, log.Length);
        }

        [Fact]
        public void WithoutUpdateZipExitsWithoutTouchingTheFolder()
        {
            string dir = NewFolderWithUpdater();
            Directory.CreateDirectory(Path.Combine(dir, "temp"));

            RunUpdater(dir);

            Assert.Equal(new[] { "bitupdater.exe", "temp" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
