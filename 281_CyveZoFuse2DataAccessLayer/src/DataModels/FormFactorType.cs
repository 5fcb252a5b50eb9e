/*
 * Describes a form factor on one hardware platform for XML, with its type, base form factor,
 * battery size, cable type and string id as attributes and a nested PhysicalProperty element.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    [Serializable]
    public class FormFactorType
    {
        [XmlAttribute("HWPlatform")]
        public HardwarePlatform HwPlatform { get; set; }

        [XmlAttribute("Type")]
        public FormFactor Type { get; set; }

        [XmlAttribute("StringId")]
        public string StringId { get; set; }

        [XmlAttribute("BaseFormFactor")]
        public FormFactor BaseFormFactor { get; set; }

        [XmlAttribute("BatteryType")]
        public BatterySize BatteryType { get; set; }

        [XmlAttribute("CableId")]
        public CableType CableId { get; set; }

        [XmlElement("PhysicalProperty")]
        public PhysicalProperty PhysicalProperty { get; set; }

        /// <summary>
        /// Returns only the type's enum name, so entries for different platforms with the same type
        /// print the same.
        /// </summary>
        public override string ToString()
        {
            return this.Type.ToString();
        }
    }
}
