using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CyveZo.Nibelung.Communication.Base.SMP;


namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// Internal helpers for SMP
    /// </summary>
    internal static class SmpHelpers
    {
        // Initial input and multi input characters must be digits, and max 6 characters long (max value for a passkey is 999999).
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ValidatePasscode(string passcode)
        {
            // Null or empty input passes without error, so callers that need a passkey must check
            // for it themselves.
            if (!string.IsNullOrEmpty(passcode))
            {
                // Length is checked before content, so "1234567" reports the digit count rather
                // than the characters.
                if (passcode.Length > 6)
                {
                    throw new ArgumentException("Invalid passcode. Max 6 digits allowed");
                }
                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
                if (!passcode.All(char.IsDigit))
                {
                    throw new ArgumentException("Invalid passcode. Only digits allowed");
                }
            }
        }

        // Check for correct range of key size.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ValidateKeySize(int minKeySize, int maxKeySize)
        {
            // Both bounds are inclusive, so 7 and 16 are accepted.
            if (minKeySize < 7 || minKeySize > 16)
            {
                throw new ArgumentOutOfRangeException(nameof(minKeySize), "Must be between 7 and 16");
            }

            if (maxKeySize < 7 || maxKeySize > 16)
            {
                throw new ArgumentOutOfRangeException(nameof(maxKeySize), "Must be between 7 and 16");
            }

            // Equal values are allowed, for example 16 and 16 fixes the key size at 16.
            if (maxKeySize < minKeySize)
            {
                throw new ArgumentException("MinKeySize must be less or equal to MaxKeySize");
            }
        }


        /// <summary>
        /// Computes the number of <see cref="Security.KeyPhaseStartedEvent"/>s that the host expects to receive.
        /// </summary>
        /// <param name="responderKeyFormats">The <see cref="LeKeyDistributionFormats"/> of the responder side.</param>
        /// <param name="pairingType">The <see cref="PairingType"/> this protocol expects to run.</param>
        /// <returns>The number of expected <see cref="Security.KeyPhaseStartedEvent"/>s to wait for before declaring that the Bonding procedure succeeded.</returns>
        public static int ComputeNumberOfKeyPhaseEventsExpected(LeKeyDistributionFormats responderKeyFormats, PairingType pairingType)
        {
            // Example: identity, signing and encryption flags with a pairing type other than
            // LinkKey give 2 + 1 + 2 = 5.
            int count = 0;

            // The host expects a KeyPhaseStartedEvent for the IRK exchange in the response phase
            if (responderKeyFormats.HasFlag(LeKeyDistributionFormats.IdKey) &&
                pairingType != PairingType.LinkKey)
            {
                // Identity information counts as two phases, and is skipped entirely for LinkKey
                // pairing.
                count += 2;
            }

            // The host expects a KeyPhaseStartedEvent for the SingingInformatio exchange in the response phase
            if (responderKeyFormats.HasFlag(LeKeyDistributionFormats.Sign))
            {
                // Signing information is one phase, whatever the pairing type.
                count += 1;
            }

            // The host expects a KeyPhaseStartedEvent for the LTK exchange initiated from the slave side
            if (responderKeyFormats.HasFlag(LeKeyDistributionFormats.EncKey))
            {
                // Encryption information and master identification are two phases; no flags at
                // all yields 0.
                count += 2;
            }

            return count;
        }
    }
}
