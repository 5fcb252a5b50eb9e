/*
 * Code-behind for a user control that adds no behavior; its constructor only builds the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for BeepsAndVC.xaml
    /// </summary>
    public partial class BeepsAndVC : UserControl
    {

        public BeepsAndVC()
        {
            InitializeComponent();
        }
    }
}
