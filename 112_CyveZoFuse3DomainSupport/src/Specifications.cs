using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Specifications class to describe an array of specifications.
    /// </summary>
    [Serializable]
    [XmlRoot("Specifications")]
    public class Specifications
    {
        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        [XmlElement("Specification")]
        public Specification[] Items { get; set; }
    }
}
