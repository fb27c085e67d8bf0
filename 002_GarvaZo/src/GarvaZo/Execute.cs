/*
 * Drives the bootstrap steps: unpack the installer payload into a folder, start the installer
 * executable from there, and wait for its exit code. The folder is either the default from Extract
 * or the path given by --extract, and extract-only runs stop after unpacking. MainWindow calls
 * ValidateAndExtractExternalZipFile, then StartInstaller, then Installation, in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VideoOS.Installer.Setup
{
    public class Execute
    {
        private readonly VideoOS.Installer.CommandLine.InstallerOptions _options;
        private readonly IProgress<int> _progressBar;
        private readonly IProgress<string> _statusProgress;
        private readonly string _extractFolder;

        public bool ExtractOnly => _options.ExtractPath != null;

        /// <summary>
        /// Also true when --extract was not given at all, so a normal install unpacks to the
        /// default folder too.
        /// </summary>
        public bool ExtractToDefaultPath => string.IsNullOrEmpty(_options.ExtractPath);

        public Execute(VideoOS.Installer.CommandLine.InstallerOptions options, IProgress<int> progressBar, IProgress<string> statusProgress)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            // Neither progress sink is null-checked, but SetStatus and ProcessLaunched call them
            // directly, so both must be non-null.
            _progressBar = progressBar;
            _statusProgress = statusProgress;

            _extractFolder = ExtractToDefaultPath ? Extract.GetExtractFolder() : _options.ExtractPath;
        }

        public string ValidateAndExtractExternalZipFile()
        {
            string error = null;
            // Remembered so that a failed extraction deletes the folder only when this run created
            // it. A folder that existed before is left in place.
            bool extractFolderExisted = Directory.Exists(_extractFolder);

            string zipFileName = InitialData.ExternalZipSpecification.ZipFileName;
            if (!string.IsNullOrEmpty(zipFileName)) // External archive was found - use it
            {
                var zipFileHash = InitialData.ExternalZipSpecification.ZipFileHash;
                using (var archiveValidator = new ExternalArchiveValidator(zipFileName, zipFileHash))
                {
                    SetStatus(Properties.Resources.ExternalArchiveValidate);
                    error = archiveValidator.Validate(_progressBar);
                    // Extraction from the external archive runs only when validation returned no
                    // error, and it reads from the validator's ValidatedStream.
                    if (error == null)
                    {
                        var externalStream = archiveValidator.ValidatedStream;
                        SetStatus(Properties.Resources.Unpacking);
                        error = Extract.ExtractExternalZip(externalStream, _extractFolder, _progressBar);
                    }
                }
            }
            else // External archive was not found - use the embedded one
            {
                SetStatus(Properties.Resources.Unpacking);
                error = Extract.ExtractEmbeddedZip(_extractFolder, _progressBar);
            }

            if (error != null && !extractFolderExisted && Directory.Exists(_extractFolder))
            {
                Directory.Delete(_extractFolder, true);
            }

            return error;
        }

        public async Task<Process> StartInstaller(string[] args, bool withUi)
        {
            // We only extract the elements and quit.
            if (ExtractOnly)
            {
                return null;
            }

            SetStatus(Properties.Resources.Launching);
            string exeToStart = InitialData.InstallerStartupSpecification.InstallerFileName;

            // Arguments containing a space are wrapped in quotes so they survive being joined
            // again; for example, C:\My Logs becomes "C:\My Logs".
            var argumentString = string.Join(" ",
                                   from a in args
                                   select a.Contains(' ') ? "\"" + a + "\"" : a);

            if (_options.ExecutableLocation == null && _options.SS_Registration)
            {
                string pathArgument = "--exeDir=\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\"";
                argumentString += " " + pathArgument;
            }

            var startInfo = new ProcessStartInfo(Path.Combine(_extractFolder, exeToStart), argumentString)
            {
                UseShellExecute = false
            };

            Process process = Process.Start(startInfo);
            // Only the UI path waits for the installer's window before returning; without a UI the
            // process is returned at once.
            if (withUi)
            {
                await ProcessLaunched(process);
            }
            return process;
        }

        public int Installation(Process process)
        {
            if (process != null)
            {
                process.WaitForExit();
                int exitCode = process.ExitCode;

                // Exit codes 100 and 50 remove the extract folder, and 50 is then reported as 0.
                // So 50 returns 0, 100 returns 100, and any other code is returned as is with the
                // folder kept.
                if (exitCode == 100 || exitCode == 50)
                {
                    Directory.Delete(_extractFolder, true);
                }

                return exitCode == 50 ? 0 : exitCode;
            }

            // A null process, as in an extract-only run, counts as success.
            return 0;
        }

        private async Task ProcessLaunched(Process process)
        {
            // With a step of 1 the progress expression below reduces to the counter itself. The
            // bar advances one point per 100 ms poll and stops at 98.
            const int progressReportStep = 1;
            int fakeProgress = 0;
            _progressBar.Report(fakeProgress++);

            // We must wait until the process has really started
            while (!Process.GetProcessesByName(process.ProcessName).Where(x => x.Id == process.Id).Any())
            {
                // An installer that exits before it shows up in the process list ends the wait
                // early.
                if (process.HasExited)
                {
                    return;
                }

#pragma warning disable S4158 // Empty collections should not be accessed or iterated
                await Task.Delay(100).ConfigureAwait(false);
#pragma warning restore S4158 // Empty collections should not be accessed or iterated
                _progressBar.Report(Math.Min(fakeProgress++ / progressReportStep * progressReportStep, 98));
            }

            try
            {
                // Once the process is listed, the wait goes on until it is idle for input and has
                // a main window, so MainWindow hides itself only after the installer's own window
                // is up.
                process.WaitForInputIdle();
                while (process.MainWindowHandle == IntPtr.Zero)
                {
                    if (process.HasExited)
                    {
                        return;
                    }

#pragma warning disable S4158 // Empty collections should not be accessed or iterated
                    await Task.Delay(100).ConfigureAwait(false);
#pragma warning restore S4158 // Empty collections should not be accessed or iterated
                    _progressBar.Report(Math.Min(fakeProgress++ / progressReportStep * progressReportStep, 98));
                }
            }
            catch (InvalidOperationException)
            {
                // Process was finished before WaitForInputIdle could be called.
            }
        }

        private void SetStatus(string statusString)
        {
            _statusProgress.Report(statusString);
        }
    }
}
