/*
 * Code-behind for a user control that only loads its XAML content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar.Animation
{
    /// <summary>
    /// Interaction logic for Program.xaml
    /// </summary>
    public partial class Program : UserControl
    {
        public Program()
        {
            InitializeComponent();
        }
    }
}
