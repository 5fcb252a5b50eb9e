/*
 * Upper bounds with the explicit values 0, 6, 9 and 16, which a cast to int returns.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum BandQtyUpperBound
    {
        None = 0,
        Min = 6,
        Mid = 9,
        Max = 16
    }
}
