/*
 * Flags built from command-line switches; any combination can be set.
 */
using System;

namespace PaintDotNet.Setup
{
    [Flags]
    public enum ProgramOptions
    {
        None = 0,
        SkipInitialPrompt = 1,
        SkipSuccessPrompt = 2,
        SkipErrorPrompts = 4,
        SkipAndSuppressRebootPrompts = 8
    }
}
