using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using VideoOS.Installer.Setup.Properties;
using static System.FormattableString;

namespace VideoOS.Installer.Setup
{
    /// <summary>
    /// Scope class for extracting embedded ZIP file from within the installer package.
    /// </summary>
    public static class Extract
    {
        private static string EmbeddedZip = "InitialData.EmbeddedZip";
        private static char[] alphanum = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();

        /// <summary>
        /// Extract only a few file from the embedded installation package
        /// </summary>
        /// <param name="fileNames"></param>
        /// <param name="extractFolder"></param>
        /// <param name="progressObserver">A callback for reporting progress during unzip process.</param>
        /// <returns>Null on success, a non-empty string on error.</returns>
        public static string ExtractEmbeddedFiles(IEnumerable<string> fileNames, string extractFolder, IProgress<int> progressObserver)
        {
            using (Stream zipStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Extract).Namespace + "." + EmbeddedZip))
            {
                return ExtractStream(zipStream, (ZipArchive archive) => ExtractFiles(archive, fileNames, extractFolder), progressObserver);
            }
        }

        /// <summary>
        /// Extracts embedded installation package.
        /// </summary>
        /// <param name="extractFolder"></param>
        /// <param name="progressObserver">A callback for reporting progress during unzip process.</param>
        /// <returns>Null on success, a non-empty string on error.</returns>
        internal static string ExtractEmbeddedZip(string extractFolder, IProgress<int> progressObserver)
        {
            using (Stream zipStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Extract).Namespace + "." + EmbeddedZip))
            {
                return ExtractStream(zipStream, (ZipArchive archive) => ExtractToDirectory(archive, extractFolder), progressObserver);
            }
        }

        /// <summary>
        /// Extract installation package from the stream
        /// </summary>
        /// <param name="zipStream"></param>
        /// <param name="extractFolder"></param>
        /// <param name="progressObserver">A callback for reporting progress during unzip process.</param>
        /// <returns>Null on success, a non-empty string on error.</returns>
        internal static string ExtractExternalZip(Stream zipStream, string extractFolder, IProgress<int> progressObserver)
        {
            return ExtractStream(zipStream, (ZipArchive archive) => ExtractToDirectory(archive, extractFolder), progressObserver);
        }

        internal static void ExtractToDirectory(ZipArchive archive, string extractFolder)
        {
            Directory.CreateDirectory(extractFolder);
            archive.ExtractToDirectory(extractFolder);
        }

        internal static void ExtractFiles(ZipArchive archive, IEnumerable<string> files, string extractFolder)
        {
            foreach (var fileName in files)
            {
                var entry = archive.GetEntry(fileName);
                if (entry is null)
                    throw new ArgumentException(Invariant($"File not found in archive: {fileName}"), "files");

                if (!extractFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    extractFolder += Path.DirectorySeparatorChar;

                string fullPath = Path.GetFullPath(Path.Combine(extractFolder, entry.FullName));

                // Ensure that the entry's isn't trying to trasverse the file system
                if (fullPath.StartsWith(extractFolder, StringComparison.Ordinal))
                {
                    entry.ExtractToFile(fullPath, true);
                }
                else
                {
                    throw new SecurityException(Invariant($"Traversel outside of the expected extraction path is forbidden. Entry name: {entry.FullName}"));
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static string ExtractStream(Stream zipStream, Action<ZipArchive> extractCommand, IProgress<int> progress)
        {
            var customZipStream = new ObservableStream(zipStream, progress);
            using (ZipArchive archive = new ZipArchive(customZipStream, ZipArchiveMode.Read))
            {
                try
                {
                    customZipStream.Begin();
                    extractCommand(archive);
                    customZipStream.End();

                    return null;
                }
                catch (Exception ex)
                {
                    return Invariant($"{Resources.ErrorFailedUnpack}: {Environment.NewLine + ex.ToString()}");
                }
            }
        }

        // Generates a new extractFolder path for each call.
        internal static string GetExtractFolder()
        {
            // Generate a random subfolder of the common program files folder to write our files to
            string commonProgramFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
            string programVendorFolder = "VideoOS";
            string randomFolderName = GetRandomString(10);
            return Path.Combine(commonProgramFolder, programVendorFolder, randomFolderName);
        }

        private static string GetRandomString(int length)
        {
            var random = new Random();
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < length; i++)
            {
                sb.Append(alphanum[random.Next(alphanum.Length)]);
            }

            return sb.ToString();
        }
    }
}
