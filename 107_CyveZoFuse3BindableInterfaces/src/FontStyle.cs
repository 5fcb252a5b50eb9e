/*
 * Font style choices used by text view models; Normal is the zero value.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public enum FontStyle
    {
        Normal,
        Oblique,
        Italic
    }
}
