/*
 * Pin-entry dialog view that receives its view model by injection and sets it as DataContext
 * before InitializeComponent loads the markup.
 */
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;

namespace Cyvezo.Fuse2.Instruments.Views
{
    /// <summary>
    /// Interaction logic for ReadHIPincodeVerifcationView.xaml
    /// </summary>
    public partial class ReadHIPincodeVerifcationView
    {
        public ReadHIPincodeVerifcationView(IReadHIPincodeVerificationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
