/*
 * Coordinates a left and a right GridSideViewModel so they behave as one binaural gain grid on a
 * shared FittingContext. InitializeAsync gives each side its ear and initializes both at once. It
 * then aligns output mode and selected handles, subscribes to event-aggregator events and creates
 * a 300 ms one-shot timer, and builds the gain buttons on the dispatcher. When the context's
 * IsUILinked is true, selection, handle and compression changes on one side are copied to the
 * other, with this class's listener taken off the other side during the copy so it does not echo
 * back. Gain clicks add up in _GainChangeValue and are applied either at once, when a dummy
 * program is active, or when the timer fires, as one undoable step.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.GainAdjustment.Support;
using CyveZo.Fuse2.GainAdjustment.ViewModels.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
  public class GainGridViewModel : UICommon.BaseViewModel, IRegionContextAware<FittingContext>, INavigationAware
  {
    #region Fileds

    /// <summary>
    /// One-shot timer, created at the end of the Task.Run block in InitializeAsync and null before
    /// that and after Dispose. Each gain click stops and restarts it, so a burst of clicks closer
    /// than 300 ms apart ends in a single gain update.
    /// </summary>
    private System.Timers.Timer _GainChangeTimer;
    /// <summary>
    /// Signed running total of change steps not yet applied. With a change size of 2, two increases
    /// and one decrease give 2 + 2 - 2 = 2. PartialGainChange and the timer handler reset it to 0
    /// once they take it.
    /// </summary>
    private int _GainChangeValue;

    private readonly IEventAggregator                   _EventAggregator;
    private readonly ICyveZoLogger                     _Logger;
    private readonly IRegionManager                     _RegionManager;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPIGainHandler             _FittingGainHandler;
    private readonly IFittingAPISatisfyHandler          _SatisfyHandler;
    private readonly IFittingAPIFeaturesHandler         _FittingAPIFeaturesHandler;
    private readonly IUndoRedoService                    _UndoRedoService;
    private readonly IFittingAPIFittingRuleHandler      _FittingRuleHandler;
    private readonly IControlsExtendedFactory            _ControlsExtendedFactory;
  private readonly IBindableFactory                    _BindableFactory;

  /// <summary>
  /// The three segmented-control view models below stay null until InitializeGainSegments runs on
  /// the dispatcher at the end of InitializeAsync.
  /// </summary>
  private IBindableButtonViewModel<IconTypes>?        _IncrementButton;
  private IObjectSegmentedControlViewModel?            _GainAdjustmentCollection;
  private IBindableButtonViewModel<IconTypes>?        _DecrementButton;
    /// <summary>
    /// Context shared through the region. It holds the link, binaural and output-mode flags and the
    /// cached change size that the grid reads and writes.
    /// </summary>
    private CyveZo.Fuse2.FittingInfrastructure.Models.FittingContext _RegionContext;

    private bool _IsSatisfyEnabled;
    /// <summary>
    /// True only while OnNavigatedTo runs. During that time HandleSideViewModelCompressionChanged
    /// does not push a compression mode to the other side.
    /// </summary>
    private bool _IsNavigatingTo;

    /// <summary>
    /// Set by OnDummyProgramCurrentChange, which hands them to the side grids' InitializeDummyGrid.
    /// </summary>
    private IDummyUIProgram? _LeftDummyProgram;
    private IDummyUIProgram? _RightDummyProgram;

    #endregion

    #region Properties

    /// <summary>
    /// Both side properties are set to null by Dispose, so handlers that run after disposal must
    /// tolerate null sides.
    /// </summary>
    public GridSideViewModel LeftGridViewModel   { get; set; }
    public GridSideViewModel RightGridViewModel  { get; set; }

    public IBindableButtonViewModel<IconTypes>? IncrementButton
    {
      get => _IncrementButton;
      set => SetProperty(ref _IncrementButton, value);
    }

    public IObjectSegmentedControlViewModel? GainAdjustmentCollection
    {
      get => _GainAdjustmentCollection;
      set => SetProperty(ref _GainAdjustmentCollection, value);
    }

    public IBindableButtonViewModel<IconTypes>? DecrementButton
    {
      get => _DecrementButton;
      set => SetProperty(ref _DecrementButton, value);
    }

    public FittingContext RegionContext
    {
      get => _RegionContext;
      set
      {
        // The region hands its context in; its changes are followed until the view is closed.
        StopListeningToObjectPropertyChanged(_RegionContext, OnRegionContextPropertyChanged);
        _RegionContext = value;
        // A null context is allowed. The listener was already taken off the previous context, so a
        // replaced context never calls back into this view model.
        if (_RegionContext != null)
        {
          _RegionContext.PropertyChanged += OnRegionContextPropertyChanged;
        }
      }
    }

    public bool IsSatisfyEnabled
    {
      get => _IsSatisfyEnabled;
      set => SetProperty(ref _IsSatisfyEnabled, value);
    }

    /// <summary>
    /// Side whose Columns or CompressionMode changed last. When IsUILinked is toggled, it picks
    /// which side the selection is mirrored from. It starts as Right.
    /// </summary>
    private EarSide LastSelectedHandleChangedSide { get; set; } = EarSide.Right;

    public UndoRedoViewModel UndoRedoViewModel { get; private set; }
    /// <summary>
    /// The command is enabled only while the session handler reports CanModifySession.
    /// </summary>
    public ICommand         ApplyDeviceMPOCommand { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Only stores dependencies and subscribes to language changes; all other subscriptions are
    /// made in InitializeAsync. Dispose removes the language-change handler again.
    /// </summary>
    public GainGridViewModel
      (IRegionManager regionManager,
       IEventAggregator eventAggregator,
       GridSideViewModel leftViewModel,
       GridSideViewModel rightViewModel,
       IFittingAPISessionPropertiesHandler sessionHandler,
       IFittingAPIGainHandler fittingGainHandler,
       IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
       IFittingAPISatisfyHandler satisfyHandler,
       IStringServiceManager stringService,
       ICyveZoLogger  logger,
       IUndoRedoService undoRedoService, 
       UndoRedoViewModel undoRedoViewModel,
       IFittingAPIFittingRuleHandler fittingRuleHandler,
       IControlsExtendedFactory controlsExtendedFactory,
       IBindableFactory bindableFactory)
      : base(stringService)

    {
      LeftGridViewModel                 = leftViewModel;
      RightGridViewModel                = rightViewModel;
      _EventAggregator                  = eventAggregator;
      _RegionManager                    = regionManager;
      _SessionHandler                   = sessionHandler;
      _FittingGainHandler               = fittingGainHandler;
      _FittingAPIFeaturesHandler = fittingAPIFeaturesHandler;
      _SatisfyHandler                   = satisfyHandler;
      _Logger                           = logger;
      _UndoRedoService                  = undoRedoService;
      UndoRedoViewModel                 = undoRedoViewModel;
      _FittingRuleHandler               = fittingRuleHandler;
      _ControlsExtendedFactory          = controlsExtendedFactory;
      _BindableFactory                  = bindableFactory;

      // The command runs ApplyDeviceMPOCommandEx, with CanApplyDeviceMPOCommand as its enable
      // check. The automation id and Category.Info are passed to AnalyticsDelegateCommand.
      ApplyDeviceMPOCommand = new AnalyticsDelegateCommand(()=> ApplyDeviceMPOCommandEx(),()=> CanApplyDeviceMPOCommand(),GainAutomationIds.UseInstrumentMPOAction, Category.Info);

      base.StringService.AfterLanguageChange += StringServiceManagerAfterLanguageChange;
    }

    #endregion

    #region BaseViewModel overrides

    /// <summary>
    /// Runs once per initialized lifetime; Dispose sets IsInitialized back to false, so a later
    /// call would run it again.
    /// </summary>
    public override void Initialize()
    {
      if (!IsInitialized)
      {
        // it is important to call base for UpdateCommands
        base.Initialize();

        AddStrings(typeof(RunTimeStringIDs));

        // Link state is read from the FittingAdjustments region's context. If that region or its
        // context is missing, nothing happens.
        InitializeUILinkState();

      }
    }

    /// <summary>
    /// Guarded by IsInitializedAsync. The order matters: both sides must finish initializing before
    /// their handles and view mode are aligned, and the context must be present before the gain
    /// segments read CachedChangeSize.
    /// </summary>
    public override async Task InitializeAsync()
    {
      if (!IsInitializedAsync)
      {
        try
        {
          // ConfigureAwait(false) lets the continuations run off the UI thread. That is why the
          // UI-bound work at the end is sent through Application.Current.Dispatcher.
          await base.InitializeAsync()
                    .ConfigureAwait(false);

          if (UndoRedoViewModel != null)
          {
            await UndoRedoViewModel.InitializeAsync();
          }

          // Both sides initialize at the same time. Each one gets its ear before its own
          // InitializeAsync, and the property-changed listener is attached only after it
          // completes.
          List<Task> tasks = new List<Task>
          {
            InitializeViewModel(RightGridViewModel, EarSide.Right),
            InitializeViewModel(LeftGridViewModel, EarSide.Left)
          };

          await Task.WhenAll(tasks)
                    .ConfigureAwait(false);

          // Runs on a thread-pool thread. Handle sync needs the loaded handle lists. Subscriptions
          // come after, so no event handler runs against half-initialized sides. The timer is
          // created last.
          await Task.Run(() =>
          {
            SyncViewMode();
            SynchronizeGainHandles();

            // Subscribe to events from EventAggregator that we are interested in
            SubscribeToEvents();

            // CanModify is taken from the session once here. Later changes reach the side grids
            // through UpdateSimulatedAndConnectedStatus, not through this property.
            var canModifySession = _SessionHandler.CanModifySession;
            CanModify = canModifySession;

            if (_UndoRedoService != null)
            {
              _UndoRedoService.Resume();
            }

            // Initialize stuff that relies on the side view models
            PartialInitialize();

            // AutoReset is false, so the timer raises Elapsed once per Start. OnRequestGainChange
            // stops it and starts it again, so the 300 ms are counted from the last click.
            _GainChangeTimer = new System.Timers.Timer(300)
            {
              AutoReset = false
            };
            _GainChangeTimer.Elapsed += OnGainChangeTimerElapsed;
          }).ConfigureAwait(false);

          // Input priority places satisfy evaluation and button creation after higher-priority
          // dispatcher work. InitializeGainSegments dereferences _RegionContext, so the context
          // must be set by this point.
          await Application.Current.Dispatcher.InvokeAsync(() => 
          {

            EvaluateSatisfyEnabled();

            InitializeGainSegments();
          }, DispatcherPriority.Input);
        }
        catch (Exception exception)
        {
          // Only a fixed message is logged. The rethrow keeps the original exception and stack for
          // the caller awaiting InitializeAsync.
          _Logger.Log("Initialize GainGrid failed", Category.Exception);
          throw;
        }
      }
    }
    /// <summary>
    /// With linked UI, the two sides must offer the same handle values; otherwise the link is
    /// dropped. If they match but the selected handle options differ, one side adopts the other's.
    /// If the right side is Undefined, right takes left's options; in every other mismatch, left
    /// takes right's.
    /// </summary>
    private void SynchronizeGainHandles()
    {
      if (RegionContext?.IsUILinked == true)
      {
        // compareValues is true, so besides equal counts, every left handle value must appear
        // among the right handle values.
        if (!CompareHandles(LeftGridViewModel, RightGridViewModel, true))
        {
          // Remove Link of the UI in case of not consistent configuration
          RegionContext.IsUILinked = false;
        }
        else
        {
          // A side with no selected handle counts as Undefined. That lets the branch below copy
          // the defined side's options onto it.
          GainHandleOptions leftHandleSize = LeftGridViewModel.SelectedGainHandle.HasValue? LeftGridViewModel.SelectedGainHandle.Value.HandleOptions  : GainHandleOptions.Undefined ;
          GainHandleOptions rightHandleSize = RightGridViewModel.SelectedGainHandle.HasValue? RightGridViewModel.SelectedGainHandle.Value.HandleOptions : GainHandleOptions.Undefined;


          if (!leftHandleSize.Equals(rightHandleSize))
          {
            //choose the other size
            if (rightHandleSize.Equals(GainHandleOptions.Undefined))
            {
              // FirstOrDefault returns the default handle when no right handle has left's options,
              // and that default is what gets passed to SelectGainHandle.
              RightGridViewModel.SelectGainHandle(RightGridViewModel.GainHandles.FirstOrDefault(h => h.HandleOptions.Equals(leftHandleSize)));
            }
            else
            {
              LeftGridViewModel.SelectGainHandle(LeftGridViewModel.GainHandles.FirstOrDefault(h => h.HandleOptions.Equals(rightHandleSize)));
            }
          }
        }
      }

      // Logged whether or not the link branch ran, so the log shows if the context had arrived by
      // the time of initialization.
      _Logger.Log("On Intialize GainGridViewModel, RegionContext is " + ((RegionContext == null)? " Null" : "Not Null"), Category.Info);
    }

    #endregion
    #region ApplyMPO

    /// <summary>
    /// A missing side grid gives program index 0, which ApplyDeviceMPO then skips.
    /// </summary>
    private void ApplyDeviceMPOCommandEx()
    {
      ApplyDeviceMPO(_SessionHandler.GetActiveProduct(EarSide.Left) as ActiveProduct, LeftGridViewModel?.CurrentProgramIndex ?? 0);
      ApplyDeviceMPO(_SessionHandler.GetActiveProduct(EarSide.Right) as ActiveProduct, RightGridViewModel?.CurrentProgramIndex ?? 0);
    }

    private bool CanApplyDeviceMPOCommand()
    {
      return _SessionHandler.CanModifySession;
    }

    /// <summary>
    /// Writes the product's MaxMPOValues into the given program only if the product exists and
    /// programIndex is above 0. In a one-connected, one-simulated session it also requires the
    /// product's side to be the connected side. Example: left connected, right simulated, so only
    /// the left product is written.
    /// </summary>
    private void ApplyDeviceMPO(ActiveProduct? ap,int programIndex)
    {
      bool isLeftConnectSideRightSimulate = _SessionHandler.IsOneSideConnectedOneSideSimulated();
      if (ap!=null && programIndex>0 && ((isLeftConnectSideRightSimulate && ap.EarSide == _SessionHandler.GetConnectedSide()) || !isLeftConnectSideRightSimulate))
      {
        _FittingGainHandler.SetMPOForProgramIndex(ap.EarSide, programIndex, ap.MaxMPOValues);
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Subscribes to the dummy-program events. UnsubscribeFromDummyProgramEvents, called from
    /// UnsubscribeFromEvents, removes them.
    /// </summary>
    private void PartialInitialize()
    {
      _EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Subscribe(OnDummyProgramUnselected);
      _EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Subscribe(OnDummyProgramCurrentChange);
    }

    /// <summary>
    /// Copies output mode once at start-up. Later changes arrive through
    /// OnRegionContextPropertyChanged.
    /// </summary>
    private void SyncViewMode()
    {
      if (RegionContext != null)
      {
        if (LeftGridViewModel != null)
        {
          LeftGridViewModel.IsInOutputMode = RegionContext.IsInOutputMode;
        }
        if (RightGridViewModel != null)
        {
          RightGridViewModel.IsInOutputMode = RegionContext.IsInOutputMode;
        }
      }
    }

    /// <summary>
    /// Each Subscribe here is matched by an Unsubscribe in UnsubscribeFromEvents. Adding an event
    /// here without adding it there leaves the handler attached after Dispose.
    /// </summary>
    private void SubscribeToEvents()
    {
      if (_EventAggregator != null)
      {
        _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Subscribe(OnSatisfyEnabledChanged);
        _EventAggregator.GetEvent<InitialFitCompletedEvent>()
                        .Subscribe(OnInitialFitCompleted);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>()
                        .Subscribe(OnHostLoadCompleted);
        _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(OnTargetRuleChanged);
        _EventAggregator.GetEvent<ProductActivatedEvent>()
                        .Subscribe(OnProductActivated);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()
                        .Subscribe(OnInstrumentReadCompleted);
        _EventAggregator.GetEvent<SatisfyProgressCompletedEvent>()
                        .Subscribe(OnSatisfyProgressCompleted);
        _EventAggregator.GetEvent<ProductClearedEvent>()
                        .Subscribe(OnProductCleared);
        _EventAggregator.GetEvent<CurrentProgramChangedEvent>()
                        .Subscribe(OnCurrentProgramChanged);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()
                        .Subscribe(OnConnectionStatusChanged);
        _EventAggregator.GetEvent<CurrentCompressionModeChangedEvent>()
                        .Subscribe(HandleCompressionModeChanged);
        _EventAggregator.GetEvent<ReceiverAcceptedEvent>()
                        .Subscribe(OnAcceptedReceiverSetEvent);
      }
    }

    /// <summary>
    /// ContainsSide lets one event name both ears, in which case both sides refresh their
    /// compression mode.
    /// </summary>
    private void OnAcceptedReceiverSetEvent(EarSide side)
    {
      if (side.ContainsSide(EarSide.Right))
      {
        RightGridViewModel?.UpdateCompressionMode();
      }
      if (side.ContainsSide(EarSide.Left))
      {
        LeftGridViewModel?.UpdateCompressionMode();
      }
    }
    /// <summary>
    /// Refreshes the context flags and side enablement first, then recomputes IsSatisfyEnabled,
    /// then may show the satisfy slider. Most session events go through this method.
    /// </summary>
    private void EvaluateSatisfyEnabled()
    {
      UpdateRegionContext();

      IsSatisfyEnabled = GetIsSatisfyEnabled();
      HandleSatisfySliderDisplay();
    }

    /// <summary>
    /// Clears undo history before recomputing, but skips UpdateRegionContext, unlike
    /// EvaluateSatisfyEnabled.
    /// </summary>
    private void OnSatisfyEnabledChanged(EventArgs<EarSide> e)
    {
      _UndoRedoService.Clear();

      IsSatisfyEnabled = GetIsSatisfyEnabled();
      HandleSatisfySliderDisplay();
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||. The result is true when either side has satisfy enabled
    /// with a supporting compression mode, and no dummy program is active. Example: right enabled
    /// but its mode unsupported, left enabled and supported gives true.
    /// </summary>
    private bool GetIsSatisfyEnabled()
    {
      return (_SatisfyHandler.IsSatisfyEnabled(EarSide.Right) &&
              _SatisfyHandler.CompressionModeValueSupportsSatisfy(EarSide.Right) ||
              _SatisfyHandler.IsSatisfyEnabled(EarSide.Left) &&
              _SatisfyHandler.CompressionModeValueSupportsSatisfy(EarSide.Left)) &&
             !_SessionHandler.IsDummyProgramActive;
    }

    private void OnInitialFitCompleted(EventArgs<EarSide> obj)
    {
      EvaluateSatisfyEnabled();
      UpdateSimulatedAndConnectedStatus();
      ReSetHighLightRegion();
    }

    private void OnHostLoadCompleted(EventArgs obj)
    {
      EvaluateSatisfyEnabled();
      UpdateSimulatedAndConnectedStatus();
      HandleLinkStatusAfterRead();
    }

    private void OnTargetRuleChanged(EventArgs obj)
    {
      EvaluateSatisfyEnabled();
    }

    /// <summary>
    /// Passes resetInitialState as true, so binaural, mixed-connection and link flags are
    /// recomputed from the session before the compression checks.
    /// </summary>
    private void OnProductActivated(EventArgs<EarSide> obj)
    {
      InitializeUILinkState(true);
      EvaluateSatisfyEnabled();
      UpdateSimulatedAndConnectedStatus();
    }

    private void OnProductCleared(EventArgs<EarSide> obj)
    {
      EvaluateSatisfyEnabled();
    }
    /// <summary>
    /// Link state is refreshed without reset, so the user's link choice stays. Highlights are then
    /// redrawn for the new program.
    /// </summary>
    private void OnCurrentProgramChanged(EventArgs<EarSide> obj)
    {
      InitializeUILinkState();
      EvaluateSatisfyEnabled();
      ReSetHighLightRegion();
    }

    private void OnConnectionStatusChanged(EarSide obj)
    {
      EvaluateSatisfyEnabled();
    }

    /// <summary>
    /// Ignored while a dummy program is active. For each named side, the view model matching the
    /// device's current mode is selected and applied, and GainsUpdatedEvent is published with 0.
    /// When no view model matches, that side is left as it is and nothing is published.
    /// </summary>
    private void HandleCompressionModeChanged(EventArgs<EarSide> obj)
    {
      if (_SessionHandler.IsDummyProgramActive)
      {
        return;
      }
      CurveCompressionMode curveCompressionMode;
      // Shared by both branches. The left branch reassigns it, so the right side's result never
      // reaches the left side.
      CompressionModeViewModel compressionModeViewModel = null;
      if (obj.Value.ContainsSide(EarSide.Right))
      {
        if (RightGridViewModel?.CompressionModes != null)
        {
          curveCompressionMode = _FittingGainHandler.GetCurrentProgramCompressionMode(EarSide.Right);
          compressionModeViewModel = RightGridViewModel.CompressionModes.Where
             (cvm => cvm.CurveCompressionMode == curveCompressionMode)
                                                       .FirstOrDefault();
          if (compressionModeViewModel != null)
          {
            RightGridViewModel.CompressionMode = compressionModeViewModel;
            RightGridViewModel.UpdateCompressionMode();
            _EventAggregator.GetEvent<GainsUpdatedEvent>().Publish(new EventArgs<EarSide, uint>(EarSide.Right, (uint)0));
          }
        }
      }

      if (obj.Value.ContainsSide(EarSide.Left))
      {
        if (LeftGridViewModel?.CompressionModes != null)
        {
          curveCompressionMode = _FittingGainHandler.GetCurrentProgramCompressionMode(EarSide.Left);
          compressionModeViewModel = LeftGridViewModel.CompressionModes.Where
             (cvm => cvm.CurveCompressionMode == curveCompressionMode)
                                                      .FirstOrDefault();
          if (compressionModeViewModel != null)
          {
            LeftGridViewModel.CompressionMode = compressionModeViewModel;
            LeftGridViewModel.UpdateCompressionMode();
            _EventAggregator.GetEvent<GainsUpdatedEvent>().Publish(new EventArgs<EarSide, uint>(EarSide.Left, (uint)0));
          }
        }
      }
    }

    private void OnInstrumentReadCompleted(EventArgs obj)
    {
      EvaluateSatisfyEnabled();
      UpdateSimulatedAndConnectedStatus();
      HandleLinkStatusAfterRead();
    }

    /// <summary>
    /// Only binaural sessions recompute link state after a read.
    /// </summary>
    private void HandleLinkStatusAfterRead()
    {
      if (_SessionHandler.IsBinaural)
      {
        InitializeUILinkState();
      }
    }

    private void OnSatisfyProgressCompleted(EventArgs<EarSide> obj)
    {
      EvaluateSatisfyEnabled();
    }

    /// <summary>
    /// Take responsibility for displaying the satisfy slider when requested
    /// </summary>
    private void HandleSatisfySliderDisplay()
    {
      // Only navigates when satisfy is enabled. When it turns off, no navigation away from the
      // slider happens here.
      if (IsSatisfyEnabled)
      {
        _RegionManager.RequestNavigate("GridTopRegion",
                                       new Uri("SatisfyFittingSlider", UriKind.Relative));
      }
    }
    /// <summary>
    /// A null side is skipped. The listener is attached after InitializeAsync, so property changes
    /// raised during side initialization do not reach OnSideViewModelPropertyChanged.
    /// </summary>
    private async Task InitializeViewModel(GridSideViewModel viewModel, EarSide side)
    {
      if (viewModel != null)
      {
        viewModel.SetSide(side);
        await viewModel.InitializeAsync();

        ListenToObjectPropertyChanged(viewModel, OnSideViewModelPropertyChanged);
      }
    }

    /// <summary>
    /// Returns null when the side has no active product, or when side is neither Right nor Left
    /// alone. Returns Undefined when the product supports only one compression mode in its
    /// configuration. Otherwise it returns the current program's mode from the gain handler.
    /// </summary>
    private CurveCompressionMode? CurrentProgramCompressionMode(EarSide side)
    {
      CurveCompressionMode? curveCompressionMode = null;

      IActiveProduct activeProduct= side == EarSide.Right? _SessionHandler?.RightActiveProduct:
                                    side == EarSide.Left? _SessionHandler?.LeftActiveProduct : null;

      if (activeProduct != null)
      {
        if (activeProduct.SupportsMultipleCompressionModesInCurrentConfiguration)
        {
          curveCompressionMode = _FittingGainHandler.GetCurrentProgramCompressionMode(side);
        }
        else
        {
          curveCompressionMode = CurveCompressionMode.Undefined;
        }
      }
      return curveCompressionMode;
    }

    private void InitializeUILinkState(bool resetInitialState = false)
    {
      // The context is read straight from the FittingAdjustments region rather than from
      // RegionContext, so this works even before the RegionContext property is set.
      FittingContext regionContext =
        _RegionManager?.Regions != null &&
        _RegionManager.Regions.ContainsRegionWithName("FittingAdjustments")
          ? _RegionManager.Regions["FittingAdjustments"].Context as FittingContext
          : null;

      if (regionContext == null)
      {
        return;
      }

      // On reset, the link defaults to on for binaural sessions that are not mixed
      // connected/simulated. Example: binaural with both sides connected gives linked; binaural
      // with one side simulated gives unlinked.
      if (resetInitialState)
      {
        regionContext.IsBinaural                    = _SessionHandler.IsBinaural;
        regionContext.IsOneSideSimulatedOneSideConnected = _SessionHandler.IsOneSideConnectedOneSideSimulated();
        regionContext.IsUILinked           = regionContext.IsBinaural && !regionContext.IsOneSideSimulatedOneSideConnected;
      }

      CurveCompressionMode? compressionModeRight = CurrentProgramCompressionMode(EarSide.Right);
      CurveCompressionMode? compressionModeLeft  = CurrentProgramCompressionMode(EarSide.Left);

      // A missing product on either side marks the session as not binaural and clears the
      // compression lock. The CROS flag is left as it is.
      if (compressionModeRight == null || compressionModeLeft == null)
      {
        regionContext.IsBinaural = false;
        regionContext.IsLinkDisabledDueToCompression = false;
        return;
      }

      // The link is locked when exactly one side uses CrossOver. Example: right CrossOver, left
      // Undefined gives locked; both Undefined, or both CrossOver, gives unlocked.
      if ((compressionModeRight == CurveCompressionMode.CrossOver &&
           compressionModeLeft != CurveCompressionMode.CrossOver) ||
          (compressionModeRight != CurveCompressionMode.CrossOver &&
           compressionModeLeft == CurveCompressionMode.CrossOver))
      {
        regionContext.IsLinkDisabledDueToCompression       = true;
      }
      else
      {
        regionContext.IsLinkDisabledDueToCompression       = false;
        // IsLinkHiddenDueToCROSS is updated only on this branch. A compression mismatch leaves its
        // previous value in place.
        regionContext.IsLinkHiddenDueToCROSS               = _SessionHandler.FittingType == FittingTypes.CROS;
      }
    }

    /// <summary>
    /// Paired with StopListeningToObjectPropertyChanged around updates to the other side, so the
    /// mirror does not trigger itself. A null target is ignored.
    /// </summary>
    private void ListenToObjectPropertyChanged(INotifyPropertyChanged target, PropertyChangedEventHandler handler)
    {
      if (target != null)
      {
        target.PropertyChanged += handler;
      }
    }

    private void StopListeningToObjectPropertyChanged
      (INotifyPropertyChanged target, PropertyChangedEventHandler handler)
    {
      if (target != null)
      {
        target.PropertyChanged -= handler;
      }
    }

    /// <summary>
    /// Builds the plus button, a horizontal segmented control with change sizes 1, 2 and 3, and the
    /// minus button. The segment equal to CachedChangeSize starts selected; any other cached value
    /// leaves none selected. Both buttons call OnRequestGainChange, and their command parameter
    /// tells increase from decrease.
    /// </summary>
    private void InitializeGainSegments()
    {
      string incrementIconAutomationId = GainAutomationIds.GetAdjustmentItemsAutomationIds(ChangeType.Increase.ToString());

      IncrementButton              =  _BindableFactory.CreateBindableButtonViewModel<IconTypes>();
      IncrementButton.Content      = IconTypes.PlusSign;
      IncrementButton.Command = new AnalyticsDelegateCommand<ChangeType?>(OnRequestGainChange,
                                                    incrementIconAutomationId);
      IncrementButton.CommandParameter = ChangeType.Increase;
      IncrementButton.AutomationId = incrementIconAutomationId;

      string changeSize1Id = GainAutomationIds.GetAdjustmentItemsAutomationIds(1.ToString());
      string changeSize2Id = GainAutomationIds.GetAdjustmentItemsAutomationIds(2.ToString());
      string changeSize3Id = GainAutomationIds.GetAdjustmentItemsAutomationIds(3.ToString());
      GainAdjustmentCollection = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
      GainAdjustmentCollection.Orientation = CyveZo.Fuse3.Bindable.Interfaces.Orientation.Horizontal;
      // Picking a segment stores its integer Content in the context through ChangeSizeChanged. The
      // next click reads it from there.
      GainAdjustmentCollection.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<int>>(ChangeSizeChanged);
      ISegmentedItemViewModel<int> segmentItem = _ControlsExtendedFactory.CreateSegmentedItemViewModel<int>();
      segmentItem.DisplayContent = new ObjectName {StringValue = "1"};
      segmentItem.Content        = 1;
      segmentItem.IsSelected     = _RegionContext.CachedChangeSize == 1;
      segmentItem.AutomationId   = changeSize1Id;
      GainAdjustmentCollection.AddItem(segmentItem);
      segmentItem = _ControlsExtendedFactory.CreateSegmentedItemViewModel<int>();
      segmentItem.DisplayContent = new ObjectName {StringValue = "2"};
      segmentItem.Content        = 2;
      segmentItem.IsSelected     = _RegionContext.CachedChangeSize == 2;
      segmentItem.AutomationId   = changeSize2Id;
      GainAdjustmentCollection.AddItem(segmentItem);
      segmentItem = _ControlsExtendedFactory.CreateSegmentedItemViewModel<int>();
      segmentItem.DisplayContent = new ObjectName {StringValue = "3"};
      segmentItem.Content        = 3;
      segmentItem.IsSelected     = _RegionContext.CachedChangeSize == 3;
      segmentItem.AutomationId   = changeSize3Id;
      GainAdjustmentCollection.AddItem(segmentItem);

      string decrementIconAutomationId = GainAutomationIds.GetAdjustmentItemsAutomationIds(ChangeType.Decrease.ToString());

      DecrementButton = _BindableFactory.CreateBindableButtonViewModel<IconTypes>();
      DecrementButton.Content = IconTypes.MinusSign;
      DecrementButton.Command = new AnalyticsDelegateCommand<ChangeType?>(OnRequestGainChange,
        decrementIconAutomationId);
      DecrementButton.CommandParameter = ChangeType.Decrease;
      DecrementButton.AutomationId = decrementIconAutomationId;
    }

    /// <summary>
    /// async void because it is an event handler. Mirroring is skipped whenever the two sides show
    /// different programs; a missing side counts as program 0. Example: left on program 1 and right
    /// on program 2, so nothing is copied.
    /// </summary>
    private async void OnSideViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if ((LeftGridViewModel?.CurrentProgramIndex ?? 0) != (RightGridViewModel?.CurrentProgramIndex ?? 0))
        return;
      GridSideViewModel viewModel = sender as GridSideViewModel;
      switch (e.PropertyName)
      {
        case nameof(GridSideViewModel.Columns):
          // Recorded so that a later IsUILinked toggle knows which side to mirror the selection
          // from.
          LastSelectedHandleChangedSide = viewModel.Side;
          HandleColumnsCountChanged(viewModel);
          break;

        case nameof(GridSideViewModel.SelectedCells):
          HandleSideViewModelSelectedCellsChanged(viewModel);
          break;

        case nameof(GridSideViewModel.CompressionMode):
          LastSelectedHandleChangedSide = viewModel.Side;
          await HandleSideViewModelCompressionChanged(viewModel);
          break;
      }
    }

    /// <summary>
    /// Null sides or handle lists count as zero handles. With compareValues, it also checks that
    /// every handle value of the first side exists on the second. Example: values {a, b, c} against
    /// {a, b, d} gives false even though both counts are 3.
    /// </summary>
    private bool CompareHandles(GridSideViewModel viewModel1, GridSideViewModel viewModel2, bool compareValues)
    {
      int count1 = viewModel1?.GainHandles?.Count ?? 0;
      int count2 = viewModel2?.GainHandles?.Count ?? 0;
      bool isSameCount   = count1 == count2;

      if (compareValues && isSameCount && count1 > 0)
      {
        isSameCount = !viewModel1.GainHandles.Any
        (g1 => !viewModel2.GainHandles.Any(g2 => g2.HandleValue == g1.HandleValue));
      }

      return isSameCount;
    }

    /// <summary>
    /// Only with linked UI and equal handle counts: the other side selects the handle with the same
    /// HandleType. An unselected source maps to Undefined. The other side's listener is off
    /// meanwhile, so its own Columns change does not bounce back.
    /// </summary>
    private void HandleColumnsCountChanged(GridSideViewModel viewModel)
    {
      if (RegionContext?.IsUILinked == true)
      {
        if (viewModel != null)
        {
          GridSideViewModel otherSideViewModel = (viewModel.Side == EarSide.Right ? LeftGridViewModel : RightGridViewModel);
          if (CompareHandles(viewModel, otherSideViewModel, false))
          {
            StopListeningToObjectPropertyChanged(otherSideViewModel, OnSideViewModelPropertyChanged);
            GainHandleType gainHandleType = viewModel.SelectedGainHandle.HasValue ? (GainHandleType)viewModel.SelectedGainHandle.Value.HandleType : GainHandleType.Undefined;
            otherSideViewModel?.SelectGainHandle(otherSideViewModel.GainHandles.FirstOrDefault(x => x.HandleType == gainHandleType));
            ListenToObjectPropertyChanged(otherSideViewModel, OnSideViewModelPropertyChanged);
          }
        }
      }
    }

    /// <summary>
    /// Expects a non-null viewModel. The other side's selection is cleared even when unlinked, so
    /// only one side has selected cells at a time. The copy happens only when linked.
    /// </summary>
    private void HandleSideViewModelSelectedCellsChanged(GridSideViewModel viewModel)
    {
      GridSideViewModel otherSideViewModel = GetOtherSideViewModel(viewModel);

      if (viewModel.SelectedCells != null && otherSideViewModel != null)
      {
        StopListeningToObjectPropertyChanged(otherSideViewModel, OnSideViewModelPropertyChanged);
        otherSideViewModel.ClearCurveCellSelections();

        if (RegionContext?.IsUILinked == true)
        {
          SyncGridCells(viewModel, otherSideViewModel);
        }

        ListenToObjectPropertyChanged(otherSideViewModel, OnSideViewModelPropertyChanged);
      }
    }

    /// <summary>
    /// Three cases. A single selected frequency matches by row and frequency. Equal column counts
    /// copy by column and row. Anything else selects by frequency range. Afterwards the target
    /// rebuilds its selected-cell list using the source's ResetCellSelction flag.
    /// </summary>
    private void SyncGridCells(GridSideViewModel sourceViewModel, GridSideViewModel targetViewModel)
    {
      if (sourceViewModel?.SelectedFrequencies != null && targetViewModel != null)
      {
        if (sourceViewModel.SelectedFrequencies.Count() == 1)
        {
          HandleSingleFrequencySync(sourceViewModel, targetViewModel);
        }
        else if (sourceViewModel.Columns == targetViewModel.Columns)
        {
          SelectUniformGainHandleCells(sourceViewModel, targetViewModel);
        }
        else
        {
          SelectNonUniformGainHandleRange(sourceViewModel, targetViewModel);
        }
        targetViewModel.UpdateSelectedCellList(sourceViewModel.ResetCellSelction);
      }
    }

    /// <summary>
    /// Runs only when the target grid has the frequency. Cells are matched by row and frequency
    /// because the two grids' columns may differ.
    /// </summary>
    private void HandleSingleFrequencySync(GridSideViewModel sourceViewModel, GridSideViewModel targetViewModel)
    {
      short selectedFrequency = sourceViewModel.SelectedFrequencies.First();

      if (targetViewModel.HasFrequency(selectedFrequency))
      {
        GainCellViewModel sourceCell = sourceViewModel.CurveCells?.OfType<GainCellViewModel>().FirstOrDefault(x => x.IsSelected && x.Frequency == selectedFrequency);

        if (sourceCell != null)
        {
          GainCellViewModel targetCell = targetViewModel.CurveCells?.OfType<GainCellViewModel>().FirstOrDefault(x => x.Row == sourceCell.Row && x.Frequency == selectedFrequency);

          if (targetCell != null)
          {
            targetCell.IsSelected = sourceCell.IsSelected;
          }
        }
      }
    }

    /// <summary>
    /// Copies the selected state cell by cell at the same column and row, copying false as well as
    /// true. Source cells with no twin in the target are skipped.
    /// </summary>
    private void SelectUniformGainHandleCells(GridSideViewModel sourceViewModel, GridSideViewModel targetViewModel)
    {
      sourceViewModel.CurveCells?.ToList()?.ForEach
      (sourceCell => targetViewModel.CurveCells?.Where
                        (x =>
                         x.Column == sourceCell.Column &&
                         x.Row    == sourceCell.Row).ToList()?.ForEach(targetCell =>
                                                               {
                                                                 targetCell.IsSelected =
                                                                   sourceCell.IsSelected;
                                                               }));
    }

    /// <summary>
    /// Selects on the target every cell whose input level and curve type were selected on the
    /// source and whose frequency lies between the lowest and highest selected source frequency.
    /// Example: source picks 500 and 2000, so a target cell at 1000 is selected too. The cell at
    /// row 0 and column 0 is included only if it is selected on the source.
    /// </summary>
    private void SelectNonUniformGainHandleRange(GridSideViewModel sourceViewModel, GridSideViewModel targetViewModel)
    {
      IList<short> selectedFrequencies = sourceViewModel.SelectedFrequencies.ToList();

      if (!selectedFrequencies.Any())
      {
        return;
      }

      short                  minimumFrequency    = selectedFrequencies.Min();
      short                  maximumFrequency    = selectedFrequencies.Max();
      IList<InputLevel>      selectedInputLevels = sourceViewModel.SelectedInputLevels.ToList();
      IList<CurveType>       selectedCurveTypes  = sourceViewModel.SelectedCurveTypes.ToList();
      bool                   isAllSelected       = sourceViewModel.CurveCells?.FirstOrDefault(c => c.Row == 0 && c.Column == 0)?.IsSelected == true;

      targetViewModel.CurveCells?.OfType<GainCellViewModel>()?.Where(x => selectedInputLevels.Contains(x.InputLevel) &&
                                                                          x.Frequency >= minimumFrequency           &&
                                                                          x.Frequency <= maximumFrequency          &&
                                                                          selectedCurveTypes.Contains(x.CurveType) &&
                                                                          (x.Column != 0 || x.Row != 0 || isAllSelected))?.ToList()?.ForEach(c => c.IsSelected = true);
    }

    /// <summary>
    /// Any side other than Left maps to the left grid, and Left maps to the right grid.
    /// </summary>
    private GridSideViewModel GetOtherSideViewModel(GridSideViewModel viewModel)
    {
      return !viewModel.Side.Equals(EarSide.Left) ? LeftGridViewModel : RightGridViewModel;
    }

    /// <summary>
    /// The step is CachedChangeSize, or 1 without a context, negated for a decrease. Example: size
    /// 3, increase, increase, decrease gives a total of 3. With a dummy program active the total is
    /// applied at once; otherwise the timer is restarted and the total waits.
    /// </summary>
    private void OnRequestGainChange(ChangeType? changeType)
    {
      if (changeType != null)
      {
        int _changeValue = RegionContext != null ? RegionContext.CachedChangeSize : 1;
        _changeValue =  (changeType == ChangeType.Increase) ? _changeValue : -_changeValue;

        // Requires InitializeAsync to have created the timer. Stopping before adding means the
        // pending total is applied only after the last click.
        _GainChangeTimer.Stop();

        _GainChangeValue += _changeValue;

        if (_SessionHandler.IsDummyProgramActive)
        {
          PartialGainChange(_GainChangeValue);
        }
        else
        {
          _GainChangeTimer.Start();
        }
      }
    }

    /// <summary>
    /// Only sides with selected cells get their dummy curves changed by the total. The total is
    /// reset even when neither side has a selection.
    /// </summary>
    private void PartialGainChange(int value)
    {
      if (LeftGridViewModel.SelectedCells?.Any()==true)
      {
        LeftGridViewModel.UpdateDummyCurvesWith(value);
      }
      if (RightGridViewModel.SelectedCells?.Any() == true)
      {
        RightGridViewModel.UpdateDummyCurvesWith(value);

      }

      _GainChangeValue = 0;
    }

   
    private async void OnGainChangeTimerElapsed(object sender, ElapsedEventArgs e)
    {
      //The awaits avoid leaving the DispatcherCurrentSynchronizationContext which would lead to
      //  exceptions when calling Invoke/BeginInvoke on it afterwards.

      await base.Dispatcher?.BeginInvoke((Action)(() =>
      {

        // One composite undo action groups both sides' UpdateGains calls, so a single undo reverts
        // the change on both ears. It is ended in the continuation passed to Await after both
        // update tasks finish.
        _UndoRedoService?.StartCompositeAction(RunTimeStringIDs.ChangeGains);

        // The accumulated value is taken and cleared before the gains are applied, so a click that
        // lands while the updates are still running starts a new total.
        int gainChangeValue = _GainChangeValue;
        _GainChangeValue = 0;

        List<Task> tasks = new List<Task>();
        // The two side updates run at the same time. A missing side simply contributes no task.
        if (RightGridViewModel != null ) { tasks.Add(RightGridViewModel.UpdateGains(gainChangeValue)); }
        if (LeftGridViewModel != null ) { tasks.Add(LeftGridViewModel.UpdateGains(gainChangeValue)); }
        Task.WhenAll(tasks).Await(()=>
        {
          _UndoRedoService?.EndCompositeAction();
        });

      }));
    }

    /// <summary>
    /// Reacts to flags on the shared context. Toggling IsUILinked clears both selections, then
    /// reruns the selection mirroring from the side that last changed handles or compression.
    /// </summary>
    private void OnRegionContextPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (RegionContext == null)
      {
        return;
      }

      switch (e.PropertyName)
      {
        case nameof(RegionContext.IsInOutputMode):
          LeftGridViewModel.IsInOutputMode = RegionContext.IsInOutputMode;
          RightGridViewModel.IsInOutputMode = RegionContext.IsInOutputMode;
          break;

        case nameof(FittingContext.IsUILinked):
          LeftGridViewModel.ClearCurveCellSelections();
          RightGridViewModel.ClearCurveCellSelections();
          GridSideViewModel lastChanged = LastSelectedHandleChangedSide.Equals(EarSide.Left) ? LeftGridViewModel  : RightGridViewModel;
          HandleSideViewModelSelectedCellsChanged(lastChanged);
          break;

        // Both flags change which sides can be edited, so both recompute side enablement.
        case nameof(FittingContext.IsBinaural):
        case nameof(FittingContext.IsOneSideSimulatedOneSideConnected):
          UpdateSimulatedAndConnectedStatus();
          break;
      }
    }

    /// <summary>
    /// Only acts in binaural sessions with a context and data on both sides. With a dummy program
    /// active and linked UI, the compression view model is copied directly. Otherwise the mode is
    /// applied to the device side, pushed across when linked, and the CrossOver mismatch lock is
    /// recomputed.
    /// </summary>
    private async Task HandleSideViewModelCompressionChanged(GridSideViewModel viewModel)
    {
      if (viewModel == null || !_SessionHandler.IsBinaural || RegionContext == null)
      {
        return;
      }

      GridSideViewModel otherSideViewModel  = viewModel.Side != EarSide.Left? LeftGridViewModel : RightGridViewModel;

      if (!(viewModel?.HasData ?? false) || !(otherSideViewModel?.HasData ?? false))
      {
        return;
      }

      if (_SessionHandler.IsDummyProgramActive &&
          RegionContext.IsUILinked)
      {
        // The other side's listener stays attached here, so this assignment raises CompressionMode
        // on the other side and re-enters OnSideViewModelPropertyChanged.
        otherSideViewModel.CompressionMode = viewModel.CompressionMode;
      }
      else
      {
        await viewModel.SetCompressionMode();

        if (!_IsNavigatingTo &&  RegionContext.IsUILinked)
        {
          PushCompressionModeToOtherSide(viewModel, otherSideViewModel);
        }

        CurveCompressionMode compressionMode      = viewModel.CurrentCurveCompressionMode;
        CurveCompressionMode otherCompressionMode = otherSideViewModel.CurrentCurveCompressionMode;

        // The same rule as in InitializeUILinkState: exactly one side on CrossOver locks the link.
        RegionContext.IsLinkDisabledDueToCompression=
          (compressionMode      == CurveCompressionMode.CrossOver &&
           otherCompressionMode != CurveCompressionMode.CrossOver) ||
          (compressionMode      != CurveCompressionMode.CrossOver &&
           otherCompressionMode == CurveCompressionMode.CrossOver);
      }
    }

    /// <summary>
    /// Refuses while the device is being read, when either side lacks compression modes, or when
    /// the other side does not offer the source's current mode.
    /// </summary>
    private bool CanPushCompressionModeToOtherSide(GridSideViewModel viewModel, GridSideViewModel otherSideViewModel)
    {
      if (_SessionHandler.IsReadingDevice)
      {
        return false;
      }

      bool viewModelSupportsCompressionModes      = viewModel?.DeviceHasCompressionModes ?? false;
      bool otherSideViewModelSupportsCompressionModes = otherSideViewModel?.DeviceHasCompressionModes ?? false;

      if ((!viewModelSupportsCompressionModes) && (!otherSideViewModelSupportsCompressionModes))
      {
        return false;
      }

      if (viewModelSupportsCompressionModes != otherSideViewModelSupportsCompressionModes)
      {
        return false;
      }

      return otherSideViewModel.HasCurveCompressionMode(viewModel.CurrentCurveCompressionMode);
    }

    /// <summary>
    /// The other side's listener is off while its mode is set, so the change is not pushed back to
    /// the source.
    /// </summary>
    private void PushCompressionModeToOtherSide(GridSideViewModel viewModel, GridSideViewModel otherSideViewModel)
    {
      if (CanPushCompressionModeToOtherSide(viewModel, otherSideViewModel))
      {
        StopListeningToObjectPropertyChanged(otherSideViewModel, OnSideViewModelPropertyChanged);
        otherSideViewModel.CurrentCurveCompressionMode = viewModel.CurrentCurveCompressionMode;
        ListenToObjectPropertyChanged(otherSideViewModel, OnSideViewModelPropertyChanged);
      }
    }

    /// <summary>
    /// Writes the session flags into the context and marks it as gain adjustment. The IsBinaural
    /// and IsOneSideSimulatedOneSideConnected writes can reach OnRegionContextPropertyChanged and
    /// recompute side enablement.
    /// </summary>
    private void UpdateRegionContext()
    {
      if (RegionContext != null)
      {
        RegionContext.IsOneSideSimulatedOneSideConnected   = _SessionHandler?.IsOneSideConnectedOneSideSimulated() ?? false;
        RegionContext.IsBinaural                = _SessionHandler?.IsBinaural ?? false;
        RegionContext.IsGainAdjustment          = true;

        UpdateSimulatedAndConnectedStatus();
      }
    }

    /// <summary>
    /// A session that cannot be modified disables both sides. In a mixed connected/simulated
    /// session only a connected product's side is enabled. Otherwise any side with an active
    /// product is enabled.
    /// </summary>
    private void UpdateSimulatedAndConnectedStatus()
    {
      if (!_SessionHandler.CanModifySession)
      {
        LeftGridViewModel.IsSideEnabled  = false;
        RightGridViewModel.IsSideEnabled = false;
      }
      else if (RegionContext?.IsOneSideSimulatedOneSideConnected ?? false)
      {
        LeftGridViewModel.IsSideEnabled  = _SessionHandler?.LeftActiveProduct?.IsConnected == true;
        RightGridViewModel.IsSideEnabled = _SessionHandler?.RightActiveProduct?.IsConnected == true;
      }
      else
      {
        LeftGridViewModel.IsSideEnabled  = _SessionHandler?.LeftActiveProduct != null;
        RightGridViewModel.IsSideEnabled = _SessionHandler?.RightActiveProduct != null;
      }
    }

    /// <summary>
    /// Both sides rebuild their highlighted cell lists. OnNavigatedFrom passes false for bReShade.
    /// </summary>
    private void ReSetHighLightRegion(bool bReShade = true)
    {
      LeftGridViewModel?.UpdateSelectedCellList(true, bReShade);
      RightGridViewModel?.UpdateSelectedCellList(true, bReShade);
    }

    /// <summary>
    /// Stores the chosen segment's value (1 to 3); OnRequestGainChange reads it on the next click.
    /// Without a context the choice is dropped.
    /// </summary>
    private void ChangeSizeChanged(ISegmentedItemViewModel<int> index)
    {
      if (RegionContext != null)
      {
        RegionContext.CachedChangeSize = index.Content;
      }
    }

    /// <summary>
    /// Refreshes grid headers on both sides after the string service switches language.
    /// </summary>
    private void StringServiceManagerAfterLanguageChange(object sender, EventArgs e)
    {
      LeftGridViewModel?.UpdateGridHeaderAfterLanguageChange();
      RightGridViewModel?.UpdateGridHeaderAfterLanguageChange();
    }

    public Task SaveFittingRuleToFile()
    {
      return _FittingRuleHandler.SaveFittingRuleToFile();
    }

    #endregion

    #region Dispose

    /// <summary>
    /// Order matters. The timer is detached and stopped before it is disposed, so no late Elapsed
    /// runs. Listeners are removed before the side grids are disposed and set to null. Aggregator
    /// events are then unsubscribed, and IsInitialized is reset.
    /// </summary>
    public override void Dispose()
    {
      // remove event subscriptions
      base.StringService.AfterLanguageChange -= StringServiceManagerAfterLanguageChange;

      UndoRedoViewModel?.Dispose();

      if (_GainChangeTimer != null)
      {
        _GainChangeTimer.Elapsed -= OnGainChangeTimerElapsed;
        _GainChangeTimer.Stop();
        _GainChangeTimer.Dispose();
        _GainChangeTimer = null;
      }

      // Publishes SatisfyDisposeRequestedEvent with no payload.
      _EventAggregator.GetEvent<SatisfyDisposeRequestedEvent>().Publish();

      StopListeningToObjectPropertyChanged(LeftGridViewModel, OnSideViewModelPropertyChanged);
      StopListeningToObjectPropertyChanged(RightGridViewModel, OnSideViewModelPropertyChanged);
      StopListeningToObjectPropertyChanged(RegionContext, OnRegionContextPropertyChanged);

      if (LeftGridViewModel != null)
      {
        LeftGridViewModel.Dispose();
        LeftGridViewModel = null;
      }

      if (RightGridViewModel != null)
      {
        RightGridViewModel.Dispose();
        RightGridViewModel = null;
      }

      UnsubscribeFromEvents();

      IsInitialized = false;

      base.Dispose();
    }

    /// <summary>
    /// Mirrors SubscribeToEvents, and also removes the dummy-program handlers added in
    /// PartialInitialize.
    /// </summary>
    private void UnsubscribeFromEvents()
    {
      if (_EventAggregator != null)
      {
        _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>()
                        .Unsubscribe(OnSatisfyEnabledChanged);
        _EventAggregator.GetEvent<InitialFitCompletedEvent>()
                        .Unsubscribe(OnInitialFitCompleted);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>()
                        .Unsubscribe(OnHostLoadCompleted);
        _EventAggregator.GetEvent<TargetRuleChangedEvent>()
                        .Unsubscribe(OnTargetRuleChanged);
        _EventAggregator.GetEvent<ProductActivatedEvent>()
                        .Unsubscribe(OnProductActivated);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()
                        .Unsubscribe(OnInstrumentReadCompleted);
        _EventAggregator.GetEvent<SatisfyProgressCompletedEvent>()
                        .Unsubscribe(OnSatisfyProgressCompleted);
        _EventAggregator.GetEvent<ProductClearedEvent>()
                        .Unsubscribe(OnProductCleared);
        _EventAggregator.GetEvent<CurrentProgramChangedEvent>()
                        .Unsubscribe(OnCurrentProgramChanged);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()
                        .Unsubscribe(OnConnectionStatusChanged);
        _EventAggregator.GetEvent<CurrentCompressionModeChangedEvent>()
                        .Unsubscribe(HandleCompressionModeChanged);
        _EventAggregator.GetEvent<ReceiverAcceptedEvent>()
                        .Unsubscribe(OnAcceptedReceiverSetEvent);

        UnsubscribeFromDummyProgramEvents();
      }
    }

    private void UnsubscribeFromDummyProgramEvents()
    {
      _EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Unsubscribe(OnDummyProgramUnselected);
      _EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Unsubscribe(OnDummyProgramCurrentChange);
    }

    #endregion

    #region INavigationAware

    /// <summary>
    /// Side visibility follows IsInitialized. Link state is refreshed with _IsNavigatingTo set, so
    /// compression changes raised during this do not push to the other side. Undo/redo is resumed
    /// at the end, after OnNavigatedFrom suspended it.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      // In case it got hidden by TuningAdjustmentsView, set to visible
      _IsNavigatingTo = true;
      if (RightGridViewModel != null)
      {
        RightGridViewModel.IsVisible = IsInitialized;
      }

      if (LeftGridViewModel != null)
      {
        LeftGridViewModel.IsVisible = IsInitialized;
      }

      if (RegionContext != null)
      {
        RegionContext.IsGainAdjustment = true;
      }

      InitializeUILinkState();

      _IsNavigatingTo = false;

      _UndoRedoService?.Resume();
    }

    /// <summary>
    /// Returns true for every navigation request.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    /// <summary>
    /// Hides both sides, redraws highlights with bReShade false, and suspends undo/redo until the
    /// next OnNavigatedTo.
    /// </summary>
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
      if (RightGridViewModel != null)
      {
        RightGridViewModel.IsVisible = false;
      }

      if (LeftGridViewModel != null)
      {
        LeftGridViewModel.IsVisible = false;
      }

      ReSetHighLightRegion(false);

      _UndoRedoService?.Suspend(false);
    }

    #endregion

    #region dummyProgram

    /// <summary>
    /// Null arguments are ignored. Satisfy state is re-evaluated and undo history cleared. The side
    /// grids load the dummy programs only while a dummy program is active.
    /// </summary>
    private void OnDummyProgramCurrentChange(EventArgs<IUIProgram, IUIProgram> eventArgs)
    {
      if (eventArgs == null)
      {
        return;
      }

      EvaluateSatisfyEnabled();

      _UndoRedoService?.Clear();

      _LeftDummyProgram  = eventArgs.Value as IDummyUIProgram;
      _RightDummyProgram = eventArgs.OldValue as IDummyUIProgram;

      if (_SessionHandler.IsDummyProgramActive)
      {
        LeftGridViewModel.InitializeDummyGrid(_LeftDummyProgram);
        RightGridViewModel.InitializeDummyGrid(_RightDummyProgram);
      }
    }

    /// <summary>
    /// Deactivates any dummy program on either side, then re-evaluates satisfy, which is blocked
    /// while a dummy program is active.
    /// </summary>
    private void OnDummyProgramUnselected()
    {
      if (_SessionHandler.RightDummyUIProgram != null)
      {
        _SessionHandler.RightDummyUIProgram.IsActive = false;
      }

      if (_SessionHandler.LeftDummyUIProgram != null)
      {
        _SessionHandler.LeftDummyUIProgram.IsActive = false;
      }

      EvaluateSatisfyEnabled();
    }

    #endregion

    #region RunTimeStringIDs

    /// <summary>
    /// String identifiers for the string service. ChangeGains names the composite undo action
    /// started in OnGainChangeTimerElapsed.
    /// </summary>
    internal static class RunTimeStringIDs
    {
      public const string ChangeGains = "10130";

      public const string UseInstrumentMPO        = "11154";
      public const string UseInstrumentMPOToolTip = "11155";

    }

    #endregion
  }
}
