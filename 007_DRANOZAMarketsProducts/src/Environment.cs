namespace DRANOZA.Markets.Products
{

    using System;
    using System.Collections.Generic;

    using CyveZo.XPlatform.Curves;

    #region Public classes

    /// <summary>
    /// Represents a feature environment cell.
    /// </summary>
    public class Environment : BaseEntity
    {

        #region Public Properties
        /// <summary>
        /// A unique identifier for the environments.
        /// </summary>
        public int EnvironmentId { get; set; }

        /// <summary>
        /// A unique identifier that can be used to acquire an alternate Environment.
        /// </summary>
        public int AlternateId { get; set; }

        /// <summary>
        /// A name of the environment.
        /// </summary>
        public string EnvironmentName { get; set; } = string.Empty;

        /// <summary>
        /// Specifies the type of environment for this instance.
        /// </summary>
        public string EnvironmentType { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the name id from the products table.
        /// </summary>
        public int NameId { get; set; }

        /// <summary>
        /// Gets or sets the description id from the products table.
        /// </summary>
        public int DescriptionId { get; set; }

        /// <summary>
        /// Gets or sets the remote control app name id from the products table.
        /// </summary>
        public int RemoteControlAppNameId { get; set; }

        /// <summary>
        /// Indicates how the gain setting in the hearing aid should be calibrated.
        /// </summary>
        public string FactoryGainType { get; set; } = string.Empty;

        /// <summary>
        /// A list of environment offset curves to be applied onto the fitting.
        /// </summary>
        public List<DomainCurve> EnvironmentOffsets { get; set; }

        /// <summary>
        /// Gets or sets the features of the environment.
        /// </summary>
        public List<Feature> Features { get; set; }
        #endregion
    }

    #endregion Public classes
}
