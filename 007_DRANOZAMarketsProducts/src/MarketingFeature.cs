/*
 * Marketing text and an optional video for a feature, compared by NameId alone. Equals(object)
 * first rejects null and other types, and the hash uses the same NameId.
 */
namespace DRANOZA.Markets.Products
{
    /// <summary>
    /// No == operator is declared, so == on two MarketingFeature references compares identity, not
    /// NameId.
    /// </summary>
    public class MarketingFeature : BaseEntity , IEquatable<MarketingFeature?>
    {      
        public string? FeatureId { get; set; }
        public string? NameId { get; set; }
        public string? ExplanationHeader { get; set; }
        public string? ExplanationText { get; set; }
        public Uri? VideoSource { get; set; }

        public override bool Equals(object? obj)
        {
            MarketingFeature? compareTo = obj as MarketingFeature;
            return compareTo is not null && Equals(compareTo);
        }

        public bool Equals(MarketingFeature? other)
        {
            return NameId == other?.NameId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(NameId);
        }

       
    }
}
