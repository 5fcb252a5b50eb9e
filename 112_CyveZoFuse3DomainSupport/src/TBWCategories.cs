using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Text based wizard categories.
    /// </summary>
    [Serializable]
    [XmlRoot("TextBasedWizardCategories")]
    public class TBWCategories
    {
        /// <summary>
        /// Gets or sets the data version.
        /// </summary>
        /// <value>
        /// The data version.
        /// </value>
        [XmlElement("Version")]
        public SPDDataVersion DataVersion { get; set; }

        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>
        /// Categories.
        /// </value>
        [XmlArray("Categories")]
        [XmlArrayItem("Category")]
        public List<TBWCategory> Categories { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TBWCategories"/> class.
        /// </summary>
        public TBWCategories()
        {
            // Both members start non-null, so a file with no Version or Categories element still
            // gives a usable, empty object.
            this.DataVersion = new SPDDataVersion();
            this.Categories = new List<TBWCategory>();
        }
    }
}
