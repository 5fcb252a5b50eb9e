/*
 * The Images section of the theming configuration holds icon, install and brand image groups, each
 * serialized as a wrapper element containing Resource children of type ResourceConfiguration.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public class ImagesConfiguration
    {
        [XmlArray("IconImages"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> IconImages { get; set; }

        [XmlArray("InstallImages"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> InstallImages { get; set; }

        [XmlArray("BrandImages"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> BrandImages { get; set; }
    }
}
