/*
 * Min and max values for one frequency, compared by value on all three fields.
 */
namespace CyveZo.Fuse3.DomainSupport;

using CyveZo.Fuse3.DomainSupport.Interfaces;

public class FittingRangeValue : IFittingRangeValue
{
    public FittingRangeValue()
    {
    }

    public short Frequency { get; set; }

    public long MinValue { get; set; }

    public long MaxValue { get; set; }

    public override bool Equals(object? obj)
    {
        if (obj is not FittingRangeValue compared)
        {
            return false;
        }

        return compared.Frequency == Frequency && compared.MinValue == MinValue && compared.MaxValue == MaxValue;
    }

    /// <summary>
    /// Sums the three hashes, then multiplies by 31, so equal objects always get equal hashes.
    /// </summary>
    public override int GetHashCode()
        => 31 * (Frequency.GetHashCode() + MinValue.GetHashCode() + MaxValue.GetHashCode());
}
