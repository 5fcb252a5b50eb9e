/*
 * Lower bounds with the explicit values 0, 1, 7 and 10, which a cast to int returns.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum BandQtyLowerBound
    {
        None = 0,
        Min = 1,
        Mid = 7,
        Max = 10
    }
}
