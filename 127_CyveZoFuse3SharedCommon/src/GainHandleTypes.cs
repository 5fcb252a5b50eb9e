/*
 * Gain handle kinds; Undefined is 0 and therefore the default value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum GainHandleTypes
    {
        Undefined,
        Min,
        Mid,
        Max,
        AlternativeMax
    }
}
