/*
 * Models a product family keyed by its name: equality and the hash use FamilyName alone, so two
 * instances with the same name but a different Id, model count or private-label flag are equal.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{FamilyName,nq} - {ModelCount,nq} Models")]
    public class Family : BaseEntity, ICloneable, IEquatable<Family?>
    {
        public string FamilyName { get; set; } = string.Empty;
        public bool IsPrivateLabel { get; set; }
        public int ModelCount { get; set; }
        /// <summary>
        /// Products and FamilyGroup are left out of JSON and are not copied by Clone, so the copy
        /// has an empty Products list and a null FamilyGroup.
        /// </summary>
        [JsonIgnore]
        public List<Product> Products { get; set; } = new();
        [JsonIgnore]
        public FamilyGroup? FamilyGroup { get; set; }
        public object Clone()
        {
            return new Family { Id = this.Id, FamilyName = this.FamilyName, IsPrivateLabel = this.IsPrivateLabel, ModelCount = this.ModelCount };
        }
        public override bool Equals(object? obj)
        {
            return Equals(obj as Family);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FamilyName);
        }

        public bool Equals(Family? other)
        {
            return other is not null &&
                   this.FamilyName == other.FamilyName;
        }

        public static bool operator ==(Family? left, Family? right)
        {
            return EqualityComparer<Family>.Default.Equals(left, right);
        }

        public static bool operator !=(Family? left, Family? right)
        {
            return !(left == right);
        }
    }
}
