using System;
using System.Globalization;
using System.Linq;
using VideoOS.ServerConfigurator.CertificateRegistration;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.ServerConfigurator.MainApp.Properties;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The messages that tell the user how an operation ended.
    /// </summary>
    public static class StatusMessageProvider
    {
        /// <summary>
        /// Gets and logs the message of the result: of <paramref name="successStatus"/> when given and the result is a success, else of the result's status.
        /// </summary>
        public static string GetMessage(RegistrationResult result, Enum successStatus, ILogger logger, MessageSource source)
        {
            var message = GetMessage(result.ResultType == ResultType.Success && successStatus != null ? successStatus : result.Status);
            if (result.ResultType.SuccessOrWarning())
            {
                logger.LogInfo(FormattableString.Invariant($"{source}: {message}"));
            }
            else
            {
                logger.LogError(FormattableString.Invariant($"{source}: {message}"));
            }

            return message;
        }

        /// <summary>
        /// Gets the message of a numeric result that <see cref="RegistrationResult.GetNumericResult"/> returned.
        /// </summary>
        public static string GetMessage(int numericResult)
        {
            var status = new[] { typeof(RegisterClientStatus), typeof(SetServerAddressStatus) }
                .Where(t => Enum.IsDefined(t, numericResult))
                .Select(t => (Enum)Enum.ToObject(t, numericResult))
                .FirstOrDefault();
            return status != null ? GetMessage(status) : string.Format(CultureInfo.CurrentCulture, Resources.UnknownErrorCode, numericResult);
        }

        private static string GetMessage(Enum status)
        {
            return Resources.ResourceManager.GetString(FormattableString.Invariant($"{status.GetType().Name}_{status}"), Resources.Culture);
        }
    }
}
