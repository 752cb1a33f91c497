/*
 * Drives a setup window that finds the missing prerequisites, downloads them, checks their
 * signatures, installs them and reports an exit code. Run hands the form a shown-callback. That
 * callback starts RunAsync, or an error ending on systems older than Windows 7 SP1. When the task
 * completes, the continuation writes the result into a shared box on the UI thread and closes the
 * form, and Run then reads the box. The form's button handler cancels a CancellationTokenSource,
 * and RunAsync turns cancellation and other exceptions into exit codes. Every ending goes through
 * EndWithSuccess, EndWithError or EndWithRebootAsync, which skip their button wait when the
 * matching ProgramOptions flag is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PaintDotNet.Setup
{
    public sealed class MainFormController
    {
        public IMainForm MainForm
        {
            get;
            private set;
        }

        public ProgramOptions ProgramOptions
        {
            get;
            private set;
        }

        /// <summary>
        /// Only mainForm is null-checked; programOptions is stored as given and later tested with
        /// HasFlag.
        /// </summary>
        public MainFormController(
            IMainForm mainForm,
            ProgramOptions programOptions)
        {
            if (mainForm == null)
            {
                throw new ArgumentNullException(nameof(mainForm));
            }

            this.MainForm = mainForm;
            this.ProgramOptions = programOptions;
        }

        /// <summary>
        /// Drops the continuation if the form is already disposed. From a worker thread it is
        /// posted with BeginInvoke and runs later; on the UI thread it runs inline. Download
        /// progress and the final result both reach the form through here.
        /// </summary>
        private void RunOnUIThread(Action continuation)
        {
            if (this.MainForm.IsDisposed)
            {
                return;
            }
            else if (((ISynchronizeInvoke)this.MainForm).InvokeRequired)
            {
                this.MainForm.BeginInvoke(continuation);
            }
            else
            {
                continuation();
            }
        }

        /// <summary>
        /// The value is read after RunApplication returns, so it stays ExitCode.Invalid unless the
        /// shown-callback's continuation stored a result before then.
        /// </summary>
        public ExitCode Run()
        {
            // A box is used because the exit code is written from inside OnMainFormShown and its
            // continuation, which cannot assign this local directly.
            MutableBox<ExitCode> exitCode = ExitCode.Invalid;

            this.MainForm.RunApplication((s, e) =>
            {
                this.OnMainFormShown(s, e, exitCode);
            });

            return exitCode.Value;
        }

        private void OnMainFormShown(object sender, EventArgs e, MutableBox<ExitCode> exitCode)
        {
            Task<ExitCode> task;

            // Verify that at least Windows 7 SP1 is running.
            if (!RuntimeInformation.IsWin7SP1OrLater)
            {
                task = this.EndWithError("Windows 7 SP1 or newer is required.", ExitCode.NotSupported);
            }
            else
            {
                task = this.RunAsync();
            }

            // The continuation may run on a pool thread, so the result store and Close are
            // marshalled through RunOnUIThread. If the form is disposed by then, nothing is stored
            // and Run returns Invalid.
            task.ContinueWith((Task<ExitCode> t) =>
            {
                this.RunOnUIThread(() =>
                {
                    exitCode.Value = t.Result;
                    this.MainForm.Close();
                });
            });
        }

        /// <summary>
        /// Puts the form into a final state with a single Close button and both progress bars
        /// hidden. It waits for one click, whatever action the click reports, and then returns the
        /// exit code it was given.
        /// </summary>
        private async Task<ExitCode> EndAsyncImpl(string mainText, ExitCode exitCode)
        {
            this.MainForm.MainText = mainText;
            this.MainForm.ButtonAction = ButtonAction.Close;
            this.MainForm.IsButtonEnabled = true;
            this.MainForm.IsTaskProgressVisible = false;
            this.MainForm.IsOverallProgressVisible = false;

            await this.MainForm.WaitForNextButtonClickAsync();

            return exitCode;
        }

        private async Task<ExitCode> EndWithSuccess(string mainText)
        {
            // With SkipSuccessPrompt the success text is never shown and Success is returned at
            // once.
            if (this.ProgramOptions.HasFlag(ProgramOptions.SkipSuccessPrompt))
            {
                return ExitCode.Success;
            }
            else
            {
                return await this.EndAsyncImpl(mainText, ExitCode.Success);
            }
        }

        private async Task<ExitCode> EndWithError(string mainText, ExitCode exitCode)
        {
            // With SkipErrorPrompts the message is not shown and the form is left as it was.
            if (this.ProgramOptions.HasFlag(ProgramOptions.SkipErrorPrompts))
            {
                return exitCode;
            }
            else
            {
                return await this.EndAsyncImpl(mainText, exitCode);
            }
        }

        // The exit code will be an HRESULT
        private async Task<ExitCode> EndWithError(string mainText, Exception exception)
        {
            // GetHRForException supplies the exception's HRESULT, which becomes the process exit
            // code.
            ExitCode exitCode = (ExitCode)Marshal.GetHRForException(exception);
            return await this.EndWithError(mainText, exitCode);
        }

        /// <summary>
        /// The restart prompt is always shown. With SkipAndSuppressRebootPrompts there is no wait
        /// and no reboot, and the result is SuccessRebootRequired. If the user chooses Restart or
        /// Continue, Reboot runs: it gives SuccessRebootInitiated when it starts and
        /// SuccessRebootRequired when it fails.
        /// </summary>
        private async Task<ExitCode> EndWithRebootAsync(string mainText)
        {
            this.MainForm.MainText = mainText;
            this.MainForm.ButtonAction = ButtonAction.Restart;
            this.MainForm.IsButtonEnabled = true;
            this.MainForm.IsTaskProgressVisible = false;
            this.MainForm.IsOverallProgressVisible = false;

            ButtonAction buttonAction;
            if (ProgramOptions.HasFlag(ProgramOptions.SkipAndSuppressRebootPrompts))
            {
                buttonAction = ButtonAction.Close;
            }
            else
            {
                buttonAction = await this.MainForm.WaitForNextButtonClickAsync();
            }

            switch (buttonAction)
            {
                case ButtonAction.Restart:
                case ButtonAction.Continue:
                    return this.Reboot() ? ExitCode.SuccessRebootInitiated : ExitCode.SuccessRebootRequired;

                case ButtonAction.Cancel:
                case ButtonAction.Close:
                default:
                    return ExitCode.SuccessRebootRequired;
            }
        }

        /// <summary>
        /// A failure to start the reboot is swallowed and returns false, so the caller reports
        /// SuccessRebootRequired.
        /// </summary>
        private bool Reboot()
        {
            try
            {
                Shutdown.Initiate(ShutdownType.Reboot, ShutdownReasonMajor.Software, ShutdownReasonMinor.Installation);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Cancellation goes through EndAsyncImpl, so the canceled prompt ignores SkipErrorPrompts.
        /// Any other exception shows its full ToString text and exits with its HRESULT.
        /// </summary>
        private async Task<ExitCode> RunAsync()
        {
            try
            {
                return await this.RunAsyncImpl();
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    return await this.EndAsyncImpl("Installation was canceled.", ExitCode.Canceled);
                }
                else
                {
                    return await this.EndWithError(
                        "Installation failed. There was an unhandled exception:" + Environment.NewLine + Environment.NewLine + ex.ToString(),
                        ex);
                }
            }
        }

        private async Task<ExitCode> RunAsyncImpl()
        {
            // One token is shared by the check and install phases; cancellation is noticed only at
            // ThrowIfCancellationRequested calls or inside calls that receive the token.
            var cancelTokenSource = new CancellationTokenSource();
            var cancelToken = cancelTokenSource.Token;

            // Disabling the button after the first click makes further clicks have no effect while
            // the work winds down.
            EventHandler<ButtonClickEventArgs> nextButtonClickHandler =
                (s, e) =>
                {
                    cancelTokenSource.Cancel();
                    this.MainForm.IsButtonEnabled = false;
                };

            this.MainForm.MainText = "Checking prerequisites ...";
            this.MainForm.ButtonAction = ButtonAction.Cancel;
            // During the prerequisite check the button shows Cancel but stays disabled.
            this.MainForm.IsButtonEnabled = false;
            this.MainForm.SetButtonNextClickHandler(nextButtonClickHandler);
            this.MainForm.IsOverallProgressVisible = false;
            this.MainForm.IsTaskProgressVisible = true;
            this.MainForm.TaskProgressPercent = 0;

            List<Prerequisite> requiredPrerequisites = new List<Prerequisite>();

            // Windows on Arm requires .NET Core for x64 to be installed.
            if (RuntimeInformation.OSArchitecture == Architecture.Arm64)
            {
                requiredPrerequisites.Add(new NetCorePrerequisite(NetCoreRuntime.Core, new Version(5, 0, 0)));
            }

            requiredPrerequisites.Add(new NetCorePrerequisite(NetCoreRuntime.WindowsDesktop, new Version(5, 0, 0)));

            requiredPrerequisites.Add(new PlatformUpdateForWindows7Prerequisite());

            // Count is re-read on each pass, so dependencies appended here are expanded in turn,
            // giving all transitive dependencies, possibly with duplicates.
            for (int i = 0; i < requiredPrerequisites.Count; ++i)
            {
                Prerequisite prerequisite = requiredPrerequisites[i];
                requiredPrerequisites.AddRange(prerequisite.EnumeratePrerequisites());
            }

            // Duplicates are removed according to Prerequisite's own equality.
            requiredPrerequisites = requiredPrerequisites.Distinct().ToList();

            int totalPrerequisiteCount = requiredPrerequisites.Count;
            // Walking backwards lets RemoveAt(i) drop installed items without shifting entries
            // that are still unvisited.
            for (int i = requiredPrerequisites.Count - 1; i >= 0; --i)
            {
                Prerequisite prerequisite = requiredPrerequisites[i];
                PrerequisiteState state = await Task.Factory.StartNew(
                    () =>
                    {
                        // Each state check runs on its own long-running task. A pending
                        // cancellation surfaces as OperationCanceledException at the await.
                        cancelToken.ThrowIfCancellationRequested();
                        return prerequisite.GetState();
                    },
                    TaskCreationOptions.LongRunning);

                switch (state)
                {
                    // Installed items are dropped. NotInstalledOrAllUsers and any other state keep
                    // the item.
                    case PrerequisiteState.Installed:
                        requiredPrerequisites.RemoveAt(i);
                        break;

                    case PrerequisiteState.NotInstalledOrAllUsers:
                        break;
                }

                // With 4 items, the first pass has i=3, so completed=1 and the bar shows 25; the
                // last pass has i=0, giving 100.
                int completed = totalPrerequisiteCount - i;
                double percent = 100.0 * ((double)completed / (double)totalPrerequisiteCount);
                this.MainForm.TaskProgressPercent = (int)Math.Round(percent, MidpointRounding.AwayFromZero);
            }

            // Move all dependencies to be first in the list & their dependencies before them, etc.
            bool again;

            // Repeats whole passes until no dependency sits after the item that needs it. For [A,
            // B] where A depends on B, B at index 1 is moved to index 0, giving [B, A].
            // Dependencies already removed as installed give IndexOf of -1 and are ignored.
            do
            {
                again = false;

                for (int i = 0; i < requiredPrerequisites.Count; ++i)
                {
                    Prerequisite p1 = requiredPrerequisites[i];

                    foreach (Prerequisite p2 in p1.EnumeratePrerequisites())
                    {
                        int p2index = requiredPrerequisites.IndexOf(p2);

                        if (i < p2index)
                        {
                            // remove it and add it back at the start of the list
                            Prerequisite d = requiredPrerequisites[p2index];
                            requiredPrerequisites.RemoveAt(p2index);
                            requiredPrerequisites.Insert(i, d);

                            again = true;
                            break;
                        }

                        if (again)
                        {
                            break;
                        }
                    }
                }
            }
            while (again);

            // The handler is detached so that clicking Continue on the prompt below is not taken
            // as a cancel.
            this.MainForm.SetButtonNextClickHandler(null);

            cancelToken.ThrowIfCancellationRequested();

            // When nothing is missing there is no prompt: the install loop has zero items and the
            // method ends with EndWithSuccess.
            if (requiredPrerequisites.Count > 0)
            {
                StringBuilder mainText = new StringBuilder();
                mainText.AppendLine("The following must be installed:");
                mainText.AppendLine();

                foreach (Prerequisite prerequisite in requiredPrerequisites)
                {
                    mainText.AppendLine($"• {prerequisite.DisplayName}");
                }

                this.MainForm.MainText = mainText.ToString();
                this.MainForm.ButtonAction = ButtonAction.Continue;
                this.MainForm.IsButtonEnabled = true;
                this.MainForm.IsTaskProgressVisible = false;

                if (!ProgramOptions.HasFlag(ProgramOptions.SkipInitialPrompt))
                {
                    ButtonAction result = await this.MainForm.WaitForNextButtonClickAsync();
                    // Choosing Close at the prompt is treated as a cancel, which RunAsync reports
                    // as Canceled.
                    if (result == ButtonAction.Close)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }

            // Each prerequisite has three steps (download, verify, install), and each step
            // advances the overall bar by one.
            int overallProgressMaxValue = requiredPrerequisites.Count * 3;
            this.MainForm.IsOverallProgressVisible = true;
            this.MainForm.OverallProgressMaxValue = overallProgressMaxValue;
            this.MainForm.OverallProgressValue = 0;

            // The shared base folder holds a per-run GUID subfolder, so separate runs do not write
            // into the same directory.
            string baseTempPath = Path.Combine(Path.GetTempPath(), "PdnSetupPrerequisites");
            Directory.CreateDirectory(baseTempPath);

            // A using declaration disposes at method exit, after the inner using block has removed
            // tempPath, so the base folder is deleted last.
            using var deleteBaseTempPath = new DeleteDirectoryOnDispose(baseTempPath);

            bool requiresRestart = false;

            Guid tempPathGuid = Guid.NewGuid();
            string tempPath = Path.Combine(baseTempPath, tempPathGuid.ToString());
            Directory.CreateDirectory(tempPath);

            using (var deleteTempPath = new DeleteDirectoryOnDispose(tempPath))
            {
                this.MainForm.ButtonAction = ButtonAction.Cancel;
                this.MainForm.IsButtonEnabled = true;
                // The cancel handler is attached again so the now-enabled Cancel button works
                // during downloads.
                this.MainForm.SetButtonNextClickHandler(nextButtonClickHandler);

                foreach (Prerequisite prerequisite in requiredPrerequisites)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    this.MainForm.MainText = $"Downloading {prerequisite.DisplayName} ...";
                    this.MainForm.IsTaskProgressVisible = true;
                    this.MainForm.TaskProgressPercent = null;

                    // The URL lookup runs off the UI thread with a progress callback that does
                    // nothing.
                    Uri downloadUri = await Task.Factory.StartNew(
                        () => prerequisite.GetDownloadUrl((s, e) => { }, cancelToken),
                        TaskCreationOptions.LongRunning);

                    cancelToken.ThrowIfCancellationRequested();

                    string tempFilePath = Path.Combine(tempPath, prerequisite.FileName);

                    // Being declared in the loop body, the file is deleted at the end of each
                    // iteration, including on continue and on early return.
                    using var deleteTempFile = new DeleteFileOnDispose(tempFilePath);

                    // The stream is closed when this block ends, before verification and install
                    // read the file.
                    using (FileStream stream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        await Task.Factory.StartNew(
                            () => WebHelpers.DownloadFile(
                                downloadUri,
                                stream,
                                (s, e) =>
                                {
                                    // Download progress arrives on the worker thread and is
                                    // marshalled to the form.
                                    this.RunOnUIThread(() =>
                                    {
                                        this.MainForm.TaskProgressPercent = MathUtil.TruncateToInt32(e.Percent);
                                    });
                                },
                                cancelToken),
                            TaskCreationOptions.LongRunning);
                    }

                    cancelToken.ThrowIfCancellationRequested();

                    ++this.MainForm.OverallProgressValue;

                    this.MainForm.MainText = $"Verifying {prerequisite.DisplayName} ...";
                    this.MainForm.IsTaskProgressVisible = true;
                    this.MainForm.TaskProgressPercent = null;

                    VerifySignatureResult sigRes = await Task.Factory.StartNew(
                        () => Authenticode.VerifySignedFile(null, tempFilePath, false, false),
                        TaskCreationOptions.LongRunning);

                    // Any result other than SuccessTrusted ends the run, and the enum value is
                    // cast to the exit code.
                    if (sigRes != VerifySignatureResult.SuccessTrusted)
                    {
                        return await this.EndWithError($"The digital signature for {prerequisite.DisplayName} could not be verified. The download may have been corrupted. ({sigRes})", (ExitCode)sigRes);
                    }

                    cancelToken.ThrowIfCancellationRequested();

                    ++this.MainForm.OverallProgressValue;

                    this.MainForm.MainText = $"Installing {prerequisite.DisplayName} ...";
                    this.MainForm.IsTaskProgressVisible = true;
                    this.MainForm.TaskProgressPercent = null;

                    // Install is not passed the token; a cancel during install is noticed only at
                    // the top of the next iteration.
                    InstallResult installResult = await Task.Factory.StartNew(
                        () => prerequisite.Install(tempFilePath),
                        TaskCreationOptions.LongRunning);

                    ++this.MainForm.OverallProgressValue;

                    // An immediate reboot stops the loop, so later prerequisites are left for the
                    // next run of the installer.
                    if (installResult == InstallResult.SuccessRebootRequiredImmediately)
                    {
                        return await this.EndWithRebootAsync("The system must be restarted to continue installation. Once the system has restarted, you may run the application installer again to continue its installation.");
                    }
                    else if (installResult == InstallResult.Success)
                    {
                        continue;
                    }
                    else if (installResult == InstallResult.SuccessRebootRequired)
                    {
                        requiresRestart = true;
                        continue;
                    }
                    else
                    {
                        // Every other install result is an error and becomes the exit code by
                        // cast.
                        return await this.EndWithError($"Installation of {prerequisite.DisplayName} failed ({installResult}).", (ExitCode)installResult);
                    }
                }

                // A reboot deferred by SuccessRebootRequired is requested only after all
                // prerequisites have been installed.
                if (requiresRestart)
                {
                    return await this.EndWithRebootAsync("Installation of prerequisites is complete. The system must be restarted first. Afterwards, you may run the application installer again to continue its installation.");
                }
                else
                {
                    return await this.EndWithSuccess("Installation complete.");
                }
            }
        }
    }
}
