using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for RFT data structure
    /// </summary>
    public class RemoteFineTuningPackageData : AssignmentDataWithCertificate
    {
        /// <summary>
        /// Gets or sets the rft initial authentication package
        /// </summary>
        public string RFTInitialAuthenticationPackage { get; set; }

        /// <summary>
        /// Gets or sets the rft final authentication package
        /// </summary>
        public string RFTFinalAuthenticationPackage { get; set; }

        /// <summary>
        /// Gets or sets the Rft Type
        /// </summary>
        public RemotePackageDataTypeRFT RftType { get; set; }
    }
}
