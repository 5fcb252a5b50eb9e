/*
 * Immutable event data for progress reports: a progress type, a percentage checked to lie in 0 to
 * 100, and a message.
 */
using System;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    /// <summary>
    ///     Event args for Lola Progress
    /// </summary>
    public class LolaProgressEventArgs : EventArgs
    {
        public LolaProgressType ProgressType { get; }

        public int Percentage { get; }

        public string Message { get; }

        public LolaProgressEventArgs(LolaProgressType progressType, int percentage, string message)
        {
            // Both ends are inclusive, so 0 and 100 are accepted, while -1 or 101 throw before any
            // property is set.
            if (percentage < 0 || percentage > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(percentage));
            }

            ProgressType = progressType;
            Percentage = percentage;
            // A null message is stored as an empty string, so ToString and handlers get a non-null
            // Message.
            Message = message ?? string.Empty;
        }

        public override string ToString()
        {
            return $"ProgressType: {ProgressType}, Percentage: {Percentage}, Message: {Message}";
        }
    }
}
