/*
 * Process exit codes: zero means success, and each negative value marks a failure kind.
 */
namespace VideoOS.ServerConfigurator.MainApp
{
    public enum ReturnCode
    {
        Success = 0,
        UnknownError = -1,
        InvalidArguments = -2,
        InvalidArgumentValue = -3,
        AnotherInstanceRunning = -4,
    }
}
