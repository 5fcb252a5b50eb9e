using System.Windows.Controls;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Views;

/// <summary>
/// The combined report's clinician section list.
/// </summary>
public partial class CombinedReportClinicianView : ContentPresenter
{
	public CombinedReportClinicianView(CombinedReportClinicianViewModel viewModel)
	{
		DataContext = viewModel;
		InitializeComponent();
	}
}
