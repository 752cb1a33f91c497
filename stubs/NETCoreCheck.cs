// Stand-in for NETCoreCheck.exe: exits 0 when $DOTNET_ROOT/shared/<runtimename>/ holds a version
// that the roll-forward policy accepts, else 0x3002 (required runtime not installed).
using System;
using System.IO;
using System.Linq;

static class NETCoreCheck
{
    static int Main(string[] args)
    {
        Func<string, string> arg = name => args[Array.IndexOf(args, name) + 1];
        string policy = arg("--rollforwardpolicy");
        var wanted = new Version(arg("--runtimeversion"));
        string folder = Path.Combine(Environment.GetEnvironmentVariable("DOTNET_ROOT") ?? "", "shared", arg("--runtimename"));
        Version found;

        bool accepted = Directory.Exists(folder) && Directory.GetDirectories(folder).Any(d =>
            Version.TryParse(Path.GetFileName(d), out found) && found >= wanted && (
                policy == "Disable" ? found == wanted
                : policy == "LatestPatch" ? found.Major == wanted.Major && found.Minor == wanted.Minor
                : policy.EndsWith("Minor") ? found.Major == wanted.Major
                : true));
        return accepted ? 0 : 0x3002;
    }
}
