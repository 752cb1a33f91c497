/*
 * Runs Program.Main end to end on the StandInMachine base. Every run is queued onto one shared
 * background thread. RunProgram then waits for the MainForm's text to start with each step's
 * prefix and performs that step's action on the form's thread. The tests cover an unattended
 * install and its rerun, a failed signature check, Windows 7 version gates, canceling, an unknown
 * option and the installer lookup.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PaintDotNet.Setup.Tests
{
    public sealed class JobTests
        : StandInMachine
    {
        /// <summary>
        /// Mixing '/' and '-' and letter case exercises Main's case-insensitive parsing.
        /// </summary>
        private static readonly string[] Unattended = { "/SkipInitialPrompt", "-skipsuccessprompt", "/SKIPERRORPROMPTS", "/SkipAndSuppressRebootPrompts" };
        /// <summary>
        /// Form.Close does not go through IMainForm.Close, so MainForm treats it as a Close button
        /// action and keeps the window open.
        /// </summary>
        private static readonly Action<Form> CloseBox = form => form.Close();
        /// <summary>
        /// Single fails the test if the form ever holds more than one button.
        /// </summary>
        private static readonly Action<Form> Click = form => form.Controls.OfType<Button>().Single().PerformClick();

        /// <summary>
        /// The folder the desktop runtime's installer creates for version 5.0.17.
        /// </summary>
        private string DesktopRuntime => Path.Combine(this.DotNetRoot, "shared", "Microsoft.WindowsDesktop.App", "5.0.17");

        [Fact]
        public void UnattendedInstallInstallsTheRuntimeThenFindsItInstalled()
        {
            Assert.Equal((int)ExitCode.Success, RunProgram(Unattended));
            Assert.True(Directory.Exists(this.DesktopRuntime));

            // An unchanged Requests count on the second run shows that the installed runtime was
            // found and nothing was downloaded.
            int requests = this.Requests;
            Assert.Equal((int)ExitCode.Success, RunProgram(Unattended));
            Assert.Equal(requests, this.Requests);
        }

        [Fact]
        public void ADownloadThatFailsVerificationEndsWithItsResultAndInstallsNothing()
        {
            this.IsInstallerCorrupt = true;
            // The signature check's own result becomes the exit code.
            Assert.Equal((int)VerifySignatureResult.SubjectFormUnknown, RunProgram(Unattended));
            Assert.False(Directory.Exists(this.DotNetRoot));
        }

        [Fact]
        public void Windows7NeedsSP1AndThenThePlatformUpdate()
        {
            // Build 7600 is below SP1's 7601, so the run ends with NotSupported.
            Environment.SetEnvironmentVariable("WINDOWS_VERSION", "6.1.7600");
            Assert.Equal((int)ExitCode.NotSupported, RunProgram(Unattended));

            Environment.SetEnvironmentVariable("WINDOWS_VERSION", "6.1.7601");
            Assert.Equal((int)ExitCode.Success, RunProgram(Unattended));
            Assert.True(Directory.Exists(this.DesktopRuntime));
            using (RegistryKey packages = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages"))
            {
                Assert.Contains(packages.GetSubKeyNames(), name => name.StartsWith("Package_for_KB2670838", StringComparison.OrdinalIgnoreCase));
            }
        }

        [Fact]
        public void DecliningThePromptOrCancelingTheDownloadEndsCanceled()
        {
            // Closing the first prompt leads to the canceled message, and a click dismisses that
            // message.
            Assert.Equal((int)ExitCode.Canceled, RunProgram(new string[0], ("The following", CloseBox), ("Installation was canceled.", Click)));

            this.IsInstallerSlow = true;
            // A slow installer keeps the download screen up long enough for its button to be
            // clicked.
            Assert.Equal((int)ExitCode.Canceled, RunProgram(new string[0], ("The following", Click), ("Downloading", Click), ("Installation was canceled.", Click)));
            // The download folder must be removed even after a cancel.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "PdnSetupPrerequisites")));
            Assert.False(Directory.Exists(this.DotNetRoot));
        }

        [Fact]
        public void AnUnknownOptionIsInvalid()
        {
            // Main returns before creating any window, so this test can call it directly off the
            // shared thread.
            Assert.Equal((int)ExitCode.Invalid, Program.Main(new[] { "/SkipInitialPrompt", "/NoSuchOption" }));
        }

        [Fact]
        public void TheInstallerIsTheLatestRuntimesFileForTheRid()
        {
            Uri url = NetCore.FindInstallerDownload(NetCoreRuntime.WindowsDesktop, "5.0", "win-arm64", (s, e) => { }, CancellationToken.None);
            Assert.Equal("https://dotnetcli.azureedge.net/dotnet/WindowsDesktop/5.0.17/windowsdesktop-runtime-5.0.17-win-arm64.exe", url.ToString());
            // A RID that the release data lacks makes the lookup throw.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(
                () => NetCore.FindInstallerDownload(NetCoreRuntime.Core, "5.0", "win-mips", (s, e) => { }, CancellationToken.None));
        }

        // Mono's WinForms runs only one thread's message loops, so every run shares one thread.
        private static readonly BlockingCollection<Action> UIThreadWork = new BlockingCollection<Action>();

        static JobTests()
        {
            // A background thread lets the test process exit while the loop is blocked waiting for
            // work.
            new Thread(() =>
            {
                foreach (Action work in UIThreadWork.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true }.Start();
        }

        // Runs the program as Main does, and at each step waits for the window's text to begin
        // with the given text, then acts on the window.
        private static int RunProgram(string[] args, params (string Text, Action<Form> Act)[] steps)
        {
            int exitCode = 0;
            var exited = new ManualResetEventSlim();
            UIThreadWork.Add(() =>
            {
                // exitCode is written on the worker thread; exited.Wait makes the write visible
                // before it is read.
                exitCode = Program.Main(args);
                exited.Set();
            });

            foreach ((string text, Action<Form> act) in steps)
            {
                MainForm form = null;
                // A step fails if the text does not appear within 60 seconds.
                Assert.True(SpinWait.SpinUntil(
                    () => (form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null && form.MainText.StartsWith(text),
                    60000));
                // BeginInvoke runs the action on the thread that owns the form, passing the form
                // as its argument.
                form.BeginInvoke(act, form);
            }

            Assert.True(exited.Wait(60000));
            return exitCode;
        }
    }
}
