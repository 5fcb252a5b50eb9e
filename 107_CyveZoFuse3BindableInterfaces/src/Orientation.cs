/*
 * Layout direction, with Horizontal as 0 and so the default when unset.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces;

public enum Orientation
{
    Horizontal,
    Vertical
}
