/*
 * Code-behind for a user control without logic of its own; its constructor only builds the content
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for Personalization.xaml
    /// </summary>
    public partial class Personalization : UserControl
    {
        public Personalization()
        {
            InitializeComponent();
        }
    }
}
