/*
 * Holds three string values, each written as a child element of the enclosing element; it has no
 * [Serializable] attribute, which XmlSerializer does not require.
 */
using System.Xml.Serialization;
using CyveZo.XPlatform.FittingDataSerializable.Interfaces;

namespace CyveZo.XPlatform.FittingDataSerializable
{
    public class DetectableReceiverLoggingDataSerializable : IDetectableReceiverLoggingDataSerializable
    {
        [XmlElement("MieWarning")]
        public string MieWarning { get; set; }

        [XmlElement("MieBlendingFactorOther")]
        public string MieBlendingFactorOther { get; set; }

        [XmlElement("MieBlendingFactorOwn")]
        public string MieBlendingFactorOwn { get; set; }
    }
}
