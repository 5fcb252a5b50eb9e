namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for a data payload of a package
    /// </summary>
    public class PayloadData
    {
        /// <summary>
        /// Gets or sets the index of the container
        /// </summary>
        public int ContainerIndex { get; set; }

        /// <summary>
        /// Gets or sets the rft initial authentication package
        /// </summary>
        public string RFTInitialAuthenticationPackage { get; set; }

        /// <summary>
        /// Gets or sets the rft final authentication package
        /// </summary>
        public string RFTFinalAuthenticationPackage { get; set; }

        /// <summary>
        /// Gets or sets the raw data of the payload
        /// </summary>
        public string RawData { get; set; }
    }
}
