/*
 * Carries the ButtonAction that a click on the button, or on the close box, stood for.
 */
using System;

namespace PaintDotNet.Setup
{
    public sealed class ButtonClickEventArgs
        : EventArgs
    {
        public ButtonAction ButtonAction
        {
            get;
        }

        public ButtonClickEventArgs(ButtonAction buttonAction)
        {
            this.ButtonAction = buttonAction;
        }
    }
}
