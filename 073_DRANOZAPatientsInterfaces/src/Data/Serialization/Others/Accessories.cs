/*
 * Serializes a list of accessories, each written as an Accessory element directly under
 * Accessories with no wrapper element. Each entry carries its serial number, type and BLE details
 * as attributes. The constructors build an entry from serial number and type alone, or add the BLE
 * fields on top of that.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "Accessories")]
    public class Accessories
    {
        [XmlElement(ElementName = "Accessory")]
        public List<AccessoryData> Accessory { get; set; }
    }
    [XmlRoot(ElementName = "Accessory")]
    public class AccessoryData
    {
        [XmlAttribute("SerialNumber")]
        public string SerialNumber { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("BLEAddress")]
        public long BLEAddress { get; set; }

        [XmlAttribute("BLEByteAddress")]
        public string BLEByteAddress { get; set; }

        [XmlAttribute("BLEName")]
        public string BLEName { get; set; }

        /// <summary>
        /// XmlSerializer writes a byte array attribute as base64 text.
        /// </summary>
        [XmlAttribute("BLEByteInfo")]
        public byte[] BLEByteInfo { get; set; }

        [XmlAttribute("IsAutoStreamingOn")]
        public bool IsAutoStreamingOn { get; set; }

        /// <summary>
        /// Needed by XmlSerializer, which creates instances through a parameterless constructor
        /// before it fills the properties.
        /// </summary>
        public AccessoryData()
        {
        }

        public AccessoryData(string serialNumber, string type)
        {
            SerialNumber = serialNumber;
            Type = type;
        }

        /// <summary>
        /// Chains to the two-argument constructor for serial number and type, then sets the BLE
        /// fields.
        /// </summary>
        public AccessoryData(string serialNumber, string type, long bleAddress, string bleName, string bleByteAddress, byte[] bleByteInfo, bool isAutoStreamingOn)
            : this(serialNumber, type)
        {
            BLEAddress = bleAddress;
            BLEName = bleName;
            BLEByteAddress = bleByteAddress;
            BLEByteInfo = bleByteInfo;
            IsAutoStreamingOn = isAutoStreamingOn;
        }
    }
}
