/*
 * Holds one side's ADL state as a single XML element whose values are all attributes: mode, reset
 * mode, last load and reset dates, and a RawData string.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.ADL
{
    [XmlRoot(ElementName = "ADLs")]
    public class ADLs
    {
        [XmlAttribute("LastLoadDate")]
        public DateTime LastLoadDate { get; set; }

        [XmlAttribute("Mode")]
        public ADLMode Mode { get; set; }

        [XmlAttribute("ResetDate")]
        public DateTime ResetDate { get; set; }

        [XmlAttribute("ResetMode")]
        public ADLResetMode ResetMode { get; set; }

        /// <summary>
        /// RawData travels as plain attribute text, and nothing in this class parses or checks it.
        /// </summary>
        [XmlAttribute("RawData")]
        public string RawData { get; set; }

        [XmlAttribute("Side")]
        public EarSide Side { get; set; }
    }

}
