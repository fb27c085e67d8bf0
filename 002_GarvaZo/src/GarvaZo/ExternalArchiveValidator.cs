/*
 * Opens an archive file located relative to the running assembly, computes its SHA-512 hash and
 * compares the Base64 form with the expected hash given to the constructor. Validate reports any
 * failure as a formatted, localized message and returns null on success. On success it keeps the
 * open stream, rewound to the start, so ValidatedStream can be read afterwards. The validator owns
 * that stream until Dispose releases it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using VideoOS.Installer.Setup.Properties;

namespace VideoOS.Installer.Setup
{
    internal class ExternalArchiveValidator : IDisposable
    {
        private readonly string _externalArchivePath;
        private readonly string _externalArchiveHash;
        /// <summary>
        /// Stays null until Validate succeeds; after a hash mismatch or a caught error it is still
        /// null, so Validate may be called again.
        /// </summary>
        private Stream _validatedStream;

        /// <summary>
        /// Reading this property before a successful Validate throws instead of returning null.
        /// </summary>
        public Stream ValidatedStream => _validatedStream ?? throw new InvalidOperationException("Archive not yet validated.");

        public ExternalArchiveValidator(string externalArchivePath, string externalArchiveHash)
        {
            _externalArchivePath = externalArchivePath;
            _externalArchiveHash = externalArchiveHash;
        }

        public void Dispose()
        {
            _validatedStream?.Dispose();
            // Clearing the field makes a second Dispose call do nothing.
            _validatedStream = null;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", Justification = "ObservableStream does not dispose inner stream.")]
        public string Validate(IProgress<int> progress)
        {
            // Only one successful validation is allowed per instance, because the first one keeps
            // ownership of the opened stream.
            if (_validatedStream != null)
            {
                throw new InvalidOperationException("Archive already validated.");
            }

            // Kept outside the try so the finally block can close the file on every failure path.
            Stream file = null;
            try
            {
                // First we need to open the given file
                // Note: The exceptions are too caught later in this function using
                file = File.Open(
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _externalArchivePath),
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.None);

                // Then we need to check the hash to block modified zip files
                using (var hashAlgorithm = SHA512.Create())
                {
                    using (var observableStream = new ObservableStream(file, progress))
                    {
                        observableStream.Begin();
                        // Reads the whole file through the progress-reporting wrapper; the stream
                        // ends up at its end and is rewound further down.
                        byte[] hash = hashAlgorithm.ComputeHash(observableStream);
                        observableStream.End();

                        // Ordinal, case-sensitive comparison of Base64 text; a 64-byte SHA-512
                        // digest becomes an 88-character string. On a mismatch, file is still
                        // non-null, so the finally block closes it.
                        if (_externalArchiveHash != Convert.ToBase64String(hash))
                            return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveHashMismatch, _externalArchivePath);
                    }
                }

                // Reset the stream to read from the beginning
                file.Position = 0;

                // Success, we store the stream away for later use
                _validatedStream = file;
                // Ownership has moved to _validatedStream, which Dispose releases later.
                file = null; // Prevent file from being disposed of in finally block
            }
            catch (ArgumentException)
            {
                // A null path makes Path.Combine throw ArgumentNullException, which is caught here
                // as an ArgumentException and reported as not found.
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveNotFound, _externalArchivePath);
            }
            catch (PathTooLongException)
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveNotFound, _externalArchivePath);
            }
            catch (DirectoryNotFoundException)
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveNotFound, _externalArchivePath);
            }
            catch (FileNotFoundException)
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveNotFound, _externalArchivePath);
            }
            catch (NotSupportedException)
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveNotFound, _externalArchivePath);
            }
            catch (UnauthorizedAccessException)
            {
                // Access-denied errors share the read-error message with generic IOException.
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveReadError, _externalArchivePath);
            }
            catch (IOException)
            {
                // PathTooLong, DirectoryNotFound and FileNotFound derive from IOException, so they
                // must stay above this clause to keep their "not found" message.
                return string.Format(CultureInfo.CurrentCulture, Resources.ExternalArchiveReadError, _externalArchivePath);
            }
            finally
            {
                file?.Dispose();
            }
            return null;
        }
    }
}
