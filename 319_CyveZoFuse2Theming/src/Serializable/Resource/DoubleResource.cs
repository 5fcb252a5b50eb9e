/*
 * Maps an element with a key and text content, used for font sizes. The text is kept as a string
 * and never parsed here.
 */
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Resource
{
    [Serializable()]
    public class DoubleResource
    {
        [XmlAttribute("Key", Namespace = "http://schemas.microsoft.com/winfx/2006/xaml")]
        public string Key { get; set; }

        [XmlText()]
        public string Value { get; set; }

        public DoubleResource() { }

        public bool IsValidKey()
        {
            return !String.IsNullOrWhiteSpace(Key);
        }

        public bool IsValid()
        {
            // Only the key is checked, so empty or non-numeric text still counts as valid.
            return IsValidKey();
        }
    }
}
