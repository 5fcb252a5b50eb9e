/*
 * Code-behind for a Prism region view bound to AddSummarySectionsViewModel. KeepAlive false lets
 * the region remove it when deactivated, and the parameterless constructor binds null.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;

namespace CyveZo.Fuse2.Summary.Views;

public partial class AddSummarySectionsView : ContentPresenter, IRegionMemberLifetime
{
	#region Constructors

	public AddSummarySectionsView() : this(null) {}

	public AddSummarySectionsView(ViewModels.AddSummarySectionsViewModel viewModel)
	{
		DataContext = viewModel;
		InitializeComponent();
	}

	#endregion



	public bool KeepAlive => false;
}
