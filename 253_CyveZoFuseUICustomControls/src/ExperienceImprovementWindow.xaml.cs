/*
 * Hosts the experience-improvement view model in a rounded dialog. The data context is set before
 * InitializeComponent so the XAML bindings find it, and CloseDialog closes with a null result.
 */
using System.Windows;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for ExperienceImprovementWindow.xaml
    /// </summary>
    public partial class ExperienceImprovementWindow : RoundedDialog
    {
        public ExperienceImprovementWindow()
        {
            this.DataContext = new ExperienceImprovementViewModel();
            InitializeComponent();
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close(null);
        }
    }
}
