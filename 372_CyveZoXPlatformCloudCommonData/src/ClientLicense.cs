using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// License issued to one client type; IsRenewal marks whether it renews an earlier license.
    /// </summary>
    public class ClientLicense
    {
        /// <summary>
        /// Gets or sets the type of the client.
        /// </summary>
        /// <value>The type of the client.</value>
        public ClientID ClientID { get; set; }

        /// <summary>
        /// Gets or sets the license.
        /// </summary>
        /// <value>The license.</value>
        public string License { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CyveZo.XPlatform.CloudCommonData.ClientLicense"/> is renewal.
        /// </summary>
        /// <value><c>true</c> if is renewal; otherwise, <c>false</c>.</value>
        public bool IsRenewal { get; set; }
    }   
}
