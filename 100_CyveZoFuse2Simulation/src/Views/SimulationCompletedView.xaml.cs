using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Simulation.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Simulation.Views
{
    /// <summary>
    /// A screen of the simulation flow, shown in the region its state names; its view model builds the
    /// screen's content.
    /// </summary>
    public partial class SimulationCompletedView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public SimulationCompletedView(ISimulationCompletedViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
