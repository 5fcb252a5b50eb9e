/*
 * Wraps a BLE RSSI reading as a signal strength value. Readings are ordered by their raw RSSI, but
 * equality and hashing use the Weak, Medium or Strong band set by the medium and strong
 * thresholds.
 */
using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Represents the signal strength of a BLE connection.
    /// </summary>
    /// <seealso cref="CyveZo.Ratatosk.Communication.SignalStrengthValue" />
    /// <seealso cref="System.IEquatable{BleSignalStrengthValue}" />
    public class BleSignalStrengthValue : SignalStrengthValue, IEquatable<BleSignalStrengthValue>
    {
        public short Rssi { get; }

        public override bool IsInFittingMode => true;

        public override bool HasTimedOut => false;

        public BleSignalStrengthValue()
        {
            // The names and the -79/-69 defaults are set here so that every instance, including
            // one built with the RSSI constructor, carries the BLE threshold settings.
            MediumThresholdName = "BleMediumThreshold";
            StrongThresholdName = "BleStrongThreshold";
            DefaultMediumThreshold = -79;
            DefaultStrongThreshold = -69;
        }

        public BleSignalStrengthValue(short rssiValue) : this()
        {
            Rssi = rssiValue;
        }

        public override int CompareTo(SignalStrengthValue other)
        {
            if (other == null) return 1;

            // Comparing against another kind of signal strength throws rather than returning an
            // order.
            if (!(other is BleSignalStrengthValue strength))
                throw new ArgumentException("Object must be of type BleSignalStrengthValue");

            if (ReferenceEquals(this, strength))
                return 0;

            return Rssi.CompareTo(strength.Rssi);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Exact type match, so an instance of a derived class never equals this one.
            if (obj.GetType() != GetType())
                return false;

            return Equals((BleSignalStrengthValue) obj);
        }

        protected override NormalizedSignalStrength GetNormalizedSignalStrength()
        {
            // With thresholds -79 and -69, an Rssi of -80 is Weak, -79 and -69 are Medium, and -68
            // is Strong.
            if (Rssi < MediumThreshold)
                return NormalizedSignalStrength.Weak;

            return Rssi <= StrongThreshold ? NormalizedSignalStrength.Medium : NormalizedSignalStrength.Strong;
        }

        public bool Equals(BleSignalStrengthValue other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Equality compares bands, so -75 and -72 are equal even though CompareTo orders them.
            return GetNormalizedSignalStrength() == other.GetNormalizedSignalStrength();
        }

        public override int GetHashCode()
        {
            return GetNormalizedSignalStrength().GetHashCode();
        }

        public override string ToString()
        {
            return $"BleSignalStrengthValue: Strength={NormalizedSignalStrength}, Rssi={Rssi}";
        }
    }
}
