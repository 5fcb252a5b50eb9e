/*
 * Runs reconfiguration without user input. On first initialization it records the connected side
 * and checks, per ear, whether the calibration's device config differs from the product's current
 * one. It then asks the reconfiguration handler to apply the sides that differ. If no connection
 * was lost by the end, it raises the next action itself. Meanwhile the screen shows a progress
 * indicator, plus an information card when connection validation reports the calibrations exceed
 * the maximum MPO. Continue, Cancel and Exit are all disabled.
 */
using DRANOZA.Fitting.Preferences;
using System.Threading.Tasks;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
	public class ReconfigureViewModel : ExpressFitBaseViewModel, IReconfigureViewModel
	{		
		private IFittingAPIReconfigurationHandler _ReconfigurationHandler;

		private IFittingAPIConnectionValidation _ConnectionValidation;

		private IFittingAPIConnectionHandler _ConnectionHandler;
		public ReconfigureViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionValidation connectionValidation, IFittingAPIReconfigurationHandler reconfigurationHandler, IFittingAPIConnectionHandler connectionHandler)

			: base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
		{
			_ConnectionValidation = connectionValidation;
			_ReconfigurationHandler = reconfigurationHandler;
			_ConnectionHandler = connectionHandler;
		}

		public override async Task InitializeAsync()
		{
			
			// The work runs only while IsInitializedAsync is false. The flag is read from the base
			// class and is not set in this method.
			if (!IsInitializedAsync)
			{
				await base.InitializeAsync();

				// Requires a ConnectSide parameter from the previous state. It is handed to the
				// connection handler before any reconfiguration starts.
				var connectedSide = Context.Parameters["ConnectSide"].GetValueAs<EarSide>();
				await _ConnectionHandler.SetSessionConnectionStatus(connectedSide);

				// Each side is null when it is unchanged or incomplete. For example, if right
				// changed and left did not, the result is (rightProduct, null) and the handler
				// receives null for left.
				var products = GetProdcutsToReconfiguration();
				// If neither side changed, the handler is never called and the flow goes straight
				// to the lost-connection check.
				if (products.rightProduct != null || products.leftProduct != null)
				{
					await _ReconfigurationHandler.Reconfigure(products.rightProduct, products.leftProduct).ConfigureAwait(false);
				}

				// EarSide.None means no side was reported lost, so the step completes itself.
				// Otherwise no action is raised here and the screen stays where it is.
				if (_ConnectionHandler.LostConnectionSide == EarSide.None)
				{
					await Context.RaiseActionPerformed(null);
				}
			}
		}

		/// <summary>
		/// All three guards return false, so the user has no way to leave. Progress comes only from
		/// InitializeAsync raising the action.
		/// </summary>
		protected override bool CanContinue()
		{
			return false;
		}

		protected override bool CanCancel()
		{
			return false;
		}

		protected override bool CanExit()
		{
			return false;
		}

		protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
		{
			var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
			itemsViewModel.Orientation = ItemOrientation.Vertical;

			var progressViewModelContentViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
			progressViewModelContentViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Converting), true, 100, "");
			// The progress item is always added first, and the MPO card, if any, goes below it.
			itemsViewModel.AddContent(progressViewModelContentViewModel);

			// The arguments are passed left first and right second. Either calibration may be null
			// through the ?. operators.
			if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
			{
				AddMPOInteractionContents(itemsViewModel);
			}

			// With a null container the built items are not registered, and the method still
			// completes.
			if (mainContentsPerSide != null)
			{
				mainContentsPerSide.Add(EarSide.Both, itemsViewModel);
			}
			return Task.CompletedTask;
		}		
		private (IProduct rightProduct, IProduct leftProduct) GetProdcutsToReconfiguration()
		{
			IProduct rightProduct = null, leftProduct = null;
			if (ConfigurationChangedFor(RightProductInformation))
			{
				// Side effect: the product's ReconfigureDeviceConfig is set to the calibration's
				// config before it is returned, so the handler receives products that already
				// carry their target config.
				RightProductInformation.Product.ReconfigureDeviceConfig = RightProductInformation.DeviceCalibration.DeviceConfig;
				rightProduct = RightProductInformation.Product;

			}
			if (ConfigurationChangedFor(LeftProductInformation))
			{
				LeftProductInformation.Product.ReconfigureDeviceConfig = LeftProductInformation.DeviceCalibration.DeviceConfig;
				leftProduct = LeftProductInformation.Product;
			}
			return (rightProduct,leftProduct);
		}
		private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
		{
			if (itemsViewModel != null)
			{
				var button1LayoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
				button1LayoutContentViewModel.Title.Text = GetString(RuntimeStrings.DbSplTitle);

				// Uses the Progress thumbnail, matching the ongoing conversion shown above it.
				button1LayoutContentViewModel.Thumbnail.Content = ProgressStates.Progress;
				var buttonMainInfoViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
				buttonMainInfoViewModel.Text = GetString(RuntimeStrings.DbSplSupportingText);
				button1LayoutContentViewModel.Content = buttonMainInfoViewModel;

				var contentViewModel = PresentationFactory.CreateBindableContentControlViewModel(button1LayoutContentViewModel, true);
				itemsViewModel.AddContent(contentViewModel);

			}
		}
		/// <summary>
		/// Returns true only when product and calibration both exist and their configs differ by
		/// !=. A missing information object, product or calibration counts as unchanged. Without an
		/// overloaded operator, != on reference types compares identity, not contents.
		/// </summary>
		private bool ConfigurationChangedFor(ProductInformation productInformation)
		{
			bool result =false;
			if (productInformation?.Product != null && productInformation.DeviceCalibration!= null)
			{
				result = productInformation.Product.CurrentDeviceConfig != productInformation.DeviceCalibration.DeviceConfig;
			}
			return result;
		}
	private static class RuntimeStrings
		{
			public const string Converting = "4020";
			public const string Initializing = "6001";
			public const string DbSplTitle = "7602";
			public const string DbSplSupportingText = "11412";
		}
	}
}
