using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for RFU data structure
    /// </summary>
    public class RemoteFirmwareUpdatePackageData : AssignmentDataWithCertificate
    {
        /// <summary>
        /// Gets or sets the RFU Type
        /// </summary>
        public RemotePackageDataTypeRFU RfuType { get; set; }
    }
}
