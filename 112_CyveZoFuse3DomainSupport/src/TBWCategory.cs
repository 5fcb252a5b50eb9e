using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Text based wizard category.
    /// </summary>
    [Serializable]
    public class TBWCategory : FilterSerializable
    {
        /// <summary>
        /// Gets or sets the string id (unique key).
        /// </summary>
        /// <value>
        /// The string id.
        /// </value>
        [XmlAttribute(AttributeName = "ID")]
        public string StringID { get; set; }

        /// <summary>
        /// Gets or sets the problems.
        /// </summary>
        /// <value>
        /// Set of problems.
        /// </value>
        [XmlArray("Problems")]
        [XmlArrayItem("Problem")]
        public List<TBWProblem> Problems { get; set; }

        /// <summary>
        /// Gets or sets the category name.
        /// </summary>
        /// <value>
        /// The category name object.
        /// </value>
        [XmlIgnore]
        public ObjectName CategoryName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TBWCategory"/> class.
        /// </summary>
        public TBWCategory()
        {
            // Starts empty so that a category without a Problems element can be enumerated without
            // a null check.
            this.Problems = new List<TBWProblem>();
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns>Display name if avail.</returns>
        public override string ToString()
        {
            // Gives null while the category name is not yet resolved.
            return this.CategoryName?.ToString();
        }
    }
}
