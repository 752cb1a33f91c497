// Stand-in for a .NET runtime installer: /install creates $DOTNET_ROOT/shared/<runtime>/<version>/.
// stubs/build compiles it with Built.cs, which names the runtime and version.
using System;
using System.IO;

static class Installer
{
    static int Main(string[] args)
    {
        if (Array.IndexOf(args, "/install") < 0)
        {
            return 1;
        }

        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("DOTNET_ROOT"), "shared", Built.Runtime, Built.Version));
        return 0;
    }
}
