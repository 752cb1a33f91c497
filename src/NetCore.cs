/*
 * Checks whether a .NET runtime is present by running a bundled NETCoreCheck helper and reading
 * its exit code. It also finds a runtime installer URL from the public .NET release metadata. That
 * lookup downloads releases.json into memory, picks the release whose version equals
 * latest-runtime, then returns the file in that release's runtime section whose rid matches. The
 * two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PaintDotNet.Setup
{
    public static class NetCore
    {
        public static NetCoreCheckResult IsInstalled(NetCoreRuntime runtime, string runtimeVersion3, RollForwardPolicy rollForwardPolicy)
        {
            if (runtimeVersion3 == null)
                throw new ArgumentNullException(nameof(runtimeVersion3));

            Architecture osArch = RuntimeInformation.OSArchitecture;
            // The enum name is lowercased to choose the helper's folder, e.g. Architecture.X64
            // gives "x64" and the path NETCoreCheck\x64\NETCoreCheck.exe.
            string arch = osArch.ToString().ToLower();

            string exeName = "NETCoreCheck.exe";

            // The helper's exit code is reinterpreted as a NetCoreCheckResult, and the
            // roll-forward policy is passed by its enum name.
            NetCoreCheckResult exitCode = (NetCoreCheckResult)ProcessUtil.TryExec(
                Path.Combine("NETCoreCheck", arch, exeName), // must be called relative to cwd
                "--runtimename", runtime.GetRuntimeName(),
                "--runtimeversion", runtimeVersion3,
                "--rollforwardpolicy", rollForwardPolicy.ToString());

            return exitCode;
        }

        public static Uri FindInstallerDownload(NetCoreRuntime runtime, string runtimeVersion2, string runtimeIdentifier, EventHandler<ProgressEventArgs> progressCallback, CancellationToken cancelToken)
        {
            // runtimeVersion2 selects the release-metadata channel folder.
            string inventoryUrl = "https://dotnetcli.blob.core.windows.net/dotnet/release-metadata/" + runtimeVersion2 + "/releases.json";

            JObject inventoryRoot;

            using (MemoryStream ms = new MemoryStream())
            {
                WebHelpers.DownloadFile(
                    new Uri(inventoryUrl),
                    ms,
                    (sender, e) =>
                    {
                        // Cancellation is checked on each progress report, before the caller's
                        // callback runs.
                        cancelToken.ThrowIfCancellationRequested();
                        progressCallback(sender, e);
                    },
                    cancelToken);

                // The stream is rewound because the download leaves its position at the end.
                ms.Position = 0;
                inventoryRoot = JsonUtil.LoadJsonFromStream(ms);
            }

            JToken latestRuntime = inventoryRoot.Property("latest-runtime").Value;
            string latestRuntimeStr = latestRuntime.ToString();

            JArray releases = (JArray)inventoryRoot["releases"];
            JObject release = null;

            // The first release whose version matches, ignoring case, is used.
            for (int releasesIndex = 0; releasesIndex < releases.Count; ++releasesIndex)
            {
                JObject releaseCandidate = (JObject)releases[releasesIndex];
                string releaseVersion = releaseCandidate["release-version"].ToString();

                if (releaseVersion.Equals(latestRuntimeStr, StringComparison.OrdinalIgnoreCase))
                {
                    release = releaseCandidate;
                    break;
                }
            }

            string runtimeName = runtime.GetMetadataRuntimeName();
            // The release's section for this runtime holds its downloadable files.
            JArray files = (JArray)((JObject)release[runtimeName])["files"];

            for (int filesIndex = 0; filesIndex < files.Count; ++filesIndex)
            {
                JObject file = (JObject)files[filesIndex];
                string rid = file["rid"].ToString();

                if (rid.Equals(runtimeIdentifier, StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri(file["url"].ToString());
                }
            }

            // Thrown when no file's rid matches runtimeIdentifier.
            throw new KeyNotFoundException();
        }
    }
}
