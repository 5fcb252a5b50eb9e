/*
 * Holds one size constant, 36128, for T200 data.
 */
namespace CyveZo.Fuse2.Noah4Host;

internal static class T200Constants
{
    public const int MaxSize = 36128;
}
