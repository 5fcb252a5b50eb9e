/*
 * An internal WPF Grid subclass that adds no members or behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse3.Material.WPF
{
    internal class DrawerGrid : Grid
    {
        public DrawerGrid()
        { }
    }
}
