using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// JSON Request ModelRenewModel and DecryptDhrModel will inherit from
    /// </summary>
    public abstract class ClientLicenseRequestModel
    {
        /// <summary>
        /// Client calling service endpoint
        /// </summary>
        public abstract ClientID ClientID { get; }     

        /// <summary>
        /// Identity of the requester, together with the hardware the license is bound to.
        /// </summary>
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string HardwareID { get; set; }
    }
}
