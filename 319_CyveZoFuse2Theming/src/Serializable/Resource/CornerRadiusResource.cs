/*
 * Maps a CornerRadius element with a key and four corner attributes. An attribute left out stays
 * 0, and a non-numeric attribute fails deserialization.
 */
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    public class CornerRadiusResource
    {
        [XmlAttribute("Key", Namespace="http://schemas.microsoft.com/winfx/2006/xaml")]
		public string Key { get; set; }

        [XmlAttribute("TopLeft")]
        public double TopLeft { get; set; }

        [XmlAttribute("TopRight")]
        public double TopRight { get; set; }

        [XmlAttribute("BottomRight")]
        public double BottomRight { get; set; }

        [XmlAttribute("BottomLeft")]
        public double BottomLeft { get; set; }

        public CornerRadiusResource() { }

        public bool IsValidKey()
        {
            return !String.IsNullOrWhiteSpace(Key);
        }

        public bool IsValid()
        {
            // Validity depends only on the key; no corner value is checked.
            return IsValidKey();
        }
    }
}
