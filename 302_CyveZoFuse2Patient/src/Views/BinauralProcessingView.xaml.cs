/*
 * Uses the injected view model as DataContext and, when a container is given, registers that same
 * instance in it, so later resolutions of BinauralProcessingViewModel return this view's model.
 */
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using System.Windows.Controls;
using Unity;


namespace CyveZo.Fuse2.Patient.Views
{
    public partial class BinauralProcessingView : ContentPresenter
    {
        public BinauralProcessingView() : this(null, null) { }

        public BinauralProcessingView(IUnityContainer container, BinauralProcessingViewModel viewModel)
        {
            DataContext = viewModel;
            if (container != null)
            {
                container.RegisterInstance(typeof(BinauralProcessingViewModel), viewModel);
            }
            InitializeComponent();
        }
    }
}
