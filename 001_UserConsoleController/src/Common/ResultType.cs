/*
 * Sorts results into success, warning and error; SuccessOrWarning is true for anything but Error.
 */
namespace VideoOS.ServerConfigurator.Common
{
    /// <summary>
    /// How an operation ended.
    /// </summary>
    public enum ResultType
    {
        Success,
        Warning,
        Error,
    }

    public static class ResultTypeExtensions
    {
        public static bool SuccessOrWarning(this ResultType resultType)
        {
            return resultType != ResultType.Error;
        }
    }
}
