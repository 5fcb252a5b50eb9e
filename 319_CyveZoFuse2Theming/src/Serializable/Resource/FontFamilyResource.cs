/*
 * Maps a XAML <FontFamily x:Key="...">name</FontFamily> element, with the family taken from the
 * element text.
 */
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    public class FontFamilyResource
    {
        [XmlAttribute("Key", Namespace="http://schemas.microsoft.com/winfx/2006/xaml")]
        public string Key { get; set; }
        
        [XmlText()]
        public string FontFamily { get; set; }
        
        public FontFamilyResource() { }

        public bool IsValidKey()
        {
            return !String.IsNullOrWhiteSpace(Key);
        }

        public bool IsValidFontFamily()
        {
            return !String.IsNullOrWhiteSpace(FontFamily);
        }
        public bool IsValid()
        {
            // Valid only when both the key and the family text are non-blank; the family is not
            // checked for existence.
            return IsValidKey() && IsValidFontFamily();
        }
    }
}
