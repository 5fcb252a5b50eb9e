/*
 * Maps product feature lists: Features and HIFeatures each hold repeated Feature elements as
 * FeatureData, whose settings are attributes and whose selectable values nest as FeatureValues,
 * then FeatureValue entries with their Offsets. XmlRoot on these classes applies only when one is
 * deserialized as the document root; as properties, the property's XmlElement name decides the
 * tag.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    [XmlRoot(ElementName = "Features")]
    public class Features
    {
        /// <summary>
        /// No wrapper element: each Feature child of Features becomes one list entry.
        /// </summary>
        [XmlElement(ElementName = "Feature")]
        public List<FeatureData> Feature { get; set; }
    }

    [XmlRoot(ElementName = "HIFeatures")]
    public class HIFeatures
    {
        /// <summary>
        /// Same Feature items as Features, under a different root and property name;
        /// FittedProductData reads it from its HIFeatures element.
        /// </summary>
        [XmlElement(ElementName = "Feature")]
        public List<FeatureData> Features { get; set; }
    }

    [XmlRoot(ElementName = "Feature")]
    public class FeatureData
    {
        /// <summary>
        /// The only child element of a Feature; every other member is an attribute on the Feature
        /// tag.
        /// </summary>
        [XmlElement(ElementName = "FeatureValues")]
        public FeatureValues FeatureValues { get; set; }
        [XmlAttribute(AttributeName = "FeatureID")]
        public string FeatureID { get; set; }
        [XmlAttribute(AttributeName = "RatatoskID")]
        public string RatatoskID { get; set; }
        /// <summary>
        /// A free-text attribute, separate from the DataType enum that FittingData subclasses
        /// report.
        /// </summary>
        [XmlAttribute(AttributeName = "DataType")]
        public string DataType { get; set; }
        [XmlAttribute(AttributeName = "FeatureRestriction")]
        public string FeatureRestriction { get; set; }
        /// <summary>
        /// Parsed as int here, while FeatureValueData keeps its MinimumMajorVersion and StringId as
        /// strings.
        /// </summary>
        [XmlAttribute(AttributeName = "MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }
        [XmlAttribute(AttributeName = "FeatureType")]
        public string FeatureType { get; set; }
        [XmlAttribute(AttributeName = "FeatureValue")]
        public string FeatureValue { get; set; }
        [XmlAttribute(AttributeName = "InitialFitFeatureValue")]
        public string InitialFitFeatureValue { get; set; }
        [XmlAttribute(AttributeName = "SupportsSurround")]
        public bool SupportsSurround { get; set; }
        [XmlAttribute(AttributeName = "NeedsBinaural")]
        public bool NeedsBinaural { get; set; }
        /// <summary>
        /// Int attribute: a non-integer StringId fails the whole deserialization.
        /// </summary>
        [XmlAttribute(AttributeName = "StringId")]
        public int StringId { get; set; }
        [XmlAttribute(AttributeName = "FeatureToolTipId")]
        public int FeatureToolTipId { get; set; }
        [XmlAttribute(AttributeName = "UICategory")]
        public string UICategory { get; set; }
        /// <summary>
        /// Absent bool attributes read as false.
        /// </summary>
        [XmlAttribute(AttributeName = "Enabled")]
        public bool Enabled { get; set; }
        [XmlAttribute(AttributeName = "IsVisible")]
        public bool IsVisible { get; set; }
        [XmlAttribute(AttributeName = "RftRestricted")]
        public bool RftRestricted { get; set; }
        [XmlAttribute(AttributeName = "IsMixInFeature")]
        public bool IsMixInFeature { get; set; }
        [XmlAttribute(AttributeName = "NeedsGNRec")]
        public bool NeedsGNRec { get; set; }
        /// <summary>
        /// Range and step values are stored as read; nothing here checks that MinValue is at most
        /// MaxValue or that DBMin is below DBMax.
        /// </summary>
        [XmlAttribute(AttributeName = "MinValue")]
        public int MinValue { get; set; }
        [XmlAttribute(AttributeName = "MaxValue")]
        public int MaxValue { get; set; }
        [XmlAttribute(AttributeName = "CrosMinValue")]
        public int CrosMinValue { get; set; }
        [XmlAttribute(AttributeName = "CrosMaxValue")]
        public int CrosMaxValue { get; set; }
        [XmlAttribute(AttributeName = "StepSize")]
        public int StepSize { get; set; }
        [XmlAttribute(AttributeName = "DBMax")]
        public int DBMax { get; set; }
        [XmlAttribute(AttributeName = "DBMin")]
        public int DBMin { get; set; }
        [XmlAttribute(AttributeName = "MelodyFeatureCategory")]
        public string MelodyFeatureCategory { get; set; }
        [XmlAttribute(AttributeName = "Command")]
        public string Command { get; set; }
        [XmlAttribute(AttributeName = "OffValue")]
        public string OffValue { get; set; }
    }

    [XmlRoot(ElementName = "FeatureValues")]
    public class FeatureValues
    {
        /// <summary>
        /// Repeated FeatureValue elements directly under FeatureValues, one entry each.
        /// </summary>
        [XmlElement(ElementName = "FeatureValue")]
        public List<FeatureValueData> FeatureValue { get; set; }
    }

    [XmlRoot(ElementName = "FeatureValue")]
    public class FeatureValueData
    {
        /// <summary>
        /// The only child element of a FeatureValue; the rest are attributes.
        /// </summary>
        [XmlElement(ElementName = "Offsets")]
        public Offsets Offsets { get; set; }
        [XmlAttribute(AttributeName = "FeatureValueId")]
        public string FeatureValueId { get; set; }
        [XmlAttribute(AttributeName = "RatatoskID")]
        public string RatatoskID { get; set; }
        [XmlAttribute(AttributeName = "StringId")]
        public string StringId { get; set; }
        [XmlAttribute(AttributeName = "AlgoValue")]
        public string AlgoValue { get; set; }
        /// <summary>
        /// Kept as text, so non-numeric values do not fail deserialization.
        /// </summary>
        [XmlAttribute(AttributeName = "MinimumMajorVersion")]
        public string MinimumMajorVersion { get; set; }
        [XmlAttribute(AttributeName = "IsVisible")]
        public bool IsVisible { get; set; }
        [XmlAttribute(AttributeName = "Enabled")]
        public bool Enabled { get; set; }
    }
}
