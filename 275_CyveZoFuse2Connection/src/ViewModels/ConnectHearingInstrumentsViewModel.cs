/*
 * Shows a progress screen while hearing instruments connect, then reports the outcome once through
 * the context. InitializeAsync runs base initialization, which supplies the simulated side from
 * InitializeParametersAsync, and then awaits ConnectHearingInstruments. That method calls the
 * connection handler and shows a dialog when the result is TsgTurnedOff. On success it updates
 * session connection state and pin validity. Any failure result or exception stores
 * ConnectionFailed in _Parameters, and InitializeAsync raises that collection as the screen's
 * single action. On success the collection is raised empty.
 */
using CyveZo.Fuse2.Connection.Common;
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectHearingInstrumentsViewModel : ConnectionBaseViewModel, IConnectHearingInstrumentsViewModel
    {
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        /// <summary>
        /// Collects the outcome and is raised once at the end of InitializeAsync; both failure
        /// paths write ConnectionFailed into it.
        /// </summary>
        private readonly ParameterCollection _Parameters;
        /// <summary>
        /// Stays None unless the context carries a SimulateSide parameter; a non-None value
        /// switches on the one-side simulation step after a successful connect.
        /// </summary>
        private EarSide _SimulateSide;

        public ConnectHearingInstrumentsViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider,
            ISystemStateService systemStateService, IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIReconfigurationHandler reconfigurationHandler, IFittingAPILockUnlockHandler lockUnlockHandler, IFittingAPIConnectionValidation connectionValidation,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
            _ConnectionValidation = connectionValidation;
            _SessionHandler = sessionHandler;
            _ReconfigurationHandler = reconfigurationHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _Parameters = new();
        }

        /// <summary>
        /// Builds a footnote item with a warning thumbnail, a title and supporting text, and
        /// appends it below the progress indicator in the given vertical list.
        /// </summary>
        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                var titlePart = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Footnote);
                titlePart!.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                titlePart.Thumbnail.Content = ProgressStates.Warning;

                var textPart = PresentationFactory.CreateTextViewModel();
                textPart.Text = GetString(RuntimeStrings.DbSplSupportingText);
                titlePart.Content = textPart;

                var item = PresentationFactory.CreateBindableContentControlViewModel(titlePart);
                itemsViewModel.AddContent(item);
            }
        }

        /// <summary>
        /// Runs inside InitializeAsync's try block, so an exception from any step here, including
        /// those after a successful connect, ends up as ConnectionFailed.
        /// </summary>
        private async Task ConnectHearingInstruments()
        {
            CyveZoLogger.Instance.Log($"Workflow:: Connecting screen", Category.Info);

            var result = await _ConnectionHandler.ConnectHearingInstrumentsAsync().ConfigureAwait(false);
            switch (result)
            {
                // Once the dialog task completes, a TSG turned-off result is treated as a success
                // and goes on to the same post-connect steps.
                case CommunicationStatusMessage.TsgTurnedOff:
                    await HandleTSGTurnedOff();
                    result = CommunicationStatusMessage.Success;
                    break;
                default:
                    break;
            }

            // Order matters: the simulation step sets the opposite side's status before
            // reconciliation checks both sides, and the pin flag for ConcernedSide is cleared
            // before the other side's flag is set true.
            if (result == CommunicationStatusMessage.Success)
            {
                await HandleOneSideSimulation();
                await ReconcileActiveProductState();
                ClearPinCodeValidSide();
                HandleDeviceNotLockedByPinCode();
            }
            else
            {
                // Every result other than Success, after the TSG remapping, lands here.
                _Parameters.Add(ConnectionParameter.ConnectionFailed, true);
            }

        }

        private void ClearPinCodeValidSide()
        {
            _LockUnlockHandler.SetIsPinValid(ConcernedSide, false);
        }

        /// <summary>
        /// Asks the validation service which side to validate for ConcernedSide, takes the opposite
        /// of that side, and marks it pin-valid. If that side equals ConcernedSide, this overrides
        /// the false set just before.
        /// </summary>
        private void HandleDeviceNotLockedByPinCode()
        {
            EarSide connectSide = EarSideExtentions.ReturnOppositeSide(_ConnectionValidation.GetValidatePinCodeSide(ConcernedSide, ConcernedSide));
            _LockUnlockHandler.SetIsPinValid(connectSide, true);
        }

        /// <summary>
        /// With a simulated side set, the opposite side gets a session connection status and the
        /// simulated side is flagged as a session mismatch. With None, nothing happens.
        /// </summary>
        private async Task HandleOneSideSimulation()
        {
            if (_SimulateSide != EarSide.None)
            {
                await _ConnectionHandler.SetSessionConnectionStatus(EarSideExtentions.ReturnOppositeSide(_SimulateSide));
                _SessionHandler.SetActiveProductsStateForSessionMisMatch(_SimulateSide);
            }
        }

        /// <summary>
        /// Checks right, then left. A side is updated only if the handler reports it connected and
        /// its session state is not already Connected. Example: ConnectedSide is Both, the right
        /// side is Connected and the left is not, so only the left gets SetSessionConnectionStatus.
        /// </summary>
        private async Task ReconcileActiveProductState()
        {
            EarSide connectedSide = _ConnectionHandler.ConnectedSide;
            if (connectedSide.ContainsSide(EarSide.Right) &&
            _SessionHandler.GetActiveProductState(EarSide.Right) != ActiveProductState.Connected)
            {
                await _ConnectionHandler.SetSessionConnectionStatus(EarSide.Right);
            }

            if (connectedSide.ContainsSide(EarSide.Left) &&
            _SessionHandler.GetActiveProductState(EarSide.Left) != ActiveProductState.Connected)
            {
                await _ConnectionHandler.SetSessionConnectionStatus(EarSide.Left);
            }
        }

        private Task HandleTSGTurnedOff()
        {
            var message = new MessageViewParameter()
            {
                Message = new ObjectName(-1L, TsgRestrictionStrings.TsgTurnedOff),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = GetString("2197")
            };

            var parameters = new DialogParameters()
            {
                {DialogParameterKeys.Title, GetString("5081") },
                {DialogParameterKeys.MessageViewParameter, message},
            };

            // With no dialog service the call yields null, and a completed task is returned so the
            // caller's await still finishes.
            Task resultTask = CyveZoDialogService?.ShowDialogAsync(CyveZo.Fuse3.Dialogs.Interfaces.DialogNames.MessageView, parameters);
            return resultTask ?? Task.CompletedTask;
        }

        /// <summary>
        /// Both Continue and Exit are disabled because leaving this screen is driven only by the
        /// action raised after the connection attempt.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }

        protected override string GetConcernedSideParameter()
        {
            return ConnectionParameter.ConnectSide;
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide is not null)
            {
                var connectionItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                connectionItemsViewModel.Orientation = ItemOrientation.Vertical;
                var progressComponent = PresentationFactory.CreateProgressViewModelContentViewModel();
                progressComponent.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Connecting), true);
                connectionItemsViewModel.AddContent(progressComponent);

                // The calibrations are passed as null when the product information for a side is
                // absent.
                if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
                {
                    AddMPOInteractionContents(connectionItemsViewModel);
                }

                interactionContentsPerSide.Add(EarSide.Both, connectionItemsViewModel);
            }

            return Task.CompletedTask;
        }

        protected async override Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // A missing or null SimulateSide parameter falls back to None, which disables the
            // simulation step.
            _SimulateSide = Context.Parameters[ConnectionParameter.SimulateSide]?.GetValueAs<EarSide>() ?? EarSide.None;
        }

        public override async Task InitializeAsync()
        {
            // Guarded so a repeated call does not connect again or raise a second action.
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync().ConfigureAwait(false);
                try
                {
                    await ConnectHearingInstruments().ConfigureAwait(false);
                }
                catch
                {
                    _Parameters.Add(ConnectionParameter.ConnectionFailed, true);
                }
                // Raised on both paths; an empty collection signals success.
                await Context.RaiseActionPerformed(_Parameters);
            }
        }

        #region RuntimeString
        /// <summary>
        /// String keys resolved through GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Connecting = "2180";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
        }
        #endregion
    }
}
