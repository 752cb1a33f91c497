/*
 * Implements IMainForm as a fixed-size WinForms dialog with a text label, two progress bars and
 * one button whose text and meaning follow ButtonAction. Both a button click and an attempt to
 * close the window go through OnNextClick. OnNextClick tells the handler set by
 * SetButtonNextClickHandler first, then completes the task from the latest
 * WaitForNextButtonClickAsync. The window closes only through IMainForm.Close, which ends
 * Application.Run inside RunApplication.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PaintDotNet.Setup
{
    public sealed class MainForm
        : Form,
          IMainForm
    {
        private readonly Label mainTextLabel = new Label();
        private readonly ProgressBar taskProgressBar = new ProgressBar();
        private readonly ProgressBar overallProgressBar = new ProgressBar();
        private readonly Button nextButton = new Button();
        private ButtonAction buttonAction;
        private EventHandler<ButtonClickEventArgs> nextClickHandler;
        private TaskCompletionSource<ButtonAction> nextClickSource;
        private bool isClosingAllowed;

        public MainForm()
        {
            this.Text = "Setup";
            this.ClientSize = new Size(460, 230);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            this.mainTextLabel.SetBounds(12, 12, 436, 124);
            this.taskProgressBar.SetBounds(12, 140, 436, 20);
            this.overallProgressBar.SetBounds(12, 166, 436, 20);
            this.nextButton.SetBounds(373, 196, 75, 25);
            // The lambda reads the field when the click happens, so the click reports the action
            // that is current then, not the one in place when the form was built.
            this.nextButton.Click += (s, e) => this.OnNextClick(this.buttonAction);
            this.Controls.AddRange(new Control[] { this.mainTextLabel, this.taskProgressBar, this.overallProgressBar, this.nextButton });
            this.ButtonAction = ButtonAction.Cancel;
        }

        public string MainText
        {
            get => this.mainTextLabel.Text;
            set => this.mainTextLabel.Text = value;
        }

        public ButtonAction ButtonAction
        {
            get => this.buttonAction;
            set
            {
                this.buttonAction = value;
                this.nextButton.Text = value.ToString();
            }
        }

        public bool IsButtonEnabled
        {
            get => this.nextButton.Enabled;
            set => this.nextButton.Enabled = value;
        }

        public bool IsTaskProgressVisible
        {
            get => this.taskProgressBar.Visible;
            set => this.taskProgressBar.Visible = value;
        }

        public int? TaskProgressPercent
        {
            // A null percent is stored as the marquee style, and the getter maps that style back
            // to null.
            get => this.taskProgressBar.Style == ProgressBarStyle.Marquee ? (int?)null : this.taskProgressBar.Value;
            set
            {
                // Null gives a marquee bar with Value 0, and 42 gives a continuous bar at 42.
                // ProgressBar throws for a value outside its range, which is 0 to 100 by default.
                this.taskProgressBar.Style = value.HasValue ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
                this.taskProgressBar.Value = value ?? 0;
            }
        }

        public bool IsOverallProgressVisible
        {
            get => this.overallProgressBar.Visible;
            set => this.overallProgressBar.Visible = value;
        }

        public int OverallProgressMaxValue
        {
            get => this.overallProgressBar.Maximum;
            set => this.overallProgressBar.Maximum = value;
        }

        public int OverallProgressValue
        {
            get => this.overallProgressBar.Value;
            // ProgressBar throws for a value above Maximum, so OverallProgressMaxValue has to be
            // set first.
            set => this.overallProgressBar.Value = value;
        }

        void IMainForm.Close()
        {
            // The flag is set before Close so that OnFormClosing lets this close go through;
            // nothing resets it.
            this.isClosingAllowed = true;
            this.Close();
        }

        public void RunApplication(EventHandler shown)
        {
            // The handler is attached before Application.Run, which blocks until the form closes,
            // so the handler fires when the window first appears.
            this.Shown += shown;
            Application.Run(this);
        }

        public void SetButtonNextClickHandler(EventHandler<ButtonClickEventArgs> handler)
        {
            this.nextClickHandler = handler;
        }

        public Task<ButtonAction> WaitForNextButtonClickAsync()
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inside SetResult,
            // which here means inside the click event.
            this.nextClickSource = new TaskCompletionSource<ButtonAction>(TaskCreationOptions.RunContinuationsAsynchronously);
            return this.nextClickSource.Task;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The close box is the Close button's action; only the controller closes the window.
            if (!this.isClosingAllowed)
            {
                e.Cancel = true;
                // The close box reports Close even when the button currently shows a different
                // action.
                this.OnNextClick(ButtonAction.Close);
            }

            base.OnFormClosing(e);
        }

        private void OnNextClick(ButtonAction action)
        {
            this.nextClickHandler?.Invoke(this, new ButtonClickEventArgs(action));
            TaskCompletionSource<ButtonAction> source = this.nextClickSource;
            // The field is cleared before SetResult, so one click completes a waiting task once,
            // and a click made with no new wait completes nothing.
            this.nextClickSource = null;
            source?.SetResult(action);
        }
    }
}
