namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Defines the available circular buffer modules.
    /// </summary>
    public enum FirmwareBufferModule
    {
        /// <summary>
        /// A std. linear buffer
        /// </summary>
        Linear = 0x0,

        /// <summary>
        /// A circular buffer of modulus 4
        /// </summary>
        Mod4 = 0x1000,

        /// <summary>
        /// A circular buffer of modulus 8
        /// </summary>
        Mod8 = 0x2000,

        /// <summary>
        /// A circular buffer of modulus 16
        /// </summary>
        Mod16 = 0x3000,

        /// <summary>
        /// A circular buffer of modulus 32
        /// </summary>
        Mod32 = 0x4000,

        /// <summary>
        /// A circular buffer of modulus 64
        /// </summary>
        Mod64 = 0x5000,

        /// <summary>
        /// A circular buffer of modulus 128
        /// </summary>
        Mod128 = 0x6000,

        /// <summary>
        /// A circular buffer of modulus 256
        /// </summary>
        Mod256 = 0x7000,

        /// <summary>
        /// Bit mask
        /// </summary>
        Mask = 0xF000,

        /// <summary>
        /// Bit not mask
        /// </summary>
        MaskN = 0x0FFF
    }
}
