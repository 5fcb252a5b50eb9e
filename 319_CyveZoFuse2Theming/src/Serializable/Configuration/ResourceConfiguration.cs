/*
 * A single Resource entry in the theming configuration holds a key plus three enum attributes
 * describing the resource's type, subtype and user mode.
 */
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public class ResourceConfiguration
    {
        /// <summary>
        /// The XAML namespace makes this attribute read and write as x:Key.
        /// </summary>
        [XmlAttribute("Key", Namespace = "http://schemas.microsoft.com/winfx/2006/xaml")]
        public string Key { get; set; }

        /// <summary>
        /// The enum attributes are matched by member name, and an unknown name fails
        /// deserialization.
        /// </summary>
        [XmlAttribute("Type")]
        public ConfigurationTypes ConfigurationType { get; set; }

        [XmlAttribute("SubType")]
        public SubConfigurationTypes SubConfigurationType { get; set; }

        [XmlAttribute("UserMode")]
        public UserModes UserMode { get; set; }

        public ResourceConfiguration()
        {
        }

        public bool IsValidKey()
        {
            // True only for a non-blank key; the enum values are not checked.
            return !string.IsNullOrWhiteSpace(Key);
        }
    }
}
