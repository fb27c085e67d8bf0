/*
 * Tests two setup rules: extracting a zip entry named "../outside.txt" into a folder must throw
 * SecurityException and leave no file beside that folder, and "--parameters=" values split on
 * colons except inside square brackets.
 */
using System.IO;
using System.IO.Compression;
using System.Security;
using Xunit;

namespace VideoOS.Installer.Setup.Tests
{
    /// <summary>
    /// The rules that the setup's jobs rest on.
    /// </summary>
    [Collection(SetupCollection.Name)]
    public class SetupRulesTests
    {
        [Fact]
        public void ExtractRefusesAnEntryThatWouldLandOutsideItsFolder()
        {
            // A random folder under the temp path holds the extract folder, so the escaped target
            // lands inside something the finally block deletes.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string folder = Path.Combine(root, "extract");
            Directory.CreateDirectory(folder);
            try
            {
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    archive.CreateEntry("../outside.txt");
                }

                // Rewinding lets the reading archive see the entry; leaveOpen true kept the stream
                // usable.
                zip.Position = 0;
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
                {
                    Assert.Throws<SecurityException>(() => Extract.ExtractFiles(archive, new[] { "../outside.txt" }, folder));
                }

                Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ParametersAreSplitOnColonsOutsideBrackets()
        {
            Assert.Equal(new[] { "a", "b", "c" }, CommandLineInterpreter.GetOptions(new[] { "--parameters=a:b:c" }).Parameters);
            Assert.Equal(new[] { "a", "http://localhost", "c" }, CommandLineInterpreter.GetOptions(new[] { "--parameters=a:[http://localhost]:c" }).Parameters);
        }
    }
}
