/*
 * Checks small rules directly: MathUtil.TruncateToInt32 truncation, null handling and overflow;
 * value equality of prerequisites; and WebHelpers stopping on an already canceled token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PaintDotNet.Setup.Tests
{
    public sealed class RulesTests
        : StandInMachine
    {
        [Fact]
        public void TruncateToInt32DropsTheFractionTowardZero()
        {
            Assert.Equal(2, MathUtil.TruncateToInt32(2.9));
            Assert.Equal(-2, MathUtil.TruncateToInt32(-2.9));
            Assert.Null(MathUtil.TruncateToInt32(null));
            // 3e9 is above Int32.MaxValue, 2147483647, so the conversion throws.
            Assert.Throws<OverflowException>(() => MathUtil.TruncateToInt32(3e9));
        }

        [Fact]
        public void PrerequisitesAreEqualByValue()
        {
            var prerequisites = new List<Prerequisite>
            {
                new NetCorePrerequisite(NetCoreRuntime.WindowsDesktop, new Version(5, 0, 0)),
                new PlatformUpdateForWindows7Prerequisite(),
                new NetCorePrerequisite(NetCoreRuntime.WindowsDesktop, new Version(5, 0, 0)),
                new PlatformUpdateForWindows7Prerequisite()
            };

            // The four entries hold two values, each added twice.
            Assert.Equal(2, prerequisites.Distinct().Count());
            // IndexOf finds the first equal entry, index 1, even though the instance searched for
            // is new.
            Assert.Equal(1, prerequisites.IndexOf(new PlatformUpdateForWindows7Prerequisite()));
            // Core's display name, ".NET Runtime 5.0", and its file name both differ from the
            // desktop runtime's, so nothing matches.
            Assert.Equal(-1, prerequisites.IndexOf(new NetCorePrerequisite(NetCoreRuntime.Core, new Version(5, 0, 0))));
        }

        [Fact]
        public void ACanceledTokenStopsADownload()
        {
            var cancelTokenSource = new CancellationTokenSource();
            cancelTokenSource.Cancel();
            // ThrowsAny also accepts types derived from OperationCanceledException. DownloadFile
            // checks the token only after its first write, so the request still goes out before
            // the throw.
            Assert.ThrowsAny<OperationCanceledException>(() => WebHelpers.DownloadFile(
                new Uri("https://dotnetcli.blob.core.windows.net/dotnet/release-metadata/5.0/releases.json"),
                new MemoryStream(),
                (s, e) => { },
                cancelTokenSource.Token));
        }
    }
}
