/*
 * Describes a configurable feature: its identifiers, type, data type, UI category, restriction and
 * device values, its possible FeatureValues and the one currently chosen. Products and
 * Environments are back-reference lists excluded from JSON. Equality and the hash use six members:
 * FeatureId, FeatureType, ValueOnDevice, DescriptionId, DataType and Category. NameId, OffValue,
 * Restriction, MinimumMajorVersion and the lists take no part.
 */
using CyveZo.XPlatform.Common;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{FeatureId,nq}")]
    public class Feature : BaseEntity, ICloneable, IEquatable<Feature?>
    {

        public string FeatureId { get; set; } = string.Empty;
        public FeatureTypes FeatureType { get; set; }
        public string ValueOnDevice { get; set; } = string.Empty;
        public string OffValue { get; set; } = string.Empty;
        public string NameId { get; set; } = string.Empty;
        public string DescriptionId { get; set; } = string.Empty;
        public FeatureDataType DataType { get; set; }
        public UICategories Category { get; set; }
        public FeatureRestrictionType Restriction { get; set; }
        public string NonFeatureValueTypeValue { get; set; } = string.Empty;
        public int MinimumMajorVersion { get; set; }

        public FeatureValue? CurrentFeatureValue { get; set; } = null;
        public List<FeatureValue> FeatureValues { get; set; } = new List<FeatureValue>();
        public List<DomainProperty> Properties { get; set; } = new();

        #region Used for storing calculated Feature Availability Information at runtime.
        
        [JsonIgnore]
        public List<Product> Products { get; set; } = new();

        [JsonIgnore]
        public List<ProgramEnvironment> Environments { get; set; } = new();
        #endregion

        
        
        /// <summary>
        /// Shallow copy: CurrentFeatureValue, FeatureValues and Properties are shared with the
        /// source, while Products and Environments start as new empty lists.
        /// </summary>
        public object Clone()
        {
            return new Feature { Id = this.Id, FeatureId = FeatureId, FeatureType = FeatureType, ValueOnDevice = ValueOnDevice, OffValue = OffValue, NameId = NameId, DescriptionId = DescriptionId, DataType = DataType, Category = Category, Restriction = Restriction, NonFeatureValueTypeValue = NonFeatureValueTypeValue, MinimumMajorVersion = MinimumMajorVersion, CurrentFeatureValue = CurrentFeatureValue, FeatureValues = FeatureValues, Properties = this.Properties };
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as Feature);
        }

        public bool Equals(Feature? other)
        {
            // This goes through the overloaded == operator. The default comparer settles a null
            // operand itself without calling back into Equals, so there is no recursion, and a
            // null other returns false.
            if (other == null)
            {
                return false;
            }

            // Must stay in step with GetHashCode, which combines the same six members; changing
            // one without the other breaks lookups in hashed collections.
            return this.FeatureId == other.FeatureId && 
                   this.FeatureType == other.FeatureType && 
                   this.ValueOnDevice == other.ValueOnDevice && 
                   this.DescriptionId == other.DescriptionId && 
                   this.DataType == other.DataType && 
                   this.Category == other.Category;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FeatureId, FeatureType, ValueOnDevice, DescriptionId, DataType, Category);
        }

        public static bool operator ==(Feature? left, Feature? right)
        {
            return EqualityComparer<Feature>.Default.Equals(left, right);
        }

        public static bool operator !=(Feature? left, Feature? right)
        {
            return !(left == right);
        }
    }
}
