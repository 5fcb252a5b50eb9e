/*
 * Holds the four 16-bit values that describe one side of a credit-based connection-oriented
 * channel: channel id, SDU size, PDU size and credits. The values are set once in the constructor
 * and never change. Instances compare by value, so two objects with the same four numbers are
 * equal, hash alike and match under == and !=.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device.COC
{
    public class CoCConnectionParms : IEquatable<CoCConnectionParms>
    {
        public ushort Cid { get; }
        public ushort SduSize { get; }
        public ushort PduSize { get; }
        public ushort Credits { get; }

        public CoCConnectionParms(ushort cid, ushort sduSize, ushort pduSize, ushort credits)
        {
            Cid = cid;
            SduSize = sduSize;
            PduSize = pduSize;
            Credits = credits;
        }

        public bool Equals(CoCConnectionParms other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Cid == other.Cid && SduSize == other.SduSize && PduSize == other.PduSize && Credits == other.Credits;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match means a subclass instance never equals a base instance, which
            // keeps Equals symmetric.
            if (obj.GetType() != GetType())
                return false;
            return Equals((CoCConnectionParms) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Cid.GetHashCode();
                // Each step multiplies the running hash by 397 and XORs in the next field, and
                // unchecked lets the multiply wrap instead of throwing. For a ushort, GetHashCode
                // is the value itself, so Cid 1 and SduSize 2 give 1*397 ^ 2 = 399 after this
                // line.
                hashCode = (hashCode * 397) ^ SduSize.GetHashCode();
                hashCode = (hashCode * 397) ^ PduSize.GetHashCode();
                hashCode = (hashCode * 397) ^ Credits.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(CoCConnectionParms left, CoCConnectionParms right)
        {
            // Static object.Equals treats two nulls as equal and one null as unequal, and
            // otherwise calls the Equals(object) override above.
            return Equals(left, right);
        }

        public static bool operator !=(CoCConnectionParms left, CoCConnectionParms right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]        
        public override string ToString()
        {
            return $"{nameof(Cid)}: {Cid}, {nameof(SduSize)}: {SduSize}, {nameof(PduSize)}: {PduSize}, {nameof(Credits)}: {Credits}";
        }
    }
}
