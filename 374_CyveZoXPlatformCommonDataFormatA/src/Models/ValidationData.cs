using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for validation data of the package
    /// </summary>
    public class ValidationData
    {
        /// <summary>
        /// Gets or sets the metadata hashes collection
        /// </summary>
        public List<string> MetadataHashes { get; set; }

        /// <summary>
        /// Gets or sets the payload hashes collection
        /// </summary>
        public List<string> PayloadHashes { get; set; }

        #region Constructors
        public ValidationData()
        {
            ResetData();
        }
        #endregion Constructors

        #region Support Methods

        /// <summary>
        /// Method to reset validation data members
        /// </summary>
        internal void ResetData()
        {
            // After a reset both lists are null, not empty. That includes a freshly constructed
            // instance, so callers must handle null.
            if (MetadataHashes != null)
            {
                MetadataHashes.Clear();
                MetadataHashes = null;
            }
            if (PayloadHashes != null)
            {
                PayloadHashes.Clear();
                PayloadHashes = null;
            }
        }

        #endregion
    }
}
