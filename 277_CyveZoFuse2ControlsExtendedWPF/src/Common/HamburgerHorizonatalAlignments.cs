/*
 * Offers two horizontal choices, Left or Right, with Left as the zero default.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF.Common
{
    public enum HamburgerHorizonatalAlignments
    {
        Left,
        Right,
    }
}
