// Stand-in for wusa.exe: records the .msu's update (its KB number) as installed where Windows keeps
// servicing packages, in Mono's registry (MONO_REGISTRY_PATH).
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Wusa
{
    static int Main(string[] args)
    {
        string kb = Regex.Match(Path.GetFileName(args[0]), @"KB\d+", RegexOptions.IgnoreCase).Value;
        string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages\Package_for_" + kb + "~31bf3856ad364e35~amd64~~6.1.1.3";
        using (RegistryKey package = Registry.LocalMachine.CreateSubKey(key))
        {
            package.SetValue("CurrentState", 112);
        }
        return 0;
    }
}
