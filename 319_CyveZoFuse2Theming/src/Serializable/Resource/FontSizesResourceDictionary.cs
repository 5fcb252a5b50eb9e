/*
 * Maps a XAML ResourceDictionary of font sizes, where each item is a Double element in the
 * mscorlib System namespace, the element XAML writes with a sys: prefix.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    [XmlRoot(Namespace="http://schemas.microsoft.com/winfx/2006/xaml/presentation",ElementName="ResourceDictionary")]
    public class FontSizesResourceDictionary
    {
        [XmlElement(Namespace = "clr-namespace:System;assembly=mscorlib", ElementName = "Double")]
        public List<DoubleResource> FontSizes { get; set; }

        public FontSizesResourceDictionary() { }
    }
}
