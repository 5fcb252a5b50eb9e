using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// A feature bound to one tube type and one device configuration, whose values deserialize as
    /// VentFeatureValue items.
    /// </summary>
    [Serializable]
    public class VentFeature : Feature, IVentFeature
    {
        /// <summary>
        /// Gets or sets the tube type.
        /// </summary>
        /// <value>
        /// The tube type.
        /// </value>
        [XmlAttribute(AttributeName = "TubeType")]
        public Tubes Tube { get; set; }

        /// <summary>
        /// Gets or sets the device cal type.
        /// </summary>
        /// <value>
        /// The device cal type.
        /// </value>
        [XmlAttribute(AttributeName = "DeviceCalibrationSetup")]
        public DeviceConfiguration DeviceConfig { get; set; }

        /// <summary>
        /// Gets or sets the feature values.
        /// </summary>
        /// <value>
        /// The feature values.
        /// </value>
        [XmlArray("FeatureValues")]
        [XmlArrayItem("FeatureValue", Type = typeof(VentFeatureValue))]
        public override List<FeatureValue> FeatureValues { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VentFeature"/> class.
        /// </summary>
        public VentFeature()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VentFeature"/> class.
        /// </summary>
        /// <param name="feature">The feature.</param>
        public VentFeature(VentFeature feature) : base(feature) 
        {
            // Copies the tube type and device configuration on top of the base copy, so a clone
            // matches the same tube and configuration as its source.
            this.DeviceConfig = feature.DeviceConfig;
            this.Tube = feature.Tube;
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new VentFeature(this);
        }
    }
}
