/*
 * Defines GainHandleSize, where each member's value equals the number in its name, and
 * GainHandleType (Min, Mid, Max); both use Undefined as zero.
 */
namespace CyveZo.Fuse2.Fitting.Support
{
    public enum GainHandleSize
    {
        Undefined = 0,
        GainHandle17 = 17,
        GainHandle14 = 14,
        GainHandle12 = 12,
        GainHandle10 = 10,
        GainHandle9 = 9,
        GainHandle8 = 8,
        GainHandle7 = 7,
        GainHandle6 = 6,
        GainHandle4 = 4,
        GainHandle3 = 3,
        GainHandle2 = 2,
    }

    public enum GainHandleType
    {
        Undefined = 0,
        Min,
        Mid,
        Max
    }
}
