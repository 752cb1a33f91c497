/*
 * The window a controller drives: text, one button whose action can change, a task progress bar
 * and an overall progress bar. In MainForm, RunApplication runs the message loop until the window
 * closes and calls the given handler once it first shows. Each click goes to the handler set by
 * SetButtonNextClickHandler and then completes the task from the latest
 * WaitForNextButtonClickAsync.
 */
using System;
using System.Threading.Tasks;

namespace PaintDotNet.Setup
{
    public interface IMainForm
    {
        bool IsDisposed
        {
            get;
        }

        string MainText
        {
            get;
            set;
        }

        ButtonAction ButtonAction
        {
            get;
            set;
        }

        bool IsButtonEnabled
        {
            get;
            set;
        }

        bool IsTaskProgressVisible
        {
            get;
            set;
        }

        int? TaskProgressPercent
        {
            get;
            set;
        }

        bool IsOverallProgressVisible
        {
            get;
            set;
        }

        int OverallProgressMaxValue
        {
            get;
            set;
        }

        int OverallProgressValue
        {
            get;
            set;
        }

        IAsyncResult BeginInvoke(Delegate method);

        void Close();

        void RunApplication(EventHandler shown);

        void SetButtonNextClickHandler(EventHandler<ButtonClickEventArgs> handler);

        Task<ButtonAction> WaitForNextButtonClickAsync();
    }
}
