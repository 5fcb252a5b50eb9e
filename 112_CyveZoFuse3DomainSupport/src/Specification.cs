using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Numerics;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class for specification information.
    /// </summary>
    [Serializable]
    public class Specification : BaseEntity, ISpecification
    {
        /// <summary>
        /// Gets or sets the spec type.
        /// </summary>
        /// <value>
        /// Spec type.
        /// </value>
        [XmlAttribute(AttributeName = "SpecType")]
        public string SpecType { get; set; }

        /// <summary>
        /// Gets or sets the spec name id.
        /// </summary>
        /// <value>
        /// Spec name id.
        /// </value>
        [XmlAttribute(AttributeName = "NameId")]
        public string NameId { get; set; }

        /// <summary>
        /// Gets or sets the measurement unit id.
        /// </summary>
        /// <value>
        /// Measurement unit id.
        /// </value>
        [XmlAttribute(AttributeName = "MeasUnitId")]
        public string MeasurementUnitId { get; set; }

        /// <summary>
        /// Gets or sets the measurement id.
        /// </summary>
        /// <value>
        /// Measurement id.
        /// </value>
        [XmlAttribute(AttributeName = "MeasId")]
        public string MeasurementId { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// Value.
        /// </value>
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets wether the MPO spec is at the maximum level.
        /// </summary>
        /// <value>
        /// Type of MPO spec.
        /// </value>
        [XmlAttribute(AttributeName = "IsMaxMPO")]
        public bool IsMaxMPO { get; set; }

        /// <summary>
        /// Gets or sets wether the spec is tuned in Test Mode.
        /// </summary>
        /// <value>
        /// Is Test Mode Specification.
        /// </value>
        [XmlAttribute(AttributeName = "IsTestModeSpec")]
        public bool IsTestModeSpec { get; set; }

        /// <summary>
        /// Gets or sets the wether spec is set by wireless.
        /// </summary>
        /// <value>
        /// Is Wireless Specification.
        /// </value>
        [XmlAttribute(AttributeName = "IsWirelessSpec")]
        public bool IsWirelessSpec { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [XmlIgnore]
        public ObjectName Name { get; set; }

        /// <summary>
        /// Gets or sets the measurement.
        /// </summary>
        /// <value>
        /// Measurement.
        /// </value>
        [XmlIgnore]
        public ObjectName Measurement { get; set; }

        /// <summary>
        /// Gets or sets the measurement unit.
        /// </summary>
        /// <value>
        /// Measurement unit.
        /// </value>
        [XmlIgnore]
        public ObjectName MeasurementUnit { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Specification"/> class.
        /// </summary>
        public Specification()
        {
            // All three display objects start null; they are ignored by the XML serializer and
            // only hold values once something resolves them from the ID attributes.
            this.Name = null;
            this.Measurement = null;
            this.MeasurementUnit = null;
        }

        /// <summary>
        /// Equals implementation that verifies the unique elements of a specification are present and equal.
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True if the objects SpecType, Value, NameId, and MeasurementId fields are equal.</returns>
        public override bool Equals(object? obj)
        {
            // Any other type, and null, never equals a specification.
            if (obj is not Specification spec)
            {
                return false;
            }

            // Only the type, value, name ID and measurement ID decide equality; the flags, unit ID
            // and resolved name objects are ignored, so two specs that differ only in IsMaxMPO
            // compare equal.
            return spec.SpecType == this.SpecType &&
                spec.Value == this.Value &&
                spec.NameId == this.NameId &&
                spec.MeasurementId == this.MeasurementId;
        }

        /// <summary>
        /// Gets the hash code implementation using all unique items of the Specification object.
        /// </summary>
        /// <returns>Hash code of the SpecType, Value, NameId, and MeasurementId fields</returns>
        public override int GetHashCode()
        {
            // Hashes exactly the four fields used by Equals so that equal specifications land in
            // the same hash bucket.
            return HashCode.Combine(SpecType, Value, NameId, MeasurementId);
        }
    }
}
