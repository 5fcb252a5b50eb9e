namespace CyveZo.Fuse.DataAccessLayer
{
    /// <summary>
    /// Constants for the location of the registry key used for development encryption.
    /// </summary>
    static internal class DevEncryptionRegistryLocation
    {
        /// <summary>
        /// Registry location read when deciding whether market files are used decrypted.
        /// </summary>
        internal const string RegistryPath = @"SOFTWARE\GN CyveZo\Fuse";
        internal const string RegistryKey = "UseDecryptedMarket";
    }
}
