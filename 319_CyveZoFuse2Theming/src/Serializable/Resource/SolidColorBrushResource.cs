/*
 * Maps a <SolidColorBrush x:Key="..." Color="..."/> element. Unlike ColorResource, the colour is
 * an attribute, not element text.
 */
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    public class SolidColorBrushResource
    {
        [XmlAttribute("Key", Namespace="http://schemas.microsoft.com/winfx/2006/xaml")]
        public string Key { get; set; }
        
        [XmlAttribute("Color")]
        public string Color { get; set; }
        
        public SolidColorBrushResource() { }

        public bool IsValidKey()
        {
            return !String.IsNullOrWhiteSpace(Key);
        }

        public bool IsValidColor()
        {
            // Only checks that the colour is non-blank; no hex-format check is made here.
            return !String.IsNullOrWhiteSpace(Color);
        }

        public bool IsValid()
        {
            return IsValidKey() && IsValidColor();
        }
    }
}
