/*
 * Four window commands valued 0 to 3; an unset field reads as Minimize.
 */
namespace CyveZo.Fuse3.Theme;

public enum WindowStates
{
    Minimize,
    RestoreDown,
    Maximize,
    Close,
}
