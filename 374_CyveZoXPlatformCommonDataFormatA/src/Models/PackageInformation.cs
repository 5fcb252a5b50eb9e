using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container Class for the package header
    /// </summary>
    public class PackageInformation
    {
        #region Constants
        /// <summary>
        /// Together these give the default version string "1.0".
        /// </summary>
        private const int _PackageMajorVersion = 1;

        private const int _PackageMinorVersion = 0;

        #endregion Constants

        /// <summary>
        /// Gets or sets the package packageversion in string format
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the package datatype
        /// </summary>
        public PackageDataType PackageType { get; set; }

        /// <summary>
        /// Gets or sets the creation time of the package in DateTimeOffset format
        /// </summary>
        public DateTimeOffset CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the package description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A new header starts from the same defaults that ResetData sets.
        /// </summary>
        public PackageInformation()
            {
                ResetData();
            }

            #region Support Methods

            /// <summary>
            /// Method to reset header data members
            /// </summary>
            internal void ResetData()
            {
                // CreationTime MinValue and type Undefined mark a header that has not been filled
                // in yet.
                Version = string.Format("{0}.{1}", _PackageMajorVersion, _PackageMinorVersion);
                CreationTime = DateTimeOffset.MinValue;
                PackageType = PackageDataType.Undefined;
                Description = string.Empty;
            }

            #endregion
        }
    }
