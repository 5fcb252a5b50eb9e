/*
 * Holds the settings for establishing a wireless session: retry count, MTU negotiation,
 * authentication, LoLA and bonding. All are fixed at construction except PerformBonding, which
 * code in the assembly can change.
 */
namespace CyveZo.Ratatosk.Communication.WirelessSession
{
    public sealed class WirelessSessionConnectionOptions
    {
        public int NumberOfRetries { get; }
        public bool NegotiateMtuSize { get; }
        public bool Authenticate { get; }
        public bool EnableLoLA { get; }

        public bool PerformBonding { get; internal set; }

        public WirelessSessionConnectionOptions(bool authenticate, bool negotiateMtuSize, int numberOfRetries, bool enableLoLA, bool performBonding)
        {
            Authenticate = authenticate;
            NumberOfRetries = numberOfRetries;
            NegotiateMtuSize = negotiateMtuSize;
            EnableLoLA = enableLoLA;
            PerformBonding = performBonding;
        }

        /// <summary>
        /// Defaults: authenticate, negotiate MTU, 8 retries, LoLA off, bonding on.
        /// </summary>
        public WirelessSessionConnectionOptions() : this(true, true, 8, false, true)
        {
        }
    }
}
