/*
 * Describes the Windows 7 Platform Update (KB2670838) as a Prerequisite. GetState reports it as
 * installed on any Windows other than 6.1. On 6.1 it looks in the 64-bit registry view for a
 * servicing package whose key name starts with the update's package prefix. The download is a
 * fixed folder plus FileName, and Install hands the .msu to wusa.exe quietly with no restart.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace PaintDotNet.Setup
{
    public sealed class PlatformUpdateForWindows7Prerequisite
        : Prerequisite
    {
        private const string PackagesKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages";

        public override string DisplayName => "Platform Update for Windows 7 (KB2670838)";

        public override string FileName =>
            $"Windows6.1-KB2670838-{(RuntimeInformation.OSArchitecture == Architecture.X86 ? "x86" : "x64")}.msu";

        public override PrerequisiteState GetState()
        {
            Version windowsVersion = RuntimeInformation.WindowsVersion;
            // Only major and minor are compared, so the service-pack build plays no part here.
            if (windowsVersion.Major != 6 || windowsVersion.Minor != 1)
            {
                return PrerequisiteState.Installed;
            }

            // The 64-bit view lets a 32-bit process on 64-bit Windows read the real key instead of
            // the redirected one.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey packagesKey = baseKey.OpenSubKey(PackagesKeyPath))
            {
                // A missing Packages key counts as not installed. The prefix test matches package
                // names that carry further suffixes.
                bool isInstalled = packagesKey != null && packagesKey.GetSubKeyNames().Any(
                    name => name.StartsWith("Package_for_KB2670838", StringComparison.OrdinalIgnoreCase));
                return isInstalled ? PrerequisiteState.Installed : PrerequisiteState.NotInstalledOrAllUsers;
            }
        }

        public override Uri GetDownloadUrl(EventHandler<ProgressEventArgs> progressCallback, CancellationToken cancelToken)
        {
            return new Uri("https://download.microsoft.com/download/1/4/9/14936FE9-4D16-4019-A093-5E00182609EB/" + this.FileName);
        }

        public override InstallResult Install(string path)
        {
            return (InstallResult)ProcessUtil.TryExec("wusa.exe", path, "/quiet", "/norestart");
        }
    }
}
