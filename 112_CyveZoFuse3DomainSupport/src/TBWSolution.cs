using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Text based wizard solution.
    /// </summary>
    [Serializable]
    public class TBWSolution : FilterSerializable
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
        /// Gets or sets the feature changes.
        /// </summary>
        /// <value>
        /// The feature changes.
        /// </value>
        [XmlArray("FeatureChanges")]
        [XmlArrayItem("FeatureChange")]
        public List<TBWFeatureChange> FeatureChanges { get; set; }

        /// <summary>
        /// Gets or sets the offsets to help with scaling (used in LoadGentleMenu)
        /// </summary>
        /// <value>
        /// The feature changes.
        /// </value>
        [XmlArray("Offsets")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> Offsets { get; set; }

        /// <summary>
        /// Gets or sets the name of the solution.
        /// </summary>
        /// <value>
        /// The name of the solution.
        /// </value>
        [XmlIgnore]
        public ObjectName SolutionName { get; set; }

        /// <summary>
        /// Gets the curve offsets for scaling.
        /// </summary>
        [XmlIgnore]
        public CurveCollection CurveOffsets { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TBWSolution"/> class.
        /// </summary>
        public TBWSolution()
        {
            // All three collections start empty, so a solution with no Offsets or FeatureChanges
            // element is still safe to enumerate.
            this.Offsets = new List<SoundInputLevel>();
            this.FeatureChanges = new List<TBWFeatureChange>();
            this.CurveOffsets = new CurveCollection();
        }

        /// <summary>
        /// Adds the offset curve. Currently, for gentle menu only one curve and no other curves each gentle menu will be added.
        /// </summary>
        /// <param name="curve">The curve.</param>
        public void AddOffsetCurve(DomainCurve curve)
        {
            // Keeps at most one curve per curve type: a later curve of a type already present is
            // ignored, not replaced, and a null curve is skipped.
            if (curve != null && this.CurveOffsets.GetCurveByType(curve.CurveType) == null)
            {
                this.CurveOffsets.Add(curve);
            }
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns>Display name if avail.</returns>
        public override string ToString()
        {
            // Gives null while the solution name is not yet resolved.
            return this.SolutionName?.ToString();
        }
    }
}
