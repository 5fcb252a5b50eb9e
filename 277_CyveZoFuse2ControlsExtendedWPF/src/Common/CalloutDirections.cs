/*
 * Names the four sides, Left, Top, Right and Bottom, used for callout placement.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF.Common
{
    public enum CalloutDirections
    {
        Left,
        Top,
        Right,
        Bottom,
    }
}
