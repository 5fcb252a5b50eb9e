/*
 * Holds, for one device configuration, string identifiers and abbreviations for the BTE, RIE and
 * PBTE variants, a RatatoskID and two default flags, all mapped to XML attributes. For the
 * abbreviation fields the property names differ from the attribute names, so renaming either side
 * changes which XML is read.
 */
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    [Serializable]
    public class DeviceCalibrationData
    {
        [XmlAttribute("Type")]
        public DeviceConfiguration Type { get; set; }

        [XmlAttribute("StringIDBTE")]
        public string StringIDBTE { get; set; }

        [XmlAttribute("StringIDRIE")]
        public string StringIDRIE { get; set; }

        [XmlAttribute("StringIDPBTE")]
        public string StringIDPBTE { get; set; }

        /// <summary>
        /// The serializer matches on BTEAbbreviation, not on the property name.
        /// </summary>
        [XmlAttribute("BTEAbbreviation")]
        public string StringIDBTEAbbreviation { get; set; }

        [XmlAttribute("PBTEAbbreviation")]
        public string StringIDPBTEAbbreviation { get; set; }

        [XmlAttribute("RIEAbbreviation")]
        public string StringIDRIEAbbreviation { get; set; }

        [XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        /// <summary>
        /// When the attribute is absent the flag keeps its default of false.
        /// </summary>
        [XmlAttribute("IsRIEDefault")]
        public bool IsRIEDefault { get; set; }

        [XmlAttribute("IsBTEDefault")]
        public bool IsBTEDefault { get; set; }
    }
}
