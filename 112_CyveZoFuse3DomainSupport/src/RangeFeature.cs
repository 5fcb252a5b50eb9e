using CyveZo.Fuse3.DomainSupport.Interfaces;
using System;
using System.Numerics;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class for device features of range type.
    /// </summary>
    [Serializable]
    public class RangeFeature : Feature
    {
        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        [XmlAttribute(AttributeName = "MinValue")]
        public int Min {get; set;}

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        [XmlAttribute(AttributeName = "MaxValue")]
        public int Max { get; set; }


        /// <summary>
        /// Gets or sets the cros min.
        /// </summary>
        [XmlAttribute(AttributeName = "CrosMinValue")]
        public int CrosMinValue { get; set; }

        /// <summary>
        /// Gets or sets the cros max.
        /// </summary>
        [XmlAttribute(AttributeName = "CrosMaxValue")]
        public int CrosMaxValue { get; set; }
        /// <summary>
        /// Gets or sets the step size.
        /// </summary>
        [XmlAttribute(AttributeName = "StepSize")]
        public int StepSize { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeFeature"/> class.
        /// </summary>
        public RangeFeature()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeFeature"/> class.
        /// </summary>
        /// <param name="feature">The feature.</param>
        public RangeFeature(RangeFeature feature) : base(feature) 
        {
            // Copies the range limits and step size on top of what the base copy constructor
            // carries over, so a clone keeps the same bounds as its source.
            Min = feature.Min;
            Max = feature.Max;
            CrosMaxValue = feature.CrosMaxValue;
            CrosMinValue = feature.CrosMinValue;
            StepSize = feature.StepSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeFeature"/> class.
        /// </summary>
        /// <param name="feature">The feature.</param>
        public RangeFeature(Feature feature) : base(feature) { }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Returns a new instance built by the copy constructor, so the range limits and step
            // size travel with the clone.
            return new RangeFeature(this);
        }
    }
}
