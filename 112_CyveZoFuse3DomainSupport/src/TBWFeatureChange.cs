using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Feature change.
    /// </summary>
    [Serializable]
    public class TBWFeatureChange : FilterSerializable, ITBWFeatureChange
    {
        /// <summary>
        /// Gets or sets the feature ID (unique key).
        /// </summary>
        /// <value>
        /// The feature id.
        /// </value>
        [XmlAttribute(AttributeName = "ID")]
        public string FeatureID { get; set; }

        /// <summary>
        /// Gets or sets the indexes.
        /// </summary>
        /// <value>
        /// The indexes.
        /// </value>
        [XmlAttribute(AttributeName = "Indexes")]
        public string Indexes { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [XmlAttribute(AttributeName = "Type")]
        public FeatureChangeType Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        /// <value>
        /// The limit.
        /// </value>
        [XmlAttribute(AttributeName = "Limit")]
        public string Limit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "IsSynchronized")]
        public bool IsSynchronized { get; set; }
    }
}
