using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for metadata
    /// </summary>
    public class Metadata
    {
        /// <summary>
        /// Gets or sets the metadata header
        /// </summary>
        public PackageInformation PackageInformation { get; set; }

        /// <summary>
        /// Gets or sets the list of PayloadAssignment objects that describe all payload that is contained in the active package.
        /// </summary>
        public List<PayloadAssignment> PayloadAssignments { get; set; }

        /// <summary>
        /// Both members start non-null, so the reset methods can call into them without null
        /// checks.
        /// </summary>
        public Metadata()
        {
            PackageInformation = new PackageInformation();
            PayloadAssignments = new List<PayloadAssignment>();
        }

        #region Support Methods

        /// <summary>
        /// Method to reset metadata members
        /// </summary>
        internal void ResetData()
        {
            // Resets the header to its defaults and empties the assignment list. The list object
            // is kept, not replaced.
            PackageInformation.ResetData();
            ClearAssignments();
        }

        /// <summary>
        /// Method to reset assignment members
        /// </summary>
        internal void ClearAssignments()
        {
            PayloadAssignments.Clear();
        }

        #endregion
    }
}
