/*
 * Holds one fitting range at a single frequency, a Min and Max pair of short values, with equality
 * and hash built from all three values.
 */
using System;

namespace CyveZo.Fuse3.DomainSupport
{
    public class FittingRange : BaseEntity
    {
        public FittingRange() { }

        public short Frequency { get; set; }
        public short Min { get; set; }
        public short Max { get; set; }

        public override bool Equals(object obj)
        {
            return obj is FittingRange eObj &&
                   eObj.Frequency == Frequency &&
                   eObj.Max       == Max &&
                   eObj.Min       == Min;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Frequency, Min, Max);
        }
    }
}
