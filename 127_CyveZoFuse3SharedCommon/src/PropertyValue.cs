/*
 * XML serialization writes Value as an attribute named Value, not as a child element.
 */
using System.Xml.Serialization;

namespace CyveZo.Fuse3.Shared.Common
{
    public class PropertyValue
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
}
