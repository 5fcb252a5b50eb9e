/*
 * Code-behind that, on first load, looks for an ItemsControl inside the presenter's content and
 * hands it to the view model's GenerateReportAction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Summary.Views;

public partial class CombinedReportGeneratedView : ContentPresenter
{
	#region Constructors

	public CombinedReportGeneratedView(CombinedReportGeneratedViewModel viewModel)
	{
		DataContext = viewModel;
		InitializeComponent();
	}

	#endregion



	private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
	{
		// Unsubscribing first means report generation runs only once, even if the view is loaded
		// again.
		Loaded -= ContentPresenter_Loaded;

		var containingContentPresenter = (FrameworkElement) sender;
		var itemsControl = GetProgramsItemsControl(containingContentPresenter);

		var dataModel = (CombinedReportGeneratedViewModel?) DataContext;
		dataModel?.GenerateReportAction?.Invoke(itemsControl);
	}

	private ItemsControl GetProgramsItemsControl(FrameworkElement itemsControlItemI)
	{
		ItemsControl result = null;

		if (itemsControlItemI != null)
		{
			// GetChild throws if the presenter has no visual child yet. Whatever FindChild
			// returns, including null, is what GenerateReportAction receives.
			DependencyObject itemsControlItem = VisualTreeHelper.GetChild(itemsControlItemI, 0);
			result = VisualTreeHelpers.FindChild<ItemsControl>(itemsControlItem);
		}

		return result;
	}
}
