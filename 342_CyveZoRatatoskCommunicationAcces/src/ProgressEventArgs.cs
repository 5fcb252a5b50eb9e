/*
 * Carries update progress as a fraction from 0 to 1 inclusive, plus optional text.
 */
using System;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    public sealed class ProgressEventArgs : EventArgs
    {
        public double Progress { get; }
        public string Text { get; }

        public ProgressEventArgs(double progress, string text)
        {
            if ((progress < 0) || (progress > 1))
                throw new ArgumentOutOfRangeException("progress");

            Progress = progress;
            // Null text becomes empty, which ToString then leaves out. For example, progress 1
            // with text "Done" renders as "Progress: 1  (Done)".
            Text = text ?? string.Empty;
        }

        public override string ToString()
        {
            var s = string.IsNullOrEmpty(Text) ? string.Empty : "  (" + Text + ")";
            return $"{nameof(Progress)}: {Progress}{s}";
        }
    }
}
