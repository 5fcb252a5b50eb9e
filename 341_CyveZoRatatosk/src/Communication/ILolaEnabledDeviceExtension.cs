namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Information kinds
    /// </summary>
    public enum LolaInfoKind : byte
    {
        /// <summary>
        /// Cloud aes key object
        /// </summary>
        LolaSecurityCloudAesKey = 0,
        
        /// <summary>
        /// Cloud index
        /// </summary>
        LolaSecurityCloudIndex = 1,
        
        /// <summary>
        /// Hi id
        /// </summary>
        LolaSecurityHiId = 2,
        
        /// <summary>
        /// Fitting software Challenge
        /// </summary>
        LolaSecurityChallenge = 3
    }

    /// <summary>
    /// Interface definition that describes the extension with Lola capabilities to a
    /// CommunicationDevice.
    /// </summary>
    public interface ILolaEnabledDeviceExtension
    {
        /// <summary>
        /// Gets the device identittier.
        /// </summary>
        /// <param name="side">The side from which to read the identifier.</param>
        /// <returns>The device identifier.</returns>
        byte[] GetDeviceId(Side side);

        /// <summary>
        /// Allows a device to control the initialization of the Lola systems.
        /// </summary>
        /// <param name="side">The side to initialize.</param>
        void InitializeLola(Side side);

        /// <summary>
        /// Uploads the lola certificate
        /// </summary>
        /// <param name="side">The side from which to initialize the upload</param>
        /// <param name="certificate">The certificate to upload</param>
        void UploadLolaCertificate(Side side, byte[] certificate);

        /// <summary>
        /// Queries uploaded certificate type and version
        /// </summary>
        /// <param name="side">The side from which to initialize the query</param>
        LolaInfo GetLolaInfo(Side side);

        /// <summary>
        /// Gets the version and cryptographic protocol information.
        /// </summary>
        /// <param name="side">The side from which to initialize the query</param>
        LolaProtocolInfo GetLolaProtocolInfo (Side side);

        /// <summary>
        /// Reads Lola information
        /// </summary>
        /// <param name="side">The side on which to read information from</param>
        /// <param name="kind">The kind of information to read</param>
        /// <returns>The read information</returns>
        byte[] ReadLolaInfo(Side side, LolaInfoKind kind);
    }
}
