/*
 * Hosts the ADL report view and lets its view model build the report into the view's programs
 * list. The view model becomes the DataContext before InitializeComponent, so bindings resolve
 * against it from the start. On the first Loaded event, the code finds the first ItemsControl
 * below the presenter's first visual child. It initializes the view model and hands that
 * ItemsControl to GenerateReportAction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Patient.Views.DataLogging
{
	/// <summary>
	/// Interaction logic for ADL Report
	/// </summary>
	public partial class ADLReportView : ContentPresenter
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="vModel">view model</param>
		public ADLReportView(ADLReportViewModel vModel)
		{
			DataContext = vModel;
			InitializeComponent();
		}
		private void OnContentPresenterLoaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing makes the report generation run only once, even if the view is loaded
			// again.
			Loaded -= OnContentPresenterLoaded;

			var contentPresenterControl = (FrameworkElement)sender;
			ItemsControl programsItemsControl = GetProgramsItemsControl(contentPresenterControl);

			ADLReportViewModel viewModel = (ADLReportViewModel)DataContext;
			// Initialize runs before the report action, so the action sees an initialized view
			// model.
			viewModel.Initialize();

			viewModel?.GenerateReportAction?.Invoke(programsItemsControl);
		}
		private ItemsControl GetProgramsItemsControl(FrameworkElement itemsControlItemI)
		{
			ItemsControl programsItemsControl = null;
			if (itemsControlItemI != null)
			{
				// Searches below the first visual child, which is the presenter's displayed
				// content; FindChild may yield null, and that null is passed on to the action.
				var childDependencyObject = VisualTreeHelper.GetChild(itemsControlItemI, 0);
				programsItemsControl = VisualTreeHelpers.FindChild<ItemsControl>(childDependencyObject);
			}

			return programsItemsControl;
		}
	}
}
