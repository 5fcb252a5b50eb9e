using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Connection parameters for a source-side channel, adding the PSM to the base CID, SDU size,
    /// PDU size and credits. Equality covers the base fields plus Psm.
    /// </summary>
    public class SourceCoCConnectionParms : CoCConnectionParms,
                                              IEquatable<SourceCoCConnectionParms>
    {
        public ushort Psm { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="psm">PSM for CoC</param>
        /// <param name="cid">Channel ID</param>
        /// <param name="sduSize">Maximum SDU size allowed on this channel</param>
        /// <param name="pduSize">Maximum PDU size allowed on this channel</param>
        /// <param name="credits">Initial credits</param>
        public SourceCoCConnectionParms(ushort psm, ushort cid, ushort sduSize, ushort pduSize, ushort credits) : 
            base(cid, sduSize, pduSize, credits)
        {
            Psm = psm;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(SourceCoCConnectionParms other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) && Psm == other.Psm;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals one of this
            // type even with the same values.
            if (obj.GetType() != GetType()) return false;
            return Equals((SourceCoCConnectionParms)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR mixes the base hash with Psm. Unchecked lets
                // the product wrap on overflow instead of throwing.
                return (base.GetHashCode() * 397) ^ Psm.GetHashCode();
            }
        }

        public static bool operator ==(SourceCoCConnectionParms left, SourceCoCConnectionParms right)
        {
            // Static object.Equals treats two nulls as equal and one null as unequal, then calls
            // the override above.
            return Equals(left, right);
        }

        public static bool operator !=(SourceCoCConnectionParms left, SourceCoCConnectionParms right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// ToString override
        /// </summary>
        /// <returns>String representation of object</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(Psm)}: {Psm}, {base.ToString()}";
        }
    }
}
