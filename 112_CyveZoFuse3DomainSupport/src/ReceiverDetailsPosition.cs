using CyveZo.Fuse3.DomainSupport.Interfaces;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class for receiver details position.
    /// </summary>
    [Serializable]
    public class ReceiverDetailsPosition : IReceiverDetailsPosition
    {
        /// <summary>
        /// Gets or sets the X value.
        /// </summary>
        /// <value>
        /// X.
        /// </value>
        [XmlAttribute(AttributeName = "X")]
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y value.
        /// </summary>
        /// <value>
        /// Y.
        /// </value>
        [XmlAttribute(AttributeName = "Y")]
        public double Y { get; set; }
    }
}
