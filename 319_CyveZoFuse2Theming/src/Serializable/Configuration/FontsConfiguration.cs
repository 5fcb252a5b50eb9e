/*
 * The Fonts section of the theming configuration holds small font sizes, large font sizes and font
 * families, each serialized as a wrapper element containing Resource children of type
 * ResourceConfiguration.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public class FontsConfiguration
    {
        [XmlArray("SmallFontSizes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> SmallFontSizes { get; set; }

        [XmlArray("LargeFontSizes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> LargeFontSizes { get; set; }

        [XmlArray("FontFamilies"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> FontFamilies { get; set; }
    }
}
