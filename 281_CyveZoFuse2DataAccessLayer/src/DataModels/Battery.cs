/*
 * Describes one battery entry for XML, storing its size enum and a string identifier as
 * attributes.
 */
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    [Serializable]
    public class Battery
    {
        [XmlAttribute("BatterySize")]
        public BatterySize Size {get; set;}

        [XmlAttribute("StringId")]
        public string StringId { get; set; }
    }
}
