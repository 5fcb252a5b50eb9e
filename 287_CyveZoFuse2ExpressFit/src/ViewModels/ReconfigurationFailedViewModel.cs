/*
 * Shows a fixed failure screen after reconfiguration fails. The screen holds one card in a
 * vertical list, with an error thumbnail, a localized title and a supporting text, registered for
 * both ears. Initialization runs the base setup and then removes the Back footer item. Continue
 * logs a debug line and raises the state machine's action with no parameters.
 */
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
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
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
	public class ReconfigurationFailedViewModel : ExpressFitBaseViewModel, IReconfigurationFailedViewModel
	{		
		public ReconfigurationFailedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler)
			: base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
		{			
		}

		public override async Task InitializeAsync()
		{
			await base.InitializeAsync();
			// This runs after the base call has set up the footer, so the Back item it created is
			// taken off again and the user cannot step back from this screen.
			this.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
		}

		protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
		{
			// With a null container nothing is built, and a completed task is still returned, so
			// callers that await it finish at once.
			if (interactionContentsPerSide != null)
			{
				var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
				itemsViewModel.Orientation = ItemOrientation.Vertical;
				AddInteractionContents(itemsViewModel);
				// The card is registered once under EarSide.Both rather than as one entry per ear.
				interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
			}

			return Task.CompletedTask;
		}

		protected override Task OnContinue()
		{
			CyveZoLogger.Instance.Log("Workflow:: Continue from Reconfiguration failed screen", Category.Debug);
			// Null parameters: the next state gets only the signal that the user moved on, with no
			// data from this screen.
			return Context.RaiseActionPerformed(null);
		}
		private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
		{
			if (itemsViewModel != null)
			{
				// The card is built in nested steps: an information layout with its title and
				// thumbnail set, a text view model as its body, and then a bindable wrapper that
				// the items list can hold.
				var button1LayoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
				button1LayoutContentViewModel.Title.Text = GetString(RuntimeStrings.Title);

				button1LayoutContentViewModel.Thumbnail.Content = ProgressStates.Error;
				var buttonMainInfoViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
				buttonMainInfoViewModel.Text = GetString(RuntimeStrings.SupportingText);
				button1LayoutContentViewModel.Content = buttonMainInfoViewModel;

				var contentViewModel = PresentationFactory.CreateBindableContentControlViewModel(button1LayoutContentViewModel, true);
				itemsViewModel.AddContent(contentViewModel);
			}
		}
		/// <summary>
		/// These are lookup keys passed to GetString. The text shown is whatever the string service
		/// maps them to.
		/// </summary>
		private static class RuntimeStrings
		{
			public const string Title = "3370";
			public const string SupportingText = "4131";
		}
	}
}
