namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Heimdall5 is the zero value, so an unset codec field reads as Heimdall5.
    /// </summary>
    public enum CodecType
    {
        // Heimdall 5 Codec
        Heimdall5  = 0,

        // LC3 16khz 10 ms codec. Must be in the C interface and in the codec
        // implementation, but is not utilized in the dll.
        CODEC_LC3_16KHZ_10MS = 1,
    }
}
