/*
 * Holds three text values read from and written to XML child elements named after each property,
 * behind the IDetectableReceiverLoggingData interface.
 */
using System;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Detectable Receeiver LogData
    /// </summary>
    [Serializable]    
    public class DetectableReceiverLoggingData : IDetectableReceiverLoggingData
    {
        /// <summary>
        /// Each value stays as raw text; nothing here parses or range-checks it.
        /// </summary>
        [XmlElement("MieWarning")]
        public string MieWarning { get; set; }
        [XmlElement("MieBlendingFactorOther")]
        public string MieBlendingFactorOther { get; set; }
        [XmlElement("MieBlendingFactorOwn")]
        public string MieBlendingFactorOwn { get; set; }
    }
}
