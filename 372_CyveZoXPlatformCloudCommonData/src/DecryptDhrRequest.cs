namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Encrypted DHR Data
    /// </summary>
    public class DecryptDhrRequest
    {
        /// <summary>
        /// Identifies the instrument whose encrypted DHR content is sent for decryption.
        /// </summary>
        public string Hiid { get; set; } 

        public string DhrContentPackage { get; set; }
    }    
}
