/*
 * Defines the base feature record and four specialisations (range, LED, melody and multi-button)
 * as XML-mapped data with no behaviour. Every member is an attribute except FeatureValues, a
 * wrapped list of value elements, so one feature is a single element with its values nested
 * inside. The base class names derived types through XmlInclude, so lists typed as
 * FeatureSerializable, such as a program's Features, can hold range, melody and multi-button
 * instances and read them back as those types. The derived classes only add attributes, and all of
 * them share the base attribute names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;

namespace CyveZo.XPlatform.FittingDataSerializable.Feature
{
    /// <summary>
    /// XmlInclude makes XmlSerializer add an xsi:type to items whose runtime type is a listed
    /// subclass, and create that subclass when reading the item back.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(VentFeatureValueSerializable))]
    [XmlInclude(typeof(RangeFeatureSerializable))]
    [XmlInclude(typeof(MelodyFeatureSerializable))]
    [XmlInclude(typeof(MultiButtonFeatureSerializable))]
    public class FeatureSerializable : IFeatureSerializable
    {
        [XmlAttribute("FeatureID")]
        public string FeatureID { get; set; }

        [XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        [XmlAttribute("DataType")]
        public FeatureDataType DataType { get; set; }

        [XmlAttribute("FeatureRestriction")]
        public FeatureRestrictionType FeatureRestriction { get; set; }

        [XmlAttribute("MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        [XmlAttribute("FeatureType")]
        public FeatureTypes FeatureType { get; set; }

        [XmlArray("FeatureValues")]
        [XmlArrayItem("FeatureValue")]
        public virtual List<FeatureValueSerializable> FeatureValues { get; set; }

        /// <summary>
        /// CurrentFeatureValue is stored as a FeatureValue attribute; this does not clash with the
        /// FeatureValue items of the list above, because one is an attribute and the others are
        /// child elements.
        /// </summary>
        [XmlAttribute("FeatureValue")]
        public string CurrentFeatureValue { get; set; }

        [XmlAttribute("InitialFitFeatureValue")]
        public string InitialFitDefaultFeatureValue { get; set; }

        /// <summary>
        /// Reads as true when the attribute is absent; IsVisible below works the same way.
        /// </summary>
        [XmlAttribute("Enabled")]
        public virtual bool Enabled { get; set; } = true;

        [XmlAttribute("IsVisible")]
        public bool IsVisible { get; set; } = true;

        [XmlAttribute("SupportsSurround")]
        public bool SupportsSurround { get; set; }

        [XmlAttribute("OffValue")]
        public string OffValue { get; set; }

        [XmlAttribute("NeedsBinaural")]
        public bool NeedsBinaural { get; set; }

        [XmlAttribute("StringId")]
        public string FeatureStringId { get; set; }

        [XmlAttribute("FeatureToolTipId")]
        public string FeatureToolTipId { get; set; }

        [XmlAttribute("UICategory")]
        public UICategories UICategory { get; set; }

        [XmlAttribute("RftRestricted")]
        public bool IsRftRestricted { get; set; }

        [XmlAttribute("IsMixInFeature")]
        public bool IsMixInFeature { get; set; }

        /// <summary>
        /// With DefaultValue(false), a false value is not written and a missing attribute reads
        /// back as false.
        /// </summary>
        [XmlAttribute("NeedsGNRec")]
        [DefaultValue(false)]
        public bool NeedsGNRec { get; set; }
    }

    [Serializable]
    public class RangeFeatureSerializable : FeatureSerializable, IRangeFeatureSerializable
    {
        /// <summary>
        /// Stored as MinValue and MaxValue; this class stores Min, Max and StepSize as given and
        /// does not check how they relate.
        /// </summary>
        [XmlAttribute("MinValue")]
        public int Min { get; set; }

        [XmlAttribute("MaxValue")]
        public int Max { get; set; }

        [XmlAttribute("CrosMinValue")]
        public int CrosMinValue { get; set; }

        [XmlAttribute("CrosMaxValue")]
        public int CrosMaxValue { get; set; }

        [XmlAttribute("StepSize")]
        public int StepSize { get; set; }
    }

    [Serializable]
    public class LedFeatureSerializable : FeatureSerializable, ILedFeatureSerializable
    {
        [XmlAttribute("Category")]
        public LedFeatureCategory Category { get; set; }

        /// <summary>
        /// Stored as Command, the same attribute name the melody class uses for its own property.
        /// </summary>
        [XmlAttribute("Command")]
        public string CommandId { get; set; }
    }

    [Serializable]
    public class MelodyFeatureSerializable : FeatureSerializable, IMelodyFeatureSerializable
    {
        [XmlAttribute("Command")]
        public string Command { get; set; }

        [XmlAttribute("DBMax")]
        public int DBMax { get; set; }

        [XmlAttribute("DBMin")]
        public int DBMin { get; set; }

        /// <summary>
        /// Stored as MelodyFeatureCategory, and DefaultValue below is stored as
        /// DefaultFeatureValue.
        /// </summary>
        [XmlAttribute("MelodyFeatureCategory")]
        public MelodyFeatureCategory MelodyCategory { get; set; }

        [XmlAttribute("DefaultFeatureValue")]
        public string DefaultValue { get; set; }
    }

    [Serializable]
    public class MultiButtonFeatureSerializable : FeatureSerializable, IMultiButtonFeatureSerializable
    {
        [XmlAttribute("ImageResource")]
        public string ImageResource { get; set; }
    }
}
