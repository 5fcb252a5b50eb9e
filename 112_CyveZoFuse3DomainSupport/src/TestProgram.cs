using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Test program configured based on key options.
    /// </summary>
    public class TestProgram : ITestProgram
    {
        /// <summary>
        /// Gets or sets the index of the program.
        /// </summary>
        /// <value>
        /// The index of the program.
        /// </value>
        public int ProgramIndex { get; set; }

        /// <summary>
        /// Gets or sets the ear side.
        /// </summary>
        /// <value>
        /// The ear side.
        /// </value>
        public EarSide Side { get; set; }

        /// <summary>
        /// Gets or sets the user friendly name.
        /// </summary>
        /// <value>
        /// The name of the user friendly.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the environment identifier.
        /// </summary>
        /// <value>
        /// The environment identifier.
        /// </value>
        public short EnvironmentId { get; set; }

        /// <summary>
        /// Gets or sets the gains.
        /// </summary>
        /// <value>
        /// The gains.
        /// </value>
        public CurveCollection Gains { get; set; }

        /// <summary>
        /// Gets or sets the MPO.
        /// </summary>
        /// <value>
        /// The MPO.
        /// </value>
        public DomainCurve MPO { get; set; }

        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        /// <value>
        /// The features.
        /// </value>
        public List<IFeature> Features { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is configured.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is configured; otherwise, <c>false</c>.
        /// </value>
        public bool IsConfigured { get; set; }
    }
}
