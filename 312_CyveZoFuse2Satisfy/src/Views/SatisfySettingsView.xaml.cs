/*
 * Code-behind for the Satisfy settings view. It sets an optional view model as DataContext, and
 * KeepAlive false lets Prism drop the view when it is navigated away.
 */
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Satisfy.ViewModels;

namespace CyveZo.Fuse2.Satisfy.Views
{
    public partial class SatisfySettingsView : ContentPresenter, IRegionMemberLifetime
    {
       
        public SatisfySettingsView() : this(null) { }

        public SatisfySettingsView(SatisfySettingsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool KeepAlive
        {
            get { return false; }
        }
    }
}
