/*
 * Code-behind for the instrument restore view: it binds the injected view model as DataContext,
 * and KeepAlive false lets Prism remove it when deactivated.
 */
using Prism.Regions;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Instruments.Views
{
    public partial class RestoreInstrumentView : IRegionMemberLifetime
    {
        public bool KeepAlive { get { return false; } }

        public RestoreInstrumentView(IRestoreInstrumentViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
