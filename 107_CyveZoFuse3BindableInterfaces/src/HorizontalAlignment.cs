/*
 * Horizontal alignment choices for framework element view models; Left is the zero value.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }
}
