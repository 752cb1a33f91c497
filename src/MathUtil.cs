/*
 * Truncates a nullable double toward zero; null stays null, and out-of-range values throw
 * OverflowException.
 */
using System;
using System.Windows.Forms;

namespace PaintDotNet.Setup
{
    public static class MathUtil
    {
        public static int? TruncateToInt32(double? value)
        {
            return value.HasValue ? checked((int)Math.Truncate(value.Value)) : (int?)null;
        }
    }
}
