/*
 * Code-behind for the LED view, which sets its LedPageViewModel as DataContext; the parameterless
 * constructor passes null.
 */
using System.Windows.Controls;
using CyveZo.Fuse2.BeepsVC.ViewModels;

namespace CyveZo.Fuse2.BeepsVC.Views
{
    public partial class LEDView : ContentPresenter
    {
        public LEDView()
            : this(null)
        {

        }

        public LEDView(LedPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
