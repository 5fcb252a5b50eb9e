/*
 * Drives a hearing-instrument firmware update screen from start to finish, then reports the
 * outcome to the state-machine context. InitializeAsync resets the per-run state and calls
 * UpdateFirmware, which runs up to four phases in order: flash the concerned side, reconnect the
 * failed side, reconnect the successful side, and, if still needed, run final programming, reboot
 * and reconnect. Each phase records what went wrong in fields shared across the private methods
 * (failed side, reconnect-failed flag, parameter collection), and InitializeAsync turns those
 * fields into context parameters once the phases end. Progress text is pushed to the UI thread
 * through DisplayProgressMessage, which also advances a step counter shown as "step x of y".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StatemachinePresentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using JetBrains.Annotations;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels
{
    public class HIFirmwareUpdateViewModel : HIFirmwareUpdateBaseViewModel, IHIFirmwareUpdateViewModel
    {
        #region Fields

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIDeviceSaveHandler _SaveHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        /// <summary>
        /// Side whose flash reported failure; reset to None at the start of each run and set only
        /// by UpdateFirmwareForSide.
        /// </summary>
        private EarSide _FirmwareUpdateFailedSide;
        /// <summary>
        /// Cleared at start, overwritten by each SetIsReconnectFailed call, and forced true by
        /// CheckConnectedSide when a side connected before the update is missing afterwards.
        /// </summary>
        private bool _IsReconnectFailed;
        private readonly ICyveZoWindow _CyveZoWindow;
        /// <summary>
        /// Collects outcome values during a run (ReconnectAfterUpdate adds to it too) and is handed
        /// to Context.RaiseActionPerformed at the end of InitializeAsync.
        /// </summary>
        private ParameterCollection _Parameters;
        /// <summary>
        /// Created in AddInteractionContentsForConcernedSide; until then DisplayProgressMessage
        /// shows nothing and does not advance the step counter.
        /// </summary>
        private CyveZo.Fuse3.Component.Interfaces.IProgressViewModel _ProgressViewModel;
        /// <summary>
        /// One-based index of the next progress message; DisplayProgressMessage increments it after
        /// each display, and UpdateFirmware skips two steps when no side needs a reconnect.
        /// </summary>
        private int _CurrentStep;
        private int _TotalSteps;
        /// <summary>
        /// Snapshot taken by CacheConnectedSide so CheckConnectedSide can tell which sides were
        /// lost during the update.
        /// </summary>
        private EarSide _ConnectedSideBeforeFWUpdate;

        #endregion

        #region Constructors

        /// <summary>
        /// Handlers shared with the base class are passed on to it and kept here too, because the
        /// private update steps call them directly.
        /// </summary>
        public HIFirmwareUpdateViewModel([NotNull] IStringServiceManager stringService,
                                   [NotNull] ICyveZoDialogService cyvezoDialogService,
                                   [NotNull] IStateMachineScreenLayout screenLayout,
                                   [NotNull] IInstrumentSideContentProvider sideContentProvider,
                                   [NotNull] IStatemachinePresentationFactory presentationFactory,
                                   [NotNull] IFittingAPISessionPropertiesHandler sessionHandler,
                                   [NotNull] IFittingAPIConnectionHandler connectionHandler,
                                   [NotNull] IFittingAPIConnectionValidation connectionValidator,
                                   [NotNull] ISystemStateService systemStateService,
                                   [NotNull] IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
                                   [NotNull] IFittingAPIDeviceSaveHandler saveHandler,
                                   [NotNull] ICyveZoWindow cyvezoWindow)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, sessionHandler, connectionHandler, systemStateService, connectionValidator)
        {
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _FirmwareUpdateHandler = firmwareUpdateHandler;
            _SaveHandler = saveHandler;
            _ConnectionValidator = connectionValidator;
            _CyveZoWindow = cyvezoWindow;
            // Seeded here so the collection is never null before InitializeAsync replaces it with
            // a fresh one.
            _Parameters = new ParameterCollection();
        }

        #endregion

        #region Public methods

        public override void Initialize()
        {
            base.Initialize();

            // Connection-loss monitoring is switched off while this screen is alive, since the
            // update deliberately disconnects and reconnects instruments; Dispose switches it back
            // on.
            StopMonitorConnectionLoss();
        }

        public override async Task InitializeAsync()
        {
            // State is reset before the base initialization so a retried run does not inherit the
            // failed side, the reconnect flag or stale parameters from a previous run.
            IsBusy = false;
            _IsReconnectFailed = false;
            _FirmwareUpdateFailedSide = EarSide.None;
            _Parameters = new ParameterCollection();

            await base.InitializeAsync().ConfigureAwait(false);

            _CurrentStep = 1;
            // Seven matches the largest number of progress messages in one run: starting, updating
            // side, disconnecting, reconnecting, final programming, rebooting, reconnecting after
            // reboot.
            _TotalSteps = 7;
            await DisplayProgressMessage(GetString(RuntimeStrings.StartingFirmwareUpdate));

            await UpdateFirmware().ConfigureAwait(false);

            // Parameters are added only for problems that occurred, so an empty collection tells
            // the context the update and reconnection succeeded.
            if (_FirmwareUpdateFailedSide != EarSide.None)
            {
                _Parameters.Add("FirmwareUpdateFailedSide", _FirmwareUpdateFailedSide);
            }

            if (_IsReconnectFailed)
            {
                _Parameters.Add("ConnectionFailed", true);
            }

            // A device still in DFU mode after the run is reported with its side and is also
            // merged into the failed side, so the caller treats it as needing another update.
            if (IsAnyConnectedDeviceInDFUMode)
            {
                var dFUModeSide = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
                _Parameters.Add("DeviceInDFUModeSide", dFUModeSide);

                var firmwareUpdatedFailedSide = _Parameters["FirmwareUpdateFailedSide"].GetValueAs<EarSide>();
                firmwareUpdatedFailedSide.Include(dFUModeSide);
                _Parameters.Add("FirmwareUpdateFailedSide", firmwareUpdatedFailedSide);
            }

            // This is the only way the screen ends, since CanContinue and CanExit both return
            // false.
            await Context.RaiseActionPerformed(_Parameters);
        }

        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Monitoring is restarted after base disposal so normal connection-loss handling
            // resumes once this screen is gone.
            StartMonitorConnectionLoss();
        }

        /// <summary>
        /// The user cannot move forward or leave while the update runs; the flow advances only
        /// through RaiseActionPerformed.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.FullScreenTitle);
        }

        protected override string GetConcernedSideParameter()
        {
            // Names the context parameter from which the base class reads the side that has a
            // firmware update available.
            return "FirmwareUpdateAvailableSide";
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> interactionContentsCollection = await base.CreateUserIteractionContentsCollection();

            // Save information is appended after the base contents, so it appears below the
            // per-side content.
            AddSaveInformation(interactionContentsCollection);

            return interactionContentsCollection;
        }

        /// <summary>
        /// The progress bar and the do-not-disconnect notice are stacked vertically and registered
        /// once under EarSide.Both, so a single shared view covers both instruments whatever side
        /// is concerned.
        /// </summary>
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                var bindableContentControl = PresentationFactory.CreateProgressViewModelContentViewModel();
                // The progress view model is kept in a field because DisplayProgressMessage later
                // rewrites its title from other threads via RunOnUIThread.
                _ProgressViewModel = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.UpdatingFirmware), true);
                bindableContentControl.Content = _ProgressViewModel;
                itemsViewModel.AddContent(bindableContentControl);

                AddUpdateInformationContents(itemsViewModel);

                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // The retry flag is removed after the base has read the parameters, so a retry request
            // is consumed by this run and does not trigger another one when the context is reused.
            if (Context?.Parameters.Any(x => x.Name.Equals("FirmwareUpdateRetryRequested", StringComparison.OrdinalIgnoreCase)) == true)
            {
                base.Context.Parameters.Remove("FirmwareUpdateRetryRequested");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds an information-styled layout whose title tells the user not to disconnect; a null
        /// container is ignored.
        /// </summary>
        private void AddUpdateInformationContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                layoutViewModel.Title.Text = GetString(RuntimeStrings.DoNotDisconnect);
                layoutViewModel.Thumbnail.Content = ProgressStates.Information;
                var control = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel, true);
                itemsViewModel.AddContent(control);
            }
        }

        /// <summary>
        /// Every later step depends on the side results of the earlier ones: only sides that
        /// flashed successfully are reconnected and final-programmed, and final programming also
        /// requires those sides to be connected again. IsBusy and the disabled window close button
        /// hold for the whole method, and the finally block undoes both even when a step throws,
        /// though the exception itself still reaches InitializeAsync.
        /// </summary>
        private async Task UpdateFirmware()
        {
            IsBusy = true;
            _CyveZoWindow.IsCloseEnabled = false;

            CommunicationStatusMessage reconnectionResult;
            CommunicationStatusMessage connectionForFinalProgrammingResult;

            try
            {
                // The connected side is captured before any disconnect so CheckConnectedSide can
                // compare it afterwards.
                CacheConnectedSide();

                // 1. update the firmware for the side;
                if (ConcernedSide == EarSide.Both)
                {
                    await DisplayProgressMessage(GetString(RuntimeStrings.UpdatingFirmwareBothSides));
                }
                else if (ConcernedSide == EarSide.Left)
                {
                    await DisplayProgressMessage(GetString(RuntimeStrings.UpdatingFirmwareLeftSide));
                }
                else if (ConcernedSide == EarSide.Right)
                {
                    await DisplayProgressMessage(GetString(RuntimeStrings.UpdatingFirmwareRightSide));
                }

                // A failure does not throw; it only sets _FirmwareUpdateFailedSide, which the
                // following steps read.
                await UpdateFirmwareForSide(ConcernedSide).ConfigureAwait(false);

                //client to handle disconnection on failed side
                if (_FirmwareUpdateFailedSide != EarSide.None)
                {
                    // The failed side is reconnected first so that it can come back in DFU mode
                    // and be reprogrammed later.
                    await HandleConnectionForFailedSide(_FirmwareUpdateFailedSide).ConfigureAwait(false);
                }

                // 2 Process the disconnect/reconnect for the successful side.
                var firmwareUpdateSuccessSide = ConcernedSide.ReturnExcluding(_FirmwareUpdateFailedSide);
                if(firmwareUpdateSuccessSide != EarSide.None)
                {
                    connectionForFinalProgrammingResult = await HandleConnectionAfterFirmwareUpdate().ConfigureAwait(false);
                    reconnectionResult = connectionForFinalProgrammingResult;

                    SetIsReconnectFailed(reconnectionResult);
                }
                else
                {
                    // With no successful side the disconnect and reconnect messages are never
                    // shown, so their two steps are skipped to keep the step numbers aligned with
                    // the seven-step total.
                    _CurrentStep += 2;
                }

                // 3 Final programming of the new firmware for both sides must be done timely before boot.
                var updatedAndConnectedSide = EarSide.None;
                updatedAndConnectedSide.IncludeIf(() => _ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left) 
                                               && firmwareUpdateSuccessSide.ContainsSide(EarSide.Left), EarSide.Left);
                updatedAndConnectedSide.IncludeIf(() => _ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right) 
                                               && firmwareUpdateSuccessSide.ContainsSide(EarSide.Right), EarSide.Right);

                // Final programming is skipped when IsFinalProgrammingNeeded finds every concerned
                // side still in DFU mode.
                if (updatedAndConnectedSide != EarSide.None && IsFinalProgrammingNeeded())
                {
                    await DisplayProgressMessage(GetString(RuntimeStrings.FinalProgrammingAfterFirmwareUpdate));

                    await HandleFinalProgramming().ConfigureAwait(false);

                    // Boot device side
                    await DisplayProgressMessage(GetString(RuntimeStrings.RebootingAfterFinalProgramming));
                    // The reboot is limited to the updated and reconnected sides, so a failed side
                    // is not rebooted.
                    await HandleBootDevices(updatedAndConnectedSide);

                    // Reconnect device side after boot
                    await DisplayProgressMessage(GetString(RuntimeStrings.ReconnectingAfterRebooting));
                    reconnectionResult = await ReconnectAfterUpdate().ConfigureAwait(false);

                    // This later result overwrites the flag set after the first reconnect, so the
                    // reconnect after reboot decides the outcome when final programming ran.
                    SetIsReconnectFailed(reconnectionResult);
                }

                // Runs even when final programming was skipped, and may mark the reconnect as
                // failed when a side connected before the update is no longer connected.
                CheckConnectedSide();
            }
            finally
            {
                IsBusy = false;
                // Close is re-enabled through the dispatcher because the earlier awaits use
                // ConfigureAwait(false) and may have left the UI thread.
                await RunOnUIThread(() => _CyveZoWindow.IsCloseEnabled = true, DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Moves the connection away from any side in DFU mode, pushes the domain to the
        /// instruments, runs final programming, then puts the original connection back. Failures
        /// and exceptions are only logged and never passed to the caller, and RestoreConnection in
        /// the finally block runs on every path, including after an exception.
        /// </summary>
        private async Task HandleFinalProgramming()
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            // The DFU side is read before the connection changes, so RestoreConnection gets the
            // same side that ChangeConnectionForFinalProgramming cleared.
            EarSide inDFUModeSide = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();

            try
            {
                CyveZoLogger.Instance.Log("FirmwareUpdate:: Handle final programming after a major FW update", Category.Info);

                await ChangeConnectionForFinalProgramming(inDFUModeSide);

                EarSide inst = _ConnectionValidator.GetFreshInstrumentSide(true);
                // Domain settings are synchronized to the instruments before final programming
                // writes them.
                await _SessionHandler.SynchronizeDomainToInstruments().ConfigureAwait(false);

                bool errorIfYokeLinked = true;
                bool isResponsiveRestarting = false;
                bool isSyncNeeded = true;
                // Named locals document the three flags passed positionally to
                // DoFinalProgrammingOnInstruments.
                result = await _SaveHandler.DoFinalProgrammingOnInstruments(errorIfYokeLinked, isResponsiveRestarting, isSyncNeeded).ConfigureAwait(false);

                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle final programming after a major FW update result={result}", Category.Info);
                EarSide updatedInst = _ConnectionValidator.GetFreshInstrumentSide(true);
            }
            catch (Exception ex)
            {
                result = CommunicationStatusMessage.Failure;
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                await RestoreConnection(inDFUModeSide);
                if (result != CommunicationStatusMessage.Success)
                {
                    CyveZoLogger.Instance.Log($">>> HandleFinalProgramming: Handle final programming after a major FW update failed: {result}", Category.Warn);
                }
            }
        }

        /// <summary>
        /// With no side in DFU mode it does nothing; otherwise it saves the current connection
        /// items for that side, disconnects both sides, clears the DFU mark and reconnects.
        /// RestoreConnection must follow to undo these steps. A failed reconnect or an exception is
        /// logged and not rethrown.
        /// </summary>
        private async Task ChangeConnectionForFinalProgramming(EarSide inDFUModeSide)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                if (inDFUModeSide != EarSide.None)
                {
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Change connection for final programming after a major FW update. {inDFUModeSide} is in DFU mode", Category.Info);

                    _ConnectionHandler.SaveCurrentItems(inDFUModeSide);
                    await _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true).ConfigureAwait(false);

                    _ConnectionHandler.ClearDFUModeSide(inDFUModeSide);
                    result = await _ConnectionHandler.ReconnectAsync(false);
                    if (result != CommunicationStatusMessage.Success)
                    {
                        CyveZoLogger.Instance.Log($">>> ChangeConnectionForFinalProgramming: ReconnectAsync after clearing {inDFUModeSide} in DFU mode failed: {result}", Category.Warn);
                    }
                }
            }
            catch (Exception e)
            {
                result = CommunicationStatusMessage.Failure;
                CyveZoLogger.Instance.LogException(e);
            }
            finally
            {
                if (result != CommunicationStatusMessage.Success)
                {
                    CyveZoLogger.Instance.Log($">>> ChangeConnectionForFinalProgramming: Change connection for final programming after a major FW update failed: {result}", Category.Warn);
                }
            }
        }

        /// <summary>
        /// Reverses ChangeConnectionForFinalProgramming: when a DFU side was cleared, it
        /// disconnects both sides, restores the saved connection items and reconnects with the
        /// extra flag used on the last retry in ReconnectAfterUpdate. Errors are logged only.
        /// </summary>
        private async Task RestoreConnection(EarSide inDFUModeSide)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                if (inDFUModeSide != EarSide.None)
                {
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Restore connection for final programming after a major FW update. {inDFUModeSide} is in DFU mode", Category.Info);

                    await _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true).ConfigureAwait(false);

                    _ConnectionHandler.RestoreCurrentItems();
                    result = await _ConnectionHandler.ReconnectAsync(false, true);
                    if (result != CommunicationStatusMessage.Success)
                    {
                        CyveZoLogger.Instance.Log($">>> RestoreConnection: ReconnectAsync after clearing {inDFUModeSide} in DFU mode failed: {result}", Category.Warn);
                    }
                }
            }
            catch (Exception e)
            {
                result = CommunicationStatusMessage.Failure;
                CyveZoLogger.Instance.LogException(e);
            }
            finally
            {
                if (result != CommunicationStatusMessage.Success)
                {
                    CyveZoLogger.Instance.Log($">>> RestoreConnection: Restore connection after final programming after a major FW update failed: {result}", Category.Warn);
                }
            }
        }

        private Task HandleBootDevices(EarSide side)
        {
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: Rebooting instrument after a major FW update for {side}", Category.Info);
            // Uses the base class ConnectionHandler property rather than the injected field.
            return ConnectionHandler.Boot(side);
        }

        /// <summary>
        /// Returns false only when every concerned side is in DFU mode; for example, concerned Left
        /// with Left in DFU gives None, so false, while concerned Both with Left in DFU leaves
        /// Right, so true.
        /// </summary>
        private bool IsFinalProgrammingNeeded()
        {
            bool isProgrammingNeeded = true;
            
            var sideInDFU = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            var concernedSideOutOfDFU = ConcernedSide.ReturnExcluding(sideInDFU);

            if (concernedSideOutOfDFU == EarSide.None)
            {
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Final Programming is not needed. Concerned side {ConcernedSide} - {sideInDFU} in DFU mode", Category.Info);
                isProgrammingNeeded = false;
            }

            return isProgrammingNeeded;
        }

        private async Task<CommunicationStatusMessage> HandleConnectionAfterFirmwareUpdate()
        {
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle connection after a FW update", Category.Info);

            await DisplayProgressMessage(GetString(RuntimeStrings.FirmwareUpdateDisconnecting));
            // The concerned side loses its connection after flashing before it is reconnected, and
            // the reconnect result is returned so the caller can set the reconnect flag.
            await _FirmwareUpdateHandler.LooseConnectionAfterFirmwareUpdate(ConcernedSide).ConfigureAwait(false);

            await DisplayProgressMessage(GetString(RuntimeStrings.FirmwareUpdateReconnecting));
            var result = await ReconnectAfterUpdate().ConfigureAwait(false);
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle connection after a FW update result={result}", Category.Info);

            return result;
        }

        private async Task HandleConnectionForFailedSide(EarSide side)
        {
            // For the failed side the connection is lost and we need to reconnect to get the device to DFU mode
            // To allow a re-programming and avoid the failing activation reconnecting to a device not in DFU mode
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle connection after a FW update for failed {side}", Category.Info);

            // Only the failed side is disconnected; the reconnect result is logged but does not
            // change _IsReconnectFailed.
            await _ConnectionHandler.DisconnectAsync(side, true, true, true).ConfigureAwait(false);
            var result = await ReconnectAfterUpdate();
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle connection after a FW update for failed {side} result={result}", Category.Info);
        }

        private bool IsAnyConnectedDeviceInDFUMode => _ConnectionHandler.GetConnectedDeviceInDFUModeSide() != EarSide.None;

        private async Task UpdateFirmwareForSide(EarSide side)
        {
            CommunicationStatusMessage result = await _FirmwareUpdateHandler.UpdateDeviceFirmware(side).ConfigureAwait(false);
            // Any non-success result takes the failed side from the handler, which may be narrower
            // than the requested side, so a partial success still lets the other side go on.
            if (result != CommunicationStatusMessage.Success)
            {
                _FirmwareUpdateFailedSide = _FirmwareUpdateHandler.GetFirmwareUpdateFailedSide();
            }
        }

        /// <summary>
        /// Makes at most two attempts: the first calls ReconnectAsync(false), the last calls
        /// ReconnectAsync(false, true). With the limit at 2, each attempt makes exactly one call.
        /// Success or a device connected in DFU mode ends the loop; any other result disconnects
        /// the concerned side before the next attempt, including after the last one. It can run up
        /// to three times per update, and each run may add a LostConnectionSide parameter.
        /// </summary>
        private async Task<CommunicationStatusMessage> ReconnectAfterUpdate()
        {
            // Starts as Failure so the method reports failure if no attempt sets a result.
            CommunicationStatusMessage result = CommunicationStatusMessage.Failure;
            int maxReconnectRetries = 2;

            for (int reconnectCounter = 1; reconnectCounter <= maxReconnectRetries; reconnectCounter++)
            {
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Reconnect instrument after a major FW update attempt {reconnectCounter}", Category.Info);
                if (reconnectCounter == 1)
                {
                    result = await _ConnectionHandler.ReconnectAsync(false).ConfigureAwait(false);
                }

                if (reconnectCounter == maxReconnectRetries)
                {
                    result = await _ConnectionHandler.ReconnectAsync(false, true).ConfigureAwait(false);
                }

                CyveZoLogger.Instance.Log($"FirmwareUpdate:: ReconnectAfterUpdate attempt {reconnectCounter} result={result}", Category.Info);
                if (result == CommunicationStatusMessage.Success || result == CommunicationStatusMessage.DeviceConnectedInDFUMode)
                {
                    break;
                }

                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Disconnecting {ConcernedSide}", Category.Info);
                await _ConnectionHandler.DisconnectAsync(ConcernedSide, false, true, true).ConfigureAwait(false);
            }

            // A side still disconnected after the attempts is recorded for the caller as
            // LostConnectionSide.
            if (_ConnectionHandler.DisconnectedSide != EarSide.None)
            {
                _Parameters.Add("LostConnectionSide", _ConnectionHandler.DisconnectedSide);
            }

            return result;
        }

        /// <summary>
        /// Reconnecting in DFU mode counts as success here, because that side is expected to be
        /// reprogrammed; any other non-success result sets the flag.
        /// </summary>
        private void SetIsReconnectFailed(CommunicationStatusMessage result)
        {
            var connectedInDFUMode = result == CommunicationStatusMessage.DeviceConnectedInDFUMode;
            _IsReconnectFailed = result != CommunicationStatusMessage.Success && !connectedInDFUMode;

            if (connectedInDFUMode)
            {
                CyveZoLogger.Instance.Log("FirmwareUpdate:: Reconnection successful and in DFU mode", Category.Info);
            }

            if(_IsReconnectFailed)
            {
                 CyveZoLogger.Instance.Log("FirmwareUpdate:: Reconnection after FW Update failed", Category.Info);
            }
        }

        private void StopMonitorConnectionLoss()
        {
            (Context as IConnectionLossMonitor)?.StopMonitorConnectionLoss();
        }

        private void StartMonitorConnectionLoss()
        {
            (Context as IConnectionLossMonitor)?.StartMonitorConnectionLoss();
        }

        private void CacheConnectedSide()
        {
            // Reads the base ConnectionHandler property; the other values are logged for diagnosis
            // only.
            _ConnectedSideBeforeFWUpdate = ConnectionHandler.ConnectedSide;
            var detectedSide = _ConnectionHandler.DetectedSide;
            var disconnectedSide = _ConnectionHandler.DisconnectedSide;
            var lostConnectionSide = _ConnectionHandler.LostConnectionSide;
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: {_ConnectedSideBeforeFWUpdate} connected before FW update and {ConcernedSide} needs FW update. Detected: {detectedSide}, Disconnected: {disconnectedSide}, LostConnection: {lostConnectionSide}", Category.Info);

            // The warning is logged when the session is binaural but only one side is connected;
            // it does not change the flow.
            bool isILDwillBeLost = SessionHandler.IsBinaural && ConnectionHandler.ConnectedSide != EarSide.Both;
            if (isILDwillBeLost)
            {
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: A binaural session with {ConnectionHandler.ConnectedSide} connected before FW update", Category.Warn);
            }
        }

        private void CheckConnectedSide()
        {
            // Sides that were connected before the update and are not now; for example, Both
            // before and Left now gives Right, which marks the reconnect as failed.
            var notConnectedSide = _ConnectedSideBeforeFWUpdate.ReturnExcluding(ConnectionHandler.ConnectedSide);
            bool isILDlost = notConnectedSide != EarSide.None;
            if (isILDlost)
            {
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: {notConnectedSide} could not be reconnected", Category.Info);
                _IsReconnectFailed = true;
            }

            var connectedSide = _ConnectionHandler.ConnectedSide;
            var detectedSide = _ConnectionHandler.DetectedSide;
            var disconnectedSide = _ConnectionHandler.DisconnectedSide;
            var lostConnectionSide = _ConnectionHandler.LostConnectionSide;
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: {connectedSide} connected after FW update and {ConcernedSide} needed FW update. Detected: {detectedSide}, Disconnected: {disconnectedSide}, LostConnection: {lostConnectionSide}", Category.Info);
        }

        /// <summary>
        /// Runs on the UI thread because callers await with ConfigureAwait(false). It rebuilds the
        /// progress title from scratch, with a step header formatted with the current and total
        /// step as arguments 0 and 1, then a line break and the message when one is given, and then
        /// increments the step counter. A null message shows only the header and still uses up a
        /// step.
        /// </summary>
        private async Task DisplayProgressMessage(ObjectName message)
        {
            await RunOnUIThread(() =>
                                {
                                    if (_ProgressViewModel != null)
                                    {
                                        _ProgressViewModel.Title.TextAlignment = TextAlignment.Center;

                                        // Add header
                                        var headerViewModel = PresentationFactory.CreateRunViewModel(LayoutTypes.SubTitle);
                                        const string steps = RuntimeStrings.Steps;
                                        string stepsText = GetString(steps).StringValue;
                                        headerViewModel.Text = new ObjectName(-1, string.Format(CultureInfo.InvariantCulture, stepsText, _CurrentStep, _TotalSteps));
                                        // The title's inline collection is replaced, not appended
                                        // to, so each call shows only the current step.
                                        _ProgressViewModel.Title.InlineCollection = new ObservableCollection<IBindableInlineViewModel> { headerViewModel };

                                        if (message != null)
                                        {
                                            var mainContentEndOfLineViewModel = PresentationFactory.CreateNewLineBindableRunViewModel();
                                            _ProgressViewModel.Title.InlineCollection.Add(mainContentEndOfLineViewModel);

                                            var mainContentViewModel = PresentationFactory.CreateRunViewModel(LayoutTypes.SubTitle);
                                            mainContentViewModel.Text = message;
                                            _ProgressViewModel.Title.InlineCollection.Add(mainContentViewModel);
                                        }

                                        _ProgressViewModel.Title.RefreshInlines();

                                        _CurrentStep++;
                                    }
                                }, DispatcherPriority.DataBind);

            // Small delay to give the UI time to refresh
            await Task.Delay(1000);
        }
        #endregion

        #region Class

        /// <summary>
        /// String identifiers resolved through GetString into localized text for the title, notices
        /// and progress messages.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FullScreenTitle = "9419";
            public const string UpdatingFirmware = "10211";
            public const string DoNotDisconnect = "10650";
            public const string StartingFirmwareUpdate = "10760";
            public const string UpdatingFirmwareLeftSide = "10761";
            public const string UpdatingFirmwareRightSide = "10762";
            public const string FirmwareUpdateDisconnecting = "10763";
            public const string FirmwareUpdateReconnecting = "10764";
            public const string FinalProgrammingAfterFirmwareUpdate = "10765";
            public const string RebootingAfterFinalProgramming = "10786";
            public const string ReconnectingAfterRebooting = "10787";
            public const string Steps = "10805";
            public const string UpdatingFirmwareBothSides = "11294";
        }

        #endregion
    }
}
