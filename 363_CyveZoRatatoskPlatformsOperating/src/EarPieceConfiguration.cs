namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    using System;

    /// <summary>
    /// Cap ear piece configuration
    /// </summary>
    public class EarPieceConfiguration
    {
        /// <summary>
        /// The vent configuration
        /// </summary>
        public byte VentConfiguration;

        /// <summary>
        /// The tube length
        /// </summary>
        public byte TubeLength;

        /// <summary>
        /// The dome size
        /// </summary>
        public byte DomeSize;

        /// <summary>
        /// Serialize the EarPiece to a byte array
        /// </summary>
        /// <returns>the byte array</returns>
        internal byte[] ToByteArray()
        {
            // Byte order is vent, tube, dome; FromString reads the same indices, so the two must
            // change together.
            return new byte[]
            {
                this.VentConfiguration,
                this.TubeLength,
                this.DomeSize
            };
        }
    }
}
