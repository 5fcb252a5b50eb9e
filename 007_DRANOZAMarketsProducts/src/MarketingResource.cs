/*
 * A marketing resource keyed by ResourceId: it holds name, header and description ids, a media
 * path, an optional supported object id and a restriction, and equality and the hash use
 * ResourceId only. The Products list is a back reference kept out of JSON and out of clones.
 */
using CyveZo.XPlatform.Common;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{ResourceId,nq}")]
    public class MarketingResource : BaseEntity, ICloneable, IEquatable<MarketingResource?>
    {
        public string ResourceId { get; set; } = string.Empty;
        public string NameId { get; set; } = string.Empty;
        public string HeaderId { get; set; } = string.Empty;
        public string DescriptionId { get; set; } = string.Empty;
        public string MediaPath { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, but initialized to an empty string rather than null.
        /// </summary>
        public string? SupportedObjectId { get; set; } = string.Empty;
        public FeatureRestrictionType Restriction { get; set; }

        #region Runtime Used Only properties
        [JsonIgnore]
        public List<Product> Products { get; set; } = new();

        #endregion

        /// <summary>
        /// Copies every serialized member; Products is left as a new empty list.
        /// </summary>
        public object Clone()
        {
            return new MarketingResource { Id = Id, ResourceId = ResourceId, NameId = NameId, HeaderId = HeaderId, DescriptionId = DescriptionId, MediaPath = MediaPath, SupportedObjectId = SupportedObjectId, Restriction = Restriction };
        }

        public override bool Equals(object? obj)
        {
            MarketingResource? that = obj as MarketingResource;

            return that is not null && Equals(that);
        }

        public bool Equals(MarketingResource? other)
        {
            // With a null other, other?.ResourceId is null, which does not equal the default empty
            // ResourceId, so the result is false.
            return ResourceId == other?.ResourceId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ResourceId);
        }

        public static bool operator ==(MarketingResource? left, MarketingResource? right)
        {
            return EqualityComparer<MarketingResource>.Default.Equals(left, right);
        }

        public static bool operator !=(MarketingResource? left, MarketingResource? right)
        {
            return !(left == right);
        }
    }
}
