/*
 * Represents one selectable value of a feature, with a device value, a numeric value, name ids,
 * and gain offset curves stored as JSON text. GainOffsets turns OffsetsJson into DomainCurve
 * objects on first read and caches them in _Offsets. Equality and the hash use FeatureValueId and
 * ValueOnDevice only, so values that differ in NumericValue or curves still compare equal.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{FeatureValueId,nq}")]
    public class FeatureValue : BaseEntity, ICloneable, IEquatable<FeatureValue?>
    {
        /// <summary>
        /// Cache behind GainOffsets; it is filled from OffsetsJson or, through Clone, shared with
        /// another instance.
        /// </summary>
        private List<DomainCurve> _Offsets = new();

        public string FeatureValueId { get; set; } = string.Empty;
        public string ValueOnDevice { get; set; } = string.Empty;
        public int NumericValue { get; set; }
        public string NameId { get; set; } = string.Empty;
        public string AutomationId { get; set; } = string.Empty;

        public string OffsetsJson { get; set; } = string.Empty;
        public List<DomainProperty> Properties { get; set; } = new();

        public List<DomainCurve> GainOffsets
        {
            get
            {
                // Parses only while the cache is empty, so once curves are loaded a later change
                // to OffsetsJson is not picked up. JSON that parses to an empty array leaves the
                // cache empty and is parsed again on each read, and malformed JSON makes the
                // getter throw.
                if (!string.IsNullOrEmpty(OffsetsJson) && !_Offsets.Any())
                {
                    // A literal JSON null deserializes to null, which is replaced by a new empty
                    // list so the getter never returns null.
                    _Offsets = JsonSerializer.Deserialize<List<DomainCurve>>(OffsetsJson) ?? new();
                }

                return _Offsets;
            }
        }

        [JsonIgnore]
        public Feature? Feature { get;set; }

        [JsonIgnore]
        public List<Feature> Features { get; set; } = new();

        public int MinimumMajorVersion { get; set; }
        public FeatureRestrictionType Restriction { get; set; }

        /// <summary>
        /// The clone shares the parsed curve list and copies OffsetsJson, so unread curves can still be parsed.
        /// Properties, AutomationId, MinimumMajorVersion and Restriction stay at their defaults.
        /// </summary>
        public object Clone()
        {
            return new FeatureValue { Id = this.Id, FeatureValueId = FeatureValueId, ValueOnDevice = ValueOnDevice, NumericValue = NumericValue, NameId = NameId, OffsetsJson = OffsetsJson, _Offsets = _Offsets };
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as FeatureValue);
        }

        public bool Equals(FeatureValue? other)
        {
            return other is not null &&
                   this.FeatureValueId == other.FeatureValueId &&
                   this.ValueOnDevice == other.ValueOnDevice;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FeatureValueId, ValueOnDevice);
        }

        public static bool operator ==(FeatureValue? left, FeatureValue? right)
        {
            return EqualityComparer<FeatureValue>.Default.Equals(left, right);
        }

        public static bool operator !=(FeatureValue? left, FeatureValue? right)
        {
            return !(left == right);
        }
    }
}
