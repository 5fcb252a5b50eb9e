/*
 * Backs the screen shown once a hearing-instrument firmware update has finished. Each concerned
 * side shows its updated firmware version with a good state. Any other side that has a product
 * shows either a disconnected error or a not-updated tick, depending on the lost-connection side
 * read from the context during initialization. Initialization first drops the DFU-related context
 * parameters when no connected device reports DFU mode. On Continue, a receiver or connected-side
 * mismatch disconnects both sides, rebuilds the session fitting and exits; otherwise the session
 * is marked for any lost side and the workflow moves on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels
{
    public class HIFirmwareUpdateSuccessfulViewModel : HIFirmwareUpdateBaseViewModel, IHIFirmwareUpdateSuccessfulViewModel
    {
        #region runtime strings

        /// <summary>
        /// Keys passed to GetString to fetch display text from the string service; the values are
        /// lookup keys, not the text itself.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FullScreenTitle = "9419";
            public const string FirmwareUpdatesAvailable = "10202";
            public const string UpdateFirmware = "10203";
            public const string SkipUpdate = "10342";
            public const string SkipUpdateAndSimulate = "10339";
            public const string FirmwareSuccesfullyUpdated = "10206";
            public const string SuccesfullyUpdated = "10413";
            public const string FirmwareUpdateSuccesfullyReconnectFailed = "10423";
            public const string FirmwareUpdateFailed = "10207";
            public const string FirmwareNotUpdated = "10213";
            public const string TryAgain = "10209";
            public const string ReconnectFailedInstructions = "10424";
            public const string Disconnected = "7724";
            public const string DisconnectedMessage = "11048";
        }

        #endregion

        private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        /// <summary>
        /// Filled from the "LostConnectionSide" context parameter; EarSide.None means no side lost
        /// its connection, and any other value switches both the other-side display and the
        /// Continue path.
        /// </summary>
        EarSide _ConnectionLostSide;

        #region constructor

        /// <summary>
        /// Shared services go to the base class, while the firmware-update and host handlers are
        /// kept only here; connection and session handlers are kept in both places.
        /// </summary>
        public HIFirmwareUpdateSuccessfulViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIHostHandler hostHandler,
            IFittingAPIConnectionHandler connectionHandler,
            ISystemStateService systemStateService,
            IFittingAPIConnectionValidation connectionValidator) 
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider,
                presentationFactory, sessionHandler, connectionHandler, systemStateService, connectionValidator)
        {
            _FirmwareUpdateHandler = firmwareUpdateHandler;
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
        }

        #endregion

        #region AbstractSideByInformationScreenViewModel impl.

        /// <inheritdoc />
        protected override async Task InitializeParametersAsync()
        {
            // Base initialization is awaited before the DFU parameters are pruned and the
            // lost-side value is read from the same Context.Parameters.
            await base.InitializeParametersAsync();

            RemoveUnusedParameters();
           
            // IsConnectionLost, CreateDisplayContentForGoodSide and OnContinue all depend on this
            // value.
            _ConnectionLostSide = Context.Parameters["LostConnectionSide"].GetValueAs<EarSide>();
        }

        /// <inheritdoc />
        protected override bool CanExit()
        {
            // Always reports exit as unavailable, yet OnExit is still called directly by
            // OnContinue when a side mismatch is found.
            return false;
        }

        /// <inheritdoc />
        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.FullScreenTitle);
        }

        /// <inheritdoc />
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            var collection = await base.CreateUserIteractionContentsCollection();
            // Save information is appended after the base has built the per-side contents, so it
            // ends up last in the collection.
            AddSaveInformation(collection);
            return collection;
        }

        /// <inheritdoc />
        protected override string GetConcernedSideParameter()
        {
            // The returned key names the context parameter that defines ConcernedSide for this
            // screen.
            return "FirmwareUpdateAvailableSide";
        }

        /// <inheritdoc />
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // If the two binaural sides report different updated versions, each side gets its own
            // entry. For example, with ConcernedSide Both, left 2.1 and right 2.0 compare unequal,
            // so Left and Right entries are added; equal versions give a single entry under Both.
            bool isSameUpdatedVersion = IsSameUpdatedVersion(ConcernedSide);

            if (isSameUpdatedVersion)
            {
                AddInteractionContentsForSide(interactionContentsPerSide, this.ConcernedSide);
            }
            else
            {
                var side = EarSide.Left;
                AddInteractionContentsForSide(interactionContentsPerSide, side);

                side = EarSide.Right;
                AddInteractionContentsForSide(interactionContentsPerSide, side);
            }
        }

        /// <inheritdoc/>
        protected override async Task OnContinue()
        {
            IsBusy = true;
            // With its default argument, this checks Left and then Right.
            if (HasSideMismatch())
            {
                // ConfigureAwait(false) lets the steps after this await resume on any thread,
                // including the final IsBusy reset.
                await _ConnectionHandler.DisconnectAsync(EarSide.Both).ConfigureAwait(false);
                // The fitting is removed for both sides and then reloaded from the host only when
                // the host reports fitting data, so the session can end up with no fitting for
                // either side.
                await _SessionHandler.RemoveFittingForSideAsync(EarSide.Both);
                if (await _HostHandler.HasFittingData)
                {
                    await _HostHandler.LoadFittingDataToSession(EarSide.Both).ConfigureAwait(false);
                }
                // The mismatch path leaves the screen through OnExit instead of raising the
                // continue action.
                await OnExit();
            }
            else
            {
                if (IsConnectionLost())
                {
                    // The session is told which side lost its connection before the action is
                    // raised, so the products' state reflects the missing side.
                    _SessionHandler.SetActiveProductsStateForSessionMisMatch(_ConnectionLostSide);
                }

                CyveZoLogger.Instance.Log("Workflow:: Continue from HIFirmwareUpdateSuccessfulViewModel", Category.Info);

                // The action is raised with no payload before the base continue logic runs.
                await Context.RaiseActionPerformed(null);
                await base.OnContinue();
            }
            // Reached after either branch finishes, so the busy flag covers the whole
            // disconnect-and-reload sequence or the continue sequence.
            IsBusy = false;

        }

        /// <inheritdoc />
        protected override Task OnExit()
        {
            CyveZoLogger.Instance.Log("Workflow:: Exit or Back from HIFirmwareUpdateSuccessfulViewModel", Category.Info);
            return base.OnExit();
        }

       
        /// <summary>
        /// Sides that have a product never use the base display; only sides without one fall back
        /// to it.
        /// </summary>
        protected override async Task<object> GetDisplayContentForOtherSide(EarSide side)
        {
            // if left with right = null with right = p, we can get data since we have received a receiver
            // but if left with right = null, we cannot get data without a receiver so display don't know.
            // Therefore, side not concerned is displaying good.
            // only for Ax
            object displayContent = null;
            if (HasProduct(side))
            {
                displayContent = CreateDisplayContentForGoodSide();
            }
            else
            {
                displayContent = await base.GetDisplayContentForOtherSide(side);
            }
            return displayContent;
        }
        #endregion

        /// <summary>
        /// A null container adds nothing; otherwise a horizontal item list with one version entry
        /// is registered under the given side.
        /// </summary>
        private void AddInteractionContentsForSide(IInteractionContentPerSide interactionContentsPerSide, EarSide side)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Horizontal;
                AddInteractionContents(itemsViewModel, side);
                interactionContentsPerSide.Add(side, itemsViewModel);
            }

        }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel, EarSide side)
        {
            if (itemsViewModel != null)
            {
                // The version is read from the handler for the given side; if it is null, the
                // conditional access yields null.
                var firmwareVersionStr = _FirmwareUpdateHandler.GetDeviceFirmwareVersion(side, true)?.ToString();
                // String concatenation treats a null version as empty, so a missing version leaves
                // the looked-up text followed by a trailing space.
                firmwareVersionStr = GetString(RuntimeStrings.FirmwareSuccesfullyUpdated).StringValue + " " + firmwareVersionStr;
                var layout = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
                layout.Title.Text = firmwareVersionStr;
                layout.Thumbnail.Content = ProgressStates.Good;
                IBindableContentControlViewModel<ILayoutViewModel> content = PresentationFactory.CreateBindableContentControlViewModel(layout, true);
                itemsViewModel.AddContent(content);
            }
        }

        /// <summary>
        /// This builds the content for a side that has a product but is not being updated here.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> CreateDisplayContentForGoodSide()
        {
            var layout = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
            var text = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            layout.Content = text;

            if (IsConnectionLost())
            {
                layout.Title.Text = GetString(RuntimeStrings.Disconnected); // Disconnected
                layout.Thumbnail.Content = ProgressStates.Error; // !
                text.Text = GetString(RuntimeStrings.DisconnectedMessage); // Please reconnect your devices and try again.
            }
            else
            {
                // In the connected case the information text view is attached but never given
                // text, so only the title and tick show.
                layout.Title.Text = GetString(RuntimeStrings.FirmwareNotUpdated);
                layout.Thumbnail.Content = ProgressStates.Good; // tick 
            }
            return PresentationFactory.CreateBindableContentControlViewModel(layout, true);
        }

        /// <summary>
        /// Non-binaural sides skip the comparison and count as the same. object.Equals makes two
        /// null versions equal and one null version unequal.
        /// </summary>
        private bool IsSameUpdatedVersion(EarSide side)
        {
            bool isSameUpdatedVersion = true;
            if (side.IsBinaural())
            {
                var versionLeft = _FirmwareUpdateHandler.GetDeviceFirmwareVersion(EarSide.Left, true);
                var versionRight = _FirmwareUpdateHandler.GetDeviceFirmwareVersion(EarSide.Right, true);
                isSameUpdatedVersion = object.Equals(versionLeft, versionRight);
            }
            return isSameUpdatedVersion;
        }

        private bool IsConnectionLost()
        {
            return _ConnectionLostSide != EarSide.None;
        }

        private void RemoveUnusedParameters()
        {
            // In ax reconnect view scenario the device can be accidently turned OFF or Reconnect timed out.
            // if its accidently turned OFF there will be only one side in DFU mode and 
            // we can ignore both the side as there is no value in updating on update complete screen(success/failed). 
            // scenario-2
            // if after firmware update , reconnect is timed out we will have both side in dfu mode and there is value in updating on update complete screen.
            // scenario-3
            // if after firmware updation reconnect is successfull and both side are in detect but one of the receiver are not detected 
            // there will be mismatch in side where the receiver was attached vs where it was detected after the reconnect.
            // if there is no mismatch we can show the complete text

            EarSide isDeviceInDFUModeSide = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            // The three DFU-related keys are dropped only when no connected device reports DFU
            // mode; if any side is in DFU mode, all three are kept.
            if (isDeviceInDFUModeSide == EarSide.None)
            {
                Context.Parameters.Remove("DeviceInDFUModeSide");
                Context.Parameters.Remove("DeviceInDFUModeWithoutUpdateSide");
                Context.Parameters.Remove("FirmwareVersionOkSide");
            }
        }

        /// <summary>
        /// A binaural side is split into Left or Right, and the || short-circuits, so a Left
        /// mismatch means Right is neither queried nor logged. A no-ears side returns false.
        /// </summary>
        private bool HasSideMismatch(EarSide side = EarSide.Both)
        {
            bool hasSideMisMatch = false;

            if (side.IsNoEars())
            {
                return hasSideMisMatch;
            }

            if (side.IsBinaural())
            {
                hasSideMisMatch = HasSideMismatch(EarSide.Left) || HasSideMismatch(EarSide.Right);
            }
            else
            {
                var deviceInformation = _ConnectionHandler.GetDeviceInformation(side);

                // Missing device information, no detectable-receiver support or no receiver data
                // all count as no mismatch.
                if (deviceInformation != null)
                {
                    var connectedSide = deviceInformation.ConnectedSide;
                    if (deviceInformation.IsDetectableReceiverSupported && deviceInformation.ReceiverData != null)
                    {
                        var receiverSide = deviceInformation.ReceiverData.CurrentReceiverSide;
                        // For example, querying Left with ConnectedSide Left but
                        // CurrentReceiverSide Right gives a mismatch. A device reporting
                        // ConnectedSide Right when queried for Left also mismatches, even if its
                        // receiver side agrees with it.
                        hasSideMisMatch = receiverSide != connectedSide || connectedSide != side;
                        if (hasSideMisMatch)
                        {
                            CyveZoLogger.Instance.Log($"FirmwareUpdate:: Side mismatch for {side}: ReceiverSide={receiverSide}, ConnectedSide={connectedSide}. Requires detection of devices", Category.Info);
                        }
                    }
                }
            }
            return hasSideMisMatch;
        }
    }
}
