using System;
using System.Globalization;
using VideoOS.ServerConfigurator.Common;

namespace VideoOS.ServerConfigurator.CertificateRegistration
{
    /// <summary>
    /// The status that an operation ended with; a status of value 0 is a success.
    /// </summary>
    public class RegistrationResult
    {
        public RegistrationResult(Enum status)
        {
            Status = status;
        }

        public Enum Status { get; }

        public ResultType ResultType => GetNumericResult() == 0 ? ResultType.Success : ResultType.Error;

        /// <summary>
        /// Gets the status as the number that the application exits with and that /showerror takes.
        /// </summary>
        public int GetNumericResult()
        {
            return Convert.ToInt32(Status, CultureInfo.InvariantCulture);
        }
    }
}
