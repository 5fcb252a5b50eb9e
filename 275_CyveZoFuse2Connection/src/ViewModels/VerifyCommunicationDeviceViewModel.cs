/*
 * Shows a "verifying" progress display for both ears while checking that a communication device is
 * available. The result goes to the workflow context. For PreWeblinkDevice, the check targets the
 * device used before Weblink, or the current one if none is recorded. Any other value, including
 * null, checks the selected device. An unavailable device sets CommunicationDeviceNotAvailable in
 * the raised parameters. Continue is never allowed, and exit is blocked while a fitting dongle is
 * the current device. An update path hides the progress, shows an update dialog, ends the context,
 * and returns to the fitting session or the launch pad.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class VerifyCommunicationDeviceViewModel : ConnectionBaseViewModel, IVerifyCommunicationDeviceViewModel
    {
        #region Private class Fields

        private static class RuntimeStrings
        {
            public const string Title = "2174";
            public const string UpdateAirlink = "9810";
            public const string Update = "6733";
            public const string Cancel = "2190";
            public const string Verifying = "10439";
        }

        /// <summary>
        /// Kept separately because CanExit and InitializeAsync query the connection handler
        /// directly.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly ISystemStateService _SystemStateService;
        /// <summary>
        /// Assigned only when content is built in AddInteractionContentsForConcernedSide;
        /// HandleCommunicationDeviceUpdateAvailable hides it, so the content must exist first.
        /// </summary>
        private IBindableContentControlViewModel<CyveZo.Fuse3.Component.Interfaces.IProgressViewModel> _ProgressViewModel;
        /// <summary>
        /// Null means no particular device type was requested, which sends InitializeAsync to the
        /// selected-device check.
        /// </summary>
        private CommunicationDeviceType? _CommunicationDeviceTypeToVerify;
        #endregion

        #region Constructor and Overrides

        public VerifyCommunicationDeviceViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IFittingAPIConnectionHandler connectionHandler,
            IStatemachinePresentationFactory presentationFactory,
            ISystemStateService systemStateService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
            _SystemStateService = systemStateService;
            _CommunicationDeviceTypeToVerify = null;
        }

        public CommunicationDeviceType? CommunicationDeviceTypeToVerify
        {
            get => _CommunicationDeviceTypeToVerify;
            set => SetProperty(ref _CommunicationDeviceTypeToVerify, value);
        }

        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanExit()
        {
            // A fitting dongle blocks exit regardless of the base rule; with a null handler or any
            // other device the base decision applies.
            if (_ConnectionHandler != null && _ConnectionHandler.CurrentCommunicationDevice == CommunicationDeviceTypes.FittingDongle)
            {
                return false;
            }
            return base.CanExit();
        }
        #endregion

        #region Protected Methods

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                var progressViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
                progressViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Verifying), true);
                _ProgressViewModel = progressViewModel;
                itemsViewModel.AddContent(_ProgressViewModel);
                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        public override async Task InitializeAsync()
        {
            // The availability check runs only while IsInitializedAsync is false.
            if (!IsInitializedAsync)
            {
                // ConfigureAwait(false) lets the code after this await continue off the original
                // synchronization context.
                await base.InitializeAsync().ConfigureAwait(false);
                var isAvailable = false;

                if (CommunicationDeviceTypeToVerify == CommunicationDeviceType.PreWeblinkDevice)
                {
                    // Falls back to CurrentCommunicationDevice when no pre-Weblink device is
                    // recorded.
                    var communicationDevice = _ConnectionHandler.CommunicationDeviceBeforeWeblink ?? _ConnectionHandler.CurrentCommunicationDevice;
                    isAvailable = await _ConnectionHandler.IsCommunicationDeviceAvailableAsync(communicationDevice).ConfigureAwait(false);
                }
                else
                {
                    isAvailable = await _ConnectionHandler.IsSelectedCommunicationDeviceAvailable().ConfigureAwait(false);
                }

                // The outcome is reported in both cases, so the context always gets a result from
                // this screen.
                await HandleCommunicationDeviceAvailability(isAvailable);
            }
        }
        #endregion

        #region Private Methods

        private async Task HandleCommunicationDeviceUpdateAvailable()
        {
            CyveZoLogger.Instance.Log("Workflow:: Communication device upgrade required", Category.Info);
            // The progress display is hidden so it does not stay visible behind the update dialog.
            _ProgressViewModel.IsVisible = false;
            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.UpdateAirlink) },
                { "DialogContext", true }
            };

            // With no dialog service, the dialog is skipped and the screen still closes.
            await (CyveZoDialogService?.ShowDialogAsync("AirlinkUpdateNeededDialog", parameters) ?? Task.CompletedTask);
            await Close();
        }

        #endregion

        private Task HandleCommunicationDeviceAvailability(bool isCommunicationDeviceAvailable)
        {
            var parameters = new ParameterCollection();

            // An available device raises an empty collection; only the missing case adds a flag.
            if (!isCommunicationDeviceAvailable)
            {
                parameters.Add("CommunicationDeviceNotAvailable", true);
            }
            return Context.RaiseActionPerformed(parameters);
        }

        private async Task Close()
        {
            // The context is ended first. The app then goes to the active fitting session if one
            // exists, otherwise to the launch pad.
            await Context.RequestTermination();
            if (_SystemStateService.IsInFittingSession)
            {
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else
            {
                await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
        }
    }
}
