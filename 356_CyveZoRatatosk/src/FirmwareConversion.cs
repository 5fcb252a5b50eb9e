/*
 * Three firmware conversion kinds, with Stripped as the zero default.
 */
namespace CyveZo.Ratatosk
{
    public enum FirmwareConversion
    {
        Stripped = 0,
        Xlf = 1,
        Clf = 2
    }
}
