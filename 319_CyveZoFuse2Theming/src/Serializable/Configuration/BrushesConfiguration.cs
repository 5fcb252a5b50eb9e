/*
 * The Brushes section of the theming configuration holds ten brush groups, each serialized by
 * XmlSerializer as its own wrapper element of Resource children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public class BrushesConfiguration
    {
        /// <summary>
        /// Each group round-trips as, for example, &lt;TextBrushes&gt;&lt;Resource x:Key="..."
        /// Type="..." .../&gt;&lt;/TextBrushes&gt;. The Resource elements map to
        /// ResourceConfiguration.
        /// </summary>
        [XmlArray("TextBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> TextBrushes { get; set; }

        [XmlArray("PrimaryBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> PrimaryBrushes { get; set; }

        [XmlArray("SecondaryBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> SecondaryBrushes { get; set; }

        [XmlArray("TertiaryBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> TertiaryBrushes { get; set; }

        [XmlArray("ListBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> ListBrushes { get; set; }

        [XmlArray("MenuBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> MenuBrushes { get; set; }

        [XmlArray("TitleBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> TitleBrushes { get; set; }

        [XmlArray("DisabledBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> DisabledBrushes { get; set; }

        [XmlArray("CellBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> CellBrushes { get; set; }

        [XmlArray("OtherBrushes"), XmlArrayItem("Resource")]
        public List<ResourceConfiguration> OtherBrushes { get; set; }
    }
}
