/*
 * Tells a listener that credits were granted on a channel, with the new credit total and how many
 * were just added. The constructor rejects a null channel and negative counts; zero is allowed for
 * both. The two counts are private and are seen only through ToString.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device.COC
{
    public class CoCCreditsAvailableArgs
    {
        public ICoChannel Channel { get; }
        private int CreditsAdded { get; }
        private int AvailableCredits { get; }

        /// <summary>
        /// The total comes before the number added; both are int, so swapping the arguments
        /// compiles but reverses their meaning.
        /// </summary>
        public CoCCreditsAvailableArgs(ICoChannel channel, int availableCredits, int creditsAdded)
        {
            Channel = channel ?? throw new ArgumentNullException("channel");
            if (availableCredits < 0)
                throw new ArgumentException("Must be positive or zero", "availableCredits");
            if (creditsAdded < 0)
                throw new ArgumentException("Must be positive or zero", "creditsAdded");
            AvailableCredits = availableCredits;
            CreditsAdded = creditsAdded;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(CoCCreditsAvailableArgs)} [{nameof(AvailableCredits)}: {AvailableCredits}, {nameof(CreditsAdded)}: {CreditsAdded}] (Slave PSM: {Channel.SlavePsm})";
        }
    }
}
