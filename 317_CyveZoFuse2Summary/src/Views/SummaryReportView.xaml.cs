/*
 * Binds the summary report view model as DataContext, and KeepAlive false lets Prism remove the
 * view from its region once it is deactivated.
 */
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class SummaryReportView : IRegionMemberLifetime
    {
        public SummaryReportView() 
            : this(viewModel:null)
        {
        }

        public SummaryReportView(SummaryReportViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool KeepAlive => false;
    }
}
