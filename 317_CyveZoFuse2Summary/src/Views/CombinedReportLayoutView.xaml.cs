using System.Windows.Controls;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Views;

/// <summary>
/// The combined report's layout settings.
/// </summary>
public partial class CombinedReportLayoutView : ContentPresenter
{
	public CombinedReportLayoutView(CombinedReportLayoutViewModel viewModel)
	{
		DataContext = viewModel;
		InitializeComponent();
	}
}
