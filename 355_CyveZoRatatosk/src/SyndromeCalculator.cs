using CyveZo.XPlatform.Logging;

using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Class to handle syndrome calculations.
    /// </summary>
    /// <remarks>
    /// Used to calculate checksums of IHAL data and XMLs.
    /// </remarks>
    public class SyndromeCalculator
    {
        /// <summary>
        /// The current syndrome.
        /// </summary>
        public int Syndrome { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SyndromeCalculator"/> class.
        /// </summary>
        public SyndromeCalculator() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyndromeCalculator"/> class.
        /// </summary>
        /// <param name="syndromeSeed">
        /// The seed value.
        /// </param>
        public SyndromeCalculator(Int32 syndromeSeed) : this()
        {
            // Without a seed the syndrome starts at 0.
            this.Syndrome = syndromeSeed;
        }

        /// <summary>
        /// Update syndrome with the given data.
        /// </summary>
        /// <param name="data">
        /// The data to update the syndrome with.
        /// </param>
        public void Update(Int32 data)
        {
            // The sum is done in unsigned 32-bit arithmetic, so it wraps instead of overflowing.
            var tempSyndrome = (UInt32)Syndrome;
            // Syndrome is signed, so ">> 16" copies the sign bit into the top half of the value
            // before the cast.
            var syndromeTop = (UInt32)(Syndrome >> 16);
            // Only the low 16 bits of data survive the shift.
            tempSyndrome += (UInt32)(data << 16);
            // Multiplying by 15625 and then shifting left by 1 is the same as multiplying the top
            // half by 31250. For example, a top half of 2 adds 62500.
            tempSyndrome += syndromeTop * 15625 << 1;
            Syndrome = unchecked((Int32)tempSyndrome);
        }
    }
}
