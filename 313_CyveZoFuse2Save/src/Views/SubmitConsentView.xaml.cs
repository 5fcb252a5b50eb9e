using System.Windows.Controls;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// The save flow's SubmitConsent screen: its view model's content, shown in SaveMainRegion.
    /// </summary>
    public partial class SubmitConsentView : ContentPresenter
    {
        public SubmitConsentView(ISubmitConsentViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
