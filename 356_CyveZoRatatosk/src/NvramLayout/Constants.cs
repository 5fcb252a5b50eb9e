namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Sizes shared by the layout items.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The number of bytes of a Guid.
        /// </summary>
        public const int SizeOfGuid = 16;

        /// <summary>
        /// The bytes of the default certificate a certificate layout item holds until one is written.
        /// </summary>
        public static readonly byte[] EmptyCertificate = new FirmwareCertificate().ToBytes();
    }
}
