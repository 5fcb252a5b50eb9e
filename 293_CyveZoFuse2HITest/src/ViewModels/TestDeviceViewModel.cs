/*
 * Drives a screen for testing devices on the left and right side. Each enabled side gets a
 * selectable list of test programs (muted, full-on gain, reference test gain, fixed directional
 * and omni directional), a telecoil toggle and a status line. Initialize subscribes to shutdown
 * and low-battery events and prepares the per-side dictionaries. InitializeTestDeviceUpperContents
 * creates the programs in the handler before AddProgramBox builds each side's controls from them.
 * A selection flows through OnTestProgramSelected, which swaps in the telecoil or non-telecoil
 * variant of the program, configures it and starts it on the handler. OnCleanup clears the shared
 * item collections and restores the device settings once.
 */
namespace CyveZo.Fuse2.HITest.ViewModels;

using System.Collections.ObjectModel;
using System.Linq;
using Fuse2.ContextClient;
using Fuse2.FittingFrameWorkAPI.Interfaces;
using Fuse2.HITest.Common;
using Fuse2.HITest.ViewModels.Interfaces;
using Fuse2.StringService.Interfaces;
using Fuse2.StatemachinePresentation;
using Fuse2.StatemachinePresentation.ViewModels;
using Fuse2.UICommon;
using Fuse3.Automation.TestDevice;
using Fuse3.Bindable;
using Fuse3.Component;
using Fuse3.Component.Interfaces;
using Fuse3.Controls.Extended.Interfaces;
using Fuse3.Dialogs;
using Fuse3.Dialogs.Interfaces;
using Fuse3.DomainSupport;
using Fuse3.DomainSupport.Interfaces;
using Fuse3.FittingFrameworkAPI.Interfaces;
using Fuse3.Material;
using Fuse3.Material.WPF;
using Fuse3.Presentation;
using Fuse3.Presentation.Commands;
using Fuse3.Presentation.Interfaces;
using Fuse3.Theme;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.XPlatform.Common;
using SpecificationType = Fuse2.FittingFrameWorkAPI.Interfaces.SpecificationType;

/// <summary>
/// Test device view model.
/// </summary>
public class TestDeviceViewModel(
    IStringServiceManager? stringService,
    ICyveZoDialogService? cyvezoDialogService,
    IStateMachineScreenLayout screenLayout,
    ITestDeviceSideContentProvider? sideContentProvider,
    IStatemachinePresentationFactory? presentationFactory,
    IFittingAPITestDeviceHandler? testDeviceHandler,
    IControlsExtendedFactory controlsExtendedFactory,
    IFittingAPISessionPropertiesHandler? sessionHandler,
    IEventAggregator eventAggregator,
    ISystemStateService systemStateService,
    ISaveInvoker saveInvoker,
    IPreferenceService preferenceService) : HITestBaseViewModel(
        stringService,
        cyvezoDialogService,
        screenLayout,
        sideContentProvider,
        presentationFactory,
        false),
    ITestDeviceViewModel
{
    /// <summary>
    /// Constructor dependencies kept for the life of the view model. The test device handler owns
    /// the test programs and performs the configure, start, mute and restore operations.
    /// </summary>
    private readonly IFittingAPITestDeviceHandler _TestDeviceHandler = testDeviceHandler;
    private readonly IControlsExtendedFactory _ControlsExtendedFactory = controlsExtendedFactory;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler = sessionHandler;
    private readonly ITestDeviceSideContentProvider _TestDeviceSideContentProvider = sideContentProvider;
    private readonly IEventAggregator _EventAggregator = eventAggregator;
    private readonly ISystemStateService _SystemStateService = systemStateService;
    private readonly ISaveInvoker _SaveInvoker = saveInvoker;
    private readonly IPreferenceService _PreferenceService = preferenceService;
    /// <summary>
    /// Per-side telecoil flags set by OnTelecoilChanged. OnTestProgramSelected reads them to pick
    /// the telecoil or plain program variant. EnableDisableItems reads them to keep directional
    /// items disabled while telecoil is on.
    /// </summary>
    private bool _IsRightTelecoilOn = false;
    private bool _IsLeftTelecoilOn = false;
    /// <summary>
    /// Written together from GetSelectedPrograms after every selection, so the side not selected is
    /// reset to 0. Example: choosing a left program with index 3 gives (3, 0). OnTelecoilChanged
    /// later reads these to re-run the current program.
    /// </summary>
    private int _RightProgramIndex = 0;
    private int _LeftProgramIndex = 0;
    /// <summary>
    /// Set once termination is under way so that OnShutdownRequested returns early on later
    /// requests. ContinueTesting clears it again.
    /// </summary>
    private bool _IsShuttingDown = false;
    /// <summary>
    /// Holds the segmented items of every side in the order they were added, five per side.
    /// EnableDisableItems walks all of them.
    /// </summary>
    private List<ISegmentedItemViewModel<ITestProgram>>? _ProgramList;
    /// <summary>
    /// Specification type read once in Initialize from the "SpecType" preference, falling back to
    /// ANSI. It is used both for configuring programs and for the displayed specifications.
    /// </summary>
    private SpecificationType _DefaultSpecificationType;
    /// <summary>
    /// Per-side lookup of the two directional items, so a telecoil change can enable or disable
    /// them without searching _ProgramList.
    /// </summary>
    private Dictionary<EarSide, ISegmentedItemViewModel<ITestProgram>>? _FixedDirectionalItems;
    private Dictionary<EarSide, ISegmentedItemViewModel<ITestProgram>>? _OmniDirectionalItems;

    /// <summary>
    /// Disposes the test device view model.
    /// </summary>
    /// <param name="disposing">Indicates if disposing.</param>
    protected override void Dispose(bool disposing)
    {
        // Both event subscriptions made in Initialize are removed here. Prism's Unsubscribe only
        // removes a matching subscription, so a second call after OnContinue, OnCancel or OnExit
        // already unsubscribed does no harm.
        base.Dispose(disposing);
        _EventAggregator.GetEvent<ShutDownRequestedEvent>().Unsubscribe(OnShutdownRequested);
        _EventAggregator.GetEvent<LowBatteryEvent>().Unsubscribe(OnLowBatteryWarning);
    }

    /// <summary>
    /// Initializes the test device.
    /// </summary>
    public override void Initialize()
    {
        // Setting ShouldRestoreSettings arms RestoreTestDevicesAsync, so the next cleanup restores
        // the device settings and shows a single result dialog.
        _EventAggregator.GetEvent<ShutDownRequestedEvent>().Subscribe(OnShutdownRequested);
        _EventAggregator.GetEvent<LowBatteryEvent>().Subscribe(OnLowBatteryWarning);
        _TestDeviceHandler.ShouldRestoreSettings = true;

        // Only the presence of the preference is checked. Enum.Parse is case-sensitive and throws
        // ArgumentException if the stored text is not a SpecificationType name or number.
        _DefaultSpecificationType = _PreferenceService.GetPreference("SpecType") != null
            ? Enum.Parse<SpecificationType>(_PreferenceService.GetValue<string>("SpecType"))
            : SpecificationType.ANSI;

        // These must exist before AddInteractionContents adds one entry per side. Dictionary.Add
        // throws on a side that is already present, so OnCleanup clears them before the controls
        // can be built again.
        _FixedDirectionalItems = [];
        _OmniDirectionalItems = [];
        base.Initialize();
    }

    /// <inheritdoc/>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // The footer is replaced only after the base initialization has finished setting up the
        // screen layout.
        SetupFooter();
    }

    /// <inheritdoc/>
    protected override string GetNavigationItemID()
    {
        return "HITestTestDevice";
    }

    /// <inheritdoc/>
    protected override async Task InitializeTestDeviceUpperContents()
    {
        // The programs must exist in the handler first, because AddInteractionContents fetches
        // each one through GetTestProgram.
        await CreateTestProgramsAsync();
        // Builds the centre snackbar: an information layout with a waiting thumbnail, kept open
        // until it is closed explicitly.
        var layoutViewModel = PresentationFactory!.CreateLayoutViewModel(LayoutTypes.Information);

        layoutViewModel.Title.Text = GetString(RuntimeStrings.AutoStart);
        layoutViewModel.Thumbnail.Content = ProgressStates.Waiting;
        layoutViewModel.ThumbnailTitleSpacing = MaterialAllSizes.Medium;
        layoutViewModel.Thumbnail.SetWidthAndHeight(MaterialAllSizes.L, MaterialAllSizes.L);

        MaterialSnackbarItem info = new(layoutViewModel, SnackbarTypes.KeepOpen, false, false, ProgressStates.Waiting);

        MaterialSnackbar centerSnack = new()
        {
            MaterialMarginSide = MaterialMarginSides.None,
            MaterialSnackbarItemUpdate = info,
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
        };

        // Each side is initialized before AddProgramBox runs, because AddProgramBox takes its side
        // view model from this provider.
        await ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).InitializeAsync(EarSide.Left, GetString("3761"), new ProductInformation() { Side = EarSide.Left });
        await ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).InitializeAsync(EarSide.Right, GetString("3760"), new ProductInformation() { Side = EarSide.Right });

        _TestDeviceSideContentProvider.CenterSnackBar = centerSnack;

        // The left side is built before the right. This order decides where each side's five items
        // sit in _ProgramList.
        await AddProgramBox(EarSide.Left);
        await AddProgramBox(EarSide.Right);
    }

    /// <inheritdoc/>
    protected override async Task OnCleanup()
    {
        // Closes open snackbars and empties the per-side collections so a later rebuild can add
        // them again. Settings are restored after that.
        MaterialSnackbarItem.CloseMaterialSnackbarItems();
        _FixedDirectionalItems!.Clear();
        _OmniDirectionalItems!.Clear();
        _ProgramList?.Clear();

        await RestoreTestDevicesAsync();
    }

    private async Task RestoreTestDevicesAsync()
    {
        // Runs only while armed. The flag is cleared after the dialog, so a second cleanup skips
        // the restore.
        if (_TestDeviceHandler.ShouldRestoreSettings)
        {
            var isRestorationCompleted = await _TestDeviceHandler.RestoreSettingsAsync(ConnectedSide);
            // Success needs a completed restore and an unchanged connected side. The
            // non-short-circuit & still calls GetConnectedSide when the restore failed. Example:
            // restored but the session now reports Left while ConnectedSide is Both gives the
            // Caution title with the unable-to-restore message.
            var sessionCompliance = isRestorationCompleted & (_SessionPropertiesHandler!.GetConnectedSide() == ConnectedSide);

            var state = sessionCompliance ? ProgressStates.Good : ProgressStates.Error;
            var message = sessionCompliance ? RuntimeStrings.SettingsRestored : RuntimeStrings.UnableToRestore;
            var title = sessionCompliance ? RuntimeStrings.RestorationComplete : RuntimeStrings.Caution;

            MessageViewParameter messageViewParameter = new()
            {
                Message = GetString(message),
                Thumbnail = state,
                PositiveLabel = GetString(RuntimeStrings.OK)
            };

            DialogParameters param = new()
            {
                { "Title", GetString(title) },
                { "MessageViewParameter", messageViewParameter }
            };

            // The flag is reset only after the user dismisses this dialog.
            await CyveZoDialogService!.ShowDialogAsync("MessageView", param);

            _TestDeviceHandler.ShouldRestoreSettings = false;
        }
    }

    /// <summary>
    /// Handles a system shutdown request. A session with unsaved changes goes through the save
    /// prompt; otherwise the screen cleans up and ends at once.
    /// </summary>
    private void OnShutdownRequested()
    {
        if (_IsShuttingDown)
        {
            return;
        }

        // The system shutdown is cancelled first. From here on, this view model decides whether
        // and how the application ends.
        _SystemStateService!.CancelShutDown();

        if (_SessionPropertiesHandler!.IsSessionDirty())
        {
            // Unsubscribing stops further shutdown requests from opening a second prompt while
            // this one is open. Only ContinueTesting subscribes again.
            _EventAggregator.GetEvent<ShutDownRequestedEvent>().Unsubscribe(OnShutdownRequested);

            // The three callbacks match the three allowed exit options, in order: save and exit,
            // exit without saving, and continue.
            _SaveInvoker!.HandleSaveOnExit(RestoreAndSave, RestoreAndExit, ContinueTesting, ExitOptions.SaveAndExit | ExitOptions.ExitWithoutSaving | ExitOptions.ContinueFitting).Await();
        }
        else
        {
            // Cleanup runs RestoreTestDevicesAsync through the region, before the context is
            // marked and termination is requested.
            RegionContext.CleanupAction!().Await();

            Context!.Parameters.Add("ShutdownRequested", true);

            // The flag is set before termination is requested, so any request that arrives during
            // termination returns at the guard.
            _IsShuttingDown = true;
            Context!.RequestTermination().Await();
        }
    }

    /// <summary>
    /// Shows a low-battery alert and an error status on the reported side. None is ignored and Both
    /// is handled as each side in turn.
    /// </summary>
    private void OnLowBatteryWarning(EarSide side)
    {
        if (side == EarSide.None)
        {
            return;
        }

        if (side == EarSide.Both)
        {
            // Right side
            var rightSideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(EarSide.Right) as ITestDeviceSideViewModel;
            // SetStatus with TestProgramType.None and Error resolves to the error status text.
            CreateAlertSnackbar(rightSideViewModel!);
            SetStatus(EarSide.Right, TestProgramType.None, TestDeviceStatus.Error);

            // Left side
            var leftSideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(EarSide.Left) as ITestDeviceSideViewModel;
            CreateAlertSnackbar(leftSideViewModel!);
            SetStatus(EarSide.Left, TestProgramType.None, TestDeviceStatus.Error);
        }
        else
        {
            // One side
            var sideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(side) as ITestDeviceSideViewModel;
            CreateAlertSnackbar(sideViewModel!);
            SetStatus(side, TestProgramType.None, TestDeviceStatus.Error);
        }
    }

    /// <summary>
    /// Save-on-exit path. It restores through cleanup, marks the context, then saves to database
    /// and instrument. Termination is passed as the save's completion callback rather than called
    /// directly.
    /// </summary>
    private async Task RestoreAndSave()
    {
        await RegionContext.CleanupAction!();

        _IsShuttingDown = true;
        Context!.Parameters.Add("ShutdownRequested", true);

        await _SaveInvoker!.BeginSave(SaveOptions.Database | SaveOptions.Instrument, () => Context!.RequestTermination());
    }

    /// <summary>
    /// Exit-without-saving path. It performs the same cleanup and context marking, then requests
    /// termination directly.
    /// </summary>
    private async Task RestoreAndExit()
    {
        await RegionContext.CleanupAction!();

        Context!.Parameters.Add("ShutdownRequested", true);
        _IsShuttingDown = true;

        await Context!.RequestTermination();
    }

    /// <summary>
    /// Continue path. It restores the subscription removed in OnShutdownRequested and clears the
    /// shutdown flag so the next request is handled again.
    /// </summary>
    private Task ContinueTesting()
    {
        _EventAggregator.GetEvent<ShutDownRequestedEvent>().Subscribe(OnShutdownRequested);
        _IsShuttingDown = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds one side's program box and telecoil toggle. Controls are enabled only when
    /// ConcernedSide includes the side.
    /// </summary>
    private async Task AddProgramBox(EarSide side)
    {
        var isProgramsEnabled = ConcernedSide.ContainsSide(side);
        var sideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(side) as ITestDeviceSideViewModel;
        sideViewModel!.Contents.Orientation = ItemOrientation.Vertical;

        sideViewModel.Side = side;
        sideViewModel.IsProgramsEnabled = isProgramsEnabled;
        sideViewModel.IsSimulated = SimulatedSide!.ContainsSide(side);

        // A simulated side shows a not-connected information status instead of a program state.
        if (sideViewModel.IsSimulated)
        {
            SetStatus(side, TestProgramType.None, TestDeviceStatus.NotConnected);
        }

        var programBoxViewModel = PresentationFactory!.CreateLayoutContentObjectViewModel(LayoutTypes.Title);
        programBoxViewModel.Title.Text = GetString(RuntimeStrings.SelectTestMode);
        programBoxViewModel.Title.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Stretch;
        programBoxViewModel.Title.IsEnabled = isProgramsEnabled;

        // This runs after the simulated status was set, so a side that is both simulated and
        // enabled ends up with its status hidden.
        if (isProgramsEnabled)
        {
            sideViewModel.IsStatusVisible = false;
        }

        // Fills the box with the segmented control and mutes the side before the box is handed to
        // the side view model.
        await AddInteractionContents(side, programBoxViewModel);

        sideViewModel.AddPrograms(programBoxViewModel);

        var toggleSwitchViewModel = _ControlsExtendedFactory!.CreateObjectToggleSwitchViewModel();
        toggleSwitchViewModel.Content = StringService!.GetString(RuntimeStrings.TestWithTcoil);
        // The command captures the side and reads IsChecked when it runs, so the toggle's new
        // state is passed to OnTelecoilChanged.
        toggleSwitchViewModel.Command = new AnalyticsDelegateCommand(() => OnTelecoilChanged(side, toggleSwitchViewModel.IsChecked), TestDeviceAutomationIds.TelecoilOnOffAction);
        toggleSwitchViewModel.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Stretch;
        toggleSwitchViewModel.VerticalAlignment = default;
        // The toggle is shown only if the side's active product has the telecoil option. A missing
        // product hides it.
        toggleSwitchViewModel.IsVisible = _SessionPropertiesHandler!.GetActiveProduct(side)?.HasDeviceOption(DeviceOptions.Telecoil) ?? false;
        toggleSwitchViewModel.IsEnabled = isProgramsEnabled;
        sideViewModel.TelecoilToggle = toggleSwitchViewModel;
    }

    private void CreateAlertSnackbar(ITestDeviceSideViewModel sideViewModel)
    {
        var layoutViewModel = PresentationFactory!.CreateLayoutViewModel(LayoutTypes.Information);

        // Any side other than Left gets the right-side low-battery text.
        var errorMessage = sideViewModel!.Side == EarSide.Left ? RuntimeStrings.LowBatteryLeft : RuntimeStrings.LowBatteryRight;

        layoutViewModel.Title.Text = GetString(errorMessage);
        layoutViewModel.Title.FontSize = FontSize.H3;
        layoutViewModel.Thumbnail.Content = ProgressStates.Error;
        layoutViewModel.IsThumbnailSizeRestrictedToTitle = true;
        sideViewModel!.SnackbarItem = new MaterialSnackbarItem(layoutViewModel, SnackbarTypes.KeepOpen, false, false, ProgressStates.Error);
    }

    private Task CreateTestProgramsAsync()
    {
        // SetCrosOffIfSupported is called for ConcernedSide before any program is created.
        _TestDeviceHandler.SetCrosOffIfSupported(ConcernedSide);

        // All seven programs are created for both sides concurrently, and the returned task fails
        // if any creation fails. The two telecoil variants reuse the full-on gain and reference
        // labels.
        return Task.WhenAll(
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.Muted, GetString(RuntimeStrings.Muted).StringValue),
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.FullOnGain, GetString(RuntimeStrings.FOG).StringValue),
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.RefTestGain, GetString(RuntimeStrings.RefAnsi).StringValue),
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.FixedDirectional, GetString(RuntimeStrings.FixedDirectional).StringValue),
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.OmniDirectional, GetString(RuntimeStrings.OmniDirectional).StringValue),
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.FullOnGainTCoil, GetString(RuntimeStrings.FOG).StringValue),
            _TestDeviceHandler.CreateTestProgramAsync(EarSide.Both, TestProgramType.RefTestGainTCoil, GetString(RuntimeStrings.RefAnsi).StringValue));
    }

    /// <summary>
    /// Records the toggle state and updates the directional items. It then re-selects the side's
    /// current program so the telecoil or plain variant starts. A muted side is left as it is.
    /// </summary>
    private void OnTelecoilChanged(EarSide side, bool isChecked)
    {
        var isSelected = isChecked;

        // Any side other than Left is treated as the right side.
        if (side == EarSide.Left)
        {
            _IsLeftTelecoilOn = isSelected;
        }
        else
        {
            _IsRightTelecoilOn = isSelected;
        }

        EnableDisableDirectionalPrograms(side, isSelected);

        var sideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(side) as ITestDeviceSideViewModel;
        var programIndex = side == EarSide.Left ? _LeftProgramIndex : _RightProgramIndex;
        // The type is derived from the program index stored by the last selection, which is 0 for
        // the side not selected last.
        var programType = _TestDeviceHandler.GetTestProgramType(programIndex);

        if (programType != TestProgramType.Muted)
        {
            var selectedTestProgram = _TestDeviceHandler.GetTestProgram(side, programType);
            OnTestProgramSelected(selectedTestProgram).Await();
        }
    }

    private void EnableDisableDirectionalPrograms(EarSide side, bool isTelecoilOn)
    {
        // The indexer throws KeyNotFoundException for a side whose box was never built.
        var fixedSelection = _FixedDirectionalItems![side];
        fixedSelection.IsEnabled = !isTelecoilOn;

        var omniSelection = _OmniDirectionalItems![side];
        omniSelection.IsEnabled = !isTelecoilOn;
    }

    /// <summary>
    /// Creates one side's vertical segmented control with five program items. The items are also
    /// recorded in the shared collections, then the first item is selected and the side is muted.
    /// </summary>
    private Task AddInteractionContents(EarSide side, ILayoutContentObjectViewModel viewModel)
    {
        var selectionViewModel = _ControlsExtendedFactory!.CreateObjectSegmentedControlViewModel();
        selectionViewModel.Padding = new BindableThickness(8, 12);
        selectionViewModel.Orientation = Fuse3.Bindable.Interfaces.Orientation.Vertical;
        selectionViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Top;
        selectionViewModel.HorizontalAlignment = Fuse3.Bindable.Interfaces.HorizontalAlignment.Stretch;
        selectionViewModel.IsEnabled = ConcernedSide.ContainsSide(side);
        // A selection change passes the selected item's program to OnTestProgramSelected. A
        // non-program selection yields null.
        selectionViewModel.SelectionChangedCommand = new AnalyticsDelegateCommand(() => OnTestProgramSelected((selectionViewModel.SelectedItem as ISegmentedItemViewModel<ITestProgram>)?.Content!).Await(), TestDeviceAutomationIds.ChangeTestProgram);

        // The list collects the items of every side added, so EnableDisableItems covers both
        // sides. Only the items added in this call go into this side's control.
        _ProgramList ??= [];
        // Marks where this side's items begin. Example: after the left call adds items 0–4, the
        // right call starts at 5 and takes GetRange(5, 5).
        var sideItemsStart = _ProgramList.Count;

        var mutePrograms = _ControlsExtendedFactory.CreateSegmentedItemViewModel<ITestProgram>();
        mutePrograms.Content = _TestDeviceHandler.GetTestProgram(side, TestProgramType.Muted)!;
        mutePrograms.DisplayContent = GetString(RuntimeStrings.Muted);
        mutePrograms.AutomationId = TestDeviceAutomationIds.GetTestDeviceProgramAutomationIds(side.ToString(), RuntimeStrings.Muted);
        _ProgramList.Add(mutePrograms);

        var programFOG = _ControlsExtendedFactory.CreateSegmentedItemViewModel<ITestProgram>();
        programFOG.Content = _TestDeviceHandler.GetTestProgram(side, TestProgramType.FullOnGain)!;
        programFOG.DisplayContent = GetString(RuntimeStrings.FOG);
        programFOG.AutomationId = TestDeviceAutomationIds.GetTestDeviceProgramAutomationIds(side.ToString(), RuntimeStrings.FOG);
        _ProgramList.Add(programFOG);

        var programAnsi = _ControlsExtendedFactory.CreateSegmentedItemViewModel<ITestProgram>();
        programAnsi.Content = _TestDeviceHandler.GetTestProgram(side, TestProgramType.RefTestGain)!;
        programAnsi.DisplayContent = GetString(RuntimeStrings.RefAnsi);
        programAnsi.AutomationId = TestDeviceAutomationIds.GetTestDeviceProgramAutomationIds(side.ToString(), RuntimeStrings.RefAnsi);
        _ProgramList.Add(programAnsi);

        var programFixedDirectionalOnion = _ControlsExtendedFactory.CreateSegmentedItemViewModel<ITestProgram>();
        programFixedDirectionalOnion.Content = _TestDeviceHandler.GetTestProgram(side, TestProgramType.FixedDirectional)!;
        programFixedDirectionalOnion.DisplayContent = GetString(RuntimeStrings.FixedDirectional);
        programFixedDirectionalOnion.AutomationId = TestDeviceAutomationIds.GetTestDeviceProgramAutomationIds(side.ToString(), RuntimeStrings.FixedDirectional);
        _ProgramList.Add(programFixedDirectionalOnion);
        // Recorded per side for EnableDisableDirectionalPrograms. A second Add for the same side
        // throws until OnCleanup clears the dictionary.
        _FixedDirectionalItems!.Add(side, programFixedDirectionalOnion);

        var programOmniDirectionalOnion = _ControlsExtendedFactory.CreateSegmentedItemViewModel<ITestProgram>();
        programOmniDirectionalOnion.Content = _TestDeviceHandler.GetTestProgram(side, TestProgramType.OmniDirectional)!;
        programOmniDirectionalOnion.DisplayContent = GetString(RuntimeStrings.OmniDirectional);
        programOmniDirectionalOnion.AutomationId = TestDeviceAutomationIds.GetTestDeviceProgramAutomationIds(side.ToString(), RuntimeStrings.OmniDirectional);
        _ProgramList.Add(programOmniDirectionalOnion);
        _OmniDirectionalItems!.Add(side, programOmniDirectionalOnion);

        selectionViewModel.AddItems(_ProgramList.GetRange(sideItemsStart, _ProgramList.Count - sideItemsStart));

        viewModel.Content = selectionViewModel;
        // The first item is the muted program, so a new box starts muted. The handler is told the
        // same through the returned SetMuteStateToOn task.
        selectionViewModel.SelectedItem = selectionViewModel.ItemsSource.FirstOrDefault() as ISegmentedItemViewModel<ITestProgram>;
        return _TestDeviceHandler.SetMuteStateToOn(side);
    }

    private void EnableDisableItems(bool isEnabled, ITestDeviceSideViewModel? sideViewModel, int programIndex)
    {
        // Applies to the items of both sides, but never changes the selected item. The condition
        // reduces to: telecoil off for the item's side, or the item not directional. Example: with
        // left telecoil on, the left directional items are skipped and stay disabled.
        _ProgramList?.ForEach(programItem =>
        {
            var isTelecoilClicked = programItem.Content!.Side == EarSide.Right ? _IsRightTelecoilOn : _IsLeftTelecoilOn;

            if (!programItem.IsSelected && (!isTelecoilClicked || (isTelecoilClicked && !_TestDeviceHandler.IsDirectionalProgram(programItem.Content!.ProgramIndex))))
            {
                programItem.IsEnabled = isEnabled;
            }
        });

        if (sideViewModel != null)
        {
            // The toggle is enabled only when re-enabling and the running program is not
            // directional.
            sideViewModel.TelecoilToggle.IsEnabled = isEnabled && !_TestDeviceHandler.IsDirectionalProgram(programIndex);
        }
    }

    /// <summary>
    /// Starts the chosen program on its side. Unless muted, the program is first swapped for the
    /// variant that matches that side's telecoil state.
    /// </summary>
    private async Task OnTestProgramSelected(ITestProgram testProgram)
    {
        var side = testProgram.Side;

        var programType = _TestDeviceHandler.GetTestProgramType(testProgram.ProgramIndex);

        var isTelecoilOn = (side == EarSide.Right) ? _IsRightTelecoilOn : _IsLeftTelecoilOn;

        if (programType != TestProgramType.Muted)
        {
            // Update the program when telecoil is on. I.e replace nontelecoil program with telecoil program
            if (isTelecoilOn && !_TestDeviceHandler.IsTelecoilProgram(programType))
            {
                var program = _TestDeviceHandler.GetTelecoilProgram(programType);
                testProgram = _TestDeviceHandler.GetTestProgram(side, program);
                programType = program;
            }
            else if (!isTelecoilOn && _TestDeviceHandler.IsTelecoilProgram(programType))
            {
                var program = _TestDeviceHandler.GetNonTelecoilProgram(programType);
                testProgram = _TestDeviceHandler.GetTestProgram(side, program);
                programType = program;
            }
        }

        var programIndex = testProgram.ProgramIndex;
        var sideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(side) as ITestDeviceSideViewModel;
        // Directional programs disable the telecoil toggle, and the same value later decides
        // whether telecoil is passed to StartProgramAsync.
        var isTelecoilEnabled = !_TestDeviceHandler.IsDirectionalProgram(programIndex);
        sideViewModel!.TelecoilToggle.IsEnabled = isTelecoilEnabled;

        (_LeftProgramIndex, _RightProgramIndex) = await GetSelectedPrograms(testProgram);

        if (programType == TestProgramType.Muted)
        {
            await _TestDeviceHandler.SetMuteStateToOn(side);
            SetStatus(side, programType);
        }
        else
        {
            // Items are disabled while the program loads. If a later await throws, the closing
            // EnableDisableItems(true) is not reached.
            EnableDisableItems(false, sideViewModel, programIndex);
            SetStatus(side, programType, TestDeviceStatus.Loading);

            // Each program is configured once, on its first selection, with the default
            // specification type and the current telecoil state.
            if (!testProgram.IsConfigured)
            {
                await _TestDeviceHandler.ConfigureTestProgramsAsync(side, programIndex, _DefaultSpecificationType, isTelecoilOn);
                testProgram.IsConfigured = true;
            }

            await _TestDeviceHandler.SetMuteStateToOff(side);
            // Telecoil is passed as on only when the program is not directional and the side's
            // telecoil is on.
            await _TestDeviceHandler.StartProgramAsync(testProgram.Side, testProgram.DisplayName, _LeftProgramIndex, _RightProgramIndex, isTelecoilEnabled && isTelecoilOn);
            SetStatus(side, programType, TestDeviceStatus.Testing);
            EnableDisableItems(true, sideViewModel, programIndex);
        }
    }

    /// <summary>
    /// Maps a program type and device state to the status shown for the side. None reports either
    /// an error or not connected, Muted hides the status, and other types use the device state.
    /// </summary>
    private void SetStatus(EarSide side, TestProgramType programType, TestDeviceStatus deviceState = TestDeviceStatus.None)
    {
        switch (programType)
        {
            case TestProgramType.None:
                if (deviceState == TestDeviceStatus.Error)
                {
                    SetTestDeviceStatus(side, ProgressStates.Error, RuntimeStrings.Error);
                }
                else
                {
                    SetTestDeviceStatus(side, ProgressStates.Information, RuntimeStrings.NotConnected);
                }

                break;
            case TestProgramType.Muted:
                // The empty id makes SetTestDeviceStatus hide the status and clear its message.
                SetTestDeviceStatus(side, ProgressStates.None, string.Empty);
                break;
            default:
                // A program type with TestDeviceStatus.None matches no case in SetTestingStatus,
                // so the status is left unchanged.
                SetTestingStatus(side, deviceState);
                break;
        }
    }

    private void SetTestingStatus(EarSide side, TestDeviceStatus deviceState)
    {
        switch (deviceState)
        {
            case TestDeviceStatus.Loading:
                SetTestDeviceStatus(side, ProgressStates.Information, RuntimeStrings.Loading);
                break;
            case TestDeviceStatus.Testing:
                SetTestDeviceStatus(side, ProgressStates.Waiting, RuntimeStrings.Testing);
                break;
            case TestDeviceStatus.Error:
                SetTestDeviceStatus(side, ProgressStates.Error, RuntimeStrings.Error);
                break;
        }
    }

    private void SetTestDeviceStatus(EarSide side, ProgressStates status, string statusStringId)
    {
        // Only a single side can show a status, so Both and None are ignored here. Callers fan out
        // per side themselves.
        if (side == EarSide.Both || side == EarSide.None)
        {
            return;
        }

        var sideViewModel = ((ITestDeviceSideContentProvider)_TestDeviceSideContentProvider!).GetSideViewModel(side) as ITestDeviceSideViewModel;

        if (sideViewModel != null)
        {
            // An empty id hides and clears the status. Any other id makes it visible with the
            // translated text and the given state.
            if (string.IsNullOrEmpty(statusStringId))
            {
                sideViewModel.IsStatusVisible = false;
                sideViewModel.StatusMessage = null;
                sideViewModel.Status = ProgressStates.None;
            }
            else
            {
                sideViewModel.IsStatusVisible = true;
                sideViewModel.StatusMessage = GetString(statusStringId);
                sideViewModel.Status = status;
            }
        }
    }

    /// <summary>
    /// Builds the left and right index pair from one program. The other side is always 0, and the
    /// pair is wrapped in an already completed task.
    /// </summary>
    private Task<(int, int)> GetSelectedPrograms(ITestProgram selectedProgram)
    {
        var leftProgram = 0;
        var rightProgram = 0;

        if (selectedProgram.Side == EarSide.Left)
        {
            leftProgram = selectedProgram.ProgramIndex;
        }
        else
        {
            rightProgram = selectedProgram.ProgramIndex;
        }

        return Task.FromResult((leftProgram, rightProgram));
    }

    /// <summary>
    /// Provides the interaction contents for the concerned side.
    /// </summary>
    /// <param name="interactionContentsPerSide">The interactionContentsPerSide.</param>
    protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide? interactionContentsPerSide)
    {
        // Adds a vertical list with the displayed specifications, for the default specification
        // type, for each side that qualifies. Each side gets its own specification view model.
        if (interactionContentsPerSide != null)
        {
            if (ConnectedSide.ContainsSide(EarSide.Left) || SimulatedSide!.ContainsSide(EarSide.Left))
            {
                var sideObjectItemsViewModel = PresentationFactory!.CreateObjectItemsViewModel();
                sideObjectItemsViewModel.Orientation = ItemOrientation.Vertical;

                var specificationViewModelLeft = new TestDeviceSpecificationViewModel(StringService, CyveZoDialogService);
                specificationViewModelLeft.Initialize();
                specificationViewModelLeft.Specifications = new ObservableCollection<Specification>(_TestDeviceHandler.GetDisplaySpecifications(EarSide.Left, _DefaultSpecificationType));
                specificationViewModelLeft.Side = EarSide.Left;

                sideObjectItemsViewModel.AddContent(specificationViewModelLeft);
                interactionContentsPerSide.Add(EarSide.Left, sideObjectItemsViewModel);
            }

            if (ConcernedSide.ContainsSide(EarSide.Right) || SimulatedSide!.ContainsSide(EarSide.Right))
            {
                var sideObjectItemsViewModel = PresentationFactory!.CreateObjectItemsViewModel();
                sideObjectItemsViewModel.Orientation = ItemOrientation.Vertical;

                var specificationViewModelRight = new TestDeviceSpecificationViewModel(StringService, CyveZoDialogService);
                specificationViewModelRight.Initialize();
                specificationViewModelRight.Specifications = new ObservableCollection<Specification>(_TestDeviceHandler.GetDisplaySpecifications(EarSide.Right, _DefaultSpecificationType));
                specificationViewModelRight.Side = EarSide.Right;

                sideObjectItemsViewModel.AddContent(specificationViewModelRight);
                interactionContentsPerSide.Add(EarSide.Right, sideObjectItemsViewModel);
            }
        }
    }

    /// <inheritdoc/>
    protected override async Task OnContinue()
    {
        // Both subscriptions are dropped before cleanup, so no shutdown or low-battery event is
        // handled while the screen is being left.
        _EventAggregator.GetEvent<ShutDownRequestedEvent>().Unsubscribe(OnShutdownRequested);
        _EventAggregator.GetEvent<LowBatteryEvent>().Unsubscribe(OnLowBatteryWarning);
        await RegionContext.CleanupAction!();
        await base.OnContinue();
    }

    /// <inheritdoc/>
    protected override async Task OnCancel()
    {
        // Same teardown as OnContinue, but navigation is requested through a "Back" action instead
        // of the base continue.
        _EventAggregator.GetEvent<ShutDownRequestedEvent>().Unsubscribe(OnShutdownRequested);
        _EventAggregator.GetEvent<LowBatteryEvent>().Unsubscribe(OnLowBatteryWarning);
        await RegionContext.CleanupAction!();
        await Context!.RaiseActionPerformed(new() { { "Back", true } });
    }

    /// <inheritdoc/>
    protected override async Task OnExit()
    {
        // Nothing happens, not even unsubscribing, when CanExit returns false.
        if (CanExit())
        {
            _EventAggregator.GetEvent<ShutDownRequestedEvent>().Unsubscribe(OnShutdownRequested);
            _EventAggregator.GetEvent<LowBatteryEvent>().Unsubscribe(OnLowBatteryWarning);
            await RegionContext.CleanupAction!();
            await Context!.RaiseActionPerformed(new() { { "Back", true } });
            await base.OnExit();
        }
    }

    private void SetupFooter()
    {
        // The base Continue item is removed and replaced by a Back item that runs OnCancel and a
        // finish item that runs OnContinue.
        ScreenLayout!.FooterViewModel!.RemoveFooterItem("Continue", false);

        var backButton = PresentationFactory!.CreateFooterItem(new DelegateCommand(() => OnCancel().Await()), GetString(RuntimeStrings.Back), null, RuntimeStrings.Back, string.Empty, FooterButtonType.Secondary);
        ScreenLayout.FooterViewModel.AddFooterItem(backButton, true);

        var continueButton = PresentationFactory!.CreateFooterItem(new DelegateCommand(() => OnContinue().Await()), GetString(RuntimeStrings.FinishTesting), null, RuntimeStrings.FinishTesting, string.Empty);
        ScreenLayout.FooterViewModel.AddFooterItem(continueButton);
    }

    /// <summary>
    /// String ids passed to GetString for the texts shown on this screen.
    /// </summary>
    private class RuntimeStrings
    {
        public const string Back = "7617";
        public const string FinishTesting = "11320";
        public const string SelectTestMode = "11304";
        public const string Muted = "11305";
        public const string FOG = "8250";
        public const string RefAnsi = "8251";
        public const string FixedDirectional = "11288";
        public const string OmniDirectional = "11289";
        public const string AutoStart = "11307";
        public const string TestWithTcoil = "11306";
        public const string Testing = "11319";
        public const string Loading = "11321";
        public const string Error = "8352";
        public const string NotConnected = "2181";
        public const string SettingsRestored = "9776";
        public const string OK = "2197";
        public const string RestorationComplete = "9775";
        public const string LowBatteryLeft = "7006";
        public const string LowBatteryRight = "7005";
        public const string Caution = "11350";
        public const string UnableToRestore = "11351";
    }
}
