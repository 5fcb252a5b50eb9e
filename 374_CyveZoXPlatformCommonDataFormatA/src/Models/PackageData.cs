using System.Collections.Generic;
namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structures to be used for common communication between cloud and apps
    /// </summary>
    public class PackageData
    {
        #region Properties
        /// <summary>
        /// Gets or sets the Meta data of the package
        /// </summary>
        public Metadata Metadata { get; set; }

        /// <summary>
        /// Gets or sets the validation data of the data
        /// </summary>
        public ValidationData ValidationData { get; set; }

        /// <summary>
        /// Gets the data payloads of the package
        /// </summary>
        public List<PayloadData> PayloadDataCollection { get; set; }
        #endregion Properties
    }
}
