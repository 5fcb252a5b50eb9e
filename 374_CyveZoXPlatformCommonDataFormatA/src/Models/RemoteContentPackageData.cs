using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for Remote content data structure
    /// </summary>
    public class RemoteContentPackageData : AssignmentData
    {
        /// <summary>
        /// Gets or sets the remoteContentType
        /// </summary>
        public RemotePackageDataTypeContent RemoteContentType { get; set; }
    }
}
