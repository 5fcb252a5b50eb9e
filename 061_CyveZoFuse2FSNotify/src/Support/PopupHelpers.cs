using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CyveZo.Fuse2.FSNotify.ViewModels;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.FSNotify.Support;

/// <summary>
/// Opens a message's popups (remove, release notes, close-the-program warning) under the element
/// clicked, each showing its view model and open while the view model is.
/// </summary>
public static class PopupHelpers
{
	public static void OpenRemoveMessageWindow(MessageViewModel message, object placementTarget)
	{
		var viewModel = new RemoveMessageViewModel(message);
		Open(viewModel, placementTarget);
		viewModel.IsOpen = true;
	}

	public static void OpenRFUpdateWindow(MessageViewModel message, object placementTarget, ICyveZoLogger logger)
	{
		var viewModel = new RFUpdateWindowViewModel(message, logger);
		Open(viewModel, placementTarget);
		viewModel.IsOpen = true;
	}

	public static void OpenWarnCloseWindow(MessageViewModel message, object placementTarget)
	{
		var viewModel = new WarnCloseViewModel(message);
		Open(viewModel, placementTarget);
		viewModel.IsOpen = true;
	}

	private static void Open(BaseViewModel viewModel, object placementTarget)
	{
		var popup = new Popup
		{
			DataContext = viewModel,
			PlacementTarget = placementTarget as UIElement,
			Placement = PlacementMode.Bottom,
			Child = new ContentPresenter { Content = viewModel }
		};
		popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Mode = BindingMode.TwoWay });
	}
}
