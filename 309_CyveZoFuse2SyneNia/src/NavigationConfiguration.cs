using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.SyneNia
{
    /// <summary>
    /// Holds the Navigation configuration.
    /// </summary>
    [XmlRoot("NavigationConfiguration")]
    public class NavigationConfiguration
    {
        /// <summary>
        ///   Gets or sets a collection of SyneNiaItem.
        /// </summary>
        [XmlElement(ElementName = "SyneNiaItem")]
        public List<SyneNiaItem> SyneNiaItems { get; set; }
    }

    /// <summary>
    /// Configuration object used to serialize and deserialize from xml
    /// </summary>
    public class SyneNiaItem
    {
        /// <summary>
        /// ID that can be used to reference Navigation
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string ID { get; set; }

        /// <summary>
        ///   Gets or sets the string ID pointing to the navigation header
        /// </summary>
        [XmlAttribute(AttributeName = "stringId")]
        public string StringID { get; set; }

        /// <summary>
        /// ID that can be used to identify this Navigation item
        /// </summary>
        [XmlAttribute(AttributeName = "automationId")]
        public string AutomationId { get; set; }

        /// <summary>
        ///   The children items
        /// </summary>
        [XmlElement(ElementName = "SyneNiaItem")]
        public List<SyneNiaItem> SyneNiaItems { get; set; }

        /// <summary>
        /// Not serialized directly; VisibilityTag carries the value as text so the attribute can be
        /// left out.
        /// </summary>
        [XmlIgnore]
        public bool? IsVisible { get; set; }

        [XmlAttribute(AttributeName = "isVisible")]
        public string VisibilityTag 
        { 
            get
            {
                // Writes "True" or "False" as produced by bool.ToString, and an empty string when
                // unset.
                return IsVisible.HasValue ? IsVisible.ToString() : string.Empty;
            }
            set
            {
                // An absent or empty attribute keeps IsVisible null. Any text other than a bool
                // value, such as "yes", makes bool.Parse throw during deserialization.
                if (value != null && value != string.Empty)
                {
                    IsVisible = bool.Parse(value);
                }
            }
        }

    }
}
