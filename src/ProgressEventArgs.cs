/*
 * A progress report; Percent is null when the total size is unknown.
 */
using System;

namespace PaintDotNet.Setup
{
    public sealed class ProgressEventArgs
        : EventArgs
    {
        public double? Percent
        {
            get;
        }

        public ProgressEventArgs(double? percent)
        {
            this.Percent = percent;
        }
    }
}
