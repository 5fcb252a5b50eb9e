/*
 * Two values: Norm32 is zero and Norm64 is one.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public enum ClogType
    {
        Norm32 = 0,
        Norm64
    }
}
