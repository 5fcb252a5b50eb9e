/*
 * Brings the fitting session in line with newly connected hearing instruments while a connection
 * step shows a waiting screen. InitializeAsync reads side sets from the state context parameters
 * and records the connected product information. It then reconfigures products whose detected
 * configuration changed and settles the fitting type or CROS setup. Unless a device is in DFU
 * mode, it runs the DFS and program start-up work on a background task. Afterwards it clears undo
 * history and raises the state's action. Continue and exit are disabled, so that raised action is
 * the only way this screen moves on.
 */
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using CyveZo.Fuse2.Connection.ConnectionStateMachine.States;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels;

/// <summary>
/// View Model class to handle ui on Session Update from Device screen.
/// </summary>
public class SessionUpdateFromDeviceViewModel : ConnectionBaseViewModel, ISessionUpdateFromDeviceViewModel
{
    /// <summary>
    /// Ids resolved through GetString: Initializing is the progress text, the two DbSpl ids make up
    /// the MPO warning, and Title is the header text.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string Initializing = "2174";
        public const string DbSplTitle = "7602";
        public const string DbSplSupportingText = "11412";
        public const string Title = "2960";
    }

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IFittingAPIConnectionValidation _ConnectionValidation;
    private readonly IFittingAPIDfsCalibrationHandler _DfsHandler;
    private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
    private readonly IFittingAPIProgramsHandler _ProgramsHandler;
    private readonly IUndoRedoService _UndoRedoService;
    private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
    private readonly IFittingAPISpeechInNoiseConverterHandler _SpeechInNoiseHandler;

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionUpdateFromDeviceViewModel"/> class.
    /// </summary>
    /// <param name="stringService">Service that handles string service function.</param>
    /// <param name="connectionHandler">Handle to manage Connection handler.</param>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Needed for further development.")]
    public SessionUpdateFromDeviceViewModel(
        IStringServiceManager stringService,
        ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout screenLayout,
        IInstrumentSideContentProvider sideContentProvider,
        IStatemachinePresentationFactory presentationFactory,
        IFittingAPIConnectionHandler connectionHandler,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIConnectionValidation connectionValidation,
        IFittingAPIHostHandler hostHandler,
        IFittingAPIDfsCalibrationHandler dfsHandler,
        IFittingAPIReconfigurationHandler reconfigurationHandler,
        IFittingAPIProgramsHandler programsHandler,
        IUndoRedoService undoRedoService,
        IFittingAPICrosBiCrosHandler crosHandler,
        IFittingAPISpeechInNoiseConverterHandler speechInNoiseHandler,
        ISystemStateService systemStateService)
        : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
    {
        _ConnectionHandler = connectionHandler;
        _SessionHandler = sessionHandler;
        _ConnectionValidation = connectionValidation;
        _HostHandler = hostHandler;
        _DfsHandler = dfsHandler;
        _ReconfigurationHandler = reconfigurationHandler;
        _ProgramsHandler = programsHandler;
        _UndoRedoService = undoRedoService;
        _CrosBiCrosHandler = crosHandler;
        _SpeechInNoiseHandler = speechInNoiseHandler;
    }

    /// <summary>
    /// Initializes async.
    /// </summary>
    /// <returns>Task.</returns>
    public override async Task InitializeAsync()
    {
        // The guard makes repeated calls do nothing, so the device work and the action raise
        // happen once per instance.
        if (!IsInitializedAsync)
        {
            // Because of ConfigureAwait(false), the rest of this method may continue off the
            // original synchronization context.
            await base.InitializeAsync().ConfigureAwait(false);

            var connectSide = Context.Parameters["ConnectSide"]
                .GetValueAs<EarSide>();

            var clearDfsSide = Context.Parameters["ClearDfsSide"]
                .GetValueAs<EarSide>();

            var initialFitSide = Context.Parameters["NewActiveProductSide"]
                .GetValueAs<EarSide>();

            var useSessionSide = Context.Parameters["InitializeFittingFromSessionSide"]
                .GetValueAs<EarSide>();

            var readSide = Context.Parameters["ReadSide"]
                .GetValueAs<EarSide>();

            var deviceDifferentSide = Context.Parameters["DeviceDifferentSide"]
                .GetValueAs<EarSide>();

            // dfsSide holds the connected sides that are not new fits, not initialised from the
            // session and not read from the device. For example, ConnectSide Both with
            // NewActiveProductSide Left and the other two None gives Right, which is then added to
            // the session side for DFS use.
            var dfsSide = connectSide.ReturnExcluding(initialFitSide, useSessionSide, readSide);
            var useSessionDfsSide = useSessionSide.ReturnIncluding(dfsSide);

            // A null entry for the upgrade side means no side counts as upgraded.
            var tlUpgradeSide = Context.Parameters["TechnologyLevelUpgradeSide"]
                ?.GetValueAs<EarSide>() ?? EarSide.None;

            // For upgrades, if the device side (like left) is being updated the d/b values have to be applied as New Fit. For upgrades, this is like connecting a fresh device for that side.
            if (initialFitSide.ContainsSide(tlUpgradeSide) && !connectSide.ContainsSide(initialFitSide))
            {
                // A side that gets a new fit because of the upgrade is treated as connected, so it
                // is fitted like a fresh device.
                connectSide.Include(initialFitSide);
            }

            // This first value only feeds SetConnectedProductInformation below; it is overwritten
            // from a context parameter before the DFS work.
            bool isTechnologyLevelChangedFromFitting = false;

            // scenario when tl upgrade happen during the calibration or side specific fitting then device or Fuse will act as New Fit scenario.
            if (initialFitSide.ContainsSide(tlUpgradeSide))
            {
                isTechnologyLevelChangedFromFitting = true;
            }

            // Must run before the reconfiguration and session calls below, which read device and
            // product data for the connected sides.
            await _ConnectionHandler.SetConnectedProductInformation(connectSide, initialFitSide, readSide, useSessionSide, isTechnologyLevelChangedFromFitting);

            await UpdateActiveProductDeviceConfiguration();

            // Each target value falls back to the current session value when its parameter is
            // null, so the comparison further down finds no change for it.
            var fittingType = Context.Parameters["FittingType"]
                ?.GetValueAs<FittingTypes>() ?? _SessionHandler.FittingType;

            var crosTxSide = Context.Parameters["CrosTxSide"]
                ?.GetValueAs<EarSide>() ?? _CrosBiCrosHandler.TxSide;

            // With a CROS session where exactly one side has an active product, the session is
            // dropped to monaural and no reconcile runs.
            if (IsCrosToMonaural())
            {
                // No diff is synchronized, reset fitting type to monaural
                await _SessionHandler.SetSessionFittingType(FittingTypes.Monaural);
            }
            else if (IsToFromCrosFitting(fittingType, crosTxSide))
            {
                // Reconcile runs only when the target fitting type or transmitter side differs
                // from what the session already holds.
                if (fittingType != _SessionHandler.FittingType || crosTxSide != _CrosBiCrosHandler.TxSide)
                {
                    // Right is passed as the transmitter product and Left as the receiver; either
                    // may be null when that side has no active product.
                    var txProduct = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore;
                    var rxProduct = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore;

                    await _CrosBiCrosHandler.Reconcile(txProduct, rxProduct, fittingType, crosTxSide);
                }
            }

            // When any connected device is in DFU mode, all of the program, DFS and mute work is
            // skipped. Undo clearing and the action raise below still happen.
            if (!_ConnectionHandler.IsAnyConnectedDeviceInDFUMode)
            {
                _ConnectionHandler.SetCurrentProgramIndexPostConnect(connectSide);

                // Sides that are connected but are neither fitted new, taken from the session nor
                // read get the domain values pushed to the instruments.
                var nonFittedSides = connectSide.ReturnExcluding(initialFitSide, useSessionSide, readSide);
                if (nonFittedSides != EarSide.None)
                {
                    await _SessionHandler.SynchronizeDomainToInstruments();
                }

                // Features are updated from the configuration only for connected sides whose
                // instrument is reported as fresh, and only when detectable receivers are
                // supported.
                if (_SessionHandler.IsDetectableReceiverSupported)
                {
                    if (connectSide.ContainsSide(EarSide.Left) &&
                        _ConnectionValidation.GetIsFreshInstrument(EarSide.Left))
                    {
                        await _ReconfigurationHandler.UpdateFeaturesBasedonConfiguration(_SessionHandler.GetActiveProduct(EarSide.Left), _SessionHandler.GetCurrentDeviceConfiguration(EarSide.Left));
                    }

                    if (connectSide.ContainsSide(EarSide.Right) &&
                        _ConnectionValidation.GetIsFreshInstrument(EarSide.Right))
                    {
                        await _ReconfigurationHandler.UpdateFeaturesBasedonConfiguration(_SessionHandler.GetActiveProduct(EarSide.Right), _SessionHandler.GetCurrentDeviceConfiguration(EarSide.Right));
                    }
                }

                // From here the flag comes from the context parameter alone and is false when the
                // parameter collection or the entry is absent.
                isTechnologyLevelChangedFromFitting = Context.Parameters is not null
                    && Context.Parameters.Has("TechnologyLevelChangedFromFitting")
                    && Context.Parameters["TechnologyLevelChangedFromFitting"].GetValueAs<bool>();

                // The whole DFS and program sequence runs on the thread pool, but it is awaited,
                // so InitializeAsync does not finish before it does.
                await Task.Run(async () =>
                {
                    await _ReconfigurationHandler.ReadUICalibrationDataAndUpdateRelatedValues(connectSide);

                    // After a technology level change, DFS is neither cleared nor read here.
                    if (!isTechnologyLevelChangedFromFitting)
                    {
                        // Clears DFS on sides that need clearing
                        var dfsClearedSide = await GetInitialFitDFSClearSide(initialFitSide);
                        clearDfsSide.Include(dfsClearedSide);
                        await _DfsHandler.ClearDFS(clearDfsSide);

                        // Use DFS from session
                        var dfsReadFromSession = await _DfsHandler.UseDFSFromSession(useSessionDfsSide, clearDfsSide);
                        clearDfsSide.Include(dfsReadFromSession);

                        // Performs the actual DFS reading.
                        var dfsReadFromHI = await _DfsHandler.ReadDFSFromHearingInstrument(readSide, clearDfsSide);
                        clearDfsSide.Include(dfsReadFromHI);
                        Context.Parameters.Add("ClearDfsSide", clearDfsSide);
                    }

                    // With TA in the session, the session's active product side is used; otherwise
                    // it is the union of new-fit, cleared and session DFS sides.
                    var activeProductDfsSide = _SessionHandler.IsTAInSession ?
                                               _SessionHandler.GetActiveProductSide() :
                                               initialFitSide.ReturnIncluding(clearDfsSide, useSessionDfsSide);
                    // Session DFS sides minus device-different sides; any side left over, or TA in
                    // session, sets the second argument to true.
                    var dfsDeviceDifferentSide = useSessionDfsSide.ReturnExcluding(deviceDifferentSide);

                    if (activeProductDfsSide != EarSide.None)
                    {
                        await _ProgramsHandler.ProcessDFSFeatures(activeProductDfsSide, _SessionHandler.IsTAInSession || dfsDeviceDifferentSide != EarSide.None);
                    }

                    if (_SessionHandler.IsTAInSession)
                    {
                        await _ProgramsHandler.ProcessAutoDFSforTA(_SessionHandler.GetActiveProductSide());
                    }

                    await _ProgramsHandler.ProcessMaRieAutoDFSFeature(connectSide);

                    // DNR is synchronised only when both the session and the connection are
                    // binaural and the handler reports DNR support.
                    if (_SessionHandler.IsBinaural && _ConnectionHandler.ConnectedSide.IsBinaural() && _SpeechInNoiseHandler.IsDNRSupportedOnSides())
                    {
                        await _SpeechInNoiseHandler.SynchronizeDNRToInstruments();
                    }

                    if (_SessionHandler.IsTAInSession)
                    {
                        await _ProgramsHandler.ProcessAutoDFSforTA(_SessionHandler.GetActiveProductSide());
                    }

                    // Mute states are captured before StartProgramsPostConnect so they can be
                    // compared with what holds after the programs start.
                    bool leftMuted = false, rightMuted = false;
                    if (connectSide.ContainsSide(EarSide.Left))
                    {
                        leftMuted = _SessionHandler.GetIsMuted(EarSide.Left);
                    }

                    if (connectSide.ContainsSide(EarSide.Right))
                    {
                        rightMuted = _SessionHandler.GetIsMuted(EarSide.Right);
                    }

                    await _ConnectionHandler.StartProgramsPostConnect(connectSide);

                    // Used to make sure that the device TL upgrade does not un-mute the product.
                    if (isTechnologyLevelChangedFromFitting)
                    {
                        // Only connected sides that were not muted beforehand are collected; if
                        // both were muted, SetIsMuted is called with None.
                        EarSide unMuteSide = EarSide.None;
                        if (connectSide.ContainsSide(EarSide.Left) && !leftMuted)
                        {
                            unMuteSide.Include(EarSide.Left);
                        }

                        if (connectSide.ContainsSide(EarSide.Right) && !rightMuted)
                        {
                            unMuteSide.Include(EarSide.Right);
                        }

                        await _SessionHandler.SetIsMuted(unMuteSide, false, false);
                    }
                });
            }

            // History is cleared after all device data has been applied, on every path including
            // DFU mode.
            _UndoRedoService.Clear();

            // The action is raised only if the state machine is still in this state, so a state
            // change during the awaited work is not followed by a second transition.
            if (Context.CurrentState is SessionUpdateFromDeviceState)
            {
                await Context.RaiseActionPerformed(null);
            }
        }
    }

    private bool IsCrosToMonaural()
    {
        // == binds tighter than ^, and ^ tighter than &&, so this is true for a CROS session where
        // exactly one of the two active products is null.
        return _SessionHandler.FittingType == FittingTypes.CROS && _SessionHandler.RightActiveProduct == null ^ _SessionHandler.LeftActiveProduct == null;
    }

    private bool IsToFromCrosFitting(FittingTypes targetFittingType, EarSide targetTxSide)
    {
        // Any move to or from CROS counts, whatever the transmitter sides are.
        if (targetFittingType == FittingTypes.CROS || _SessionHandler.FittingType == FittingTypes.CROS)
        {
            return true;
        }

        // A monaural target transmitter side or a binaural current transmitter side also counts as
        // a CROS-related change.
        if (targetTxSide.IsMonaural() || _CrosBiCrosHandler.TxSide.IsBinaural())
        {
            return true;
        }

        var rightProduct = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore;
        var leftProduct = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore;

        // Otherwise only two active products that the handler accepts as CROS-capable make it
        // true; a missing side gives false.
        return rightProduct is not null && leftProduct is not null && _CrosBiCrosHandler.AreCrosSupportedDevices(leftProduct, rightProduct);
    }

    /// <summary>
    /// Each side needing reconfiguration gets its context product with the discovered device
    /// configuration set. One Reconfigure call then covers both, with null for a side that does not
    /// need it.
    /// </summary>
    private async Task UpdateActiveProductDeviceConfiguration()
    {
        Product productLeft = null;
        Product productRight = null;

        if (DoesSameSessionSideNeedReconfiguration(EarSide.Left))
        {
            // Throws if the side needs reconfiguration but the LeftProduct parameter cannot give a
            // product.
            productLeft = Context.Parameters["LeftProduct"].GetValueAs<Product>();
            var info = _ConnectionHandler.GetDeviceInformation(EarSide.Left);
            productLeft.ReconfigureDeviceConfig = info.CurrentConfiguration; // discovered device configuration, used by reconfigure to determine a reconfigure has been requested
        }

        if (DoesSameSessionSideNeedReconfiguration(EarSide.Right))
        {
            productRight = Context.Parameters["RightProduct"].GetValueAs<Product>();
            var info = _ConnectionHandler.GetDeviceInformation(EarSide.Right);
            productRight.ReconfigureDeviceConfig = info.CurrentConfiguration; // discovered device configuration, used by reconfigure to determine a reconfigure has been requested
        }

        // Reconfigure is skipped entirely when neither side qualifies.
        if (productRight is not null || productLeft is not null)
        {
            await _ReconfigurationHandler.Reconfigure(productRight, productLeft, true, EarSide.None);
        }
    }

    /// <summary>
    /// True only for a connected side whose device supports detectable receivers and that is listed
    /// in SameProductAsSessionSide. It must also be absent from the new-fit, session-initialise and
    /// read sides, and the device's current configuration must differ from the session's. For
    /// example, ConnectSide Both, SameProductAsSessionSide Left and NewActiveProductSide Right give
    /// Left as not initialising, so Left qualifies if its configurations differ.
    /// </summary>
    private bool DoesSameSessionSideNeedReconfiguration(EarSide side)
    {
        var connectSide = Context.Parameters["ConnectSide"].GetValueAs<EarSide>();

        bool needsReconfiguration = false;
        if (connectSide.ContainsSide(side))
        {
            var newActiveProductSide = Context.Parameters["NewActiveProductSide"].GetValueAs<EarSide>();
            var initProductInSession = Context.Parameters["InitializeFittingFromSessionSide"].GetValueAs<EarSide>();
            var readSide = Context.Parameters["ReadSide"].GetValueAs<EarSide>();
            var sessionSideToIgnoreReconfigure = Context.Parameters["SameProductAsSessionSide"].GetValueAs<EarSide>();
            var deviceInformation = _ConnectionHandler.GetDeviceInformation(side);

            // The intersection is empty when the side is in none of the three initialising side
            // sets.
            bool isSideNotInitializing = sessionSideToIgnoreReconfigure.ContainsSide(side) && side.ReturnIntersecting(newActiveProductSide.ReturnIncluding(initProductInSession, readSide)).IsNoEars();
            bool didReconfigurationRequestHappen = deviceInformation.CurrentConfiguration != _SessionHandler.GetCurrentDeviceConfiguration(side);

            needsReconfiguration = deviceInformation.IsDetectableReceiverSupported &&
                                   isSideNotInitializing &&
                                   didReconfigurationRequestHappen;
        }

        return needsReconfiguration;
    }

    /// <summary>
    /// The session is checked first, and the device is only queried when the session has no DFS for
    /// that side. Sides outside initialFitSide are never checked.
    /// </summary>
    private async Task<EarSide> GetInitialFitDFSClearSide(EarSide initialFitSide)
    {
        var dfsClearedSide = EarSide.None;

        bool leftDfs = initialFitSide.ContainsSide(EarSide.Left)
                       && (_DfsHandler.DoesSessionHaveDFS(EarSide.Left) || await _DfsHandler.DoesHIHaveDFS(EarSide.Left));
        if (leftDfs)
        {
            dfsClearedSide.Include(EarSide.Left);
        }

        bool rightDfs = initialFitSide.ContainsSide(EarSide.Right)
                        && (_DfsHandler.DoesSessionHaveDFS(EarSide.Right) || await _DfsHandler.DoesHIHaveDFS(EarSide.Right));
        if (rightDfs)
        {
            dfsClearedSide.Include(EarSide.Right);
        }

        return dfsClearedSide;
    }

    /// <summary>
    /// Override to provide a module specific locString id. Used for back link text.
    /// </summary>
    /// <returns>The overridden header title id or the built in header title id if this method has not been overridden.</returns>
    protected override ObjectName GetHeaderTitle()
    {
        return GetString(RuntimeStrings.Title);
    }

    /// <summary>
    /// Adds a warning headline with nested footnote text; a null list adds nothing.
    /// </summary>
    private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        // Maximize MPO and Reduce Gain
        if (itemsViewModel is not null)
        {
            // headline text
            var levelHeadlineTextsViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.EmphasisedTitle);
            levelHeadlineTextsViewModel.Title.Text = GetString(RuntimeStrings.DbSplTitle);
            // The warning icon is shown next to the headline.
            levelHeadlineTextsViewModel.Thumbnail.Content = ProgressStates.Warning;

            // supporting text
            var levelSupportTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Footnote);
            levelSupportTextViewModel.Text = GetString(RuntimeStrings.DbSplSupportingText);

            // The footnote is nested as the headline's content, so both appear as a single item in
            // the list.
            levelHeadlineTextsViewModel.Content = levelSupportTextViewModel;

            var levelHeadlineTextsViewModelContentView = PresentationFactory.CreateBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>>(levelHeadlineTextsViewModel);
            itemsViewModel.AddContent(levelHeadlineTextsViewModelContentView);
        }
    }

    /// <summary>
    /// Customizes whether the continue action is available.
    /// </summary>
    /// <returns>true if the continue action is available; false if the continue action is not available.</returns>
    protected override bool CanContinue()
    {
        // No continue action is offered; leaving this screen depends on the action raised at the
        // end of InitializeAsync.
        return false;
    }

    /// <summary>
    /// Customizes whether the exit action is available.
    /// </summary>
    /// <returns>true if the exit action is available; false if the exit action is not available.</returns>
    protected override bool CanExit()
    {
        return false;
    }

    /// <summary>
    /// Gets the parameter that contains the concerned side for this module/ViewModel.
    /// </summary>
    /// <returns>Name of concernedSide parameter.</returns>
    protected override string GetConcernedSideParameter()
    {
        // This is the same key InitializeAsync reads for the connected sides.
        return "ConnectSide";
    }

    /// <summary>
    /// Adds interaction contents per side to the given list if contents are available for that side.
    /// </summary>
    /// <param name="interactionContentsPerSide">List to which appropriate interaction contents must be added as per current side.</param>
    /// <returns>Task.</returns>
    protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        // Builds one vertical list holding a progress indicator and, when needed, the MPO warning,
        // and adds it for both ears at once.
        var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
        itemsViewModel.Orientation = ItemOrientation.Vertical;

        var possibleProgressControl = PresentationFactory.CreateProgressViewModelContentViewModel();
        // The progress view shows the initializing text; the true argument is passed straight to
        // CreateProgressViewModel.
        possibleProgressControl.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Initializing), true);
        itemsViewModel.AddContent(possibleProgressControl);

        // Either calibration may be null when that side has no product information; both are still
        // passed to the check.
        if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
        {
            AddMPOInteractionContents(itemsViewModel);
        }

        // A null contents collection is ignored, and the list is still built.
        interactionContentsPerSide?.Add(EarSide.Both, itemsViewModel);

        // All work is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
