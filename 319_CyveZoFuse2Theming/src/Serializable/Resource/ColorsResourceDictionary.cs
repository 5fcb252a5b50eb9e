/*
 * Maps a XAML ResourceDictionary root whose Color children become ColorResource items.
 * XmlSerializer skips elements with other names rather than failing on them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    [XmlRoot(Namespace="http://schemas.microsoft.com/winfx/2006/xaml/presentation",ElementName="ResourceDictionary")]
    public class ColorsResourceDictionary
    {
        [XmlElement("Color")]
        public List<ColorResource> Colors { get; set; }

        public ColorsResourceDictionary() { }
    }
}
