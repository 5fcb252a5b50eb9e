using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for data structures for RFT/RSR packages
    /// </summary>
    public class RemoteFineTuningPackageUploadData
    {
        /// <summary>
        /// Gets or sets the store id
        /// </summary>
        public string StoreId { get; set; }

        /// <summary>
        /// Gets or sets the last fitted id
        /// </summary>
        public uint LastFittedID { get; set; }

        /// <summary>
        /// Gets or sets the patient id
        /// </summary>
        public string PatientID { get; set; }

        /// <summary>
        /// Gets or sets the Jallerix patient id
        /// </summary>
        public int JALLERIXPatientID { get; set; }

        /// <summary>
        /// Gets or sets the Jallerix brand label
        /// </summary>
        public string JALLERIXBrandLabel { get; set; }

        /// <summary>
        /// Gets or sets the Jallerix version
        /// </summary>
        public string JALLERIXVersion { get; set; }

        /// <summary>
        /// Gets or sets the Jallerix patient guid
        /// </summary>
        public string JALLERIXPatientGUID { get; set; }

        /// <summary>
        /// Gets or sets whether the patient is a Noah patient
        /// </summary>
        public bool IsNoahPatient { get; set; }

        /// <summary>
        /// Gets or sets the rsr id
        /// </summary>
        public string RSRID { get; set; }

        /// <summary>
        /// Gets or sets the data package
        /// </summary>
        public string PackageData { get; set; }

        /// <summary>
        /// Gets or sets the session notes of the package
        /// </summary>
        public string SessionNotes { get; set; }

        /// <summary>
        /// Gets or sets the RFT subtype
        /// </summary>
        public RFTSubType RFTSubType { get; set; }
    }
}
