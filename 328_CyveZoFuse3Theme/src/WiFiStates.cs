/*
 * Five signal levels, None through Four, valued 0 to 4 in order.
 */
namespace CyveZo.Fuse3.Theme;

public enum WiFiStates
{
    None,
    One,
    Two,
    Three,
    Four
}
