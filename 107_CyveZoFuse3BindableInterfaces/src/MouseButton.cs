/*
 * Identifies a mouse button, numbered from zero in order, Left being 0.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces;

public enum MouseButton
{
    Left,
    Middle,
    Right,
    XButton1,
    XButton2
}
