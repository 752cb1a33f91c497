/*
 * Exit codes that Main returns; Invalid marks a command-line option that was not recognized.
 */
namespace PaintDotNet.Setup
{
    public enum ExitCode
        : int
    {
        Invalid = -1,
        Success = 0,
        NotSupported = 50,
        Canceled = 1602,
        SuccessRebootInitiated = 1641,
        SuccessRebootRequired = 3010
    }
}
