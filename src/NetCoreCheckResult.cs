/*
 * NetCorePrerequisite treats Success as installed and every other code as not installed.
 */
namespace PaintDotNet.Setup
{
    // NETCoreCheck's exit code.
    public enum NetCoreCheckResult
        : int
    {
        Success = 0,
        NoRuntimeInstalled = 0x3001,
        RequiredRuntimeNotInstalled = 0x3002,
        HostFxrExportsNotFound = 0x3003,
        InvalidArguments = 0x3004,
        TempRuntimeConfigCreationFailed = 0x3005,
        TempRuntimeConfigDeletionFailed = 0x3006
    }
}
