/*
 * Tests the setup bootstrapper's command-line jobs through the same classes Program.Main uses:
 * option parsing and help, a quiet install that unpacks the embedded payload and runs the unpacked
 * installer, cleanup after the installer's exit code, extraction alone, hash checks of an external
 * archive, and the fallback to neutral resources for a language. Each test instance gets a random
 * temp folder, which Dispose deletes if a test created it. All tests here share one collection
 * that xUnit runs without parallelism, because they change process-wide state.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Installer.CommandLine;
using VideoOS.Installer.Setup.Properties;
using Xunit;

namespace VideoOS.Installer.Setup.Tests
{
    /// <summary>
    /// The setup's tests change Console.Out, the UI culture and the resource manager of <see cref="Resources"/>:
    /// they run one at a time, apart from other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SetupCollection
    {
        /// <summary>
        /// The collection definition and the test class must both use this same name, or xUnit
        /// treats them as two separate collections.
        /// </summary>
        public const string Name = "Setup";
    }

    /// <summary>
    /// The setup's command-line jobs, each through the classes that Program.Main uses, in its order.
    /// </summary>
    [Collection(SetupCollection.Name)]
    public sealed class SetupJobsTests : IDisposable
    {
        /// <summary>
        /// The name of the installer inside the payload. Tests look for this file after unpacking
        /// and for the process started from it.
        /// </summary>
        private const string InstallerFileName = "ApiGatewayInstaller.exe";
        /// <summary>
        /// Only a path: nothing creates the folder until a test or an extraction does.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                // The delete is recursive, because extraction leaves files and subfolders behind.
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void HelpPrintsEveryOptionThatHasHelpText()
        {
            // GetUsage prints to Console.Out, so the output is captured and the console is
            // restored in the finally block even if printing throws.
            InstallerOptions options = CommandLineInterpreter.GetOptions(new[] { "--help" });
            Assert.True(options.IsHelp);

            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                options.GetUsage();
            }
            finally
            {
                Console.SetOut(console);
            }

            string usage = output.ToString();
            Assert.Contains("Usage: " + Path.GetFileName(Assembly.GetEntryAssembly().Location) + " [options]", usage);
            // Goes through every field of InstallerOptions that carries an OptionAttribute. An
            // option without help text must stay out of the usage, and any other option must
            // appear with its text.
            foreach (OptionAttribute option in typeof(InstallerOptions).GetFields().Select(f => f.GetCustomAttribute<OptionAttribute>()).Where(o => o != null))
            {
                if (option.HelpText == null)
                {
                    Assert.DoesNotContain("--" + option.LongName, usage);
                }
                else
                {
                    Assert.Contains("--" + option.LongName, usage);
                    Assert.Contains(option.HelpText, usage);
                }
            }
        }

        [Theory]
        [InlineData("--unknown")]
        [InlineData("--acceptstatistics=yes")]
        [InlineData("--quiet --quiet")] // an option may be given once only
        public void InvalidArgumentsGiveNoOptions(string commandLine)
        {
            // The command line is split on spaces, so "--quiet --quiet" becomes two arguments. For
            // each case the interpreter must return null rather than partial options.
            Assert.Null(CommandLineInterpreter.GetOptions(commandLine.Split(' ')));
        }

        [Fact]
        public async Task QuietInstallUnpacksThePayloadAndStartsTheInstallerWithTheSameArguments()
        {
            string[] args = { "--quiet", "--showconsole" };
            InstallerOptions options = CommandLineInterpreter.GetOptions(args);
            Assert.True(options.IsQuiet && options.ShowConsole);

            // Built where Main builds it: on a thread with no SynchronizationContext.
            SetupViewModel viewModel = await Task.Run(() => new SetupViewModel());
            // Concurrent queues are used because Progress<T> can raise these changes on
            // thread-pool threads while the test is reading. Every property change other than the
            // status is taken as a percentage.
            var statuses = new ConcurrentQueue<string>();
            var percents = new ConcurrentQueue<int>();
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(SetupViewModel.StatusProgressState))
                    statuses.Enqueue(viewModel.StatusProgressState);
                else
                    percents.Enqueue(viewModel.ProgressBarProgress);
            };

            // The default folder is in CommonProgramFilesX86, which Mono leaves empty: the folder is then
            // relative to the current directory, so the test makes that a folder of its own.
            string currentDirectory = Environment.CurrentDirectory;
            // The current directory is process-wide, which is one reason this collection runs
            // alone; the finally block puts it back.
            Directory.CreateDirectory(_folder);
            Environment.CurrentDirectory = _folder;
            try
            {
                // The view model's progress reporters feed the statuses and percentages collected
                // above.
                var execute = new Execute(options, viewModel.ProgressBar, viewModel.StatusProgress);
                // A null result means no error message, which tells you the payload was checked
                // and unpacked.
                Assert.Null(execute.ValidateAndExtractExternalZipFile());

                // Mono starts a program given by a relative path only if it has the execute bit, which
                // unzipping does not set; Windows has neither the relative path nor the bit.
                foreach (string unpackedInstaller in Directory.GetFiles(_folder, InstallerFileName, SearchOption.AllDirectories))
                {
                    // Waits for each chmod to finish, so the bit is set before the installer is
                    // started.
                    Process.Start(new ProcessStartInfo("chmod", "+x \"" + unpackedInstaller + "\"") { UseShellExecute = false }).WaitForExit();
                }

                // The arguments are passed on unchanged, joined by a space, as the next assertion
                // checks.
                Process process = await execute.StartInstaller(args, false);
                Assert.Equal(InstallerFileName, Path.GetFileName(process.StartInfo.FileName));
                Assert.Equal("--quiet --showconsole", process.StartInfo.Arguments);
                // Process.ExitCode throws until the process has exited, so the next line also
                // confirms that Installation waited for it.
                Assert.Equal(0, execute.Installation(process));
                Assert.Equal(0, process.ExitCode);
                Assert.True(File.Exists(process.StartInfo.FileName), "Exit code 0 keeps the unpacked files.");

                // Progress<T> captured no SynchronizationContext, because the view model was built
                // on a thread-pool thread. Its reports therefore run on the thread pool and may
                // arrive after Installation returns, so the test waits up to 10 seconds for the
                // launch status and 100 percent.
                Assert.True(SpinWait.SpinUntil(() => statuses.Contains(Resources.Launching) && percents.Contains(100), TimeSpan.FromSeconds(10)));
                Assert.Contains(Resources.Unpacking, statuses);
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
            }
        }

        [Theory]
        [InlineData(50, 0)]
        [InlineData(100, 100)]
        public void InstallerExitCode50Or100RemovesTheUnpackedFiles(int installerExitCode, int setupExitCode)
        {
            // "--extract" makes Execute unpack into the test's folder instead of the default one.
            var execute = new Execute(CommandLineInterpreter.GetOptions(new[] { "--quiet", "--extract=" + _folder }), new Progress<int>(), new Progress<string>());
            Assert.Null(execute.ValidateAndExtractExternalZipFile());
            Assert.True(Directory.Exists(_folder));

            // A shell that just exits with the given code stands in for the installer. This needs
            // /bin/sh, so the test runs only on Unix-like systems.
            Process process = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"exit " + installerExitCode + "\"") { UseShellExecute = false });

            // Both 50 and 100 remove the unpacked folder. Exit code 50 gives setup code 0, and
            // exit code 100 is passed through as 100.
            Assert.Equal(setupExitCode, execute.Installation(process));
            Assert.False(Directory.Exists(_folder));
        }

        [Fact]
        public async Task ExtractUnpacksThePayloadAndStartsNothing()
        {
            string[] args = { "--extract=" + _folder };
            var execute = new Execute(CommandLineInterpreter.GetOptions(args), new Progress<int>(), new Progress<string>());

            Assert.Null(execute.ValidateAndExtractExternalZipFile());
            // The top level of the folder must hold exactly the installer and nothing else.
            Assert.Equal(new[] { InstallerFileName }, Directory.GetFiles(_folder).Select(Path.GetFileName));
            // With extraction only, no process is started, so StartInstaller returns null.
            Assert.Null(await execute.StartInstaller(args, false));

            // Unpacking again into that folder fails, as the installer is there already, and keeps what the folder holds.
            string usersFile = Path.Combine(_folder, "notes.txt");
            File.WriteAllText(usersFile, "mine");
            // Now the result is a non-null error message, and the user's file must survive the
            // failed extraction.
            Assert.NotNull(execute.ValidateAndExtractExternalZipFile());
            Assert.True(File.Exists(usersFile));
        }

        [Fact]
        public void ExternalArchiveIsUsedOnlyWhenItsHashMatches()
        {
            Directory.CreateDirectory(_folder);
            string archive = Path.Combine(_folder, "payload.zip");
            // The embedded payload is written out as a file so that it can be checked as an
            // external archive.
            using (Stream embedded = typeof(Extract).Assembly.GetManifestResourceStream("VideoOS.Installer.Setup.InitialData.EmbeddedZip"))
            using (Stream file = File.Create(archive))
            {
                embedded.CopyTo(file);
            }

            string hash;
            using (var sha512 = SHA512.Create())
            {
                // The expected hash is the Base64 form of the SHA-512 of the file's bytes, so it
                // matches the archive exactly.
                hash = Convert.ToBase64String(sha512.ComputeHash(File.ReadAllBytes(archive)));
            }

            using (var validator = new ExternalArchiveValidator(archive, hash))
            {
                // Validation reports success as null. The extraction then reads from the validated
                // stream, not from the path, and must produce the installer.
                Assert.Null(validator.Validate(new Progress<int>()));
                string unpacked = Path.Combine(_folder, "unpacked");
                Assert.Null(Extract.ExtractExternalZip(validator.ValidatedStream, unpacked, new Progress<int>()));
                Assert.True(File.Exists(Path.Combine(unpacked, InstallerFileName)));
            }

            using (var validator = new ExternalArchiveValidator(archive, Convert.ToBase64String(new byte[64])))
            {
                // With a hash that does not match, the result must be the mismatch message
                // formatted with the archive path in the current culture.
                Assert.Equal(string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveHashMismatch, archive), validator.Validate(new Progress<int>()));
            }

            string missing = Path.Combine(_folder, "missing.zip");
            using (var validator = new ExternalArchiveValidator(missing, hash))
            {
                // A missing file is reported through Validate's message, not by the constructor
                // throwing.
                Assert.Equal(string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveNotFound, missing), validator.Validate(new Progress<int>()));
            }
        }

        [Fact]
        public void LanguageWithoutResourcesOfItsOwnGetsTheNeutralStrings()
        {
            InstallerOptions options = CommandLineInterpreter.GetOptions(new[] { "--language=de-DE", "--en-US" });
            // The test expects this command line to set the ignored field while still keeping the
            // de-DE language.
            Assert.True(options.ignored);
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Attaches a resource manager that reads only this assembly, then switches the UI
                // culture to de-DE. The lookup must then fall back to the neutral English string.
                ResourceManagerExtensions.AttachToDesignerClass(new SingleAssemblyResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly), typeof(Resources));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(options.LanguageId);

                Assert.IsType<SingleAssemblyResourceManager>(Resources.ResourceManager);
                Assert.Equal("Unpacking the installation files...", Resources.Unpacking);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                // Passing null detaches the manager again. This is in the finally block together
                // with the culture reset, so both run even when an assertion fails.
                ResourceManagerExtensions.AttachToDesignerClass(null, typeof(Resources));
            }
        }
    }
}
