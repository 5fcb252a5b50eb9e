/*
 * Names the kinds of gain handle and the two directions of a gain change.
 */
namespace CyveZo.Fuse2.GainAdjustment.Support;

public enum GainHandleType
{
    Undefined,
    Min,
    Mid,
    Max,
}

public enum ChangeType
{
    Increase,
    Decrease,
}
