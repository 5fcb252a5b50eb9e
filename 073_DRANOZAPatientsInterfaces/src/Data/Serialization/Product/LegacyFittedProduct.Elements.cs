/*
 * Element classes of the legacy Product layout: a Program carries an Environment of Feature
 * ID/Value pairs, a FittingRule with offsets, an MPO curve and gain tables, where each Gains or
 * offset table is a list of DBLevel entries holding Frequency/Db pairs. LegacyPrograms and
 * AccessoryPrograms wrap repeated Program elements, and LegacyHIFeatures lists Feature ID/Value
 * pairs.
 */
namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using CyveZo.XPlatform.Common;
    using System;

    [XmlRoot(ElementName = "Feature")]
    public class LegacyFeature
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Inside this namespace the simple name Environment means this class, not System.Environment.
    /// </summary>
    [XmlRoot(ElementName = "Environment")]
    public class Environment
    {
        [XmlElement(ElementName = "Feature")]
        public List<LegacyFeature> Features { get; set; }
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
    }

    [XmlRoot(ElementName = "Pair")]
    public class Pair
    {
        /// <summary>
        /// Frequency must parse as an int; Db stays text and is not parsed.
        /// </summary>
        [XmlAttribute(AttributeName = "Frequency")]
        public int Frequency { get; set; }
        [XmlAttribute(AttributeName = "Db")]
        public string Db { get; set; }
    }

    [XmlRoot(ElementName = "MPO")]
    public class LegacyMPO
    {
        [XmlElement(ElementName = "Pair")]
        public List<Pair> Pairs { get; set; }
    }

    [XmlRoot(ElementName = "DBLevel")]
    public class DBLevel
    {
        [XmlElement(ElementName = "Pair")]
        public List<Pair> Pair { get; set; }
        [XmlAttribute(AttributeName = "Level")]
        public string Level { get; set; }
    }

    /// <summary>
    /// Example: a DBLevel with Level 50 holding a Pair with Frequency 500 and Db 10 reads as
    /// DBLevel[0].Pair[0].Frequency == 500 with Db "10".
    /// </summary>
    [XmlRoot(ElementName = "Gains")]
    public class LegacyGains
    {
        [XmlElement(ElementName = "DBLevel")]
        public List<DBLevel> DBLevel { get; set; }
    }

    /// <summary>
    /// Shares the Gains root name with LegacyGains but holds SoundInputLevel entries; the legacy
    /// program uses LegacyGains.
    /// </summary>
    [XmlRoot(ElementName = "Gains")]
    public class Gains
    {
        [XmlElement(ElementName = "SoundInputLevel")]
        public List<SoundInputLevel> SoundInputLevel { get; set; }
    }

    [XmlRoot(ElementName = "FittingRule")]
    public class FittingRule
    {
        /// <summary>
        /// The Offsets element reuses the LegacyGains shape of DBLevel and Pair entries.
        /// </summary>
        [XmlElement(ElementName = "Offsets")]
        public LegacyGains Offsets { get; set; }
        [XmlAttribute(AttributeName = "ID")]
        public int ID { get; set; }
        [XmlAttribute(AttributeName = "BaseTypeId")]
        public int BaseTypeId { get; set; }
    }

    [XmlRoot(ElementName = "Program")]
    public class LegacyProgram
    {
        [XmlElement(ElementName = "Environment")]
        public Environment Environment { get; set; }
        [XmlElement(ElementName = "FittingRule")]
        public FittingRule FittingRule { get; set; }
        [XmlElement(ElementName = "MPO")]
        public LegacyMPO MPO { get; set; }
        [XmlElement(ElementName = "Gains")]
        public LegacyGains Gains { get; set; }
        /// <summary>
        /// Same table shape as Gains, read from the SatisfyStartGains element.
        /// </summary>
        [XmlElement(ElementName = "SatisfyStartGains")]
        public LegacyGains SatisfyStartGains { get; set; }
        [XmlAttribute(AttributeName = "Location")]
        public int Location { get; set; }
        [XmlAttribute(AttributeName = "AutoRelate")]
        public bool AutoRelate { get; set; }
        [XmlAttribute(AttributeName = "DisplayName")]
        public string DisplayName { get; set; }
    }

    [XmlRoot(ElementName = "Programs")]
    public class LegacyPrograms
    {
        [XmlElement(ElementName = "Program")]
        public List<LegacyProgram> Programs { get; set; }
    }

    [XmlRoot(ElementName = "AccessoryPrograms")]
    public class AccessoryPrograms
    {
        [XmlElement(ElementName = "Program")]
        public List<LegacyProgram> Programs { get; set; }
    }

    /// <summary>
    /// Unlike HIFeatures, whose entries carry the full FeatureData attribute set, these entries
    /// hold only ID and Value.
    /// </summary>
    [XmlRoot(ElementName = "HIFeatures")]
    public class LegacyHIFeatures
    {
        [XmlElement(ElementName = "Feature")]
        public List<LegacyFeature> Features { get; set; }
    }
}
