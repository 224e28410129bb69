/*
 * Updates an installation in place: it waits until no process named bitCommander, onecommander or
 * OneCommander is running, extracts update.zip from the executable's own folder over that folder,
 * then starts onecommander.exe. Failures of single steps do not stop the run; their messages are
 * gathered in errMsg and written to update.log at the end. The helper methods write and launch a
 * batch file that copies everything from a temp folder into the program folder.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace bitupdater
{
    class Program
    {
        static void Main(string[] args)
        {

            string errMsg = "";
            DialogResult result1;
            // The prompt repeats until OK is clicked while no matching process is found; Cancel
            // exits at once.
            do
            {
                result1 = MessageBox.Show("Close OneCommander and click OK to update", "bitUpdater", MessageBoxButtons.OKCancel);
                if (result1 == DialogResult.OK) {
                    Process[] pname_bc = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("bitCommander"));
                    Process[] pname_oc = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("onecommander"));
                    Process[] pname_OC = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("OneCommander"));
                    if (pname_bc.Length == 0 && pname_oc.Length == 0 && pname_OC.Length == 0) { break; }
                }
                else Environment.Exit(0);
            } while (true);

            
            string dirBC = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dirUpdFile = Path.Combine(dirBC, "update.zip");
            if (!File.Exists(dirUpdFile)) { MessageBox.Show("Update file not found. The OneCommander will download update when there is one available."); Environment.Exit(0); }
            string dirTemp = Path.Combine(dirBC, "temp");
            try
            {
                // A failed recursive delete is shown and logged, but the update still goes on.
                if (Directory.Exists(dirTemp)) Directory.Delete(dirTemp, true);
            }
            catch (Exception e) { errMsg += e.Message + Environment.NewLine; MessageBox.Show("Could not delete old update dir. " + e.Message); }

            string dirBase = Path.GetFullPath(dirBC);
            // The trailing separator keeps the prefix check below exact: with base "C:\app\", an
            // entry resolving to "C:\app2\x.dll" fails the check, while without the separator
            // "C:\app" would match it.
            if (!dirBase.EndsWith(Path.DirectorySeparatorChar.ToString())) dirBase += Path.DirectorySeparatorChar;

            using (ZipArchive archive = ZipFile.OpenRead(dirUpdFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Any entry whose full path contains "bitupdater" (case-sensitive) is skipped,
                    // including whole folders with that text in their path.
                    if (!entry.FullName.Contains("bitupdater"))
                        try
                        {
                            // An entry such as "../x.dll" resolves outside dirBase and throws
                            // here; the catch logs it and moves to the next entry.
                            string destPath = Path.GetFullPath(Path.Combine(dirBC, entry.FullName));
                            if (!destPath.StartsWith(dirBase, StringComparison.OrdinalIgnoreCase))
                                throw new IOException("Entry is outside the program folder: " + entry.FullName);

                            string EntryPath = Path.GetDirectoryName(entry.FullName);
                            // Parent folders are created before extraction, because ExtractToFile
                            // does not create them.
                            if (EntryPath != "" && !Directory.Exists(Path.Combine(dirBC, EntryPath))) Directory.CreateDirectory(Path.Combine(dirBC, EntryPath));

                            // Directory entries end in a separator and hold no data, so only their
                            // folder is created.
                            if (entry.FullName.Substring(entry.FullName.Length - 1, 1) == "\\" || entry.FullName.EndsWith("/")) continue;
                            entry.ExtractToFile(destPath, true);
                        }
                        catch (Exception e) { errMsg += e.Message + Environment.NewLine; }
                }
            }
            
            try
            {
                Process.Start(Path.Combine(dirBC, "onecommander.exe"));
            }
            catch(Exception e) { errMsg += e.Message + Environment.NewLine; }
            
            // The log is written only when some step failed.
            if(errMsg != "")
            {
                string dirLog = Path.Combine(dirBC, "update.log");

                try
                {
                    File.WriteAllText(dirLog, errMsg);
                }
                catch (Exception e) { MessageBox.Show(e.Message.ToString()); }
            }
            Environment.Exit(0);
        }

        static void CreateBAT(string dirBC, string dirtemp)
        {
            try
            {
                // The script pauses, copies all files from the temp folder over the program folder
                // without overwrite prompts (/y), pauses again, then starts the executable.
                string str = "pause" + Environment.NewLine + "xcopy \""+ dirtemp + "\\*.*\" \"" + dirBC + "\" /y" + Environment.NewLine + "pause" + Environment.NewLine + "\"" + Path.Combine(dirBC, "OneCommander.exe") + "\"";
                File.WriteAllText(Path.Combine(dirtemp, "ManualUpdate.bat"), str);
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }
        static void TryRunningBAT(string dirtemp)
        {
            try
            {
                string DirBAT = Path.Combine(dirtemp, "ManualUpdate.bat");
                if (File.Exists(DirBAT))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(DirBAT);
                    startInfo.CreateNoWindow = false;
                    // CreateNoWindow is false, so the batch file runs in a visible console where
                    // its pause prompts can be answered.
                    startInfo.UseShellExecute = false;
                    Process.Start(startInfo);
                }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }
    }
}
