/*
 * Offers two vertical choices, Top or Bottom, with Top as the zero default.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF.Common
{
    public enum HamburgerVerticalAlignments
    {
        Top,
        Bottom,
    }
}
