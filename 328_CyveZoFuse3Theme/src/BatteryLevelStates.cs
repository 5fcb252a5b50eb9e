/*
 * Seven battery levels, None through Six, valued 0 to 6 in order.
 */
namespace CyveZo.Fuse3.Theme;

public enum BatteryLevelStates
{
    None,
    One,
    Two,
    Three,
    Four,
    Five,
    Six
}
