namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The algorithm that checks the integrity of a layout item's data. The value is the byte stored
    /// after the length header when the item includes it.
    /// </summary>
    public enum IntegrityCheckAlgorithm : byte
    {
        /// <summary>The 16-bit CRC every layout item uses by default.</summary>
        Crc16 = 0,

        /// <summary>A SHA3-256 digest.</summary>
        SHA3_256 = 1
    }
}
