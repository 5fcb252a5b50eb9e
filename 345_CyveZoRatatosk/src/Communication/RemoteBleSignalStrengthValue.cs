/*
 * Wraps a BLE signal strength enum as a SignalStrengthValue that always reports fitting mode and
 * never reports a timeout. Instances can only be ordered against other instances of this type,
 * using the enum's ordering. They map to a three-level normalized strength, and equality and
 * hashing both rest on the same enum value.
 */
using System;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication
{
    public class RemoteBleSignalStrengthValue : SignalStrengthValue, IEquatable<RemoteBleSignalStrengthValue>
    {
        [CLSCompliant(false)]
        public SignalStrength SignalStrength { get; }

        public override bool IsInFittingMode => true;

        public override bool HasTimedOut => false;

        [CLSCompliant(false)]
        public RemoteBleSignalStrengthValue(SignalStrength signalStrength)
        {
            SignalStrength = signalStrength;
        }

        public RemoteBleSignalStrengthValue(int signalStrength)
        {
            // Enum.IsDefined rejects any integer without a named enum member, so the int
            // constructor cannot produce an unnamed value.
            if (!Enum.IsDefined(typeof(SignalStrength), signalStrength))
            {
                throw new ArgumentException($"{signalStrength} is not the value of a valid enumerator in XPlatformSignalStrength.");
            }

            SignalStrength = (SignalStrength)signalStrength;
        }

        public override int CompareTo(SignalStrengthValue other)
        {
            if (other is null)
            {
                return 1;
            }

            // Comparing with any other SignalStrengthValue subclass throws instead of returning an
            // order, so sorting a mixed collection fails.
            if (!(other is RemoteBleSignalStrengthValue remoteBleSignalStrengthValue))
            {
                throw new ArgumentException("Object must be of type RemoteBleSignalStrengthValue");
            }

            if (ReferenceEquals(this, remoteBleSignalStrengthValue))
            {
                return 0;
            }

            // The order follows the enum's underlying numeric values, not the normalized levels.
            return SignalStrength.CompareTo(remoteBleSignalStrengthValue.SignalStrength);
        }

        protected override NormalizedSignalStrength GetNormalizedSignalStrength()
        {
            // Any member not listed here throws, so a value the constructor accepted can still
            // fail at normalization.
            switch (SignalStrength)
            {
                case SignalStrength.Moderate:
                    return NormalizedSignalStrength.Low;
                case SignalStrength.Strong:
                    return NormalizedSignalStrength.Moderate;
                case SignalStrength.Excellent:
                case SignalStrength.VeryStrong:
                    return NormalizedSignalStrength.High;
            }
            throw new ArgumentException($"The current signal strength value is not supported: {SignalStrength}");
        }

        public bool Equals(RemoteBleSignalStrengthValue other)
        {
            if (other is null)
            {
                return false;
            }

            // CompareTo returns 0 exactly when the two enum values match, so both checks agree.
            return CompareTo(other) == 0 && SignalStrength == other.SignalStrength;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RemoteBleSignalStrengthValue remoteBleSignalStrengthValue))
            {
                return false;
            }

            return Equals(remoteBleSignalStrengthValue);
        }

        /// <summary>
        /// Hashing the same enum used by Equals gives equal instances equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return SignalStrength.GetHashCode();
        }
    }
}
