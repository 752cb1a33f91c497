/*
 * Restarts the machine at once through shutdown.exe, passing a planned reason code built from the
 * two reason enums.
 */
using System.ComponentModel;

namespace PaintDotNet.Setup
{
    public enum ShutdownType
    {
        Reboot
    }

    public enum ShutdownReasonMajor
    {
        Software = 3
    }

    public enum ShutdownReasonMinor
    {
        Installation = 2
    }

    public static class Shutdown
    {
        public static void Initiate(ShutdownType type, ShutdownReasonMajor reasonMajor, ShutdownReasonMinor reasonMinor)
        {
            // Software and Installation give the reason "p:3:2".
            int exitCode = ProcessUtil.TryExec("shutdown.exe", "/r", "/t", "0", "/d", $"p:{(int)reasonMajor}:{(int)reasonMinor}");
            if (exitCode != 0)
            {
                // A nonzero exit code, including an HRESULT from a failed start, is thrown as a
                // Win32Exception.
                throw new Win32Exception(exitCode);
            }
        }
    }
}
