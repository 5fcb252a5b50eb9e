/*
 * Passes fitting-block bytes to FitWriteRamOperation together with a fixed 16-bit value and the
 * number 1, and logs the data at trace level.
 */
using System.Collections.Generic;
using NLog;

namespace CyveZo.Ratatosk.HiCommandingService
{
    /// <summary>
    /// Specialized operation for writing fitting block to target.
    /// </summary>
    public sealed class WriteFittingBlockOperation : FitWriteRamOperation
    {
        private const short FittingBlock = 0x0000;
        /// <summary>
        /// unchecked is needed because 0x8000 exceeds short.MaxValue; the stored value is -32768.
        /// </summary>
        private const short FinalProgramming = unchecked((short)0x8000);

        public WriteFittingBlockOperation(IReadOnlyList<byte> data)
            : base(data, FinalProgramming, 1)
        {
            HiCommandingServiceLoggingUtilities.Trace(LogManager.GetLogger(LoggingKeys.HiCommandingServiceLogKey), typeof(WriteFittingBlockOperation),
               $"data={{{data}}}");
        }

    }
}
