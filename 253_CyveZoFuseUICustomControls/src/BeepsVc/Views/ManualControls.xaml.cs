/*
 * Code-behind for a user control with no logic of its own; constructing it only loads the layout
 * declared in its XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for ManualControls.xaml
    /// </summary>
    public partial class ManualControls : UserControl
    {
        public ManualControls()
        {
            InitializeComponent();
        }
    }
}
