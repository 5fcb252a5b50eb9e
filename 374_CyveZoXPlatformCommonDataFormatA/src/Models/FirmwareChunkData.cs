namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Container class for a chunk of firmware data
    /// </summary>
    public class FirmwareChunkData
    {
        /// <summary>
        /// Holds one chunk of firmware data. Nothing here checks that ChunkDataLength matches the
        /// length of Data.
        /// </summary>
        public int ChunkDataLength { get; set; }
        public int DestinationAddress { get; set; }
        public bool IncludeHeader { get; set; }
        public bool IsCompressed { get; set; }
        public byte[] Data { get; set; }
    }
}
