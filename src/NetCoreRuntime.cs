namespace PaintDotNet.Setup
{
    public enum NetCoreRuntime
    {
        Core,
        WindowsDesktop
    }

    public static class NetCoreRuntimeExtensions
    {
        // The name NETCoreCheck and the shared framework folder use.
        public static string GetRuntimeName(this NetCoreRuntime runtime)
        {
            return runtime == NetCoreRuntime.Core ? "Microsoft.NETCore.App" : "Microsoft.WindowsDesktop.App";
        }

        // The property name in releases.json.
        public static string GetMetadataRuntimeName(this NetCoreRuntime runtime)
        {
            return runtime == NetCoreRuntime.Core ? "runtime" : "windowsdesktop";
        }
    }
}
