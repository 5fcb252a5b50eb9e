namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The mode for the fixed point <see cref="CyveZo.Algorithm.Dooku3.Compressor"/>.
    /// </summary>
    public enum CompressorMode
    {
        /// <summary>
        /// Compress the signal
        /// </summary>
        Compression = 0,
        /// <summary>
        /// Clip the signal at a soft limit
        /// </summary>
        SoftClippingLinear = 1,
        /// <summary>
        /// Clip the signal at a hard limit
        /// </summary>
        HardClippingLinear = 2
    }
}
