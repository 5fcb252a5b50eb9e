/*
 * Shows the injected view model; KeepAlive false makes Prism remove the view from its region when
 * it is deactivated instead of keeping it.
 */
using CyveZo.Fuse2.Patient.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Patient.Views
{
    /// <summary>
    /// Interaction logic for ChangeAudiogramDialogView.xaml
    /// </summary>
    public partial class ChangeAudiogramDialogView : ContentPresenter, Prism.Regions.IRegionMemberLifetime
    {
        public ChangeAudiogramDialogView(ChangeAudiogramDialogViewModel vModel)
        {
            InitializeComponent();
            DataContext = vModel;
        }

        public bool KeepAlive => false;


    }
}
