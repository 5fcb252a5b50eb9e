/*
 * Tick placement, numbered from zero, so an unset value is None.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces;

public enum TickPlacement
{
    None,
    TopLeft,
    BottomRight,
    Both
}
