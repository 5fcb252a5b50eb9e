using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Text based wizard problem.
    /// </summary>
    [Serializable]
    public class TBWProblem : FilterSerializable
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
        /// Gets or sets the solutions.
        /// </summary>
        /// <value>
        /// The solutions.
        /// </value>
        [XmlArray("Solutions")]
        [XmlArrayItem("Solution")]
        public List<TBWSolution> Solutions { get; set; }

        /// <summary>
        /// Gets or sets the name of the problem.
        /// </summary>
        /// <value>
        /// The name of the problem.
        /// </value>
        [XmlIgnore]
        public ObjectName ProblemName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TBWProblem"/> class.
        /// </summary>
        public TBWProblem()
        {
            // Starts empty so that a problem without a Solutions element can be enumerated without
            // a null check.
            this.Solutions = new List<TBWSolution>();
        }


        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns>Display name if avail.</returns>
        public override string ToString()
        {
            // Gives null while the problem name is not yet resolved.
            return this.ProblemName?.ToString();
        }
    }
}
