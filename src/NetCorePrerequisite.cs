/*
 * Describes a .NET runtime, either Core or WindowsDesktop at a given version, as a Prerequisite.
 * The display name and file name use the version's first two parts and the OS architecture in
 * lower case. The installed check passes three version parts with the Minor roll-forward policy.
 * Install runs the downloaded installer quietly with no restart and casts its exit code to
 * InstallResult.
 */
using System;
using System.Threading;

namespace PaintDotNet.Setup
{
    public sealed class NetCorePrerequisite
        : Prerequisite
    {
        private readonly NetCoreRuntime runtime;
        private readonly Version version;

        public NetCorePrerequisite(NetCoreRuntime runtime, Version version)
        {
            this.runtime = runtime;
            this.version = version;
        }

        /// <summary>
        /// For example, Architecture.X64 becomes "x64".
        /// </summary>
        private static string ArchitectureName => RuntimeInformation.OSArchitecture.ToString().ToLower();

        /// <summary>
        /// WindowsDesktop at 5.0.0 on x64 reads ".NET Desktop Runtime 5.0 (x64)".
        /// </summary>
        public override string DisplayName =>
            $"{(this.runtime == NetCoreRuntime.WindowsDesktop ? ".NET Desktop Runtime" : ".NET Runtime")} {this.version.ToString(2)} ({ArchitectureName})";

        /// <summary>
        /// The same case gives "windowsdesktop-5.0-win-x64.exe".
        /// </summary>
        public override string FileName => $"{this.runtime.GetMetadataRuntimeName()}-{this.version.ToString(2)}-win-{ArchitectureName}.exe";

        public override PrerequisiteState GetState()
        {
            // ToString(3) throws if the version has fewer than three parts, so the constructor
            // needs at least major, minor and build.
            NetCoreCheckResult result = NetCore.IsInstalled(this.runtime, this.version.ToString(3), RollForwardPolicy.Minor);
            return result == NetCoreCheckResult.Success ? PrerequisiteState.Installed : PrerequisiteState.NotInstalledOrAllUsers;
        }

        public override Uri GetDownloadUrl(EventHandler<ProgressEventArgs> progressCallback, CancellationToken cancelToken)
        {
            return NetCore.FindInstallerDownload(this.runtime, this.version.ToString(2), "win-" + ArchitectureName, progressCallback, cancelToken);
        }

        public override InstallResult Install(string path)
        {
            // An exit code of 3010 maps to SuccessRebootRequired. If the file cannot start,
            // TryExec returns an HRESULT, which has no named member.
            return (InstallResult)ProcessUtil.TryExec(path, "/install", "/quiet", "/norestart");
        }
    }
}
