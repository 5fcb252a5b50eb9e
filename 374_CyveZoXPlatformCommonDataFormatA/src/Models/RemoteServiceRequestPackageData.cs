using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for RSR data structure
    /// </summary>
    public class RemoteServiceRequestPackageData : AssignmentData
    {
        /// <summary>
        /// Gets or sets the RsrType
        /// </summary>
        public RemotePackageDataTypeRSR RsrType { get; set; }
    }
}
