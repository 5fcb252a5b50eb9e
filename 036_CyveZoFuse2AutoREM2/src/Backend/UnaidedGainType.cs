/*
 * Lists whether unaided gain is predicted, measured or undefined.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public enum UnaidedGainType
    {
        Undefined,
        Predicted,
        Measured,
    }
}
