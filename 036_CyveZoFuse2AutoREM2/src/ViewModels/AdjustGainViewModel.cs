/*
 * Runs the gain-adjustment step of an automated real-ear measurement flow. It shows the stored
 * target and measured gain curves, lets the user pick which ears to apply offsets to, and reads
 * and writes shared state on the region context. InitializeAsync restores the applied sides and
 * cached UI choices, builds the ear-side, view, input-level and program-type option lists, then
 * plots curves for every measured side and sets the status snackbar. The apply command sends
 * offsets through the region context, records unaided-gain data in the session properties, and
 * locks each ear once it has been applied. Dispose writes the user's choices back into the cache
 * and removes the curves this screen drew.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.AutoREM;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
  public class AdjustGainViewModel : BaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>
  {
    #region Fields

    /// <summary>
    /// Used only to publish RefreshNavigationStateEvent at the end of InitializeAsync; when it is
    /// null, that publish is skipped.
    /// </summary>
    private readonly IEventAggregator _EventAggregator = null;
    /// <summary>
    /// Looks up the measured program slot for each side; when it is null, the program list holds
    /// only the "All" entry.
    /// </summary>
    private readonly IFittingAPIProgramsHandler? _ProgramsHandler = null;
    /// <summary>
    /// Receives the REUG curves and measurement flags on apply; that path dereferences it with the
    /// null-forgiving operator, so applying needs it set.
    /// </summary>
    private readonly IFittingAPISessionPropertiesHandler? _SessionPropertiesHandler = null;
    /// <summary>
    /// Answers the TSG feature queries that decide how the current program's title is built; when
    /// it is null, the plain program name is used.
    /// </summary>
    private readonly IFittingAPIFeaturesHandler? _FeaturesHandler = null;

    /// <summary>
    /// Shared state for the whole flow: cached UI values, both charts, the measurement bridge and
    /// the measured side. Almost every method returns early when it is null.
    /// </summary>
    private AutoREMRegionContextViewModel? _RegionContext = null;

    private ObservableCollection<ProgramTypesItemViewModel>? _ProgramTypesItemViewModels = null;
    private ObservableCollection<InputLevelItemViewModel>? _InputLevelItemViewModels = null;
    private ObservableCollection<AdjustGainViewsItemViewModel>? _AdjustGainViewsItemViewModels = null;

    /// <summary>
    /// Gain is the default, but InitializeAdjustGains replaces it with the cached view when the
    /// cache holds one of the two known values.
    /// </summary>
    private AdjustGainViews _AdjustGainView = AdjustGainViews.Gain;
    /// <summary>
    /// The selected program entry. ApplyEarSide reads it to decide whether offsets go to all
    /// programs, and SetChartValuesAndCache stores its value in the cache.
    /// </summary>
    private ProgramTypesItemViewModel? _ProgramTypesItemViewModel = null;
    /// <summary>
    /// Created in InitializeEarSides. ApplyEarSide dereferences both side items without checks, so
    /// they must exist before the apply command can run.
    /// </summary>
    private EarSideItemViewModel? _IsLeftSideApply = null;
    private EarSideItemViewModel? _IsRightSideApply = null;
    /// <summary>
    /// Holds the union of every side applied so far, not just the last apply. It is seeded from the
    /// cache in InitializeAsync and written back on apply and on Dispose.
    /// </summary>
    private EarSide _AppliedSides = EarSide.None;
    /// <summary>
    /// True while at least one measured side is still available to apply. It is set first in
    /// InitializeEarSides and recomputed after each apply.
    /// </summary>
    private bool _CanApply = false;

    private ICommand? _ApplyCommand = null;

    #endregion

    #region Properties

    /// <summary>
    /// Swapping the context on a live instance tears down against the old context and rebuilds
    /// against the new one.
    /// </summary>
    public AutoREMRegionContextViewModel? RegionContext
    {
      get => _RegionContext;
      set
      {
        // Read before Dispose runs, because Dispose sets IsInitialized to false and the
        // re-initialize decision would otherwise be lost.
        bool isInitialized = IsInitialized;
        if (isInitialized)
        {
          // Dispose still sees the old context, so the cached values and curve cleanup go to the
          // context being replaced.
          Dispose();
        }

        SetProperty(ref _RegionContext, value);

        if (isInitialized)
        {
          // Only the synchronous Initialize runs again here; the lists, command and curves that
          // InitializeAsync builds are not rebuilt by this setter.
          Initialize();
        }
      }
    }

    public ObservableCollection<ProgramTypesItemViewModel>? ProgramTypesItemViewModels
    {
      get => _ProgramTypesItemViewModels;
      private set => SetProperty(ref _ProgramTypesItemViewModels, value);
    }

    public ObservableCollection<InputLevelItemViewModel>? InputLevelItemViewModels
    {
      get => _InputLevelItemViewModels;
      private set => SetProperty(ref _InputLevelItemViewModels, value);
    }

    public ObservableCollection<AdjustGainViewsItemViewModel>? AdjustGainViewsItemViewModels
    {
      get => _AdjustGainViewsItemViewModels;
      private set => SetProperty(ref _AdjustGainViewsItemViewModels, value);
    }

    public AdjustGainViews AdjustGainView
    {
      get => _AdjustGainView;
      private set => SetProperty(ref _AdjustGainView, value);
    }

    public ProgramTypesItemViewModel? ProgramTypesItemViewModel
    {
      get => _ProgramTypesItemViewModel;
      set => SetProperty(ref _ProgramTypesItemViewModel, value);
    }

    public EarSideItemViewModel? IsLeftSideApply
    {
      get => _IsLeftSideApply;
      set => SetProperty(ref _IsLeftSideApply, value);
    }

    public EarSideItemViewModel? IsRightSideApply
    {
      get => _IsRightSideApply;
      set => SetProperty(ref _IsRightSideApply, value);
    }

    public EarSide AppliedSides
    {
      get => _AppliedSides;
      private set => SetProperty(ref _AppliedSides, value);
    }

    public bool CanApply
    {
      get => _CanApply;
      private set => SetProperty(ref _CanApply, value);
    }

    public ICommand? ApplyCommand
    {
      get => _ApplyCommand;
      private set => SetProperty(ref _ApplyCommand, value);
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Chains to the injecting constructor with every service null, so every guarded service call
    /// is skipped.
    /// </summary>
    public AdjustGainViewModel()
      : this(null, null, null, null, null)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="AdjustGainViewModel"/> class.
    /// All parameters are injected from Unity
    /// </summary>
    /// <param name="stringServiceManager">Injected by Unity</param>
    /// <param name="eventAggregator">Injected by Unity</param>
    /// <param name="programsHandler">Injected by Unity</param>
    /// <param name="sessionPropertiesHandler">Injected by Unity</param>
    /// <param name="featuresHandler">Injected by Unity</param>
    public AdjustGainViewModel(IStringServiceManager? stringServiceManager,
      IEventAggregator? eventAggregator,
      IFittingAPIProgramsHandler? programsHandler,
      IFittingAPISessionPropertiesHandler? sessionPropertiesHandler,
      IFittingAPIFeaturesHandler? featuresHandler)
      : base(stringServiceManager)
    {
      _EventAggregator = eventAggregator;
      _ProgramsHandler = programsHandler;
      _SessionPropertiesHandler = sessionPropertiesHandler;
      _FeaturesHandler = featuresHandler;
    }

    #endregion

    #region Methods Override

    /// <summary>
    /// Guarded so repeated calls register the runtime string ids with the base class only once.
    /// </summary>
    public override void Initialize()
    {
      if (!IsInitialized)
      {
        base.Initialize();
        
        AddStrings(typeof(RunTimeStringIDs));

        IsInitialized = true;
      }
    }

    /// <summary>
    /// The steps run in a fixed order: cached applied sides, ear sides, views, input levels, then
    /// program types, the apply command, and finally status and curves.
    /// </summary>
    public override async Task InitializeAsync()
    {
      await base.InitializeAsync();

      if (RegionContext is not null)
      {
        // Base the state applied from the Cache
        AppliedSides = RegionContext.CachedUIValues.AppliedSides;

        // Turns on the target rule display on the context and restores chart values from the cache
        // before any option list reads chart visibility flags.
        RegionContext.SetTargetRuleDisplay(true);
        RegionContext.ResetChartValuesFromCache();
      }

      // InitializeEarSides dereferences RegionContext without a check, so this sequence needs a
      // non-null context from here on.
      InitializeEarSides();

      InitializeAdjustGains();

      InitializeInputLevels();

      // Awaited because building the program entry needs asynchronous program slot lookups for
      // each measured side.
      await InitializeProgramTypes();

      // Please note this needs to be initialized AFTER the program types so that the Apply behaves correctly
      ApplyCommand = new DelegateCommand<EarSide?>((p) =>
      {
        // The command parameter is ignored; the sides come from the selection state of the two
        // ear-side items.
        ApplyEarSide().Await();
      });

      SetInformation();
      // On entry the status reflects every side applied so far, taken from the cache, not only one
      // apply.
      SetStatus(AppliedSides);
      SetChartCurves();

      // Needed to update navigation states on Start Over
      _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();
    }

    /// <summary>
    /// Does nothing unless the instance is initialized, so repeated or early calls are harmless.
    /// </summary>
    public override void Dispose()
    {
      if (IsInitialized)
      {
        if (RegionContext is not null)
        {
          // Persists the accumulated applied sides so the next InitializeAsync on this context can
          // restore them.
          RegionContext.CachedUIValues.AppliedSides = AppliedSides;

          RegionContext.MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
          RegionContext.ClearInformation();
        }

        // Passing true caches each curve visibility flag and then makes all three input levels
        // visible on both charts.
        SetChartValuesAndCache(true);
        // Removes only the REAG and Target curves, leaving any other curve types on the charts.
        ClearCurves();

        IsInitialized = false;

        base.Dispose();
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Each input-level command passes a fixed non-null level, so this check always returns true
    /// for the commands built here.
    /// </summary>
    private bool CanInputLevelItem(InputLevel? parameter)
    {
      return parameter is not null;
    }

    /// <summary>
    /// Flips each chart's own flag for the chosen level instead of setting a shared value. For
    /// example, if the right soft curve is visible and the left one is hidden, one click hides the
    /// right curve and shows the left one.
    /// </summary>
    private void InputLevelItem(InputLevel? parameter)
    {
      if (RegionContext is not null && parameter is not null)
      {
        switch (parameter)
        {
          case InputLevel.Soft:
            if (RegionContext.RightChartViewModel is not null)
            {
              RegionContext.RightChartViewModel.IsSoftCurveVisible = !RegionContext.RightChartViewModel.IsSoftCurveVisible;
            }
            if (RegionContext.LeftChartViewModel is not null)
            {
              RegionContext.LeftChartViewModel.IsSoftCurveVisible = !RegionContext.LeftChartViewModel.IsSoftCurveVisible;
            }
            break;
          case InputLevel.Medium:
            if (RegionContext.RightChartViewModel is not null)
            {
              RegionContext.RightChartViewModel.IsMediumCurveVisible = !RegionContext.RightChartViewModel.IsMediumCurveVisible;
            }
            if (RegionContext.LeftChartViewModel is not null)
            {
              RegionContext.LeftChartViewModel.IsMediumCurveVisible = !RegionContext.LeftChartViewModel.IsMediumCurveVisible;
            }
            break;
          case InputLevel.Loud:
            if (RegionContext.RightChartViewModel is not null)
            {
              RegionContext.RightChartViewModel.IsLoudCurveVisible = !RegionContext.RightChartViewModel.IsLoudCurveVisible;
            }
            if (RegionContext.LeftChartViewModel is not null)
            {
              RegionContext.LeftChartViewModel.IsLoudCurveVisible = !RegionContext.LeftChartViewModel.IsLoudCurveVisible;
            }
            break;
        }
      }
    }

    /// <summary>
    /// Builds the set of sides to apply from the two selection flags, applies offsets for them,
    /// records unaided-gain data per side, then updates the accumulated sides, the side items and
    /// the status.
    /// </summary>
    private async Task ApplyEarSide()
    {
      EarSide sides = EarSide.None;
      // With only the left item selected, sides becomes Left; with only the right item selected,
      // it depends on what Include does on None.
      if (IsLeftSideApply!.IsSelected)
      {
        sides = EarSide.Left;
      }
      if (IsRightSideApply!.IsSelected)
      {
        sides.Include(EarSide.Right);
      }

      // When neither side item is selected, the method returns with nothing applied.
      if (sides != EarSide.None)
      {
        if (RegionContext is not null)
        {
          // The boolean is true only when the "All" program entry is selected; any other
          // selection, including none, passes false.
          await RegionContext.ApplyRemOffsets(sides, ProgramTypesItemViewModel?.Value == ProgramTypes.All);
        }

        // Merges this apply's sides into those already applied. For example, Right applied earlier
        // and Left now leaves AppliedSides holding both.
        AppliedSides = AppliedSides.ReturnIncluding(sides);

        if (RegionContext?.RemBridge is not null)
        {
          // The measured/predicted flag is recorded for every applied side, even when no REUG
          // curve was stored for it.
          bool usingMeasuredData = _RegionContext!.RemBridge.UnaidedGainType == UnaidedGainType.Measured;
          // Only sides applied in this call get their session data updated; sides applied earlier
          // are not touched again.
          if (sides.ContainsSide(EarSide.Right))
          {
            RealEarMeasurementData realEarMeasurementData = _SessionPropertiesHandler!.GetRealEarMeasurementData(EarSide.Right);
            DomainCurve? curve = _RegionContext.RemBridge.GetUnaidedGainCurve(EarSide.Right, UnaidedGainType.Measured);
            DateTime creationTime = DateTime.MinValue;
            // A unaided curve is stored, and a creation time stamped, only when it is a REUG
            // curve. Otherwise creationTime stays at MinValue, which
            // UpdateDataMeasurementProperties treats as "keep the existing date".
            if (curve != null && curve.CurveType == CurveType.REUG)
            {
              creationTime = DateTime.Now;
              _SessionPropertiesHandler.SetREUGCurve(EarSide.Right, curve);
            }
            UpdateDataMeasurementProperties(EarSide.Right, creationTime, usingMeasuredData);
          }

          if (sides.ContainsSide(EarSide.Left))
          {
            DomainCurve? curve = _RegionContext.RemBridge.GetUnaidedGainCurve(EarSide.Left, UnaidedGainType.Measured);
            DateTime creationTime = DateTime.MinValue;
            if (curve != null && curve.CurveType == CurveType.REUG)
            {
              creationTime = DateTime.Now;
              _SessionPropertiesHandler!.SetREUGCurve(EarSide.Left, curve);
            }
            UpdateDataMeasurementProperties(EarSide.Left, creationTime, usingMeasuredData);
          }
        }

        RegionContext!.CachedUIValues.AppliedSides = AppliedSides;

        // Apply stays possible while the measured sides differ from the applied ones. With
        // MeasuredSide Both and AppliedSides Left, CanApply is true; once both are applied, it
        // becomes false.
        CanApply = !(RegionContext.MeasuredSide == AppliedSides);

        // Each applied side is cleared and disabled, so it cannot be selected for a second apply.
        // Because AppliedSides is cumulative, sides applied earlier are also covered.
        if (AppliedSides.ContainsSide(EarSide.Left))
        {
          IsLeftSideApply!.IsSelected = false;
          IsLeftSideApply.IsEnabled = false;
        }

        if (AppliedSides.ContainsSide(EarSide.Right))
        {
          IsRightSideApply!.IsSelected = false;
          IsRightSideApply.IsEnabled = false;
        }

        // This status reflects only this call's sides, while the status set in InitializeAsync
        // reflects the cached cumulative sides.
        SetStatus(sides);
      }
    }

    /// <summary>
    /// Loads the side's measurement data and updates it in place. It always sets UsingMeasured, and
    /// sets CreationDate only when a real date is passed. Null measurement data is skipped.
    /// </summary>
    private void UpdateDataMeasurementProperties(EarSide side, DateTime dateCreated, bool usingMeasuredData)
    {
      var measurementData = side == EarSide.Right ? _SessionPropertiesHandler!.GetRealEarMeasurementData(EarSide.Right) : _SessionPropertiesHandler!.GetRealEarMeasurementData(EarSide.Left);
      if (measurementData is not null)
      {
        measurementData.UsingMeasured = usingMeasuredData;
        if (dateCreated != DateTime.MinValue)
        {
          measurementData.CreationDate = dateCreated;
        }
      }
    }

    /// <summary>
    /// The view commands always pass a fixed, non-null view, so this returns true for both items.
    /// </summary>
    private bool CanAdjustGainViewsItem(AdjustGainViews? paramter)
    {
      return paramter is not null;
    }

    /// <summary>
    /// The view must change before the redraw, because SetChartCurve decides from AdjustGainView
    /// whether to show targets or target-relative measurements.
    /// </summary>
    private void AdjustGainViewsItem(AdjustGainViews? paramter)
    {
      if (paramter is not null)
      {
        AdjustGainView = paramter.Value;

        ClearCurves();
        SetChartCurves();
      }
    }

    private void InitializeAdjustGains()
    {
      // One fresh random group name is shared by both view items, so they belong to a single group
      // that is specific to this call.
      string groupName = ControlUtility.RandomString();

      AdjustGainViewsItemViewModels = new ObservableCollection<AdjustGainViewsItemViewModel>();

      if (RegionContext is not null)
      {
        // Both view items carry commands bound to fixed values; the lambdas ignore the parameter
        // passed in.
        AdjustGainViewsItemViewModel gain = new()
        {
          Value = AdjustGainViews.Gain,
          Title = GetString(RunTimeStringIDs.MeasurementView),
          Command = new DelegateCommand<AdjustGainViews?>((p) => AdjustGainViewsItem(AdjustGainViews.Gain), (p) => CanAdjustGainViewsItem(AdjustGainViews.Gain)),
          CommandParameter = AdjustGainViews.Gain,
          GroupName = groupName,
          AutomationId = AdjustGainAutomationIds.GetAdjustGainViewsItemAutomationIds(AdjustGainViews.Gain.ToString()),
        };
        AdjustGainViewsItemViewModels.Add(gain);

        AdjustGainViewsItemViewModel offset = new()
        {
          Value = AdjustGainViews.Accuracy,
          Title = GetString(RunTimeStringIDs.OffsetView),
          Command = new DelegateCommand<AdjustGainViews?>((p) => AdjustGainViewsItem(AdjustGainViews.Accuracy), (p) => CanAdjustGainViewsItem(AdjustGainViews.Accuracy)),
          CommandParameter = AdjustGainViews.Accuracy,
          GroupName = groupName,
          AutomationId = AdjustGainAutomationIds.GetAdjustGainViewsItemAutomationIds(AdjustGainViews.Accuracy.ToString()),
        };
        AdjustGainViewsItemViewModels.Add(offset);

        // Restores the cached view by selecting its item and running its command, which also sets
        // AdjustGainView and draws the curves. If the cached view is neither value, no item is
        // selected and the view stays as it was.
        if (RegionContext.CachedUIValues.AdjustGainView == gain.Value && gain.Command is not null && gain.Command.CanExecute(gain.CommandParameter))
        {
          gain.IsSelected = true;
          gain.Command.Execute(gain.CommandParameter);
        }
        else if (RegionContext.CachedUIValues.AdjustGainView == offset.Value && offset.Command is not null && offset.Command.CanExecute(offset.CommandParameter))
        {
          offset.IsSelected = true;
          offset.Command.Execute(offset.CommandParameter);
        }
      }
    }

    /// <summary>
    /// Each side item is enabled and preselected only when that side was measured. For example,
    /// with MeasuredSide Right, the left item is disabled and unselected, the right item is enabled
    /// and selected, and CanApply is true.
    /// </summary>
    private void InitializeEarSides()
    {
      IsLeftSideApply = new EarSideItemViewModel()
      {
        Value = EarSide.Left,
        IsEnabled = RegionContext!.MeasuredSide.ContainsSide(EarSide.Left),
        IsSelected = RegionContext.MeasuredSide.ContainsSide(EarSide.Left),
        IsVisible = true,
        AutomationId = AdjustGainAutomationIds.GetEarSideItemsAutomationIds(EarSide.Left.ToString()),
      };

      IsRightSideApply = new EarSideItemViewModel()
      {
        Value = EarSide.Right,
        IsEnabled = RegionContext!.MeasuredSide.ContainsSide(EarSide.Right),
        IsSelected = RegionContext.MeasuredSide.ContainsSide(EarSide.Right),
        IsVisible = true,
        AutomationId = AdjustGainAutomationIds.GetEarSideItemsAutomationIds(EarSide.Right.ToString()),
      };

      CanApply = IsLeftSideApply.IsEnabled || IsRightSideApply.IsEnabled;
    }

    /// <summary>
    /// Builds the three input-level toggles. Their titles depend on the power band and their
    /// initial selection mirrors one chart's current visibility.
    /// </summary>
    private void InitializeInputLevels()
    {
      InputLevelItemViewModels = new ObservableCollection<InputLevelItemViewModel>();

      if (RegionContext is not null)
      {
        ObjectName? soft = null;
        ObjectName? medium = null;
        ObjectName? loud = null;

        // Only the two listed power bands produce titles; for any other band all three titles stay
        // null.
        if (RegionContext.PowerBand == PowerBands.ThreePowerBands_506580)
        {
          soft = GetString(RunTimeStringIDs.DB50);
          medium = GetString(RunTimeStringIDs.DB65);
          loud = GetString(RunTimeStringIDs.DB80);
        }
        else if (RegionContext.PowerBand == PowerBands.ThreePowerBands_507090)
        {
          soft = GetString(RunTimeStringIDs.DB50);
          medium = GetString(RunTimeStringIDs.DB70);
          loud = GetString(RunTimeStringIDs.DB90);
        }

        bool isSoftCurveVisible = false;
        bool isMediumCurveVisible = false;
        bool isLoudCurveVisible = false;
        // When both sides were measured, the right chart supplies the initial flags; the left
        // chart is used only when the right one does not qualify.
        if ((RegionContext.MeasuredSide == EarSide.Both || RegionContext.MeasuredSide == EarSide.Right) && RegionContext.RightChartViewModel is not null)
        {
          isSoftCurveVisible = RegionContext.RightChartViewModel.IsSoftCurveVisible;
          isMediumCurveVisible = RegionContext.RightChartViewModel.IsMediumCurveVisible;
          isLoudCurveVisible = RegionContext.RightChartViewModel.IsLoudCurveVisible;
        }
        else if ((RegionContext.MeasuredSide == EarSide.Both || RegionContext.MeasuredSide == EarSide.Left) && RegionContext.LeftChartViewModel is not null)
        {
          isSoftCurveVisible = RegionContext.LeftChartViewModel.IsSoftCurveVisible;
          isMediumCurveVisible = RegionContext.LeftChartViewModel.IsMediumCurveVisible;
          isLoudCurveVisible = RegionContext.LeftChartViewModel.IsLoudCurveVisible;
        }

        // The items are added in Medium, Soft, Loud order, and that list order is the display
        // order.
        InputLevelItemViewModels.Add(new InputLevelItemViewModel()
        {
          Value = InputLevel.Medium,
          Title = medium,
          Command = new DelegateCommand<InputLevel?>(p => InputLevelItem(InputLevel.Medium), (p) => CanInputLevelItem(InputLevel.Medium)),
          CommandParameter = InputLevel.Medium,
          IsSelected = isMediumCurveVisible,
          AutomationId = AdjustGainAutomationIds.GetInputLevelItemsAutomationIds(InputLevel.Medium.ToString()),
        });
        InputLevelItemViewModels.Add(new InputLevelItemViewModel()
        {
          Value = InputLevel.Soft,
          Title = soft,
          Command = new DelegateCommand<InputLevel?>(p => InputLevelItem(InputLevel.Soft), (p) => CanInputLevelItem(InputLevel.Soft)),
          CommandParameter = InputLevel.Soft,
          IsSelected = isSoftCurveVisible,
          AutomationId = AdjustGainAutomationIds.GetInputLevelItemsAutomationIds(InputLevel.Soft.ToString()),
        });
        InputLevelItemViewModels.Add(new InputLevelItemViewModel()
        {
          Value = InputLevel.Loud,
          Title = loud,
          Command = new DelegateCommand<InputLevel?>(p => InputLevelItem(InputLevel.Loud), (p) => CanInputLevelItem(InputLevel.Loud)),
          CommandParameter = InputLevel.Loud,
          IsSelected = isLoudCurveVisible,
          AutomationId = AdjustGainAutomationIds.GetInputLevelItemsAutomationIds(InputLevel.Loud.ToString()),
        });
      }
    }

    /// <summary>
    /// Builds the program choices: "All" first and, when the programs handler is present, a
    /// "Current" entry titled from each measured side's program slot. It then picks the initial
    /// selection.
    /// </summary>
    private async Task InitializeProgramTypes()
    {
      ProgramTypesItemViewModels = new ObservableCollection<ProgramTypesItemViewModel>();
      
      if (RegionContext is not null)
      {
        bool isFound = false;

        ProgramTypesItemViewModels.Add(new ProgramTypesItemViewModel()
        {
          Value = ProgramTypes.All,
          Title = GetString(RunTimeStringIDs.AllPrograms),
          AutomationId = AdjustGainAutomationIds.GetProgramTypeItemsAutomationIds(ProgramTypes.All.ToString()),
        });

        if (_ProgramsHandler is not null)
        {
          ProgramTypesItemViewModel viewModel = new()
          {
            Value = ProgramTypes.Current,
            AutomationId = AdjustGainAutomationIds.GetProgramTypeItemsAutomationIds(ProgramTypes.Current.ToString()),
          };

          // Defaults to 1 when no slot is found. When both sides resolve a slot, the left slot's
          // index overwrites the right one.
          int programIndex = 1;
          bool isRemTest = false;
          if (RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
          {
            var rightProgramSlot = await _ProgramsHandler.GetProgramSlot(EarSide.Right, RegionContext.CachedUIValues.MeasuredProgramIndex);
            if (rightProgramSlot is not null)
            {
              // Environment id 8 on either measured side's slot marks this case, and later leads
              // to "All" being preselected.
              isRemTest |= rightProgramSlot.EnvironmentId == 8;
              programIndex = rightProgramSlot.ProgramIndex;
              viewModel.Title = GetString(rightProgramSlot.GetDisplayNameIdFromEnvironment());
              // When TSG is enabled for the program, the title becomes either the TSG add-on text
              // prefixed to the program name or the plain TSG string. Which one depends on the mic
              // and remote-mute features.
              if (RegionContext.TSGAddOnTitle is not null && _FeaturesHandler is not null &&
                _FeaturesHandler.AreBoolFeaturesEnabled(EarSide.Right, rightProgramSlot.ProgramIndex, false, new Tuple<string, bool>("TSG.Enabled", true)))
              {
                if (_FeaturesHandler.AreBoolFeaturesEnabled(EarSide.Right, rightProgramSlot.ProgramIndex, false, new Tuple<string, bool>("TSG.MicEnabled", true), new Tuple<string, bool>("TSG.TSGRemoteControlMute", false)))
                {
                  // Builds a combined title whose id is the negated original string id and whose
                  // text is the add-on text followed by the program name.
                  viewModel.Title = new ObjectName(-viewModel.Title.StringID, RegionContext.TSGAddOnTitle.StringValue + viewModel.Title.StringValue);
                }
                else
                {
                  viewModel.Title = GetString(AutoREMRegionContextViewModel.RunTimeStringIDs.TSG);
                }
              }
            }
          }

          if (RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
          {
            var leftProgramSlot = await _ProgramsHandler.GetProgramSlot(EarSide.Left, RegionContext.CachedUIValues.MeasuredProgramIndex);
            if (leftProgramSlot is not null)
            {
              isRemTest |= leftProgramSlot.EnvironmentId == 8;
              programIndex = leftProgramSlot.ProgramIndex;
              // The left program's name goes into TitleTwo, so a bilateral fit can show two names
              // on the one entry.
              viewModel.TitleTwo = GetString(leftProgramSlot.GetDisplayNameIdFromEnvironment());
              if (RegionContext.TSGAddOnTitle is not null && _FeaturesHandler is not null &&
                _FeaturesHandler.AreBoolFeaturesEnabled(EarSide.Left, leftProgramSlot.ProgramIndex, false, new Tuple<string, bool>("TSG.Enabled", true)))
              {
                if (_FeaturesHandler.AreBoolFeaturesEnabled(EarSide.Left, leftProgramSlot.ProgramIndex, false, new Tuple<string, bool>("TSG.MicEnabled", true), new Tuple<string, bool>("TSG.TSGRemoteControlMute", false)))
                {
                  viewModel.TitleTwo = new ObjectName(-viewModel.TitleTwo.StringID, RegionContext.TSGAddOnTitle.StringValue + viewModel.TitleTwo.StringValue);
                }
                else
                {
                  viewModel.TitleTwo = GetString(AutoREMRegionContextViewModel.RunTimeStringIDs.TSG);
                }
              }
            }
          }

          // If both sides resolve to the same text, the second title is dropped so the name is not
          // shown twice.
          if (viewModel.Title is not null && viewModel.TitleTwo is not null && viewModel.Title.StringValue == viewModel.TitleTwo.StringValue)
          {
            viewModel.TitleTwo = null;
          }
          ProgramTypesItemViewModels.Add(viewModel);

          // An environment id 8 slot selects the "All" entry (index 0) and takes precedence over
          // the index match below.
          if (!isFound & isRemTest && ProgramTypesItemViewModels.Count > 0)
          {
            ProgramTypesItemViewModel = ProgramTypesItemViewModels[0];
            isFound = true;
          }
          // Otherwise the current entry is selected when its program index equals the cached
          // measured index. With no slot found, the default of 1 is compared.
          if (!isFound && programIndex == RegionContext.CachedUIValues.MeasuredProgramIndex)
          {
            ProgramTypesItemViewModel = viewModel;
            isFound = true;
          }
        }

        // This loop is not gated by isFound, so a cached ProgramType that matches an entry
        // overrides any selection made above.
        foreach (var programTypesItemViewModel in ProgramTypesItemViewModels)
        {
          if (programTypesItemViewModel is not null)
          {
            if (programTypesItemViewModel.Value == RegionContext.CachedUIValues.ProgramType)
            {
              ProgramTypesItemViewModel = programTypesItemViewModel;
              isFound = true;
              break;
            }
          }
        }

        // As a last resort the first entry, "All", is selected when nothing matched.
        if (!isFound && ProgramTypesItemViewModels.Count > 0)
        {
          ProgramTypesItemViewModel = ProgramTypesItemViewModels[0];
        }
      }
    }

    private void SetInformation()
    {
      // Clears the information image type and shows this step's information message.
      if (RegionContext?.InformationViewModel is not null)
      {
        RegionContext.InformationViewModel.ImageType = ImageTypes.Undefined;
        RegionContext.InformationViewModel.Message = GetString(RunTimeStringIDs.Information);
      }
    }

    /// <summary>
    /// None is shown with the None state and every named side with Good. Any other value gets
    /// Good with no message.
    /// </summary>
    private void SetStatus(EarSide appliedSide = EarSide.None)
    {
      if (RegionContext is not null)
      {
        ProgressStates status = ProgressStates.Good;
        ObjectName? message = null;
        switch (appliedSide)
        {
          case EarSide.None:
            message = GetString(RunTimeStringIDs.AppliedNone);
            status = ProgressStates.None;
            break;
          case EarSide.Left:
            message = GetString(RunTimeStringIDs.AppliedLeft);
            break;
          case EarSide.Right:
            message = GetString(RunTimeStringIDs.AppliedRight);
            break;
          case EarSide.Both:
            message = GetString(RunTimeStringIDs.AppliedBoth);
            break;
        }

        StatusViewModel statusViewModel = new()
        {
          Status = status,
          Message = message,
        };
        // The status is shown as a snackbar that stays open until it is replaced; Dispose clears
        // it.
        RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, SnackbarTypes.KeepOpen, true, true);
      }
    }

    /// <summary>
    /// Plots only the sides that were measured and does nothing without the measurement bridge.
    /// </summary>
    private void SetChartCurves()
    {
      if (RegionContext is not null && RegionContext.RemBridge is not null)
      {
        if (RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
        {
          SetChartCurve(RegionContext.GetChartViewModel(EarSide.Right), RegionContext.RemBridge.RightStoredCurves);
        }

        if (RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
        {
          SetChartCurve(RegionContext.GetChartViewModel(EarSide.Left), RegionContext.RemBridge.LeftStoredCurves);
        }
      }
    }

    /// <summary>
    /// For each input level on the context, it tags and plots the stored target and measurement
    /// curves on one chart. The current view decides what is drawn.
    /// </summary>
    private void SetChartCurve(ChartViewModel? viewModel, AutoRemCurveCollection? autoRemCurveCollection)
    {
      if (viewModel is not null && autoRemCurveCollection is not null)
      {
        if (RegionContext?.InputLevels is not null)
        {
          foreach (InputLevel inputLevel in RegionContext.InputLevels)
          {
            DomainCurve curve = autoRemCurveCollection.GetTargetCurve(inputLevel);
            if (curve is not null)
            {
              // Targets are tagged Target and measurements REAG, and ClearCurves removes exactly
              // those two types. This tagging is what lets a view switch or Dispose wipe
              // everything this screen drew.
              curve.CurveType = CurveType.Target;
              curve.SoundInputLevel = inputLevel;

              // In the Accuracy view the target itself is not plotted; only the measurement
              // relative to it is shown.
              if (AdjustGainView != AdjustGainViews.Accuracy)
              {
                viewModel.UpdateCurve(curve);
              }
            }

            // The measurement is chosen by input level and by the bridge's selected target type.
            DomainCurve measurementCurve = autoRemCurveCollection.GetMeasurementCurve(inputLevel, RegionContext.RemBridge.SelectedTargetType);
            if (measurementCurve is not null)
            {
              measurementCurve.CurveType = CurveType.REAG;
              measurementCurve.SoundInputLevel = inputLevel;

              // In the Accuracy view the target curve for the same level is subtracted from the
              // measurement, so the plotted curve is the offset from target. If no target exists,
              // the raw measurement is plotted.
              if (AdjustGainView == AdjustGainViews.Accuracy && curve is not null)
              {
                measurementCurve.Subtract(curve);
              }
              viewModel.UpdateCurve(measurementCurve);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes the measurement and target curves from both charts so the next draw starts from
    /// empty.
    /// </summary>
    private void ClearCurves()
    {
      if (RegionContext is not null)
      {
        if (RegionContext.RightChartViewModel is not null)
        {
          RegionContext.RightChartViewModel.ClearCurves(CurveType.REAG);
          RegionContext.RightChartViewModel.ClearCurves(CurveType.Target);
        }

        if (RegionContext.LeftChartViewModel is not null)
        {
          RegionContext.LeftChartViewModel.ClearCurves(CurveType.REAG);
          RegionContext.LeftChartViewModel.ClearCurves(CurveType.Target);
        }
      }
    }

    /// <summary>
    /// Saves the selected program type, the view and each curve visibility flag into the cache,
    /// then forces every flag on both charts to the given value.
    /// </summary>
    private void SetChartValuesAndCache(bool value)
    {
      if (RegionContext is not null)
      {
        RegionContext.CachedUIValues.ProgramType = ProgramTypesItemViewModel?.Value;

        RegionContext.CachedUIValues.AdjustGainView = AdjustGainView;

        // The right chart's flags are cached first, and the left chart's flags then overwrite the
        // same cache fields. When both charts exist, the cache ends up holding the left chart's
        // values.
        ChartViewModel? chartViewModel = RegionContext.GetChartViewModel(EarSide.Right);
        if (chartViewModel is not null)
        {
          RegionContext.CachedUIValues.IsSoftCurveVisible = chartViewModel.IsSoftCurveVisible;
          chartViewModel.IsSoftCurveVisible = value;

          RegionContext.CachedUIValues.IsMediumCurveVisible = chartViewModel.IsMediumCurveVisible;
          chartViewModel.IsMediumCurveVisible = value;

          RegionContext.CachedUIValues.IsLoudCurveVisible = chartViewModel.IsLoudCurveVisible;
          chartViewModel.IsLoudCurveVisible = value;
        }

        chartViewModel = RegionContext.GetChartViewModel(EarSide.Left);
        if (chartViewModel is not null)
        {
          RegionContext.CachedUIValues.IsSoftCurveVisible = chartViewModel.IsSoftCurveVisible;
          chartViewModel.IsSoftCurveVisible = value;

          RegionContext.CachedUIValues.IsMediumCurveVisible = chartViewModel.IsMediumCurveVisible;
          chartViewModel.IsMediumCurveVisible = value;

          RegionContext.CachedUIValues.IsLoudCurveVisible = chartViewModel.IsLoudCurveVisible;
          chartViewModel.IsLoudCurveVisible = value;
        }
      }
    }
    #endregion

    #region StringIDs

    /// <summary>
    /// String keys that GetString resolves at run time. Initialize registers them through
    /// AddStrings.
    /// </summary>
    public static class RunTimeStringIDs
    {
      public static readonly string DB50 = "7752";
      public static readonly string DB65 = "7753";
      public static readonly string DB80 = "7754";
      public static readonly string DB70 = "7755";
      public static readonly string DB90 = "7756";
      public static readonly string LeftSide = "7777";
      public static readonly string RightSide = "7778";
      public static readonly string BothSides = "7779";
      public static readonly string CurveView = "3367";
      public static readonly string MeasurementView = "11384";
      public static readonly string OffsetView = "7763";
      public static readonly string Apply = "7780";
      public static readonly string ApplyGainsTo = "9977";
      public static readonly string Information = "7759";
      public static readonly string Ready = "7770";
      public static readonly string ProgramType = "9977";
      public static readonly string AllPrograms = "9988";
      public static readonly string CurrentProgram = "9989";
      public static readonly string AppliedNone = "7852";
      public static readonly string AppliedRight = "7849";
      public static readonly string AppliedLeft = "7851";
      public static readonly string AppliedBoth = "7850";
      public static readonly string DisplayOptionsToolTip = "9623";
    }

    /// <summary>
    /// Pairs each name with fixed display text and id -1. Most names match a runtime key here, but
    /// not every runtime key has a design-time entry.
    /// </summary>
    public static class DesignTimeStringIDs
    {
      public static readonly Tuple<string, ObjectName> DB50 = new("DB50", new ObjectName(-1, "50 dB"));
      public static readonly Tuple<string, ObjectName> DB65 = new("DB65", new ObjectName(-1, "65 dB"));
      public static readonly Tuple<string, ObjectName> DB80 = new("DB80", new ObjectName(-1, "80 dB"));
      public static readonly Tuple<string, ObjectName> DB70 = new("DB70", new ObjectName(-1, "70 dB"));
      public static readonly Tuple<string, ObjectName> DB90 = new("DB90", new ObjectName(-1, "90 dB"));
      public static readonly Tuple<string, ObjectName> LeftSide = new("LeftSide", new ObjectName(-1, "Left Side"));
      public static readonly Tuple<string, ObjectName> RightSide = new("RightSide", new ObjectName(-1, "Right Side"));
      public static readonly Tuple<string, ObjectName> BothSides = new("BothSides", new ObjectName(-1, "Both Sides"));
      public static readonly Tuple<string, ObjectName> MeasurementView = new("MeasurementView", new ObjectName(-1, "Measurement View"));
      public static readonly Tuple<string, ObjectName> OffsetView = new("OffsetView", new ObjectName(-1, "Offset View"));
      public static readonly Tuple<string, ObjectName> Apply = new("Apply", new ObjectName(-1, "Apply"));
      public static readonly Tuple<string, ObjectName> ApplyGainsTo = new("ApplyGainsTo", new ObjectName(-1, "ApplyGainsTo"));
      public static readonly Tuple<string, ObjectName> Information = new("Information", new ObjectName(-1, "Information"));
      public static readonly Tuple<string, ObjectName> Ready = new("Ready", new ObjectName(-1, "Ready"));
      public static readonly Tuple<string, ObjectName> ProgramType = new("ProgramType", new ObjectName(-1, "Program Type"));
      public static readonly Tuple<string, ObjectName> AllPrograms = new("AllPrograms", new ObjectName(-1, "AllPrograms"));
      public static readonly Tuple<string, ObjectName> CurrentProgram = new("CurrentProgram", new ObjectName(-1, "Current Program"));
      public static readonly Tuple<string, ObjectName> AppliedNone = new("AppliedNone", new ObjectName(-1, "AppliedNone"));
      public static readonly Tuple<string, ObjectName> AppliedRight = new("AppliedRight", new ObjectName(-1, "AppliedRight"));
      public static readonly Tuple<string, ObjectName> AppliedLeft = new("AppliedLeft", new ObjectName(-1, "AppliedLeft"));
      public static readonly Tuple<string, ObjectName> AppliedBoth = new("AppliedBoth", new ObjectName(-1, "AppliedBoth"));
    }
    #endregion
  }
}
