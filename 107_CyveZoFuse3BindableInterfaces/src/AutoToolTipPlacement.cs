/*
 * Placement choices for a slider's automatic tooltip; None, declared first, is the zero value.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public enum AutoToolTipPlacement
    {
        None,
        TopLeft,
        BottomRight
    }
}
