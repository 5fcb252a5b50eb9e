using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    /// <summary>
    /// The root element sits in the WPF presentation namespace, which its unqualified child
    /// elements share. Its five sections, Colors, Brushes, System, Images and Fonts, map to the
    /// configuration classes beside it.
    /// </summary>
    [XmlRoot(Namespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation", ElementName = "ThemingConfiguration")]
    public class ThemingConfiguration
    {
        [XmlElement("Colors")]
        public ColorsConfiguration Colors { get; set; }

        [XmlElement("Brushes")]
        public BrushesConfiguration Brushes { get; set; }

        [XmlElement("System")]
        public SystemConfiguration System { get; set; }

        [XmlElement("Images")]
        public ImagesConfiguration Images { get; set; }

        [XmlElement("Fonts")]
        public FontsConfiguration Fonts { get; set; }
    }
}
