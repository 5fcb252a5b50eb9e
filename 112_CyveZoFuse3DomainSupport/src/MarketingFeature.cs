/*
 * Describes a marketing feature as an XML-serializable entity. The XML attributes carry its type,
 * restriction and string identifiers, while the XmlIgnore members hold a resolved name,
 * explanation texts and a video Uri that the serializer neither reads nor writes. Identity and
 * ordering use different keys: equality and hashing follow FeatureID alone, while sorting follows
 * the display text from ToString.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    [Serializable]
    public class MarketingFeature : BaseEntity, CyveZo.Fuse3.DomainSupport.Interfaces.IMarketingFeature, IComparable
    {
        [XmlAttribute("FeatureType")]
        public MarketingFeatureTypes FeatureType { get; set; }
        [XmlAttribute("ID")]
        public string FeatureID { get; set; }
        [XmlAttribute("StringID")]
        public string StringID { get; set; }
        [XmlAttribute("FeatureRestriction")]
        public FeatureRestrictionType FeatureRestriction { get; set; }
        [XmlAttribute("NeededID")]
        public string NeededID { get; set; }
        [XmlAttribute("VideoName")]
        public string VideoPath { get; set; }
        [XmlAttribute("Header")]
        public string ExplanationHeaderID { get; set; }
        [XmlAttribute("Text")]
        public string ExplanationTextID { get; set; }

        /// <summary>
        /// Not serialized, so it must be assigned separately; ToString and therefore CompareTo read
        /// it, so sort order depends on it being set.
        /// </summary>
        [XmlIgnore]
        public ObjectName Name { get; set; }
        [XmlIgnore]
        public ObjectName ExplanationHeader { get; set; }
        [XmlIgnore]
        public ObjectName ExplanationText { get; set; }
        [XmlIgnore]
        public Uri VideoSource { get; set; }

        public override string ToString()
        {
            return Name != null ? Name.ToString() : base.ToString();
        }

        public override bool Equals(object obj)
        {
            var o = obj as MarketingFeature;

            return o?.FeatureID == FeatureID;
        }

        public override int GetHashCode()
        {
            // Hashing uses only FeatureID, matching Equals, so features with the same ID but
            // different other fields hash alike.
            return 31 * FeatureID.GetHashCode();
        }

        [SuppressMessage("Style", "IDE0130", Justification = "<Pending>")]
        public Int32 CompareTo(object obj)
        {
            // A null argument sorts before this feature, following the IComparable convention.
            if (obj == null) return 1;

            var otherMarketingFeature = obj as MarketingFeature;
            if (otherMarketingFeature != null)
                return this.ToString().CompareTo(otherMarketingFeature.ToString());
            else
                throw new ArgumentException("Object is not of type MarketingFeatureTypeValue");
        }
    }
}
