namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines buffer sizes for firmware.
    /// </summary>
    public enum FirmwareBufferModule
    {
        /// <summary>
        /// Linear buffer.
        /// </summary>
        Linear = 0x0000,

        /// <summary>
        /// Buffer size of 4.
        /// </summary>
        Mod4 = 0x1000,

        /// <summary>
        /// Buffer size of 8.
        /// </summary>
        Mod8 = 0x2000,

        /// <summary>
        /// Buffer size of 16.
        /// </summary>
        Mod16 = 0x3000,

        /// <summary>
        /// Buffer size of 32.
        /// </summary>
        Mod32 = 0x4000,

        /// <summary>
        /// Buffer size of 64.
        /// </summary>
        Mod64 = 0x5000,

        /// <summary>
        /// Buffer size of 128.
        /// </summary>
        Mod128 = 0x6000,

        /// <summary>
        /// Buffer size of 256.
        /// </summary>
        Mod256 = 0x7000,

        /// <summary>
        /// Mask for the buffer module bits.
        /// </summary>
        Mask = 0xF000,

        /// <summary>
        /// Mask for the remaining bits.
        /// </summary>
        MaskN = 0x0FFF,
    }
}
