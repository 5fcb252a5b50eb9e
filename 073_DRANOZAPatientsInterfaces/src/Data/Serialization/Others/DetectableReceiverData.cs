/*
 * Pairs a receiver ROM version string with a ReceiverData object, both serialized as child
 * elements, the latter keeping its own nested XML structure.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "DetectableReceiverData")]
    public class DetectableReceiverData
    {
        [XmlElement("ReceiverRomVersion")]
        public string ReceiverRomVersion { get; set; }

        
        [XmlElement("CurrentReceiverData")]
        public ReceiverData CurrentReceiverData { get; set; }
    }
}
