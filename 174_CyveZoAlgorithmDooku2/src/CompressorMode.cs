namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines compressor modes.
    /// </summary>
    public enum CompressorMode
    {
        /// <summary>
        /// The compressor is set to compression mode.
        /// </summary>
        Compression = 0,

        /// <summary>
        /// The compressor is set to soft clipping.
        /// </summary>
        SoftClippingLinear = 1,

        /// <summary>
        /// The compressor is set to hard clipping.
        /// </summary>
        HardClippingLinear = 2
    }
}
