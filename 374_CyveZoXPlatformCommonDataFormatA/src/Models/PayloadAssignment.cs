using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for payload data structure
    /// </summary>
    public class PayloadAssignment : AssignmentDataWithCertificate
    {
        /// <summary>
        /// Gets or sets the index of the container in the Package's Payload Datacollection list
        /// </summary>
        public int ContainerIndex { get; set; }

        /// <summary>
        /// Gets or sets the payload type as a short
        /// </summary>
        public short PayLoadType { get; set; }
    }
}
