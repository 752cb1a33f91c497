namespace PaintDotNet.Setup
{
    // The installer's exit code; any value not named here is a failure.
    public enum InstallResult
        : int
    {
        Success = 0,
        SuccessRebootRequiredImmediately = 1641,
        SuccessRebootRequired = 3010
    }
}
