using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// SPDData version.
    /// </summary>
    [Serializable]
    public class SPDDataVersion
    {
        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        /// <value>
        /// Major version.
        /// </value>
        [XmlAttribute(AttributeName = "MajorVersion")]
        public int MajorVersion { get; set; }

        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        /// <value>
        /// Minor version.
        /// </value>
        [XmlAttribute(AttributeName = "MinorVersion")]
        public int MinorVersion { get; set; }

        /// <summary>
        /// Gets or sets the data version.
        /// </summary>
        /// <value>
        /// Data version.
        /// </value>
        [XmlAttribute(AttributeName = "DataVersion")]
        public int DataVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPDDataVersion"/> class.
        /// </summary>
        public SPDDataVersion()
        {
            // Defaults to version 1.0 with data version 1 when the XML omits the Version element
            // or its attributes.
            this.MajorVersion = 1;
            this.MinorVersion = 0;
            this.DataVersion = 1;
        }
    }
}
