/*
 * Describes one cable entry for XML, storing its cable type enum and a string identifier as
 * attributes.
 */
using CyveZo.Fuse3.Shared.Common;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    [Serializable]
    public class Cable
    {
        [XmlAttribute("Type")]
        public CableType Type { get; set; }

        [XmlAttribute("StringId")]
        public string StringId { get; set; }
    }
}
