/*
 * Checks a remote server for a newer build of the main program, installs it into the updater's own
 * folder and restarts the program. The constructor starts WaitAndUpdate, which reads a version
 * number, reuses or downloads update.zip, and compares the archive's SHA-256 with a published
 * hash. The preview version file is used instead when /latest or -latest is passed or Ctrl is
 * held. On a match the updater waits for the main program and the Taskmaster process to exit,
 * renames its own executable aside, kills the connector, and extracts the archive on a foreground
 * thread with SevenZipSharp. Extraction events update the progress bar through the Dispatcher, and
 * both the finish and failure paths relaunch the main program through StartOC and close the
 * window.
 */
using SevenZip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace LantaVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Full path of update.zip beside the executable, set in WaitAndUpdate; the extraction
        /// finish and failure paths read it to delete the archive.
        /// </summary>
        private string _archiveFullPath;
        /// <summary>
        /// Directory of the entry assembly, assigned first thing in WaitAndUpdate; the extraction
        /// failure path writes UpdateLog.txt here.
        /// </summary>
        private string _exePath;

        public MainWindow()
        {
            InitializeComponent();
            // WaitAndUpdate is async void, so the constructor returns at once and the window shows
            // while checks and downloads run; each early exit closes the window itself.
            WaitAndUpdate();
        }

        private async void WaitAndUpdate()
        {            
            _exePath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string errFmt = "{0} was not found in \r\n{1}\r\nUpdate cannot continue. " +
                "\r\nPlease manually download the portable version of the program and overwrite existing files in program folder (the settings won't be affected).";

            // Both libraries are checked before any network work; later, extraction skips archive
            // entries with these names, so the copies already in the folder stay as they are.
            if (!System.IO.File.Exists(System.IO.Path.Combine(_exePath, "7z.dll")))
            {                
                MessageBox.Show(string.Format(errFmt, "7z.dll", _exePath));
                Close();
                return;
            }

            if (!System.IO.File.Exists(System.IO.Path.Combine(_exePath, "SevenZipSharp.dll")))
            {
                MessageBox.Show(string.Format(errFmt, "SevenZipSharp.dll", _exePath));                
                Close();
                return;
            }

            _archiveFullPath = System.IO.Path.Combine(_exePath, "update.zip");

            bool usePreview = false;
            // Arguments are compared ignoring case, so /LATEST or -Latest also select the preview
            // version file.
            if (Environment.GetCommandLineArgs().Any(x => x.Equals("/latest", StringComparison.OrdinalIgnoreCase) || x.Equals("-latest", StringComparison.OrdinalIgnoreCase)))
            {
                usePreview = true;
            }

            //control is pressed?
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                usePreview = true;
            }

            string versionFile = "https://updates.example/version.txt";
            if (usePreview)
            {
                versionFile = "https://updates.example/versionahead.txt";
            }

            

            // GetLatestVersionNumber returns an empty string both on a network error and on text
            // that isn't a version, so this one check covers both.
            var ver = await GetLatestVersionNumber(versionFile);

            if (String.IsNullOrEmpty(ver))
            {
                MessageBox.Show("Unable to check for updates. Check your internet connection");
                Close();
                return;
            }

            // An existing update.zip is reused without downloading; it is accepted only if the
            // hash check below matches, and a mismatch offers to delete it and start over.
            if (!System.IO.File.Exists(_archiveFullPath))
            {
                WaitingMessage.Text = "Downloading update...";
                WaitingDP.Visibility = Visibility.Visible;
                if (!await DownloadUpdate(ver))
                {
                    Close();
                    return;
                }
            }
            else
            {
                WaitingMessage.Text = "Verifying update...";
            }

            // The hash is fetched for the version just read, so an older update.zip left from a
            // previous run fails the comparison.
            var hash = await GetHashFromWeb(ver);

            // An empty hash means the fetch failed; GetHashFromWeb has already shown the error.
            if (!String.IsNullOrEmpty(hash))
            {
                bool successfullyRetried = true;
                string zipChecksum = null;

                try
                {
                    zipChecksum = GetChecksum(_archiveFullPath);
                    // Keeps the first 64 characters, the length of a SHA-256 digest in hex, so
                    // text after the digest is ignored; a shorter string throws here and counts as
                    // a failed check.
                    hash = hash.Substring(0, 64);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    successfullyRetried = false;
                }

                // GetChecksum returns uppercase hex, so the comparison ignores case to accept a
                // lowercase published hash.
                if (successfullyRetried && hash.Equals(zipChecksum, StringComparison.OrdinalIgnoreCase))
                {
                    WaitingMessage.Text = "Waiting for BravoLia to close...";
                    // The polling loops run on pool threads so the window keeps repainting;
                    // neither wait has a timeout.
                    await Task.Run(async () => { await WaitForOCToClose(); });

                    WaitingMessage.Text = "Waiting for Taskmaster to close...";
                    await Task.Run(async () => { await WaitForTaskmasterToClose(); });

                    WaitingDP.Visibility = Visibility.Collapsed;
                    pbHolder.Visibility = Visibility.Visible;
                    // Must run before Unpack so extraction can write a new LantaVio.exe; SwapExes
                    // only shows its errors, and extraction goes ahead anyway.
                    SwapExes(_exePath);

                    // The connector is killed only when its executable exists in the program
                    // folder.
                    if (System.IO.File.Exists(System.IO.Path.Combine(_exePath, "bravoliaconnector.exe")))
                    {
                        TerminateConnectorProcess();
                    }

                    Unpack(_exePath, _archiveFullPath);
                }
                else
                {
                    var res = MessageBox.Show("Integrity of the update couldn't be verified."
                        + Environment.NewLine + "Try to download again?",
                        "BravoLia update failed", MessageBoxButton.YesNo);

                    if (res == MessageBoxResult.Yes)
                    {
                        try
                        {
                            System.IO.File.Delete(_archiveFullPath);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Couldn't delete the old update file. " +
                                "Make sure that BravoLia folder is writeable and that is it not in a system folder"
                                + Environment.NewLine + Environment.NewLine + ex.Message);
                            Close();
                            return;
                        }
                        // Restarts the whole flow, reading the version again; update.zip was just
                        // deleted, so the archive is downloaded afresh.
                        WaitAndUpdate();
                    }
                    else
                    {
                        Close();
                    }
                }
            }            
        }


        private void SwapExes(string dir)
        {
            try
            {
                string connectorPath = System.IO.Path.Combine(dir, "LantaVio-temp.exe");
                string newTempPath = System.IO.Path.Combine(dir, "LantaVio.tmp");
                string currentUpdaterPath = System.IO.Path.Combine(dir, "LantaVio.exe");

                if (System.IO.File.Exists(newTempPath))
                {
                    System.IO.File.Delete(newTempPath);
                }

                if (System.IO.File.Exists(connectorPath))
                {
                    System.IO.File.Delete(connectorPath);
                }

                // A running executable can be renamed on Windows but not overwritten, so the
                // updater moves itself aside to LantaVio.tmp and lets extraction write a new
                // LantaVio.exe in its place.
                System.IO.File.Move(currentUpdaterPath, newTempPath);                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Polls every 250 ms until no process named BravoLia remains; proc starts null so the loop
        /// runs at least once, and nothing here asks that process to close.
        /// </summary>
        private async Task WaitForOCToClose()
        {
            Process[] proc = null;
            while (proc == null || proc.Length != 0)
            {
                proc = Process.GetProcessesByName("BravoLia");
                if (proc.Length > 0)
                {
                    await Task.Delay(250);
                }
            }
        }

        private async Task WaitForTaskmasterToClose()
        {
            Process[] proc = null;
            while (proc == null || proc.Length != 0)
            {
                proc = Process.GetProcessesByName("Taskmaster");

                if (proc.Length > 0)
                {
                    // Unlike the BravoLia wait, this asks Taskmaster to close its window, then
                    // releases the handle, and polls again every 250 ms until no such process is
                    // left.
                    proc[0]?.CloseMainWindow();
                    proc[0]?.Close();
                    await Task.Delay(250);
                }
            }
        }


        /// <summary>
        /// Guards StartOC so the main program is launched at most once per run.
        /// </summary>
        private bool ocStarted = false;
        private void Unpack(string dir, string archiveFullPath)
        {

            var libPath = System.IO.Path.Combine(dir, "7z.dll");

            try
            {
                // Points SevenZipSharp at the 7z.dll in the program folder; this must happen
                // before a SevenZipExtractor is created.
                SevenZipBase.SetLibraryPath(libPath);
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to set 7z library path. Is 7z.dll missing?");
                Close();
                return;
            }

            // Extraction runs on its own thread; IsBackground = false keeps the process alive
            // until extraction ends even if the window is closed.
            Thread t = new Thread(() =>
            {
                try
                {
                    using (SevenZipExtractor sze = new SevenZipExtractor(archiveFullPath))
                    {
                        Dictionary<int, string> dicOutStreams = new Dictionary<int, string>();
                        List<int> filesForExtraction = new List<int>();

                        foreach (var f in sze.ArchiveFileData)
                        {
                            // Matches by substring on the entry's path, so an entry whose name
                            // contains either library name is skipped in any subfolder.
                            if (!f.FileName.Contains("SevenZipSharp.dll") && !f.FileName.Contains("7z.dll"))
                            {
                                filesForExtraction.Add(f.Index);
                                dicOutStreams.Add(f.Index, null);
                            }
                        }
                        // Keeps the archive's folder layout under the program folder instead of
                        // flattening every entry into it.
                        sze.PreserveDirectoryStructure = true;
                        sze.Extracting += new EventHandler<ProgressEventArgs>(sze_Extracting);                        
                        sze.FileExists += Sze_FileExists;
                        sze.ExtractionFinished += new EventHandler<EventArgs>(sze_ExtractionFinished);
                        // Extracts only the selected indices into the program folder;
                        // ExtractionFinished then runs the cleanup and restart.
                        sze.ExtractFiles(dir, filesForExtraction.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Logs message and stack trace, and deletes the archive so the next run
                        // downloads it again; errors during this cleanup are ignored.
                        System.IO.File.WriteAllText(System.IO.Path.Combine(_exePath, "UpdateLog.txt"), ex.Message + ex.StackTrace.ToString());
                        System.IO.File.Delete(_archiveFullPath);
                    }
                    catch { }
                                    

                    // This catch runs on the extraction thread, so the message box, restart and
                    // Close are queued onto the UI thread.
                    this.Dispatcher?.BeginInvoke((Action)(() =>
                    {
                        string msg = "Program failed to update and it may not run." +
                                    Environment.NewLine + Environment.NewLine;

                        // Either the numeric or the named form of the sharing-violation error
                        // selects the file-lock advice instead of the generic message.
                        if (ex.Message.Contains("0x80070020") || ex.Message.Contains("ERROR_SHARING_VIOLATION"))
                        {
                            msg += "Another program is blocking access to BravoLia files. " +
                                "Make sure you don't have OneDrive, DropBox or other cloud software trying to synchronize " +
                                "the BravoLia folder. Security software scanning files when " +
                                "BravoLia is updating may also temporarily block access and cause the updater to fail replacing old files." +
                                Environment.NewLine + Environment.NewLine +
                                "Once the blocking program is closed, you can run LantaVio.exe directly from program folder to retry the update.";
                        }
                        else
                        {
                            msg += "Try again or manually download the latest version from updates.example and extract it in this folder."
                                            + Environment.NewLine + Environment.NewLine +
                                            "The complete error message is:" + Environment.NewLine +
                                            ex.Message
                                            + Environment.NewLine +
                                            "Please send error (UpdateLog.txt) to support@updates.example";
                        }
                        MessageBox.Show(msg);
                        // The main program is relaunched even after a failed update.
                        StartOC();

                        Close();
                    }));
                }
            });

            t.IsBackground = false;
            t.Start();
        }

        private void Sze_FileExists(object sender, FileOverwriteEventArgs e)
        {
            // Leaving Cancel false lets every existing file in the program folder be overwritten.
            e.Cancel = false;
        }

        private void sze_ExtractionFinished(object sender, EventArgs e)
        {
            // Invoke blocks the extraction thread until the archive is deleted, the main program
            // started and the window closed.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    System.IO.File.Delete(_archiveFullPath);
                }
                catch { }
                                
                StartOC();
                Close();
            }));
        }

        private void sze_Extracting(object sender, ProgressEventArgs e)
        {
            // Each progress update is queued at Background priority, below input and rendering,
            // and BeginInvoke doesn't block extraction.
            this.Dispatcher?.BeginInvoke((Action)(() =>
            {
                // The event argument is cast to PercentDoneEventArgs to read the percentage for
                // the progress bar.
                pb.Value = ((PercentDoneEventArgs)e).PercentDone;
            }), DispatcherPriority.Background);
        }

        private void StartOC()
        {
            if (ocStarted) return;            
            ocStarted = true;
            try
            {
                // Starts bravolia.exe from the updater's own folder, looked up again from the
                // entry assembly.
                Process.Start(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "bravolia.exe"));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Couldn't automatically start BravoLia." + Environment.NewLine +
                    ex.Message + Environment.NewLine + "Run it manually.");
            }
        }
        private async Task<bool> DownloadUpdate(string ver)
        {
            // E.g. version "1.2.3" gives BravoLia1.2.3.zip.
            Uri requestUri = new Uri("https://updates.example/BravoLia" + ver + ".zip");
            try
            {
                using (var client = new WebClient())
                {
                    string dir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    // The download goes to update-temp.zip and is renamed to update.zip only after
                    // it completes, so an interrupted download never leaves an update.zip for the
                    // next run to reuse.
                    string updateTempFile = System.IO.Path.Combine(dir, "update-temp.zip");

                    if (System.IO.File.Exists(updateTempFile))
                    {
                        System.IO.File.Delete(updateTempFile);
                    }

                    // Any network or file error throws out to the catch, which shows it and
                    // returns false, and the caller then closes the window.
                    await client.DownloadFileTaskAsync(requestUri, updateTempFile);
                    string updateFile = System.IO.Path.Combine(dir, "update.zip");

                    if (System.IO.File.Exists(updateFile))
                    {
                        System.IO.File.Delete(updateFile);
                    }

                    System.IO.File.Move(updateTempFile, updateFile);
                }
            }                        
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }                              
            return true;
        }
        static internal async Task<string> GetHashFromWeb(string ver)
        {
            Uri requestUri = new Uri("https://updates.example/BravoLia" + ver + ".sha256");
            try
            {
                using (var webClient = new WebClient())
                {
                    // Trailing CR and LF are trimmed; any error is shown and the method returns an
                    // empty string.
                    string sha256 = await webClient.DownloadStringTaskAsync(requestUri);
                    sha256 = sha256.TrimEnd('\r', '\n');
                    return sha256;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
            return String.Empty;
        }


        static internal async Task<string> GetLatestVersionNumber(string versionFile)
        {
            Uri requestUri = new Uri(versionFile);
            try
            {
                using (var webClient = new WebClient())
                {
                    var verString = await webClient.DownloadStringTaskAsync(requestUri);
                    Version res;
                    // Version.TryParse rejects text that isn't two to four numeric parts;
                    // res.ToString() normalizes the result, so "1.02.3" becomes "1.2.3" in the
                    // download and hash file names.
                    if(!Version.TryParse(verString, out res))
                    {// version check returned non valid version
                        return String.Empty;
                    }
                    return res.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return String.Empty;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private bool TerminateConnectorProcess()
        {
            try
            {
                // Process names are lowercased before the comparison, so any casing matches; an
                // error from Kill stops the loop and returns false, which the caller ignores.
                foreach (var process in Process
                 .GetProcesses().Where(pr => pr.ProcessName.ToLower() == "bravoliaconnector"))
                {
                    process.Kill();
                }
                return true;
            }
            catch(Exception)
            {

            }
            return false;
        }


        public static string GetChecksum(string filename)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    byte[] checksum = sha256.ComputeHash(stream);
                    // BitConverter gives uppercase pairs such as "AB-CD"; removing the dashes
                    // leaves 64 hex characters for a SHA-256 digest.
                    return BitConverter.ToString(checksum).Replace("-", String.Empty);
                }
            }
        }
    }
}
