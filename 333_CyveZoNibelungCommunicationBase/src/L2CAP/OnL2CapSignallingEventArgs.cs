/*
 * Mutable event data carrying a set of connection parameters: interval bounds, latency,
 * supervision timeout and CE length bounds, plus a Cancel flag a handler can set. Equality and
 * hashing cover the six parameters but not Cancel, so two instances that differ only in Cancel
 * compare equal. The == and != operators route through object.Equals and so reach the overridden
 * Equals.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    [ExcludeFromCodeCoverage]
    public class OnL2CapSignallingEventArgs : EventArgs
    {
        public ushort ConnIntervalMin { get; set; }
        public ushort ConnIntervalMax { get; set; }
        public ushort ConnLatency { get; set; }
        public ushort SupervisionTimeout { get; set; }
        public ushort MinCeLength { get; set; }
        public ushort MaxCeLength { get; set; }

        public bool Cancel { get; set; }

        public OnL2CapSignallingEventArgs(ushort connIntervalMin, ushort connIntervalMax, ushort connLatency,
            ushort supervisionTimeout, ushort minCeLength, ushort maxCeLength)
        {

            ConnIntervalMin = connIntervalMin;
            ConnIntervalMax = connIntervalMax;
            ConnLatency = connLatency;
            SupervisionTimeout = supervisionTimeout;
            MinCeLength = minCeLength;
            MaxCeLength = maxCeLength;
        }

        protected bool Equals(OnL2CapSignallingEventArgs other)
        {
            if (other == null) return false;
            return ConnIntervalMin == other.ConnIntervalMin && ConnIntervalMax == other.ConnIntervalMax &&
                   ConnLatency == other.ConnLatency && SupervisionTimeout.Equals(other.SupervisionTimeout) &&
                   MinCeLength == other.MinCeLength && MaxCeLength == other.MaxCeLength;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match, so a derived-type instance never equals a base
            // instance with the same values, which keeps Equals symmetric.
            return obj.GetType() == GetType() && Equals((OnL2CapSignallingEventArgs) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in by multiplying by 397 and then XOR-ing, in a fixed
                // order; for example, ConnIntervalMin 1 and ConnIntervalMax 2 give 1, then 397 ^ 2
                // = 399. The unchecked block lets the multiplication wrap instead of throwing.
                var hashCode = ConnIntervalMin.GetHashCode();
                hashCode = (hashCode * 397) ^ ConnIntervalMax.GetHashCode();
                hashCode = (hashCode * 397) ^ ConnLatency.GetHashCode();
                hashCode = (hashCode * 397) ^ SupervisionTimeout.GetHashCode();
                hashCode = (hashCode * 397) ^ MinCeLength.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxCeLength.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(OnL2CapSignallingEventArgs left, OnL2CapSignallingEventArgs right)
        {
            // object.Equals returns true when both are null or the same reference, false when
            // exactly one is null, and otherwise calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(OnL2CapSignallingEventArgs left, OnL2CapSignallingEventArgs right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return
                $"{nameof(ConnIntervalMin)}: {ConnIntervalMin}, {nameof(ConnIntervalMax)}: {ConnIntervalMax}, {nameof(ConnLatency)}: {ConnLatency}, {nameof(SupervisionTimeout)}: {SupervisionTimeout}, {nameof(MinCeLength)}: {MinCeLength}, {nameof(MaxCeLength)}: {MaxCeLength}";
        }
    }
}
