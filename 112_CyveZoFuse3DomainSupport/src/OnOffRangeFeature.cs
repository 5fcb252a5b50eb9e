/*
 * Extends a range feature with an on value and string identifiers for the on and off states; the
 * copy constructor and Clone produce a new instance that carries these values over.
 */
using CyveZo.XPlatform.Common;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    [System.Serializable]
    public class OnOffRangeFeature : RangeFeature
    {
        [XmlAttribute("OnValue")]
        public int OnValue { get; set; }
        [XmlAttribute("OnId")]
        public string OnId { get; set; }
        [XmlAttribute("OffId")]
        public string OffId
        {
            get; set;
        }
        [XmlIgnore]
        new public ObjectName DisplayValue { get; }
        public OnOffRangeFeature()
          : base()
        {

        }

        public OnOffRangeFeature(OnOffRangeFeature feature) : base(feature)
        {
            // A null source is still passed to the base constructor; only the on/off fields are
            // skipped, leaving them at their defaults.
            if (feature != null)
            {
                OnValue = feature.OnValue;
                OffValue = feature.OffValue;
                OnId = feature.OnId;
                OffId = feature.OffId;
            }
        }
        /// <summary>
        /// Returns a new object built by the copy constructor, so the clone is a separate instance
        /// that holds the same string IDs.
        /// </summary>
        public override object Clone()
        {
            return new OnOffRangeFeature(this);
        }
    }
}
