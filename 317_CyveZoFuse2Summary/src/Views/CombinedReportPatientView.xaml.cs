using System.Windows.Controls;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Views;

/// <summary>
/// The combined report's patient section list.
/// </summary>
public partial class CombinedReportPatientView : ContentPresenter
{
	public CombinedReportPatientView(CombinedReportPatientViewModel viewModel)
	{
		DataContext = viewModel;
		InitializeComponent();
	}
}
