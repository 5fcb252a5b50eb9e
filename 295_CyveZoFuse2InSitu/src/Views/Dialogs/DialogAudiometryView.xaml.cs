using System.Windows.Controls;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogAudiometryView.xaml
    /// </summary>
    public partial class DialogAudiometryView : ContentPresenter
    {
        public DialogAudiometryView(DialogAudiometryViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
