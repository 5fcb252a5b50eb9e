/*
 * The Colors section of the theming configuration: base and brand colour groups, each a wrapper
 * element of Resource children read as ResourceConfiguration.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public class ColorsConfiguration
    {
        [XmlArray("BaseColors"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> BaseColors { get; set; }

        [XmlArray("BrandColors"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> BrandColors { get; set; }
    }
}
