/*
 * A market identified by MarketCode that holds its family groups; equality and the hash use
 * MarketCode alone, and the class has no Clone.
 */
using System.Diagnostics;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{MarketCode,nq}")]
    public class Market : BaseEntity, IEquatable<Market?>
    {
        /// <summary>
        /// Has no default, so it starts as null; two markets whose codes are both null compare
        /// equal.
        /// </summary>
        public string MarketCode { get; set; }
        public List<FamilyGroup> FamilyGroups { get; set; } = new();

        

        public override bool Equals(object? obj)
        {
            return Equals(obj as Market);
        }

        public bool Equals(Market? other)
        {
            return other is not null &&
                   this.MarketCode == other.MarketCode;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(MarketCode);
        }

        public static bool operator ==(Market? left, Market? right)
        {
            return EqualityComparer<Market>.Default.Equals(left, right);
        }

        public static bool operator !=(Market? left, Market? right)
        {
            return !(left == right);
        }
    }
}
