/*
 * Screen view model for one step of the connection workflow. It brings the fitting session in line
 * with the detected or simulated products, or loads host fitting data when the workflow starts up,
 * and then calls Context.RaiseActionPerformed so the workflow can move on. InitializeAsync picks
 * the path from the FromStartup parameter. The session path reads many Context.Parameters as
 * EarSide masks and combines them to decide which sides are initialized from active products,
 * loaded from the host, or transferred. It then enables frequency lowering, reconciles CROS
 * fitting and runs an overridable hook. While this runs, the screen shows only a progress
 * indicator and an optional MPO warning.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using IProgressViewModel = CyveZo.Fuse3.Component.Interfaces.IProgressViewModel;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// Workflow screen that cannot be continued or exited by hand; it finishes only through
    /// RaiseActionPerformed, called from the initialization paths below.
    /// </summary>
    public class InitializeFittingFromSessionViewModel : ConnectionBaseViewModel, IInitializeFittingFromSessionViewModel
    {
        private readonly IFittingAPITransferSettingsHandler _TransferSettingHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IBindableContentControlViewModel<IProgressViewModel> _ProgressViewModel;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Set to true when InitializeAsync subscribes to HostLoadCompletedEvent because the host
        /// was not yet loaded at startup.
        /// </summary>
        private bool _IsLoadingFromHost;

        public InitializeFittingFromSessionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPITransferSettingsHandler transferSettingHandler, IFittingAPIHostHandler hostHandler,
            IFittingAPIConnectionValidation connectionValidation, IFittingAPISimulationHandler simulationHandler,
            IFittingAPIProgramsHandler programsHandler, IFittingAPICrosBiCrosHandler crosHandler, IFittingAPIConnectionHandler connectionHandler,
            ISystemStateService systemStateService, IEventAggregator eventAggregator)
                : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _HostHandler = hostHandler;
            _SessionHandler = sessionHandler;
            _TransferSettingHandler = transferSettingHandler;
            _ConnectionValidation = connectionValidation;
            _SimulationHandler = simulationHandler;
            _ProgramsHandler = programsHandler;
            _CrosBiCrosHandler = crosHandler;
            _ConnectionHandler = connectionHandler;
            _EventAggregator = eventAggregator;
        }

        public override async Task InitializeAsync()
        {
            // Guards against running the workflow twice when InitializeAsync is called again on an
            // already initialized view model.
            if (!IsInitializedAsync)
            {
                // Initialize the work flow here.
                // Call the base initializer so the presenter events subscription and
                // hyscom layout initializations are applied to this view model.
                await base.InitializeAsync().ConfigureAwait(false);
                CyveZoLogger.Instance.Log("Workflow:: Initialize fitting from session screen", XPlatform.Logging.Interfaces.Category.Info);

                // A missing FromStartup parameter counts as false, so the normal session
                // initialization path is the default.
                bool fromStartup = Context.Parameters["FromStartup"]?.GetValueAs<bool>() ?? false;
                if (!fromStartup)
                {
                    // Awaited, so InitializeAsync completes only after settings transfer, CROS
                    // reconciliation and the action-performed call are done.
                    await InitializeFittingFromSession().ConfigureAwait(false);
                }
                else if (_HostHandler.IsHostLoaded)
                {
                    // Not awaited, so InitializeAsync returns before host data is loaded;
                    // ContinueWith runs its continuation whether the load completed, faulted or
                    // was cancelled, so the workflow still moves on.
                    _HostHandler.LoadFittingDataToSession(EarSide.Both).ContinueWith(t => Context.RaiseActionPerformed(null));
                }
                else
                {
                    // Host data is not available yet, so the step waits for HostLoadCompletedEvent
                    // and finishes in OnHostLoadCompleted instead.
                    _IsLoadingFromHost = true;
                    _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                }
            }
        }

        /// <summary>
        /// Completes the startup path once the host reports that loading is done. If legacy fitting
        /// data exists, nothing is loaded into the session; otherwise host data for both sides is
        /// loaded before the action is raised.
        /// </summary>
        private void OnHostLoadCompleted(EventArgs args)
        {
            // Unsubscribes first so that a later HostLoadCompletedEvent does not raise the action
            // a second time for this screen.
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
            if (_HostHandler.HasLegacyFittingData)
            {
                Context.RaiseActionPerformed(null);
            }
            else
            {
                _HostHandler.LoadFittingDataToSession(EarSide.Both).ContinueWith(t => Context.RaiseActionPerformed(null));
            }
        }

        /// <summary>
        /// Expect to return title of the screen
        /// </summary>
        /// <returns></returns>
        protected override ObjectName GetHeaderTitle()
        {
            // RuntimeStrings values are keys for GetString; the displayed text comes from the
            // string service.
            return GetString(RuntimeStrings.Title);
        }

        /// <summary>
        /// Expect to proceed to the next step
        /// </summary>
        /// <returns></returns>
        protected override bool CanContinue()
        {
            // Always false, so the step never offers a manual continue.
            return false;
        }

        /// <summary>
        /// Expect to proceed to the exit
        /// </summary>
        /// <returns></returns>
        protected override bool CanExit()
        {
            // Always false, so the step never offers a manual exit either.
            return false;
        }

        protected override string GetConcernedSideParameter()
        {
            // The same key is read in InitializeFittingFromSession as satisfyUseSessionSide and
            // passed to the host load.
            return "InitializeFittingFromSessionSide";
        }

        /// <summary>
        /// Add the content for the ConcernedSide.
        /// Sets a supporting progress for fitting from session.
        /// </summary>
        /// <param name="interactionContentsPerSide"></param>
        /// <returns></returns>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Builds one vertical group for both sides: a progress indicator, followed by the MPO
            // warning card when it applies.
            IObjectItemsViewModel objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();

            //Set content grouping to vertical from this level of the content grouping.
            objectItemsViewModel.Orientation = ItemOrientation.Vertical;

            IBindableContentControlViewModel<IProgressViewModel> progressViewModelContentViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
            // Indeterminate-style progress with the "initializing" text; it stays until the
            // workflow moves to the next screen.
            progressViewModelContentViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Initializing), true, 100D, "");
            objectItemsViewModel.AddContent(progressViewModelContentViewModel);

            // Either side may lack product information; its calibration is then passed as null to
            // the validation.
            if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                AddMPOInteractionContents(objectItemsViewModel);
            }

            // If the caller passes no collection, the content is built but never shown.
            interactionContentsPerSide?.Add(EarSide.Both, objectItemsViewModel);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds an information card with a warning thumbnail, a title and supporting text. A null
        /// group is ignored silently.
        /// </summary>
        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                ILayoutContentViewModel<ITextViewModel> layoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                layoutContentViewModel.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                layoutContentViewModel.Thumbnail.Content = ProgressStates.Warning;
                ITextViewModel content = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                content.Text = GetString(RuntimeStrings.DbSplSupportingText);
                layoutContentViewModel.Content = content;
                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> bindableContentControlViewModel =
                    PresentationFactory.CreateBindableContentControlViewModel(content: layoutContentViewModel);
                itemsViewModel.AddContent(bindableContentControlViewModel);
            }
        }

        /// <summary>
        /// Main workflow, run in a fixed order: initialize simulation from active products, load
        /// host data for sides not in the session, enable frequency lowering, transfer settings,
        /// reconcile CROS, run the hook, and raise the action. Every parameter that is missing
        /// falls back to EarSide.None or false.
        /// </summary>
        private async Task InitializeFittingFromSession()
        {
            // Sides listed here are removed from transferSide later, so a newly fitted side gets
            // no settings transfer.
            EarSide initialFitSide = Context.Parameters["NewActiveProductSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            bool isTechnologyLevelChangedFromFitting = Context.Parameters["TechnologyLevelChangedFromFitting"]?.GetValueAs<bool>() ?? false;

            EarSide activeProductSide = _SessionHandler.GetActiveProductSide();
            // Session sides that this screen is concerned with; a session side outside
            // ConcernedSide is not treated as current here.
            EarSide useCurrentSessionSide = activeProductSide.ReturnIntersecting(ConcernedSide);
            EarSide useConnectedSide = Context.Parameters["UseConnectedSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            EarSide useSimulatedSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            EarSide satisfyUseSessionSide = Context.Parameters["InitializeFittingFromSessionSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

            EarSide technologyLevelUpgradeSide = Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            // A technology-level upgrade side is handled like a connected side for the steps that
            // follow.
            useConnectedSide = useConnectedSide.ReturnIncluding(technologyLevelUpgradeSide);

            // When HI changes technology level to different side, the connected side should be initialized from session first to enable manual crosbicros
            // as the crosbicros mode is set only if both the side exist in the session.
            if (useCurrentSessionSide.ReturnExcluding(useConnectedSide, useSimulatedSide) != EarSide.None && !isTechnologyLevelChangedFromFitting)
            {
                // Both active products are fetched even if only one side qualifies; a side with no
                // product passes whatever GetActiveProduct returns for it.
                IActiveProduct leftActiveProduct = _SessionHandler.GetActiveProduct(EarSide.Left);
                IActiveProduct rightActiveProduct = _SessionHandler.GetActiveProduct(EarSide.Right);
                // The task is stored on the simulation handler before it is awaited, so other code
                // holding that handler can await the same initialization.
                _SimulationHandler.ActiveProductsInitialized = Task.Run(async () =>
                {
                    CommunicationStatusMessage status = await _SimulationHandler.InitializeSessionFromActiveProducts(rightActiveProduct, leftActiveProduct);
                    return status;
                });
                await _SimulationHandler.ActiveProductsInitialized;
            }

            // Sides the screen is concerned with but that have no active product in the session
            // take their fitting data from the host. For example, ConcernedSide Both and session
            // side Right gives Left.
            EarSide loadHostFittingDataSide = ConcernedSide.ReturnExcluding(activeProductSide);
            if (!isTechnologyLevelChangedFromFitting && loadHostFittingDataSide != EarSide.None)
            {
                EarSide useSessionAudiogram = Context.Parameters["UseInstrumentAudiogram"]?.GetValueAs<EarSide>() ?? EarSide.None;
                EarSide useHostAudiogram = Context.Parameters["UseSessionAudiogram"]?.GetValueAs<EarSide>() ?? EarSide.None;
                // Host loading is skipped when the technology level changed from fitting, as is
                // the active-product initialization above.
                await _HostHandler.LoadFittingDataToSession(loadHostFittingDataSide, satisfyUseSessionSide, useSessionAudiogram, useHostAudiogram);
            }

            // Runs after both session initialization and host loading, so products added by either
            // step get the feature enabled.
            EnableFrequencyLoweringFeature(EarSide.Both);

            FittingTypes originalFittingType = _SessionHandler.FittingType;
            // The original type and transmitter side are captured before any transfer, because
            // CreateTempActiveProducts needs the state from before the change. TxSide is read only
            // for a CROS fitting.
            EarSide originalTxSide = originalFittingType == FittingTypes.CROS ? _CrosBiCrosHandler.TxSide : EarSide.None;

            IProduct targetLeftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>() as IProduct;
            IProduct targetRightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>() as IProduct;

            // No connected side in the session means simulation; only then are session products
            // compared with the concerned products.
            bool isSimulating = _SessionHandler.GetConnectedSide() == EarSide.None;
            EarSide concernedProductsDifferentFromExistingSessionProductsSide = isSimulating ? ConcernedProductsDifferentFromExistingSessionProductsSide() : EarSide.None;
            EarSide sameProductAndConfigurationSide = _ConnectionValidation.SameProductIDAndConfigurationSideBetweenSessionAndDetected(LeftProductInformation.Product, RightProductInformation.Product);
            // Transfer covers connected, upgrade, changed-product and current-session sides, minus
            // those whose product and configuration already match. Reading Include as adding sides
            // and Exclude as removing them: connected Left, current session Right, matching Right
            // and upgrade None give Left. Then the Right current side is removed again as
            // matching, so only Left is transferred.
            EarSide transferSide = useConnectedSide.ReturnIncluding(concernedProductsDifferentFromExistingSessionProductsSide)
                .ReturnExcluding(sameProductAndConfigurationSide);
            transferSide = transferSide.ReturnIncluding(useCurrentSessionSide.ReturnExcluding(sameProductAndConfigurationSide));
            transferSide = transferSide.ReturnIncluding(technologyLevelUpgradeSide);

            transferSide = transferSide.ReturnExcluding(initialFitSide);

            // When no side needs a transfer, the speech-target handling is skipped as well, and
            // the flow goes straight to CROS reconciliation.
            if (transferSide != EarSide.None)
            {
                await HandleSpeechTargetsSupportChangeBeforeTransfer();

                // A side didn't need synchronization of accessories since it has the same product id and configuration side.
                bool synchronizeAccessories = !(_ConnectionHandler.IsAnyConnectedFlexDevice() && technologyLevelUpgradeSide.ContainsSide(sameProductAndConfigurationSide));

                await TransferSettings(transferSide, isSimulating, originalFittingType, originalTxSide, isTechnologyLevelChangedFromFitting, technologyLevelUpgradeSide, synchronizeAccessories);

                await HandleSpeechTargetsSupportChangeAfterTransfer();
            }

            // Runs whether or not a transfer happened, so the fitting type matches the target
            // product pair.
            await ReconcileCrosFitting(targetRightProduct, targetLeftProduct);

            await InitializedFittingFromSessionInternal();

            // Final step of the session path; the workflow context advances only after everything
            // above has been awaited.
            await Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Makes every visible but disabled "FreqLow.Level" feature enabled in all available
        /// programs of the given side. Both is split into one call for Left and one for Right, and
        /// the monaural branch then does the per-side work.
        /// </summary>
        private void EnableFrequencyLoweringFeature(EarSide side = EarSide.Both)
        {
            if (side.IsBinaural())
            {
                EnableFrequencyLoweringFeature(EarSide.Left);
                EnableFrequencyLoweringFeature(EarSide.Right);
            }

            if (side.IsMonaural())
            {
                // Only concrete ActiveProduct instances are handled; any other implementation, or
                // a missing product, leaves that side untouched.
                ActiveProduct activeProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct is not null)
                {
                    foreach (Program program in activeProduct.AvailablePrograms)
                    {
                        Feature flFeature = program.Features.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
                        // Hidden features stay disabled, and features that are already enabled are
                        // not written again.
                        if (flFeature is not null && flFeature.IsVisible && !flFeature.Enabled)
                        {
                            flFeature.Enabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings the fitting type and CROS transmitter side in line with the target products. This
        /// happens only when monauralInSession, as computed by the switch, is true; with no active
        /// product side, nothing is done.
        /// </summary>
        private async Task ReconcileCrosFitting(IProduct targetRightProduct, IProduct targetLeftProduct)
        {
            bool monauralInSession = false;

            switch (_SessionHandler.GetActiveProductSide())
            {
                case EarSide.Both:
                    monauralInSession = _SessionHandler.IsBinaural;
                    break;
                case EarSide.Right:
                    // With only the right product in session, the check applies only when no left
                    // target product was given.
                    monauralInSession = _SessionHandler.RightActiveProduct is not null && targetLeftProduct is null;
                    break;
                case EarSide.Left:
                    monauralInSession = _SessionHandler.LeftActiveProduct is not null && targetRightProduct is null;
                    break;
            }

            if (monauralInSession)
            {
                // Stops early when both target products are known but neither the session pair nor
                // the target pair supports CROS.
                if (ShouldSkipReconcile(targetLeftProduct, targetRightProduct))
                {
                    return;
                }

                bool hasFittingData = await _HostHandler.HasFittingData;
                bool connectedProductCrosFittingCapable = CrosFittingCapableProducts(targetLeftProduct, targetRightProduct);
                // Priority for the fitting type: an explicit FittingType parameter, then CROS when
                // exactly one product can transmit, then the session type when the pair is
                // CROS-capable and the host has fitting data, otherwise Monaural.
                FittingTypes targetFittingType = FittingTypes.Monaural;
                if (Context.Parameters.Has("FittingType"))
                {
                    targetFittingType = Context.Parameters["FittingType"].GetValueAs<FittingTypes>();
                }
                else if (IsCrosWithForcedTxSide(targetLeftProduct, targetRightProduct))
                {
                    targetFittingType = FittingTypes.CROS;
                }
                else if (connectedProductCrosFittingCapable && hasFittingData)
                {
                    targetFittingType = _SessionHandler.FittingType;
                }

                // Priority for the transmitter side: an explicit CrosTxSide parameter, then, for a
                // CROS-capable pair with host data, the forced transmitter, then the host session
                // side in Transmitter mode (right checked before left). Otherwise it is None.
                EarSide targetTxSide = EarSide.None;
                if (Context.Parameters.Has("CrosTxSide"))
                {
                    targetTxSide = Context.Parameters["CrosTxSide"].GetValueAs<EarSide>();
                }
                else if (connectedProductCrosFittingCapable && hasFittingData)
                {
                    if (IsCrosWithForcedTxSide(targetLeftProduct, targetRightProduct))
                    {
                        // A forced transmitter means exactly one product supports it. For example,
                        // if the left product cannot transmit, the right one must, so Right is
                        // chosen.
                        targetTxSide = targetLeftProduct.IsCrosTxSupported ? EarSide.Left : EarSide.Right;
                    }
                    else if (_HostHandler.RightSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
                    {
                        targetTxSide = EarSide.Right;
                    }
                    else if (_HostHandler.LeftSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
                    {
                        targetTxSide = EarSide.Left;
                    }
                }

                // If the modelled product pair legacy update forced a cross to monaural then set the fitting type
                // to monaural and apply the settings like the corresponding manual change does.
                if (IsCrosToMonaural(targetRightProduct, targetLeftProduct))
                {
                    // This branch wins over reconciliation, so a session that has lost one side no
                    // longer stays in CROS.
                    await _SessionHandler.SetSessionFittingType(FittingTypes.Monaural);
                }
                else if (IsToFromCrosFitting(targetFittingType, targetTxSide))
                {
                    // Reconcile is called only when the type or the transmitter side actually
                    // changes.
                    if (targetFittingType != _SessionHandler.FittingType || targetTxSide != _CrosBiCrosHandler.TxSide)
                    {
                        await _CrosBiCrosHandler.Reconcile(targetRightProduct, targetLeftProduct, targetFittingType, targetTxSide);
                    }
                }
                // Runs after any of the branches above, including when neither of them applied.
                _CrosBiCrosHandler.SetCrosValueToDevices();
            }
        }

        /// <summary>
        /// True when both products support CROS/BiCROS and exactly one of them supports
        /// transmitting, so the transmitter side is fixed by the hardware. A null product gives
        /// false.
        /// </summary>
        private bool IsCrosWithForcedTxSide(IProduct productRight, IProduct productLeft)
        {
            if (productLeft is null || productLeft.IsCrosBiCrosSupported == false ||
                productRight is null || productRight.IsCrosBiCrosSupported == false)
            {
                return false;
            }

            return productLeft.IsCrosTxSupported != productRight.IsCrosTxSupported;
        }

        /// <summary>
        /// Both products must support CROS/BiCROS, and at least one must be able to transmit.
        /// </summary>
        private bool CrosFittingCapableProducts(IProduct productRight, IProduct productLeft)
        {
            return productLeft is not null && productLeft.IsCrosBiCrosSupported
                        && productRight is not null && productRight.IsCrosBiCrosSupported
                        && (productLeft.IsCrosTxSupported || productRight.IsCrosTxSupported);
        }

        /// <summary>
        /// True when the change involves CROS: either fitting type is CROS, the target transmitter
        /// is a single side, the current TxSide is binaural, or both session products are
        /// CROS-supported devices.
        /// </summary>
        private bool IsToFromCrosFitting(FittingTypes targetFittingType, EarSide targetTxSide)
        {
            if (targetFittingType == FittingTypes.CROS || _SessionHandler.FittingType == FittingTypes.CROS)
            {
                return true;
            }

            if (targetTxSide.IsMonaural() || _CrosBiCrosHandler.TxSide.IsBinaural())
            {
                return true;
            }

            // A session side without an active product yields null here, and the final check then
            // returns false.
            IProduct productLeft = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore;
            IProduct productRight = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore;

            return productLeft is not null && productRight is not null && _CrosBiCrosHandler.AreCrosSupportedDevices(productLeft, productRight);
        }

        /// <summary>
        /// True when the session is CROS but one side has neither a target product nor an active
        /// product, so CROS cannot be kept.
        /// </summary>
        private bool IsCrosToMonaural(IProduct targetRightProduct, IProduct targetLeftProduct)
        {
            return _SessionHandler.FittingType == FittingTypes.CROS
                && ((targetRightProduct is null && _SessionHandler.RightActiveProduct is null)
                || (targetLeftProduct is null && _SessionHandler.LeftActiveProduct is null));
        }

        /// <summary>
        /// Skips only when both targets are given and neither the current session pair nor the
        /// target pair supports CROS; with any target missing, reconciliation goes ahead.
        /// </summary>
        private bool ShouldSkipReconcile(IProduct targetLeftProduct, IProduct targetRightProduct)
        {
            if (targetLeftProduct is not null && targetRightProduct is not null)
            {
                IProduct productLeft = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore;
                IProduct productRight = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore;
                return !_CrosBiCrosHandler.AreCrosSupportedDevices(productLeft, productRight)
                    && !_CrosBiCrosHandler.AreCrosSupportedDevices(targetLeftProduct, targetRightProduct);
            }

            return false;
        }

        /// <summary>
        /// Extension point for derived screens, called after CROS reconciliation and before the
        /// action is raised; by default it does nothing.
        /// </summary>
        protected virtual Task InitializedFittingFromSessionInternal()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates temporary active products for the transfer sides and then synchronizes them to
        /// the instruments. Device information and product IDs are passed only for sides in
        /// transferSide, and null for the other side.
        /// </summary>
        private async Task TransferSettings(EarSide transferSide,
                                            bool isSimulating,
                                            FittingTypes originalFittingType,
                                            EarSide originalTxSide,
                                            bool isTechnologyLevelChangedFromFitting = false,
                                            EarSide technologyLevelUpgradeSide = EarSide.None,
                                            bool synchronizeAccessories = true)
        {
            IDeviceInformation leftDeviceInformation = transferSide.ContainsSide(EarSide.Left) ? LeftProductInformation.DeviceInformation : null;
            IDeviceInformation rightDeviceInformation = transferSide.ContainsSide(EarSide.Right) ? RightProductInformation.DeviceInformation : null;

            string leftProductID = transferSide.ContainsSide(EarSide.Left) ? LeftProductInformation.Product?.ProductID : null;
            string rightProductID = transferSide.ContainsSide(EarSide.Right) ? RightProductInformation.Product?.ProductID : null;

            // Arguments are given right side first, then left, to match the handler's parameter
            // order.
            await _TransferSettingHandler.CreateTempActiveProducts(rightDeviceInformation,
                rightProductID,
                leftDeviceInformation,
                leftProductID,
                originalFittingType,
                originalTxSide,
                isTechnologyLevelChangedFromFitting,
                technologyLevelUpgradeSide).ConfigureAwait(false);

            // The SessionTransfer connection status is set only for real instruments that also get
            // their accessories synchronized.
            if (!isSimulating & synchronizeAccessories)
            {
                _SessionHandler.SetInstrumentConnectionStatus(transferSide, InstrumentConnectionStatus.SessionTransfer);
            }

            // Synchronization runs in simulation as well; only the status change above is limited
            // to connected instruments.
            await _TransferSettingHandler.SynchronizeTempToInstrument(transferSide, null, synchronizeAccessories).ConfigureAwait(false);
        }

        // Resolves the sides where the connected products differ from the existing session entity.
        private EarSide ConcernedProductsDifferentFromExistingSessionProductsSide()
        {
            // Starts at None, and each concerned side is checked on its own.
            EarSide concernedProductsDifferentFromExistingSide = EarSide.None;

            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                IProduct leftProduct = _SessionHandler.GetProduct(EarSide.Left);
                // Only sessions holding a concrete Product are compared; any other IProduct, or
                // none, counts as matching.
                if (leftProduct is Product leftSessionProduct && !leftSessionProduct.IsMatchingProduct(LeftProductInformation.Product))
                {
                    concernedProductsDifferentFromExistingSide.Include(EarSide.Left);
                }
            }

            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                IProduct rightProduct = _SessionHandler.GetProduct(EarSide.Right);
                if (rightProduct is Product rightSessionProduct && !rightSessionProduct.IsMatchingProduct(RightProductInformation.Product))
                {
                    concernedProductsDifferentFromExistingSide.Include(EarSide.Right);
                }
            }

            return concernedProductsDifferentFromExistingSide;
        }

        private async Task HandleSpeechTargetsSupportChangeBeforeTransfer()
        {
            // Only the presence of the parameter matters; its value is not read. The stimulus is
            // switched before the transfer so the transfer uses pure tone.
            if (Context.Parameters.Has("ChangeToPureTone"))
            {
                await _SessionHandler.SetStimulusType(StimulusTypes.PureTone);
            }
        }

        private async Task HandleSpeechTargetsSupportChangeAfterTransfer()
        {
            // Again only presence is checked. The sides to recalculate come from UseSessionSide,
            // and each side's programs are recalculated in turn, left before right.
            if (Context.Parameters.Has("RecalculateGains"))
            {
                EarSide side = Context.Parameters["UseSessionSide"].GetValueAs<EarSide>();

                if (side.ContainsSide(EarSide.Left))
                {
                    await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Left, false, true);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Right, false, true);
                }
            }
        }

        /// <summary>
        /// Keys passed to GetString for the screen title, the progress text and the MPO warning
        /// card.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Initializing = "2174";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
            public const string Title = "2960";
        }
    }
}
