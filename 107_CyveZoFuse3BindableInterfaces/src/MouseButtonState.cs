/*
 * Two-value button state, with Released as 0 and so the default.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces;

public enum MouseButtonState
{
    Released,
    Pressed
}
