/*
 * Compression is zero; the two linear clipping modes follow as one and two.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public enum CompressorMode
    {
        Compression = 0,
        SoftClippingLinear,
        HardClippingLinear,
    }
}
