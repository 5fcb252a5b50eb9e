/*
 * Holds an integer range with a step size and CrossMin and CrossMax values for a feature. Equality
 * and the hash use Minimum, Maximum, StepSize, CrossMin and CrossMax. FeatureId is excluded, so
 * identical ranges for different features compare equal.
 */
namespace DRANOZA.Markets.Products
{
    public class RangeFeature : BaseEntity , IEquatable<RangeFeature?>
    {      
        public int FeatureId { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int StepSize { get; set; }
        public int CrossMin { get; set; }
        public int CrossMax { get; set; }

        public override bool Equals(object? obj)
        {
            return Equals(obj as RangeFeature);
        }

        public bool Equals(RangeFeature? other)
        {
            return other is not null &&
                   this.Minimum == other.Minimum &&
                   this.Maximum == other.Maximum &&
                   this.StepSize == other.StepSize &&
                   this.CrossMin == other.CrossMin &&
                   this.CrossMax == other.CrossMax;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Minimum, Maximum, StepSize, CrossMin, CrossMax);
        }

        public static bool operator ==(RangeFeature? left, RangeFeature? right)
        {
            // The default comparer treats two nulls as equal and a single null as unequal before
            // calling the typed Equals.
            return EqualityComparer<RangeFeature?>.Default.Equals(left, right);
        }

        public static bool operator !=(RangeFeature? left, RangeFeature? right)
        {
            return !(left == right);
        }
    }
}
