using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace PaintDotNet.Setup
{
    public static class ProcessUtil
    {
        /// <summary>
        /// Runs the file and returns its exit code, or the HRESULT of the error that kept it from
        /// starting.
        /// </summary>
        public static int TryExec(string file, params string[] args)
        {
            var startInfo = new ProcessStartInfo(file, string.Join(" ", args.Select(arg => "\"" + arg.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Win32Exception ex)
            {
                return unchecked((int)0x80070000) | (ex.NativeErrorCode & 0xFFFF);
            }
        }
    }
}
