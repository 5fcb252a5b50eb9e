/*
 * The System section of the theming configuration holds the corner-radius group as Resource
 * children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public class SystemConfiguration
    {
        [XmlArray("CornerRadii"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> CornerRadii { get; set; }
    }
}
