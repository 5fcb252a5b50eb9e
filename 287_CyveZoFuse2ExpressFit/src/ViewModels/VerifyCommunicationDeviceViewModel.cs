/*
 * Shows a progress indicator while the selected communication device is checked, then steers the
 * workflow by what the connection handler reports. InitializeAsync runs its checks once: when the
 * device is both available and has an update available, an update dialog is shown on the
 * application dispatcher and the workflow is then terminated; in every other case it raises the
 * action performed, flagging a missing device. The progress item built in
 * AddInteractionContentsForConcernedSide is hidden by the dialog handlers, so it must exist before
 * they run. Continue is always disabled, and exit is blocked while the fitting dongle is the
 * current device.
 */
namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using global::Prism.Commands;
    using global::Prism.Services.Dialogs;
    using CyveZo.Fuse2.ContextClient;
    using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StateMachineCore;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Controls.Extended.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.Logging;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Logging.Interfaces;

    public class VerifyCommunicationDeviceViewModel : ExpressFitBaseViewModel, IVerifyCommunicationDeviceViewModel
    {
        #region Private Readonly

        /// <summary>
        /// Kept for the device queries in CanExit and InitializeAsync.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly ISystemStateService _SystemStateService;

        #endregion

        #region Private Fields
        /// <summary>
        /// Created in AddInteractionContentsForConcernedSide and hidden by both dialog handlers; it
        /// stays null until that method has run with a non-null content collection.
        /// </summary>
        private IBindableContentControlViewModel<CyveZo.Fuse3.Component.Interfaces.IProgressViewModel> _ProgressViewModel;
        #endregion


        #region Constructor

        public VerifyCommunicationDeviceViewModel(
            IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService, 
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IFittingAPIConnectionHandler connectionHandler,
            IStatemachinePresentationFactory presentationFactory) : base(stringService, cyvezoDialogService, screenLayout,sideContentProvider, presentationFactory, connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
        }

        #endregion

        /// <summary>
        /// The user can never continue from this screen; the workflow moves on only through a
        /// raised action or a termination request.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanExit()
        {
            // Exit is refused only while the fitting dongle is the current device; any other
            // device, or a null handler, falls back to the base rule.
            if (_ConnectionHandler != null && _ConnectionHandler.CurrentCommunicationDevice == CommunicationDeviceTypes.FittingDongle)
            {
                return false;
            }
            return base.CanExit();
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Horizontal;
                
                _ProgressViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
                _ProgressViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Verifying), true, 100d, "");

                itemsViewModel.AddContent(_ProgressViewModel);
                
                // A single horizontal group registered for Both sides, so one progress indicator
                // is shown for the two ears rather than one per ear.
                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        #region IBaseViewModel

        /// <summary>
        /// Performs initialization for the dialog view model
        /// </summary>
        /// <returns>A task object indicating initialization is complete</returns>
        public async override Task InitializeAsync()
        {
            // Guards against a repeated call running the device checks again and raising a second
            // action.
            if (!IsInitializedAsync)
            {
                // With ConfigureAwait(false) the code after this await may run off the UI thread,
                // which is why the dialog path below is marshalled back to the application
                // dispatcher.
                await base.InitializeAsync().ConfigureAwait(false);
                // Back is removed so the user cannot leave while verification is in progress.
                ScreenLayout.FooterViewModel.RemoveFooterItem("Back");
                bool isCommunicationDeviceAvailable = await _ConnectionHandler.IsSelectedCommunicationDeviceAvailable().ConfigureAwait(false);
                // The value is whether a device update is available, whatever the local name
                // suggests.
                bool isCommunicationDeviceSupported = await _ConnectionHandler.IsCommunicationDeviceUpdateAvailable().ConfigureAwait(false);
                // An available device with an update takes the dialog path; an available device
                // without one raises the action with no flags; an unavailable device raises it
                // with the not-available flag.
                if (isCommunicationDeviceAvailable && isCommunicationDeviceSupported)
                {
                    var box = Application.Current as System.Windows.Application;
                    // The lambda becomes an async void Action, so the awaited dispatcher operation
                    // finishes once the handler reaches its first await, not when the dialog
                    // closes.
                    await box.Dispatcher.BeginInvoke(new Action(async () =>
                       {
                           await HandleCommunicationDeviceUpdateAvailable();
                       }), System.Windows.Threading.DispatcherPriority.Send);
                    return;
                }
                else
                {
                    await HandleCommunicationDeviceAvailability(isCommunicationDeviceAvailable);
                }                
            }
        }

        #endregion IBaseViewModel

        #region Private Methods

        /// <summary>
        /// Hides the progress, logs, shows the update dialog with DialogContext true, and then
        /// terminates the workflow; a null dialog service skips straight to termination.
        /// </summary>
        private async Task HandleCommunicationDeviceUpdateAvailable()
        {
            CyveZoLogger.Instance.Log("Workflow:: Communication device upgrade required", Category.Debug);
            _ProgressViewModel.IsVisible = false;
            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.UpdateAirlink) },
                { "DialogContext", true }
            };

            await (CyveZoDialogService?.ShowDialogAsync("AirlinkUpdateNeededDialog", parameters, true, null) ?? Task.CompletedTask);
            await Close();
        }

        /// <summary>
        /// Differs from the update handler only by passing DialogContext false and by not logging.
        /// </summary>
        private async Task HandleCommunicationDeviceNotSupported()
        {
            _ProgressViewModel.IsVisible = false;
            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.UpdateAirlink) },
                // Do not pass in any context, because dialog can exists many places    
                { "DialogContext", false }
            };

            await (CyveZoDialogService?.ShowDialogAsync("AirlinkUpdateNeededDialog", parameters, true, null) ?? Task.CompletedTask);
            await Close();
        }

        /// <summary>
        /// The parameter collection is empty when the device is available, and carries
        /// CommunicationDeviceNotAvailable set to true when it is not, so the next state can branch
        /// on it.
        /// </summary>
        private Task HandleCommunicationDeviceAvailability(bool isCommunicationDeviceAvailable)
        {
            ParameterCollection parameters = new ParameterCollection();
            if(!isCommunicationDeviceAvailable)
                parameters.Add("CommunicationDeviceNotAvailable", true);           

            return Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Ends the workflow through the context instead of raising an action performed.
        /// </summary>
        private Task Close()
        {
            return Context.RequestTermination();
        }
       
        #endregion
        /// <summary>
        /// Runtime string ID’s are only used in the state machine and not in connected content.
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// String ID for AirLink Dialog Title
            /// </summary>
            public const string Title = "2174";

            /// <summary>
            /// String ID for Update AirLink Device
            /// </summary>
            public const string UpdateAirlink = "9810";

            /// <summary>
            /// String ID for Update button
            /// </summary>
            public const string Update = "6733";

            /// <summary>
            /// String ID for Cancel button
            /// </summary>
            public const string Cancel = "2190";

            /// <summary>
            /// String id for "Confirming"
            /// Replacement String: 'Confirming'
            /// </summary>
            public const string Verifying = "10439";
        }
    }
}
