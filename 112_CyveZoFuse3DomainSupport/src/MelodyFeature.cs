using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    [System.Serializable]
    public class MelodyDefaultValue : DefaultValue
    {
        [XmlAttribute("DeviceConfiguration")]
        public DeviceConfiguration DeviceConfig { get; set; }
    }

    /// <summary>
    /// Sound feature whose level is bounded by DBMin and DBMax.
    /// </summary>
    [System.Serializable]
    public class MelodyFeature : Feature, CyveZo.Fuse3.DomainSupport.Interfaces.IMelodyFeature
    {
        [XmlAttribute("Command")]
        public string Command { get; set; }

        [XmlAttribute("DBMax")]
        public int DBMax { get; set; }

        [XmlAttribute("DBMin")]
        public int DBMin { get; set; }

        [XmlAttribute("MelodyFeatureCategory")]
        public MelodyFeatureCategory MelodyCategory { get; set; }


        [XmlAttribute("DefaultFeatureValue")]
        public string DefaultValue { get; set; }

        [XmlIgnore]
        public int MelodyReferenceValue { get; set; }

        /// <summary>
        /// The reference value is taken from the default only on a normal load; with factory
        /// presets it keeps its previous value.
        /// </summary>
        public void CalculateReferenceValue(bool isLoadFactoryPresets)
        {
            if (!isLoadFactoryPresets)
            {
                // The cast truncates any fraction, so 3.7 becomes 3.
                MelodyReferenceValue = (int)this.DefaultFeatureValue;
            }
        }

        // These fields needs to be nullified because List<T> are reference types,
        // and when creating a new MelodyFeature from another MelodyFeature, this will
        // share the same reference to the original list. We don't want that.
        // The default constructor is only used during deserialization
        public MelodyFeature()
        {
            FeatureValues = null; ;
        }

        /// <summary>
        /// The argument must really be a MelodyFeature, or this cast throws InvalidCastException.
        /// </summary>
        public MelodyFeature(CyveZo.Fuse3.DomainSupport.Interfaces.IMelodyFeature iMelodyFeature)
            : base(iMelodyFeature)
        {
            var feature = (MelodyFeature)iMelodyFeature;

            // An empty source list becomes null here, so an empty list is never kept.
            if (feature.FeatureValues == null || feature.FeatureValues.Count == 0)
            {
                FeatureValues = null;
            }
            Command = feature.Command;
            DBMax = feature.DBMax;
            DBMin = feature.DBMin;
            MelodyCategory = feature.MelodyCategory;
        }

        public MelodyFeature(CyveZo.Fuse3.DomainSupport.Interfaces.IFeature feature) : base(feature)
        {

        }
    }
}
