/*
 * Gives the OS facts that prerequisites check: the architecture from the framework and the Windows
 * version from RtlGetVersion.
 */
using System;
using System.Runtime.InteropServices;

namespace PaintDotNet.Setup
{
    public static class RuntimeInformation
    {
        public static Architecture OSArchitecture => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture;

        /// <summary>
        /// 6.1.7600 gives false and 6.1.7601 gives true. Version compares part by part, so any 10.0
        /// build also gives true.
        /// </summary>
        public static bool IsWin7SP1OrLater => WindowsVersion >= new Version(6, 1, 7601);

        // Environment.OSVersion is capped by the application manifest, so ntdll is asked directly.
        public static Version WindowsVersion
        {
            get
            {
                // The size field has to be filled in before the call.
                var info = new OSVERSIONINFO { dwOSVersionInfoSize = Marshal.SizeOf<OSVERSIONINFO>() };
                // A failing status throws instead of returning zero version numbers.
                Marshal.ThrowExceptionForHR(RtlGetVersion(ref info));
                return new Version(info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber);
            }
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFO versionInfo);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFO
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// The fixed 128-character buffer makes the managed size match the native structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }
    }
}
