/*
 * Holds one pair of limits, Minimum and Maximum, at a given Frequency, plus the receivers that use
 * it. Equality and the hash use these three integers only, and all three are plain settable
 * values.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("Frequency: {Frequency,nq} Min: {Minimum,nq} Max: {Maximum,nq}")]
    public class FittingRange : BaseEntity, ICloneable, IEquatable<FittingRange?>
    {
        public int Frequency { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }

        /// <summary>
        /// Excluded from JSON and not part of equality or the hash.
        /// </summary>
        [JsonIgnore]
        public List<Receiver> Receivers { get; set; } = new();

        /// <summary>
        /// Copies the three values and Id; the Receivers list is not copied, so the clone starts
        /// with an empty one.
        /// </summary>
        public object Clone()
        {
            return new FittingRange { Id = Id, Frequency = Frequency, Minimum = Minimum, Maximum = Maximum };
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as FittingRange);
        }

        public bool Equals(FittingRange? other)
        {
            return other is not null &&
                   this.Frequency == other.Frequency &&
                   this.Minimum == other.Minimum &&
                   this.Maximum == other.Maximum;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Frequency, Minimum, Maximum);
        }

        public static bool operator ==(FittingRange? left, FittingRange? right)
        {
            return EqualityComparer<FittingRange>.Default.Equals(left, right);
        }

        public static bool operator !=(FittingRange? left, FittingRange? right)
        {
            return !(left == right);
        }
    }
}
