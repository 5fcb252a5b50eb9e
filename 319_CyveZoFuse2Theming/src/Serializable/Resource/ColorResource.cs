/*
 * Maps one XAML <Color x:Key="...">value</Color> element: the key comes from x:Key and the colour
 * from the element text. IsValid needs a non-blank key and a colour accepted by
 * ColorUtilities.IsStringHex.
 */
using CyveZo.Fuse2.Controls.Extended.WPF.Helper;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    public class ColorResource
    {
        [XmlAttribute("Key", Namespace="http://schemas.microsoft.com/winfx/2006/xaml")]
        public string Key { get; set; }
        
        [XmlText()]
        public string Color { get; set; }
        
        public ColorResource() { }

        public bool IsValidKey()
        {
            return !String.IsNullOrWhiteSpace(Key);
        }

        public bool IsValidColor()
        {
            return ColorUtilities.IsStringHex(Color);
        }

        public bool IsValid()
        {
            return IsValidKey() && IsValidColor();
        }
    }
}
