/*
 * Runs the step that tells the user a firmware update is available and lets them choose among
 * updating, connecting without updating, or simulating. A radio group for the concerned side
 * writes the chosen key into _CurrentOption, and a panel for both sides says whether an update is
 * possible. OnContinue turns _CurrentOption into the parameter passed to
 * Context.RaiseActionPerformed, and the simulate path may first disconnect devices and remove
 * fittings. InitializeAsync subscribes to the shutdown event and Dispose unsubscribes again.
 * OnExit disconnects both sides on a firmware mismatch or DFU mode before the base exit logic
 * runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Prism.Commands;
using Prism.Events;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;

public class HIFirmwareUpdateAvailableViewModel : HIFirmwareUpdateBaseViewModel, IHIFirmwareUpdateAvailableViewModel
{
    private static class RuntimeStrings
    {
        public const string FullScreenTitle = "9419";

        public const string FirmwareUpdatesAvailable = "10202";

        public const string UpdateFirmware = "10203";

        public const string UpdateFirmwareRequiredForDM = "10745";

        public const string SkipUpdate = "10342";

        public const string SkipUpdateAndSimulate = "10339";

        public const string FirmwareNotUpdated = "10213";

        public const string ChargeBattery = "10212";

        public const string UpdateNotSupported = "11428";
    }

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    private readonly IEventAggregator _EventAggregator;

    private readonly IConfigMan _ConfigMan;

    private readonly IConnectionInvoker _ConnectionInvoker;

    /// <summary>
    /// Holds the key of the selected radio item. The radio command rewrites it and OnContinue reads
    /// it. It starts at DEFAULT_OPTION, and the constructor replaces it when an update is not
    /// possible.
    /// </summary>
    private string _CurrentOption = DEFAULT_OPTION;

    private const string DEFAULT_OPTION = "UpdateFirmware";

    public HIFirmwareUpdateAvailableViewModel(
        IStringServiceManager stringService,
        ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout screenLayout,
        IFirmwareUpdateInfoAndInstrumentContentProvider sideContentProvider,
        IStatemachinePresentationFactory presentationFactory,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
        IFittingAPIConnectionHandler connectionHandler,
        ISystemStateService systemStateService,
        IFittingAPIConnectionValidation connectionValidator,
        IEventAggregator eventAggregator,
        IConfigMan configMan,
        IConnectionInvoker connectionInvoker)
        : base(
            stringService,
            cyvezoDialogService,
            screenLayout,
            sideContentProvider,
            presentationFactory,
            sessionHandler,
            connectionHandler,
            systemStateService,
            connectionValidator)
    {
        _SessionHandler = sessionHandler;
        // This must be assigned before the CanUpdateFirmware check below, because that check calls
        // through this handler.
        _FirmwareUpdateHandler = firmwareUpdateHandler;
        _ConnectionHandler = connectionHandler;
        _EventAggregator = eventAggregator;
        _ConfigMan = configMan;
        _ConnectionInvoker = connectionInvoker;

        // When the handler reports that no update is possible, simulation becomes the preselected
        // option instead of the update.
        if (!CanUpdateFirmware())
        {
            _CurrentOption = "FirmwareUpdateSimulate";
        }
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // The shutdown subscription is made only after base initialization and is removed in
        // Dispose.
        SubscribeToEvents();
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString("9419");
    }

    protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
        var list = await base.CreateUserIteractionContentsCollection();
        // Appends one extra entry, keyed EarSide.Both, to the per-side entries the base builds, so
        // the information panel spans both sides below the concerned side's choices.
        IInteractionContentPerSide bothSide = base.PresentationFactory.CreateInteractionContentsPerSide();
        IObjectItemsViewModel objectItemsViewModel = base.PresentationFactory.CreateObjectItemsViewModel();
        objectItemsViewModel.Orientation = ItemOrientation.Horizontal;
        AddInformationContents(objectItemsViewModel);
        ((IDictionary<EarSide, IObjectItemsViewModel>)bothSide).Add(EarSide.Both, objectItemsViewModel);
        list.Add(bothSide);
        return list;
    }

    protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        // A null container is skipped, so the concerned side then gets no radio group.
        if (interactionContentsPerSide != null)
        {
            IObjectItemsViewModel itemsViewModel = base.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            AddInteractionContents(itemsViewModel);
            ((IDictionary<EarSide, IObjectItemsViewModel>)interactionContentsPerSide).Add(base.ConcernedSide, itemsViewModel);
        }
    }

    protected override async Task OnContinue()
    {
        // IsBusy is never cleared in this method. The action raised at the end hands control to
        // the next state.
        base.IsBusy = true;
        ParameterCollection parameters = null;
        switch (_CurrentOption)
        {
            case "UpdateFirmware":
                parameters = new ParameterCollection { { "UpdateFirmware", true } };
                break;
            case "ConnectwithoutUpdatingFirmware":
                parameters = new ParameterCollection { { "ConnectwithoutUpdatingFirmware", true } };
                break;
            case "FirmwareUpdateSimulate":
                // Two cases follow. If a connected device is in DFU mode, both sides are
                // disconnected and simulation continues directly. Otherwise the session is cleaned
                // first.
                if (IsAnyConnectedDeviceInDFUMode)
                {
                    await _ConnectionHandler
                        .DisconnectAsync(EarSide.Both, true, true, true)
                        .ConfigureAwait(continueOnCapturedContext: false);
                    parameters = new ParameterCollection { { "FirmwareUpdateSimulate", true } };
                }
                else
                {
                    EarSide invalidAudiogramSide = GetInvalidAudiogramSide();
                    await CleanSessionAndConnection(invalidAudiogramSide).ConfigureAwait(continueOnCapturedContext: false);
                    // If a side's audiogram has fewer than MinimumPoints points, its fitting has
                    // just been removed, and the flow goes Back instead of simulating. For
                    // example, with a one-point left audiogram the side is Left, so the parameter
                    // becomes Back.
                    string key = ((invalidAudiogramSide != EarSide.None) ? "Back" : "FirmwareUpdateSimulate");
                    parameters = new ParameterCollection { { key, true } };
                }
                break;
        }

        CyveZoLogger.Instance.Log("Workflow:: Continue with option: " + _CurrentOption + " from HIFirmwareUpdateAvailableViewModel", Category.Info);
        await base.Context.RaiseActionPerformed(parameters);
    }

    /// <summary>
    /// Disconnects whatever side is connected, then removes the fitting only for the side with too
    /// few audiogram points. EarSide.None skips the removal.
    /// </summary>
    private async Task CleanSessionAndConnection(EarSide invalidAudiogramSide)
    {
        await _ConnectionHandler
            .DisconnectAsync(_ConnectionHandler.ConnectedSide, true, true, true)
            .ConfigureAwait(continueOnCapturedContext: false);
        if (invalidAudiogramSide != EarSide.None)
        {
            await _SessionHandler
                .RemoveFittingForSideAsync(invalidAudiogramSide)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    private bool IsAnyConnectedDeviceInDFUMode => _ConnectionHandler.GetConnectedDeviceInDFUModeSide() != EarSide.None;

    protected override async Task OnExit()
    {
        // On a firmware mismatch or DFU mode, both sides are disconnected before the base exit,
        // which then disconnects or cleans up further depending on the entry path.
        if (IsFirmwareMismatched() || IsAnyConnectedDeviceInDFUMode)
        {
            await _ConnectionHandler
                .DisconnectAsync(EarSide.Both, true, true, true)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        CyveZoLogger.Instance.Log("Workflow:: Exit or Back from HIFirmwareUpdateAvailableViewModel", Category.Info);
        await base.OnExit();
    }

    /// <summary>
    /// Runs synchronously from the shutdown event and blocks on the disconnect through Await(). It
    /// acts only for an explicit termination while the connected firmware does not match, so other
    /// shutdown kinds leave the connection alone.
    /// </summary>
    private void OnShutDownRequestAsync(ShutDownRequest shutdownRequest)
    {
        bool firmwareMatching = _FirmwareUpdateHandler.IsConnectedDevicesFirmwareMatching();
        if (shutdownRequest == ShutDownRequest.ExplicitTermination && !firmwareMatching)
        {
            _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true).Await();
        }
    }

    protected override string GetConcernedSideParameter()
    {
        // This replaces the base's DetectedSide key, so SetConcernedSide reads the concerned side
        // from this parameter.
        return "FirmwareUpdateAvailableSide";
    }

    private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> bindableContentControlViewModel = base.PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
        bindableContentControlViewModel.Content.Title!.Text = GetString("10202");
        bindableContentControlViewModel.Content.Thumbnail.Content = ProgressStates.Attention;
        // Each radio item runs this command with its own key, so selecting an item only records
        // the choice. Nothing happens until OnContinue.
        ICommand actionPerformer = new DelegateCommand<string>(delegate(string p)
        {
            _CurrentOption = p;
        });
        string groupName = GetGroupName(base.ConcernedSide);
        bool firmwareMatching = _FirmwareUpdateHandler.IsConnectedDevicesFirmwareMatching();
        // When OnlyUpdateAllowed is present, no radio items are added and only the title and
        // attention thumbnail remain.
        if (!base.Context.Parameters.Has("OnlyUpdateAllowed"))
        {
            ObjectName headerName = GetString("10203");
            // The update item appears only when the handler allows updating. The second item is
            // either skip or simulate, never both. Example: an update is possible, firmware
            // mismatches and audiograms are valid, so the items are Update and Simulate.
            if (CanUpdateFirmware())
            {
                bindableContentControlViewModel.Content.AddItem(base.PresentationFactory.CreateRadioActionItem(actionPerformer, "UpdateFirmware", _CurrentOption, headerName, groupName, base.ConcernedSide));
            }

            // Connecting without an update is offered only when firmware matches and no device is
            // in DFU mode. Otherwise simulation is offered, unless an audiogram is invalid.
            if (firmwareMatching && !IsAnyConnectedDeviceInDFUMode)
            {
                bindableContentControlViewModel.Content.AddItem(base.PresentationFactory.CreateRadioActionItem(actionPerformer, "ConnectwithoutUpdatingFirmware", _CurrentOption, GetString("10342"), groupName, base.ConcernedSide));
            }
            else if (!IsAnyAudiogramInvalid())
            {
                bindableContentControlViewModel.Content.AddItem(base.PresentationFactory.CreateRadioActionItem(actionPerformer, "FirmwareUpdateSimulate", _CurrentOption, GetString("10339"), groupName, base.ConcernedSide));
            }
        }

        itemsViewModel.AddContent(bindableContentControlViewModel);
    }

    private void AddInformationContents(IObjectItemsViewModel itemsViewModel)
    {
        if (itemsViewModel != null)
        {
            ILayoutViewModel layoutViewModel = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            // The thumbnail and text depend on the same CanUpdateFirmware check that chose the
            // constructor's default option.
            if (CanUpdateFirmware())
            {
                layoutViewModel.Title!.Text = GetString("10212");
                layoutViewModel.Thumbnail.Content = ProgressStates.Progress;
            }
            else
            {
                layoutViewModel.Title!.Text = GetString("11428");
                layoutViewModel.Thumbnail.Content = ProgressStates.Attention;
            }

            IBindableContentControlViewModel<ILayoutViewModel> content = base.PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);
            itemsViewModel.AddContent(content);
        }
    }

    private void SubscribeToEvents()
    {
        // The null-conditional calls make the subscription a no-op when no aggregator or event is
        // available.
        _EventAggregator?.GetEvent<ShuttingDownEvent>()?.Subscribe(OnShutDownRequestAsync);
    }

    private void UnsubscribeFromEvents()
    {
        _EventAggregator?.GetEvent<ShuttingDownEvent>()?.Unsubscribe(OnShutDownRequestAsync);
    }

    /// <summary>
    /// Starts from the validator's invalid-audiogram side, applies ExcludeIf for the side whose
    /// product parameter is absent, and reports whether any side remains. A true result hides the
    /// simulate item.
    /// </summary>
    private bool IsAnyAudiogramInvalid()
    {
        EarSide invalidAudiogramSide = GetInvalidAudiogramSide();
        invalidAudiogramSide.ExcludeIf(() => !base.Context.Parameters.Has("LeftProduct"), EarSide.Left);
        invalidAudiogramSide.ExcludeIf(() => !base.Context.Parameters.Has("RightProduct"), EarSide.Right);
        return invalidAudiogramSide != EarSide.None;
    }

    private bool IsFirmwareMismatched()
    {
        return !_FirmwareUpdateHandler.IsConnectedDevicesFirmwareMatching();
    }

    private bool CanUpdateFirmware()
    {
        return _FirmwareUpdateHandler.CanUpdateFirmware();
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal runs first, then the shutdown handler is detached so a later shutdown no
        // longer reaches this instance. IsInitialized is reset last.
        base.Dispose(disposing);
        UnsubscribeFromEvents();
        base.IsInitialized = false;
    }
}
