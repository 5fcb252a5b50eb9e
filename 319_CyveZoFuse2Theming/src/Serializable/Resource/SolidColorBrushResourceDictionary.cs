/*
 * Maps a XAML ResourceDictionary root whose SolidColorBrush children become
 * SolidColorBrushResource items, skipping any elements with other names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    [XmlRoot(Namespace="http://schemas.microsoft.com/winfx/2006/xaml/presentation",ElementName="ResourceDictionary")]
    public class SolidColorBrushResourceDictionary
    {
        [XmlElement("SolidColorBrush")]
        public List<SolidColorBrushResource> Brushes { get; set; }

        public SolidColorBrushResourceDictionary() { }
    }
}
