using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// The shell's hamburger menu: lists the menu items it is given, in their order.
    /// </summary>
    public class HamburgerMenu : ItemsControl
    {
    }
}
