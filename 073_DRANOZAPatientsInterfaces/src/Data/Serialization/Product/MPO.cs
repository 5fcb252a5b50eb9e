/*
 * Maps the program XML. Programs holds repeated Program elements, each with Features, Gains and
 * MPO children plus attributes for side, name, location and environment. MPO and SoundInputLevel
 * both combine string attributes with text content, and Offsets groups SoundInputLevel entries.
 * VentFeatureValueData carries one vent feature value's identifiers, visibility and default flags,
 * support flags and attachment strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    [XmlRoot(ElementName = "MPO")]
    public class MPO
    {
        /// <summary>
        /// BR, EV, FF and PP, like the other MPO attributes, stay raw strings; no parsing happens
        /// in this class.
        /// </summary>
        [XmlAttribute(AttributeName = "BR")]
        public string BR { get; set; }

        [XmlAttribute(AttributeName = "EV")]
        public string EV { get; set; }

        [XmlAttribute(AttributeName = "FF")]
        public string FF { get; set; }

        [XmlAttribute(AttributeName = "PP")]
        public string PP { get; set; }

        [XmlAttribute(AttributeName = "RunTimeFilter")]
        public string RunTimeFilter { get; set; }

        [XmlAttribute(AttributeName = "InputLevel")]
        public string InputLevel { get; set; }

        /// <summary>
        /// Receives the element's character content, while the attributes fill the other
        /// properties; both are strings.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "Offsets")]
    public class Offsets
    {
        /// <summary>
        /// With no wrapper element, each SoundInputLevel entry appears as a direct child of
        /// Offsets.
        /// </summary>
        [XmlElement(ElementName = "SoundInputLevel")]
        public List<SoundInputLevel> SoundInputLevel { get; set; }
    }

    [XmlRoot(ElementName = "Program")]
    public class Program
    {
        [XmlElement(ElementName = "Features")]
        public Features Features { get; set; }

        [XmlElement(ElementName = "Gains")]
        public Gains Gains { get; set; }

        [XmlElement(ElementName = "MPO")]
        public MPO MPO { get; set; }

        /// <summary>
        /// Unlike the EarSide enum used elsewhere, this is a string, so any text is read without
        /// checking.
        /// </summary>
        [XmlAttribute(AttributeName = "EarSide")]
        public string EarSide { get; set; }

        [XmlAttribute(AttributeName = "DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute(AttributeName = "AutoRelate")]
        public bool AutoRelate { get; set; }

        [XmlAttribute(AttributeName = "Location")]
        public int Location { get; set; }

        [XmlAttribute(AttributeName = "EnvironmentId")]
        public int EnvironmentId { get; set; }

        [XmlAttribute(AttributeName = "IsTargetFittedToGain")]
        public bool IsTargetFittedToGain { get; set; }
    }

    [XmlRoot(ElementName = "Programs")]
    public class Programs
    {
        /// <summary>
        /// Each Program is a direct child of Programs; an empty or null list writes no Program
        /// elements.
        /// </summary>
        [XmlElement(ElementName = "Program")]
        public List<Program> Program { get; set; }
    }

    [XmlRoot(ElementName = "SoundInputLevel")]
    public class SoundInputLevel
    {
        [XmlAttribute(AttributeName = "InputLevel")]
        public string InputLevel { get; set; }

        /// <summary>
        /// The element text, read as one unparsed string next to the InputLevel attribute.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }


    /// <summary>
    /// An entity containing the necessary information for a given feature value
    /// </summary>
    [XmlRoot(ElementName = "CurrentVentFeatureValue")]
    public class VentFeatureValueData
    {
        /// <summary>
        /// originally the ID for this object was stored as a string, will most likely never be changed and can therefor double as a feature ID
        /// </summary>
        [XmlAttribute(AttributeName = "FeatureValueId")]
        public string FeatureValueId { get; set; }

        [XmlAttribute(AttributeName = "RatatoskID")]
        public string RatatoskID { get; set; }

        /// <summary>
        /// Unique identifier used by FSP
        /// </summary>
        [XmlAttribute(AttributeName = "StringId")]
        public int StringId { get; set; }

        /// <summary>
        /// Int attributes such as AlgoValue, MinimumMajorVersion and RatatoskInfoSpaceValue stay 0
        /// when absent from the XML, since the serializer sets only the attributes that are
        /// present.
        /// </summary>
        [XmlAttribute(AttributeName = "AlgoValue")]
        public int AlgoValue { get; set; }
        [XmlAttribute(AttributeName = "FeatureValueRestriction")]
        public string FeatureValueRestriction { get; set; }

        [XmlAttribute(AttributeName = "MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        [XmlAttribute(AttributeName = "IsVisible")]
        public bool IsVisible { get; set; }

        [XmlAttribute(AttributeName = "IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// For the same reason, missing boolean attributes leave these flags false.
        /// </summary>
        [XmlAttribute(AttributeName = "SupportTubes")]
        public bool SupportTubes { get; set; }

        [XmlAttribute(AttributeName = "SupportDomes")]
        public bool SupportDomes { get; set; }

        [XmlAttribute(AttributeName = "HookAttachment")]
        public string HookAttachment { get; set; }

        [XmlAttribute(AttributeName = "TubeAttachment")]
        public string TubeAttachment { get; set; }

        [XmlAttribute(AttributeName = "VentSupportType")]
        public string VentSupportType { get; set; }

        [XmlAttribute(AttributeName = "AffectTargets")]
        public bool AffectTargets { get; set; }

        [XmlAttribute(AttributeName = "RatatoskInfoSpaceValue")]
        public int RatatoskInfoSpaceValue { get; set; }
    }
}
