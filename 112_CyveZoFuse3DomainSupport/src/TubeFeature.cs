using CyveZo.Fuse3.DomainSupport.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class for device features of tube type.
    /// </summary>
    [Serializable]
    public class TubeFeature : Feature
    {
        /// <summary>
        /// Gets or sets the feature values.
        /// </summary>
        /// <value>
        /// The feature values.
        /// </value>
        [XmlArray("FeatureValues")]
        [XmlArrayItem("FeatureValue", Type = typeof(TubeFeatureValue))]
        public override List<FeatureValue> FeatureValues { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFeature"/> class.
        /// </summary>
        public TubeFeature()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFeature"/> class.
        /// </summary>
        /// <param name="feature">The feature.</param>
        public TubeFeature(TubeFeature feature) : base(feature) { }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Only the base copy constructor runs, so the clone carries whatever Feature itself
            // copies.
            return new TubeFeature(this);
        }
    }
}
