using System.Windows.Controls;

namespace CyveZo.Fuse3.Material.Views.Dialogs
{
    /// <summary>
    /// The dialog view shown under the name "ProgressView"; its view model is the dialogs' ProgressViewModel.
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
