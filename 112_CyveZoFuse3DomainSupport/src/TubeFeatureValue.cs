using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Value for a tube feature.
    /// </summary>
    [Serializable]
    public class TubeFeatureValue : FeatureValue
    {
        /// <summary>
        /// Gets or sets the side.
        /// </summary>
        /// <value>
        /// The side.
        /// </value>
        [XmlAttribute(AttributeName = "Side")]
        public EarSide Side { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFeatureValue"/> class.
        /// </summary>
        public TubeFeatureValue()
        {
            // A value with no Side attribute in the XML applies to both ears.
            this.Side = EarSide.Both;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFeatureValue"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public TubeFeatureValue(TubeFeatureValue value) : base(value) 
        {
            // A null source leaves Side as it was after construction instead of throwing.
            if(value != null)
            {
                this.Side = value.Side;
            }
        }
    }
}
