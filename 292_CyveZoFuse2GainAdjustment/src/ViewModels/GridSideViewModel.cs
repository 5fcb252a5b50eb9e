/*
 * Drives the gain-adjustment grid for one ear side. It gathers the current program's response or
 * output curves, compression ratio and MPO into _Curves. CellsCreator then lays them out as header
 * and value cells, and edits to the selected cells become new gain, MPO or compression-mode values
 * sent through the fitting handlers. Most work goes through DoUpdate, whose UpdateFeatures flags
 * choose between rebuilding handles, compression modes or the whole grid, or refreshing MPO or
 * response cells in place. Satisfy mode swaps in the satisfy curve sets, and a dummy-program path
 * edits an IDummyUIProgram's curves directly instead of going through the gain handler.
 * InitializeAsync must run first, because it creates the cells creator and the handle selector
 * that later updates use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.GainAdjustment.Support;
using CyveZo.Fuse2.GainAdjustment.ViewModels.Support;
using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels;

public class GridSideViewModel : BaseSideViewModel
{
    /// <summary>
    /// Public string IDs that are resolved through GetString once AddStrings has registered this
    /// type at run time.
    /// </summary>
    public static class RunTimeStringIDs
    {
        public static readonly string Handles = "8650";
        public static readonly string NODATA = "3385";
        public static readonly string NoRightInstrument = "9531";
        public static readonly string NoLeftInstrument = "9532";
        public static readonly string _50 = "7677";
        public static readonly string _65 = "8012";
        public static readonly string _80 = "8013";
        public static readonly string _70 = "3498";
        public static readonly string _90 = "3500";
        public static readonly string All = "3503";
        public static readonly string MPO = "5873";
        public static readonly string Gain = "7962";
        public static readonly string CR = "3146";
        public static readonly string CompressionModeSatisfyErrorUnlink =
            "8100";
        public static readonly string CompressionMode = "8101";
        public static readonly string SatisfyNotAvailableWithCompressionModeSet = "8099";
        public static readonly string PositiveLabel = "7668";
        public static readonly string NotSupported = "7650";
        public static readonly string CROS = "10974";
        public static readonly string BiModalInstrument = "11410";
    }

    /// <summary>
    /// Replaces RunTimeStringIDs in design mode. Each entry pairs a key with a fallback ObjectName.
    /// </summary>
    private static class DesignTimeStringIDs
    {
        public static readonly Tuple<string, ObjectName> Handles = new(nameof(Handles), new ObjectName(-1, "Handles:"));

        public static readonly Tuple<string, ObjectName> NODATA = new(nameof(NODATA), new ObjectName(-1, "NODATA"));
    }

    private bool _IsSideEnabled = true;
    private readonly IFittingAPIGainHandler _FittingGainHandler;
    private readonly IFittingAPIPhysicalPropertiesHandler _FittingApiPhysicalPropertiesHandler;
    private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
    private readonly IControlsExtendedFactory _ControlsExtendedFactory;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private CyveZo.Fuse2.GainAdjustment.ViewModels.Support.CellsCreator _CellsCreator;
    private ObservableCollection<ICurveCell> _CurveCells = new();
    /// <summary>
    /// Curves the grid is built from, in row order. InitializeCurves or GenerateDummyCurves
    /// rebuilds it, and AddInterpolatedCells reads values from it for grouped frequencies.
    /// </summary>
    private List<IDomainCurve> _Curves;
    /// <summary>
    /// Set when an update pass starts and cleared when DoUpdate finishes. SetIsLoadingIfLongRunning
    /// reads it after its delay to decide whether to show the loading state.
    /// </summary>
    private bool _IsLongRunning;
    /// <summary>
    /// Maps each input level offered in this fitting to its row label. It also filters response
    /// curves in ShouldSkipResponseCurve, and its count reveals the soft-and-loud-only layout.
    /// </summary>
    private Dictionary<InputLevel, string> _InputLevelStrings;

    private ObservableCollection<CompressionModeViewModel> _CompressionModes;
    private CompressionModeViewModel _CompressionMode;
    private bool _DeviceHasCompressionModes;

    /// <summary>
    /// Cells that were selected when UpdateSelectedCellList last ran; null after Reset.
    /// </summary>
    private List<ICurveCell> _SelectedCells;

    private int _Columns;
    private int _Rows;
    /// <summary>
    /// Null when the product offers no usable handle. Otherwise its options decide which
    /// frequencies become grid columns.
    /// </summary>
    private GainHandle? _SelectedGainHandle;
    private GainHandleType _SelectedGainHandleType;
    private List<GainHandle> _GainHandles;
    private bool _IsInOutputMode;
    private bool _IsSatisfyActive;
    private bool _IsTxSide;

    /// <summary>
    /// Set by InitializeDummyGrid; while it is null the dummy update does nothing.
    /// </summary>
    private IDummyUIProgram _DummyProgram;

    /// <summary>
    /// Tolerance used when UpdateGains compares soft gains against their maximum and against zero.
    /// </summary>
    private const double _EPS = 1e-6;
    private const string _SPACE = " ";

    /// <summary>
    /// Stores the dummy program, builds the grid from its curves, then loads its compression modes.
    /// DeviceHasCompressionModes must already be set for the modes to load.
    /// </summary>
    public void InitializeDummyGrid(IDummyUIProgram program)
    {
        _DummyProgram = program;
        GenerateDummyCurves();
        InitializeDummyCompressionMode();
    }

    /// <summary>
    /// Applies changeValue to the dummy program for the selected non-header cells, widened to the
    /// frequencies the current handle groups with them. Gain responses are clamped between 0 and
    /// the soft maximum gain at that frequency. dB SPL responses are clamped between the audiogram
    /// value (or 0) and the display MPO. With a step of 0, points already inside their limits keep
    /// their values and only cell contents refresh, which is how GenerateDummyCurves uses it.
    /// </summary>
    public void UpdateDummyCurvesWith(int changeValue)
    {
        if (_DummyProgram == null)
        {
            return;
        }

        // Only increase all points (other than headers) by the parameterized value.
        var session = SessionHandler.GetActiveProduct(_DummyProgram.Side);
        // Without an active product for the dummy side there are no maximum gains to clamp
        // against, so nothing changes and no event is raised.
        if (session == null)
        {
            return;
        }

        // Header cells are excluded here, unlike the public Selected* projections.
        var selectedFrequencies = CurveCells.OfType<GainCellViewModel>().Where(x => !x.IsHeader && x.IsSelected).ToList();
        AddMappedInterpolatedCells(selectedFrequencies);
        foreach (var cell in selectedFrequencies)
        {
            // A cell with no matching point in _Curves is skipped entirely, so neither response
            // set changes for it.
            var gainPoint = _Curves.FirstOrDefault(x => x.SoundInputLevel.Equals(cell.InputLevel))
                ?.CurvePoints.FirstOrDefault(x => x.Frequency == cell.Frequency);

            if (gainPoint != null)
            {
                // The soft curve's maximum gain is the upper limit for the response at every input
                // level at this frequency. If it is missing, the gain responses are left
                // untouched.
                var maxPoint = session.MaximumGains?.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Soft)?.CurvePoints?.FirstOrDefault(x => x.Frequency == cell.Frequency);
                if (maxPoint != null)
                {
                    IncreaseSelectedResponsePoint(_DummyProgram.Responses, cell.InputLevel, cell.Frequency,
                        changeValue, maxPoint.Intensity,
                        0);
                }

                // The display MPO is the ceiling for dB SPL responses and the audiogram the floor.
                // No MPO point means no dB SPL change.
                var mPoint = _DummyProgram.DisplayMPO?.CurvePoints?.Where(point => point.Frequency == cell.Frequency).FirstOrDefault();
                var audiogramPoint = _DummyProgram.DisplayAudiogramdbSPL?.CurvePoints?.Where(point => point.Frequency == cell.Frequency).FirstOrDefault();
                if (mPoint != null)
                    IncreaseSelectedResponsePoint(_DummyProgram.ResponsesdbSPL, cell.InputLevel, cell.Frequency, 
                        changeValue, mPoint.Intensity, 
                        audiogramPoint?.Intensity ?? 0);
                // The cell receives the raw intensity from _Curves, not the rounded string that
                // SetCellContent produces.
                cell.Content = gainPoint.Intensity;
            }
        }

        // Published even when no cell was selected, carrying the step and the dummy program's
        // side.
        EventAggregator.GetEvent<DummyProgramGainChangeEvent>().Publish(new EventArgs<int, EarSide>(changeValue, _DummyProgram.Side));
    }

    /// <summary>
    /// Finds the first curve at inputLevel and its point at frequency, then passes that point on. A
    /// missing curve or point leaves the collection unchanged.
    /// </summary>
    private void IncreaseSelectedResponsePoint(CurveCollection curves, InputLevel inputLevel, short frequency,
        int changeValue, double maxValue, double minValue)
    {
        if (curves != null && curves.Any())
        {
            var selectedInputLevel = curves.Where(response => response.SoundInputLevel == inputLevel);
            var selectedResponse = selectedInputLevel?.FirstOrDefault()?.CurvePoints?.Where(p => p.Frequency == frequency)
                .FirstOrDefault();

            IncreasePointByValue(selectedResponse, changeValue, maxValue, minValue);
        }
    }

    /// <summary>
    /// Adds the value and then clamps, checking min before max, so max wins if min exceeds it.
    /// Example: intensity 28 plus 5 with min 0 and max 30 gives 33, which is clamped to 30. A step
    /// of -40 gives -12, which is raised to 0.
    /// </summary>
    private void IncreasePointByValue(IPoint curvePoint, int value, double max, double min)
    {
        if (curvePoint != null)
        {
            curvePoint.Intensity += value;

            if (curvePoint.Intensity < min)
            {
                curvePoint.Intensity = min;
            }

            if (curvePoint.Intensity > max)
            {
                curvePoint.Intensity = max;
            }
        }
    }

    /// <summary>
    /// Builds the mode list from the dummy program's compression-mode feature values and selects
    /// the entry matching the feature's current value. With an empty value list, CompressionModes
    /// becomes null and no mode is chosen.
    /// </summary>
    private void InitializeDummyCompressionMode()
    {
        if (_DummyProgram != null && _DummyProgram.Features != null && DeviceHasCompressionModes)
        {
            if (_DummyProgram.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.CompressionMode") is
                Feature compressionMode && compressionMode.FeatureValues != null)
            {
                ObservableCollection<CompressionModeViewModel> compressionModes = null;

                if (compressionMode.FeatureValues?.Any() ?? false)
                {
                    compressionModes = new ObservableCollection<CompressionModeViewModel>();
                    compressionMode.FeatureValues.ForEach(f => compressionModes.Add(new CompressionModeViewModel(StringService, f)));
                }

                CompressionModes = compressionModes;

                var compressionModeValue =
                    compressionMode.FeatureValues.FirstOrDefault(fv =>
                        fv.FeatureValueId == compressionMode.CurrentFeatureValue);

                if (compressionModeValue != null)
                {
                    CompressionMode = CompressionModes.FirstOrDefault(cm =>
                        cm.FeatureValue.FeatureValueId == compressionModeValue.FeatureValueId);
                }
            }
        }
    }

    /// <summary>
    /// Writes the selected CompressionMode into the dummy feature when its ID differs from the
    /// feature's current value, then re-selects the list entry with that ID. It dereferences
    /// CompressionMode, so a mode must be selected when this is called.
    /// </summary>
    private void SetDummyCompressionMode()
    {
        if (_DummyProgram != null && _DummyProgram.Features != null)
        {
            var compressionMode = _DummyProgram.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.CompressionMode") as Feature;
            if (compressionMode != null && compressionMode.FeatureValues != null && compressionMode.CurrentFeatureValue != CompressionMode.FeatureValue.FeatureValueId)
            {
                compressionMode.FeatureValue = compressionMode.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == CompressionMode.FeatureValue.FeatureValueId);
                CompressionMode = CompressionModes.FirstOrDefault(cm =>
                        cm.FeatureValue.FeatureValueId == CompressionMode.FeatureValue.FeatureValueId);
            }
        }
    }

    /// <summary>
    /// Rebuilds _Curves from the dummy program in row order: responses (gain or dB SPL per
    /// IsInOutputMode), compression ratio, then display MPO. It then lays out cells and refreshes
    /// them with a zero step, and only afterwards makes the dummy program current.
    /// </summary>
    private void GenerateDummyCurves()
    {
        if (_DummyProgram != null)
        {
            _Curves = new List<IDomainCurve>();

            if (IsInOutputMode)
            {
                GenerateDummyOutputCurves(_DummyProgram);
            }
            else
            {
                GenerateDummyResponseCurves(_DummyProgram);
            }

            AddCompressionCurves(_DummyProgram);

            _Curves.Add(_DummyProgram.DisplayMPO);
            GenerateDummyCurveCells();
            UpdateDummyCurvesWith(0);

            CurrentProgram = _DummyProgram;
        }
    }

    private void AddCompressionCurves(IUIProgram program)
    {
        _Curves.Add(program.CompressionRatio);
    }

    private void GenerateDummyResponseCurves(IUIProgram program)
    {
        AddResponseCurves(program.Responses);
    }

    private void GenerateDummyOutputCurves(IUIProgram program)
    {
        AddResponseCurves(program.ResponsesdbSPL);
    }

    /// <summary>
    /// Unlike RegenerateData, this fills the existing CurveCells collection in place instead of
    /// assigning a new one.
    /// </summary>
    private void GenerateDummyCurveCells()
    {
        var properties = GenerateGainGridProperties();
        Rows = properties.RowsCount;
        Columns = properties.ColumnsCount;
        _CellsCreator.InitializeHeaders(StringService);
        _CellsCreator.GenerateCurveCells(CurveCells, properties, _Curves, Side);
        // Applies the read-only rule for linear compression in output view to the freshly
        // generated cells.
        HandleOutPutAndCompressionModeCurvesState();
    }

    public bool IsSideEnabled
    {
        get => _IsSideEnabled;
        set => SetProperty(ref _IsSideEnabled, value);
    }

    #region Constants

    /// <summary>
    /// Preference key for the remembered handle size. Any side other than Left uses the right-side
    /// key.
    /// </summary>
    private string HandleSizePreferenceValue => Side.Equals(EarSide.Left) ? "LeftGainToggle" : "RightGainToggle";

    private Dictionary<InputLevel, string> InputLevelStrings
    {
        get
        {
            // Created on first access and then reused; GenerateInputLevelStrings clears and
            // refills it.
            _InputLevelStrings ??= new Dictionary<InputLevel, string>();

            return _InputLevelStrings;
        }
    }

    #endregion

    public ObservableCollection<CompressionModeViewModel> CompressionModes
    {
        get => _CompressionModes;
        set => SetProperty(ref _CompressionModes, value);
    }

    public CompressionModeViewModel CompressionMode
    {
        get => _CompressionMode;
        set => SetProperty(ref _CompressionMode, value);
    }

    /// <summary>
    /// Falls back to WDRC when the device offers no selectable modes or none is chosen. The setter
    /// only accepts a mode present in CompressionModes and ignores any other value.
    /// </summary>
    public CurveCompressionMode CurrentCurveCompressionMode
    {
        get
        {
            return DeviceHasCompressionModes && CompressionMode != null
                ? CompressionMode.CurveCompressionMode
                : CurveCompressionMode.WDRC;
        }
        set
        {
            var compressionMode = CompressionModes?.FirstOrDefault(f => f.CurveCompressionMode == value);
            if (compressionMode != null)
            {
                CompressionMode = compressionMode;
            }
        }
    }

    public bool DeviceHasCompressionModes
    {
        get => _DeviceHasCompressionModes;
        set => SetProperty(ref _DeviceHasCompressionModes, value);
    }

    public ObservableCollection<ICurveCell> CurveCells
    {
        get => _CurveCells;
        set => SetProperty(ref _CurveCells, value);
    }

    public List<ICurveCell> SelectedCells
    {
        get => _SelectedCells;
        set => SetProperty(ref _SelectedCells, value);
    }

    public int Columns
    {
        get => _Columns;
        set => SetProperty(ref _Columns, value);
    }

    public int Rows
    {
        get => _Rows;
        set => SetProperty(ref _Rows, value);
    }

    /// <summary>
    /// Old and new handles are compared by type and options only, with null counting as Undefined
    /// for both.
    /// </summary>
    public GainHandle? SelectedGainHandle
    {
        get => _SelectedGainHandle;
        set
        {
            var selectedHandleType = GainHandleType.Undefined;
            var selectedHandleOptions = GainHandleOptions.Undefined;
            var handleType = GainHandleType.Undefined;
            var handleOptions = GainHandleOptions.Undefined;

            if (_SelectedGainHandle != null)
            {
                selectedHandleType = _SelectedGainHandle.Value.HandleType;
                selectedHandleOptions = _SelectedGainHandle.Value.HandleOptions;
            }

            if (value != null)
            {
                handleType = value.Value.HandleType;
                handleOptions = value.Value.HandleOptions;
            }

            // An unchanged pair is a no-op. On a change, the handle type is mirrored, the size is
            // stored in preferences, and an update with every flag bit set is scheduled so the
            // grid is rebuilt for the new handle.
            if (!selectedHandleType.Equals(handleType) || !selectedHandleOptions.Equals(handleOptions))
            {
                SetProperty(ref _SelectedGainHandle, value);
                SelectedGainHandleType = handleType;
                SetPreferenceSelectedHandleType();

                ScheduleUpdate(uint.MaxValue, nameof(SelectedGainHandle));
            }
        }
    }

    public GainHandleType SelectedGainHandleType
    {
        get => _SelectedGainHandleType;
        set => this.SetProperty(ref _SelectedGainHandleType, value);
    }

    /// <summary>
    /// Plain field with no change notification; InitializeHandles replaces it.
    /// </summary>
    public List<GainHandle> GainHandles
    {
        get => _GainHandles;
        set => _GainHandles = value;
    }

    /// <summary>
    /// Switching between gain and output (dB SPL) views schedules an AllCurves update only when the
    /// value actually changes.
    /// </summary>
    public override bool IsInOutputMode
    {
        get => _IsInOutputMode;

        set
        {
            if (SetProperty(ref _IsInOutputMode, value))
                ScheduleUpdate((uint)UpdateFeatures.AllCurves, nameof(IsInOutputMode));
        }
    }

    public bool IsSatisfyActive
    {
        get => _IsSatisfyActive;
        set => SetProperty(ref _IsSatisfyActive, value);
    }

    public bool IsTxSide
    {
        get => _IsTxSide;
        set => SetProperty(ref _IsTxSide, value);
    }

    /// <summary>
    /// These three projections include every selected GainCellViewModel, header cells too, and
    /// return null while CurveCells is null.
    /// </summary>
    public IEnumerable<short> SelectedFrequencies
    {
        get => CurveCells?.OfType<GainCellViewModel>().Where(x => x.IsSelected).Select(x => x.Frequency);
    }

    public IEnumerable<InputLevel> SelectedInputLevels
    {
        get => CurveCells?.OfType<GainCellViewModel>().Where(x => x.IsSelected).Select(x => x.InputLevel);
    }

    public IEnumerable<CurveType> SelectedCurveTypes
    {
        get => CurveCells?.OfType<GainCellViewModel>().Where(x => x.IsSelected).Select(x => x.CurveType);
    }

    public IObjectSegmentedControlViewModel HandleSelectors
    {
        get => _HandleSelectors;
        set => SetProperty(ref _HandleSelectors, value);
    }

    public ICommand SelectHandleCommand { get; private set; }

    public ICommand CellsSelectionCommand { get; private set; }

    public bool ResetCellSelction { get; set; }

    private IObjectSegmentedControlViewModel _HandleSelectors;
    private bool _IsUIDedicatedBimodal;

    public bool IsUIDedicatedBimodal
    {
        get => _IsUIDedicatedBimodal;
        set => SetProperty(ref _IsUIDedicatedBimodal, value);
    }

    /// <summary>
    /// Only the cell-selection command is created here. Handle selectors, the cells creator and
    /// event subscriptions wait for InitializeAsync.
    /// </summary>
    public GridSideViewModel(IEventAggregator eventAggregator,
        IStringServiceManager stringServiceManager,
        ICyveZoDialogService cyvezoDialogService,
        IPreferenceService preferenceSevice,
        IFittingAPIHostHandler hostHandler,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIProgramsHandler programsHandler,
        IFittingAPIGainHandler fittingGainHandler,
        IFittingAPIFeaturesHandler featuresHandler,
        IFittingAPISatisfyHandler satisfyHandler,
        ICyveZoLogger logger,        
        IFittingAPIPhysicalPropertiesHandler fittingApiPhysicalPropertiesHandler,
        IFittingAPICrosBiCrosHandler crosBiCrosHandler,
        IControlsExtendedFactory controlsExtendedFactory) :
        base(eventAggregator, stringServiceManager, cyvezoDialogService, preferenceSevice,
            hostHandler, sessionHandler, programsHandler, featuresHandler, satisfyHandler,  logger)
    {
        _FittingGainHandler = fittingGainHandler;
        _FittingApiPhysicalPropertiesHandler = fittingApiPhysicalPropertiesHandler;
        _CrosBiCrosHandler = crosBiCrosHandler;
        _ControlsExtendedFactory = controlsExtendedFactory;
        _SessionHandler = sessionHandler;
        CellsSelectionCommand = new DelegateCommand<object>(OnCellSelectionChanged);
    }

    /// <summary>
    /// Runs once per instance. Non-UI setup happens on a worker thread, then visibility, update
    /// enabling and a first full update happen on the dispatcher.
    /// </summary>
    public override async Task InitializeAsync()
    {
        if (IsInitialized)
        {
            return;
        }

        try
        {
            // Keeps DoUpdate from doing work while the view model is only partly built. It is
            // re-enabled on the dispatcher just before the first full update.
            UpdateEnabled = false;
            
            await base.InitializeAsync();

            await Task.Run(() =>
            {
                // HandleSelectors must exist before any update reaches InitializeHandles, which
                // adds items to it without a null check.
                HandleSelectors = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
                HandleSelectors.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<GainHandle>>(SelectGainHandle);

                if (!IsInDesignMode)
                {
                    AddStrings(typeof(RunTimeStringIDs));
                }
                else
                {
                    AddStrings(typeof(DesignTimeStringIDs));
                }

                // Marks the compression-mode feature for refresh by the base class.
                // OnCurrentProgramFeatureChanged routes that ID separately from other features.
                FeatureIdsToRefresh = new[] { "JALLERIX.CompressionMode" };
                _CellsCreator = new CyveZo.Fuse2.GainAdjustment.ViewModels.Support.CellsCreator();

                // Read before subscribing so the first rebuild already knows whether the satisfy
                // curve sets apply.
                IsSatisfyActive = IsSatisfyActiveForSide();

                SubscribeToEvents();
            });
        
            // Put this part to the GUI threat
            Logger.Log($"GridSideViewModel Starting Application.Current.Dispatcher work {Side}");
            // The first full update runs synchronously inside this callback at Input priority,
            // after IsVisible and UpdateEnabled are set.
            await Application.Current.Dispatcher.InvokeAsync(
                    () =>
                    {
                        IsVisible = true;
                        UpdateEnabled = true;
                        DoUpdate(int.MaxValue).Await(); 
                    }, 
                    System.Windows.Threading.DispatcherPriority.Input);
        }
        catch (Exception)
        {
            // The side is logged before the exception is rethrown unchanged to the caller.
            Logger.Log($"Initialize GridSideViewModel failed {Side}", Category.Error);
            throw;
        }
    }

    /// <summary>
    /// Does its work only while UpdateEnabled is set; otherwise it just clears the long-running
    /// state and returns true. The level is read as UpdateFeatures flags. Handles are rebuilt first
    /// if requested. Then exactly one curve action runs, with CompressionMode taking precedence
    /// over AllCurves, then MpoCurve, then ResponseCurves. A GainsUpdatedEvent with the side and
    /// raw level follows every enabled pass.
    /// </summary>
    protected override async Task<bool> DoUpdate(uint level)
    {
        var ret = true;

        if (UpdateEnabled)
        {
            ret = await base.DoUpdate(level);

            if (!_IsLongRunning)
            {
                // Not awaited. It flags the pass as long running and turns the loading indicators
                // on only if the pass is still running after its delay.
                SetIsLoadingIfLongRunning();
            }

            var updateFeature = (UpdateFeatures)level;            

            IsTxSide = _CrosBiCrosHandler.IsTxSide(Side);
            // Check if the other side is a dedicated bimodal
            if (!_SessionHandler.IsBinaural)
            {
                // In a non-binaural session, the opposite side's product decides
                // IsUIDedicatedBimodal, and a missing product counts as false. In a binaural
                // session the flag keeps its previous value.
                var otherSide = _SessionHandler.GetActiveProduct(Side.ReturnOppositeSide());
                IsUIDedicatedBimodal = (otherSide?.ProductStore.IsBimodalDedicatedProduct() ?? false);
            }

            if (updateFeature.HasFlag(UpdateFeatures.GainHandles))
            {
                // InitializeHandles can change SelectedGainHandle, whose setter calls
                // ScheduleUpdate. Any DoUpdate pass that runs while UpdateEnabled is false skips
                // all curve work.
                UpdateEnabled = false;
                InitializeHandles();
                UpdateEnabled = true;
            }

            if (updateFeature.HasFlag(UpdateFeatures.CompressionMode))
            {
                UpdateCompressionMode();
            }
            else if (updateFeature.HasFlag(UpdateFeatures.AllCurves))
            {
                RegenerateData();
            }
            else if (updateFeature.HasFlag(UpdateFeatures.MpoCurve))
            {
                UpdateMpoCells();
            }
            else if (updateFeature.HasFlag(UpdateFeatures.ResponseCurves))
            {
                UpdateResponseCells();
            }

            EventAggregator
                .GetEvent<GainsUpdatedEvent>()
                .Publish(new EventArgs<EarSide, UInt32>(Side, level));
        }

        // Cleared both here and on the dispatcher so the delayed check in
        // SetIsLoadingIfLongRunning sees the pass as finished. The loading flags then follow
        // IsDataLoading.
        _IsLongRunning = false;
        await Application.Current.Dispatcher.BeginInvoke(
            () =>
            {
                _IsLongRunning = false;
                IsLoading = IsLoadingAsync = IsDataLoading;
         
            }, System.Windows.Threading.DispatcherPriority.DataBind);

        return ret;
    }

    /// <summary>
    /// Reloads the mode list and selection before rebuilding the grid. InitializeCompressionModes
    /// ends with UpdateLinearCompression, and the grid layout reads IsLinearCompression.
    /// </summary>
    internal void UpdateCompressionMode()
    {
        InitializeCompressionModes();
        RegenerateData();
    }

    /// <summary>
    /// The TimeSpan is zero days, zero hours, one minute and zero seconds. _IsLongRunning is set
    /// before the first await, so it is already true when the non-awaiting caller continues.
    /// </summary>
    private async Task SetIsLoadingIfLongRunning()
    {
        _IsLongRunning = true;
        await Task.Delay(new TimeSpan(0, 0, 1, 0));
        if (_IsLongRunning)
        {
            await Application.Current.Dispatcher.BeginInvoke(
                () =>
                {
                    IsLoading = IsLoadingAsync = true;                    
                }, System.Windows.Threading.DispatcherPriority.DataBind);
        }
    }

    /// <summary>
    /// Soft is always added. The ThreePowerBands_507090 configuration adds Medium and Loud with
    /// their own labels. Otherwise Medium is added only when IsMediumCurveAvailable, and Loud
    /// always. A count of two later triggers the medium-averaging step in the private UpdateGains.
    /// </summary>
    private void GenerateInputLevelStrings()
    {
        InputLevelStrings.Clear();
        InputLevelStrings.Add(InputLevel.Soft, GetString(RunTimeStringIDs._50).StringValue);
        var isMediumCurves = SessionHandler.CurrentCurveConfiguration;

        if (isMediumCurves == PowerBands.ThreePowerBands_507090)
        {
            InputLevelStrings.Add(InputLevel.Medium, GetString(RunTimeStringIDs._70).StringValue);
            InputLevelStrings.Add(InputLevel.Loud, GetString(RunTimeStringIDs._90).StringValue);
        } else { 
            if (IsMediumCurveAvailable())
            {
                InputLevelStrings.Add(InputLevel.Medium, GetString(RunTimeStringIDs._65).StringValue);
            }
            InputLevelStrings.Add(InputLevel.Loud, GetString(RunTimeStringIDs._80).StringValue);
        }
    }

    /// <summary>
    /// Refreshes MPO cells in place through the cells creator, then the response and
    /// compression-ratio cells, without rebuilding the grid.
    /// </summary>
    private void UpdateMpoCells()
    {
        _CellsCreator?.UpdateCellsForCurve(CurveCells, CurrentProgram?.DisplayMPO);
        UpdateResponseCells();
    }

    /// <summary>
    /// Satisfy preview progress only needs the values refreshed, not a new layout.
    /// </summary>
    protected override void OnSatisfyPreviewProgressChanged()
    {
        UpdateMpoCells();
    }

    /// <summary>
    /// Turning satisfy on or off changes which curve sets are shown, so the whole grid is scheduled
    /// for a rebuild.
    /// </summary>
    protected override void OnSatisfyEnabledChanged()
    {
        ScheduleUpdate((uint)UpdateFeatures.AllCurves, nameof(OnSatisfyEnabledChanged));
    }
    
    /// <summary>
    /// If the device's feature value differs from the selected mode, the selection is aligned to
    /// it. That assignment raises OnPropertyChanged, which calls SetCompressionMode and
    /// synchronizes. An ID missing from CompressionModes sets the selection to null. When both
    /// already agree, the base handler runs and an update with every flag bit set is scheduled.
    /// </summary>
    protected override void OnCompressionModeChanged()
    {
        var compressionModeFeature = FeaturesHandler.GetProgramFeatureById(Side, "JALLERIX.CompressionMode") as Feature;
        var ftrValueId = ((compressionModeFeature?.FeatureValue) as FeatureValue)?.FeatureValueId;
        var compressionModeValue = CompressionMode?.FeatureValue?.FeatureValueId;
        if (ftrValueId != compressionModeValue)
        {
            CompressionMode = CompressionModes?.FirstOrDefault(x => x.FeatureValue?.FeatureValueId == ftrValueId);
        }
        else
        {
            base.OnCompressionModeChanged();
            ScheduleUpdate(uint.MaxValue, nameof(OnCompressionModeChanged));
        }
    }

    /// <summary>
    /// Compression-mode changes need the selection alignment above. Any other feature change only
    /// triggers a full curve rebuild.
    /// </summary>
    protected override void OnCurrentProgramFeatureChanged(string feature)
    {
        if (feature == "JALLERIX.CompressionMode")
        {
            OnCompressionModeChanged();
        }
        else
        {
            ScheduleUpdate((uint)UpdateFeatures.AllCurves, nameof(OnCurrentProgramFeatureChanged));
        }
    }

    /// <summary>
    /// Picks the curve set from satisfy state and view mode, then rewrites the text of each
    /// non-header cell from its matching curve. The loop casts every item to GainCellViewModel, so
    /// CurveCells must hold only that type. MPO cells find no curve here and keep their content.
    /// </summary>
    private void UpdateResponseCells()
    {
        if (CurrentProgram != null && CurveCells != null)
        {
            CurveCollection curves = null;
            if (IsSatisfyActive)
            {
                curves = IsInOutputMode ? CurrentProgram.SatisfyCurrentdbSPL : CurrentProgram.SatisfyCurrentResponses;
            }
            else
            {
                curves = IsInOutputMode ? CurrentProgram.ResponsesdbSPL : CurrentProgram.Responses;
            }

            foreach (GainCellViewModel cell in CurveCells)
            {
                if (!cell.IsHeader)
                {
                    var curve = GetCorrespondingCurveForCell(cell, curves);
                    if (curve != null)
                    {
                        SetCellContent(cell, curve);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Response cells match by input level within the given set. While satisfy is active they carry
    /// SatisfyGains, because RegenerateData relabels them. Compression-ratio cells take the
    /// program's or the satisfy CR curve, but only when RequeryHasData is true. Any other type, MPO
    /// included, yields null.
    /// </summary>
    private DomainCurve GetCorrespondingCurveForCell(GainCellViewModel cell, CurveCollection curves)
    {
        DomainCurve curve = null;
        if (cell.CurveType == (IsSatisfyActive ? CurveType.SatisfyGains : CurveType.DisplayResponses))
        {
            curve = curves.OfType<DomainCurve>().FirstOrDefault(x => x.SoundInputLevel == cell.InputLevel);
        }
        else if (cell.CurveType == CurveType.CompressionRatio && RequeryHasData())
        {
            if (IsSatisfyActive)
            {
                curve = CurrentProgram.SatisfyCurrentCR;
            }
            else
            {
                curve = CurrentProgram.CompressionRatio;
            }
        }

        return curve;
    }

    /// <summary>
    /// Reads the curve value at the cell's frequency and rounds away from zero, to one decimal for
    /// compression ratio and to a whole number otherwise, formatted in the current culture.
    /// Example: CR 1.75 shows 1.8 and gain 12.5 shows 13. A NaN value shows NULL.
    /// </summary>
    private void SetCellContent(GainCellViewModel cell, DomainCurve curve)
    {
        if (curve != null && cell != null)
        {
            var value = curve[cell.Frequency];
            int isForCr = cell.CurveType == CurveType.CompressionRatio ? 1 : 0;
            var currentContent = !Double.IsNaN(value) ? Math.Round(value, isForCr, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture) : "NULL";

            cell.Content = currentContent;
        }
    }

    /// <summary>
    /// Frequencies come from the selected handle's options and are null when no handle is selected.
    /// Input levels are taken from the DisplayResponses curves in _Curves, so curves skipped
    /// earlier produce no rows. Callers then read the row and column counts from these properties.
    /// </summary>
    private GainGridProperties GenerateGainGridProperties()
    {
        var activeProduct = Side.ContainsSide(EarSide.Right) ? SessionHandler.RightActiveProduct : SessionHandler.LeftActiveProduct;
        var properties = new GainGridProperties
        {
            Frequencies = SelectedGainHandle != null ? Fuse2.UICommon.HandlesConstants.GetFrequencies(SelectedGainHandle.Value.HandleOptions) : null,
            InputLevels = _Curves?.Where(x => x != null && x.CurveType == CurveType.DisplayResponses).Select(x => x.SoundInputLevel)
                .ToList(),
            Side = Side,
            RowTitles = GenerateRowTitles()
        };

        return properties;
    }

    /// <summary>
    /// Titles follow row order: All, then either a single Gain row (linear compression in gain
    /// view) or one label per InputLevelStrings entry, then CR and MPO. Example: three input levels
    /// give six titles.
    /// </summary>
    private List<string> GenerateRowTitles()
    {
        var titles = new List<string>();
        titles.Add(GetString(RunTimeStringIDs.All).StringValue);

        if (IsLinearCompression && !IsInOutputMode) // linear mode and output mode don't mix
        {
            titles.Add(GetString(RunTimeStringIDs.Gain).StringValue);
        }
        else
        {
            InputLevelStrings.Keys.ToList().ForEach(key => titles.Add(InputLevelStrings[key]));
        }

        titles.AddRange(new List<string> { GetString(RunTimeStringIDs.CR).StringValue, GetString(RunTimeStringIDs.MPO).StringValue });
        return titles;
    }

    /// <summary>
    /// Dummy programs take their own path. Otherwise the grid is cleared first and rebuilt only
    /// when data exists and is not still loading, so an update during loading leaves CurveCells
    /// null. Cells are built into a new collection and assigned once, so bindings see a single
    /// replacement.
    /// </summary>
    private void RegenerateData()
    {
        if (SessionHandler.IsDummyProgramActive)
        {
            GenerateDummyCurves();
            return;
        }

        IsSatisfyActive = IsSatisfyActiveForSide();

        Reset();
        if (RequeryHasData())
        {
            if (IsDataLoading == false)
            {
                InitializeCurves();
                var properties = GenerateGainGridProperties();
                Rows = properties.RowsCount;
                Columns = properties.ColumnsCount;
                _CellsCreator.InitializeHeaders(StringService);
                ObservableCollection<ICurveCell> cells = new();
                _CellsCreator.GenerateCurveCells(cells, properties, _Curves, Side);
                CurveCells = cells;
                // While satisfy is active, response cells are relabelled SatisfyGains so that
                // GetCorrespondingCurveForCell and the public UpdateGains match them.
                if (IsSatisfyActive)
                {
                    foreach (GainCellViewModel cell in CurveCells)
                    {
                        if (cell.CurveType == CurveType.DisplayResponses)
                        {
                            cell.CurveType = CurveType.SatisfyGains; 
                        }
                    }
                }
                HandleOutPutAndCompressionModeCurvesState();
            }
        }
    }

    /// <summary>
    /// Satisfy counts as active only when it is enabled for this side and the current compression
    /// mode supports it.
    /// </summary>
    private bool IsSatisfyActiveForSide()
    {
        return SatisfyHandler.IsSatisfyEnabled(Side) && SatisfyHandler.CompressionModeValueSupportsSatisfy(Side);
    }

    /// <summary>
    /// With linear compression in output view, every cell tied to an input level becomes read-only.
    /// Cells whose InputLevel is None stay editable.
    /// </summary>
    private void HandleOutPutAndCompressionModeCurvesState()
    {
        if (IsLinearCompression && IsInOutputMode)
        {
            foreach (GainCellViewModel cell in CurveCells)
            {
                if (cell.InputLevel != InputLevel.None)
                {
                    cell.IsReadOnly = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs before each rebuild so that stale selections are never applied to new cells.
    /// </summary>
    private void Reset()
    {
        SelectedCells = null;
        CurveCells = null;
    }

    /// <summary>
    /// Rebuilds the handle list in Min, Mid, Max order from the product's options, keeping only
    /// defined options that the band count allows. Max is considered only while fewer than two
    /// handles exist or the three-handle preference is set. Each handle becomes a segmented item
    /// labelled with its HandleValue, and a selection is then restored. Without a product the list
    /// stays cleared or null.
    /// </summary>
    private void InitializeHandles()
    {
        HandleSelectors?.Clear();
        GainHandles?.Clear();

        if (Product != null)
        {
            GainHandles = new List<GainHandle>();

            var handleOptions = Product.GainHandleMin;
            if (!handleOptions.Equals(GainHandleOptions.Undefined) &&
                IsInGainHandleSizeRange(GainHandleType.Min, Product.GainHandleMin))
            {
                GainHandles.Add(new GainHandle { HandleType = GainHandleType.Min, HandleOptions = Product.GainHandleMin });
            }

            handleOptions = Product.GainHandleMid;
            if (!handleOptions.Equals(GainHandleOptions.Undefined) &&
                IsInGainHandleSizeRange(GainHandleType.Mid, Product.GainHandleMid))
            {
                GainHandles.Add(new GainHandle { HandleType = GainHandleType.Mid, HandleOptions = Product.GainHandleMid });
            }

            if (GainHandles.Count < 2 ||
                IsMarketSupportingThreeHandles()) // Market requested to have maximum two handles in all products
            {
                handleOptions = Product.GainHandleMax;
                if (!handleOptions.Equals(GainHandleOptions.Undefined) &&
                    IsInGainHandleSizeRange(GainHandleType.Max, Product.GainHandleMax))
                {
                    GainHandles.Add(new GainHandle
                        { HandleType = GainHandleType.Max, HandleOptions = Product.GainHandleMax });
                }
            }

            foreach (var handle in GainHandles)
            {
                var segmentedItem = _ControlsExtendedFactory.CreateSegmentedItemViewModel<GainHandle>();
                segmentedItem.DisplayContent = new ObjectName { StringValue = handle.HandleValue.ToString() };
                segmentedItem.Content = handle;
                HandleSelectors.AddItem(segmentedItem);
            }
        }

        InitializeSelectedGainHandle();
    }

    /// <summary>
    /// With no band count the handle is allowed, and a non-numeric count rejects it. Otherwise
    /// HandleValue sets the minimum number of bands: up to 6 needs 1, up to 9 needs 7, up to 16
    /// needs 10, and anything larger is rejected. Example: HandleValue 8 is rejected with 6 bands
    /// and allowed with 12.
    /// </summary>
    private bool IsInGainHandleSizeRange(GainHandleType gainHandleType, GainHandleOptions gainHandleOptions)
    {
        if (_FittingApiPhysicalPropertiesHandler.GetCurrentBandsQuantity(Side) == null)
            return true;

        if (!int.TryParse(_FittingApiPhysicalPropertiesHandler.GetCurrentBandsQuantity(Side), out var currentBandsQty))
            return false;

        var dGH = new GainHandle() { HandleType = gainHandleType, HandleOptions = gainHandleOptions };
        if (dGH.HandleValue <= 6)
            return currentBandsQty >= 1;
        if (dGH.HandleValue <= 9)
            return currentBandsQty >= 7;

        return dGH.HandleValue <= 16 && currentBandsQty >= 10;
    }

    /// <summary>
    /// Adapter for the segmented control's command. A null item or content falls through to the
    /// default-selection rules of the public overload.
    /// </summary>
    private void SelectGainHandle(ISegmentedItemViewModel<GainHandle> handle = null)
    {
        SelectGainHandle(handle?.Content);
    }

    /// <summary>
    /// A given handle is always taken. Without one, the result is null when there are no handles.
    /// It is the first handle when nothing is selected or the selection is first or absent from the
    /// list; otherwise the current selection stays. The segmented items' IsSelected flags are then
    /// synced to the result.
    /// </summary>
    public void SelectGainHandle(GainHandle? handle = null)
    {
        if (handle != null)
        {
            SelectedGainHandle = handle.Value;
        }
        else if (GainHandles == null || !GainHandles.Any())
        {
            SelectedGainHandle = null;
        }
        else if (SelectedGainHandle == null || GainHandles.IndexOf(SelectedGainHandle.Value) < 1) 
        {
            SelectedGainHandle = GainHandles[0];
        }

        if (HandleSelectors?.ItemsSource != null)
        {
            foreach (ISegmentedItemViewModel<GainHandle> item in HandleSelectors.ItemsSource)
            {
                if (item != null)
                {
                    item.IsSelected = SelectedGainHandle != null && SelectedGainHandle.Value.Equals(item.Content);
                }
            }
        }
    }

    /// <summary>
    /// Labels are built first because AddResponseCurves filters curves by them. The list order is
    /// responses (dB SPL in output view, satisfy variants while satisfy is active), compression
    /// ratio, then display MPO. Without data, _Curves keeps its previous contents.
    /// </summary>
    private void InitializeCurves()
    {
        GenerateInputLevelStrings();

        if (RequeryHasData())
        {
            _Curves = new List<IDomainCurve>();

            if (IsInOutputMode)
            {
                if (IsSatisfyActive)
                {
                    AddResponseCurves(CurrentProgram.SatisfyCurrentdbSPL);
                }
                else
                {
                    AddResponseCurves(CurrentProgram.ResponsesdbSPL);
                }
            }
            else
            {
                if (IsSatisfyActive)
                {
                    AddResponseCurves(CurrentProgram.SatisfyCurrentResponses);
                }
                else
                {
                    AddResponseCurves(CurrentProgram.Responses);
                }
            }

            if (IsSatisfyActive)
            {
                _Curves.Add(CurrentProgram.SatisfyCurrentCR);
            }
            else
            {
                _Curves.Add(CurrentProgram.CompressionRatio);
            }
            _Curves.Add(CurrentProgram.DisplayMPO);
        }
    }

    private void AddResponseCurves(IEnumerable<IDomainCurve> curves)
    {
        if (curves != null)
        {
            foreach (var response in curves)
            {
                if (!ShouldSkipResponseCurve(response))
                {
                    _Curves.Add(response);
                }
            }
        }
    }

    /// <summary>
    /// A curve is dropped when linear compression in gain view keeps only Soft, or when its level
    /// has no label. Example: a Medium curve is skipped when IsMediumCurveAvailable left Medium
    /// out.
    /// </summary>
    private bool ShouldSkipResponseCurve(IDomainCurve curve)
    {
        return (!IsInOutputMode && IsLinearCompression && curve.SoundInputLevel != InputLevel.Soft)
               || !InputLevelStrings.ContainsKey(curve.SoundInputLevel);
    }

    #region Command mwthods

    /// <summary>
    /// The grid passes itself as the command parameter. Any other parameter is treated as a
    /// selection change without a reset.
    /// </summary>
    private void OnCellSelectionChanged(object param = null)
    {
        var curveGrid = param as CurveAdjustmentGrid;
        var resetSelection = curveGrid != null && curveGrid.ResetCellSelction;
        UpdateSelectedCellList(resetSelection);
    }

    /// <summary>
    /// Used when no response cell is selected. It adds changeValue to the MPO at each selected MPO
    /// cell's frequency, plus grouped frequencies, on a clone of the program MPO and sends that
    /// clone. No limits are applied here.
    /// </summary>
    private async Task CheckAndSetMPO(int changeValue)
    {
        if (RequeryHasData())
        {
            var selectedResponseCells = SelectedCells?.OfType<GainCellViewModel>().Where(x => !x.IsHeader && x.IsSelected && x.CurveType == CurveType.MPO).ToList();
            if (selectedResponseCells != null && selectedResponseCells.Any())
            {
                AddMappedInterpolatedCells(selectedResponseCells);
                var currentMpo = CurrentProgram.MPO?.Clone() as DomainCurve;
                if (currentMpo != null)
                {
                    foreach (var cell in selectedResponseCells)
                    {
                        var mpoPoint = currentMpo.CurvePoints.FirstOrDefault(x => x.Frequency == cell.Frequency);

                        if (mpoPoint != null)
                        {
                            mpoPoint.Intensity += changeValue;
                        }
                    }

                    await _FittingGainHandler.SetCurrentProgramMPO(Side, currentMpo);
                }
            }
        }
    }

    /// <summary>
    /// Extends the list with cells for the frequencies that the current handle groups with each
    /// selected cell. New cells are collected separately and appended after the loop, so the list
    /// is not changed while it is being iterated. Nothing is added when SelectedCells is null.
    /// </summary>
    private void AddMappedInterpolatedCells(List<GainCellViewModel> curveCells)
    {
        if (SelectedCells != null)
        {
            var cells = new List<GainCellViewModel>();
            var freqsExisting = curveCells.Select(vm => vm.Frequency).ToList();
            foreach (var cell in curveCells)
            {
                AddInterpolatedCells(cell, cells, freqsExisting);
            }
            curveCells.AddRange(cells);
        }
    }

    /// <summary>
    /// Looks up the handle's entry in MappingMatrix.Matrix. If the cell's frequency is a grouping
    /// key, each other frequency in that group gets a cell at the same input level and ancestors
    /// group, whose content is rounded from the curve at that level.
    /// </summary>
    private void AddInterpolatedCells(GainCellViewModel cell, List<GainCellViewModel> cells,
        List<short> freqsExisting)
    {
        if (SelectedGainHandle.HasValue && SelectedGainHandle != null && cell != null && cells != null && freqsExisting != null)
        {
            var handleOptions = SelectedGainHandle.Value.HandleOptions;
            var session = Side.ContainsSide(EarSide.Right)
                ? SessionHandler.RightActiveProduct
                : SessionHandler.LeftActiveProduct;

            var handleForMap = MappingMatrix.Matrix;

            if (handleForMap.ContainsKey(handleOptions))
            {
                // Map the handle on which the user made a change to the 'root' handle
                var currentHandleData = handleForMap[handleOptions];
                var handleGrouping = currentHandleData?.DisplayGainHandles?.Grouping;
                var currentCurve = _Curves.FirstOrDefault(x => x != null && x.SoundInputLevel == cell.InputLevel);
                if (currentCurve != null && handleGrouping?.ContainsKey(cell.Frequency) == true)
                {
                    // Get the other frequencies mapped to that root
                    foreach (var frequency in handleGrouping[cell.Frequency])
                    {
                        // A frequency present in the original selection at any input level, or
                        // already added at this level, is skipped. This stops one change from
                        // being applied twice.
                        if (frequency != cell.Frequency && !freqsExisting.Contains(frequency) && !cells.Any(
                                x => x.Frequency == frequency &&
                                     x.InputLevel == cell.InputLevel)) // Check they are not in our list yet
                        {
                            var cellViewModel = new GainCellViewModel
                            {
                                Frequency = frequency,
                                Content = Math.Round(currentCurve[frequency]),
                                InputLevel = cell.InputLevel,
                                AncestorsGroup = cell.AncestorsGroup
                            };
                            cells.Add(cellViewModel);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when both lists have the same count and every current mode ID appears among
    /// featureValues; two empty or null lists also count as equal. Example: current A,B against new
    /// B,A is equal, so the drop-down is not rebuilt.
    /// </summary>
    private bool CompareCompressionModes(List<FeatureValue> featureValues)
    {
        var h1Count = CompressionModes?.Count ?? 0;
        var h2Count = featureValues?.Count ?? 0;
        if (h1Count != h2Count) // lists of different lenghts cannot be equal
        {
            return false;
        }

        if (h1Count == 0) // both lists are empty, so must be equal
        {
            return true;
        }

        return !CompressionModes.Any(f1 =>
        {
            var mode = f1.FeatureValue?.FeatureValueId;
            return !featureValues.Any(f2 => f2.FeatureValueId == mode);
        });
    }

    /// <summary>
    /// Modes are offered only outside pediatric fittings and only when the active product supports
    /// several modes in its configuration. The list is rebuilt only when its IDs change. The
    /// selection follows the device's current mode, except that WDRC is chosen while satisfy is
    /// active. Returns true when the list contents or the selected mode changed. The disabled
    /// branch returns true only if a list existed before.
    /// </summary>
    private bool InitializeCompressionModes()
    {
        var bUpdate = false;

        var activeProduct = Side == EarSide.Right
            ? SessionHandler.RightActiveProduct
            : SessionHandler.LeftActiveProduct;

        DeviceHasCompressionModes = !SessionHandler.IsPediatricFitting &&
                                    (activeProduct?.SupportsMultipleCompressionModesInCurrentConfiguration ?? false);
        if (DeviceHasCompressionModes)
        {
            var featureCompression = FeaturesHandler.GetProgramFeatureById(Side, "JALLERIX.CompressionMode") as Feature;

            if (!CompareCompressionModes(featureCompression?.FeatureValues))
            {
                ObservableCollection<CompressionModeViewModel> compressionModes = null;

                if (featureCompression?.FeatureValues?.Any() ?? false)
                {
                    compressionModes = new ObservableCollection<CompressionModeViewModel>();
                    featureCompression.FeatureValues.ForEach((f) =>
                        compressionModes.Add(new CompressionModeViewModel(StringService, f)));
                }

                CompressionModes = compressionModes;
                bUpdate = true; // The content of the drop-down menu has changed and needs to be updated
            }

            var compMode = CurveCompressionMode.WDRC;
            compMode = _FittingGainHandler.GetCurrentProgramCompressionMode(Side);

            // Assigning the same CompMode again will papulate the SelectedItem-value
            bUpdate |= (CurrentCurveCompressionMode != compMode);

            // This assignment goes through OnPropertyChanged, so a choice that differs from the
            // device feature, such as WDRC under satisfy, is written back and synchronized.
            CompressionMode = IsSatisfyActive 
                ? CompressionModes?.FirstOrDefault(x => x.CurveCompressionMode == CurveCompressionMode.WDRC) 
                : CompressionModes?.FirstOrDefault(x => x.CurveCompressionMode == compMode);
        }
        else
        {
            bUpdate = (CompressionModes != null); // The drop-down menu will go empty and needs to be updated
            CompressionModes = null;
            CompressionMode = null;
        }

        UpdateLinearCompression();

        return bUpdate;
    }

    /// <summary>
    /// Dummy programs only update their local feature. Otherwise nothing is written when the device
    /// feature already holds the selected ID. When the IDs differ, the curve compression mode is
    /// set first if a mode is selected, and then the feature value, which is null when no mode is
    /// selected.
    /// </summary>
    internal async Task SetCompressionMode()
    {
        if (SessionHandler.IsDummyProgramActive)
        {
            SetDummyCompressionMode();
            return;
        }

        var compressionModeFeature = FeaturesHandler.GetProgramFeatureById(Side, "JALLERIX.CompressionMode") as Feature;
        var ftrValueId = ((compressionModeFeature?.FeatureValue) as FeatureValue)?.FeatureValueId;
        var compressionModeValue = CompressionMode?.FeatureValue?.FeatureValueId;
        if (ftrValueId != compressionModeValue)
        {
            if (CompressionMode != null)
            {
                await _FittingGainHandler.SetCurrentProgramCompressionMode(Side, CompressionMode.CurveCompressionMode, false);
            }

            await FeaturesHandler.SetFeatureOnCurrentProgram(Side, "JALLERIX.CompressionMode", CompressionMode?.FeatureValue, true);
        }
    }

    /// <summary>
    /// Preference flag that lets a third (Max) handle join Min and Mid.
    /// </summary>
    private bool IsMarketSupportingThreeHandles()
    {
        return Preferences.GetValue<bool>("SupportThreeGainHandles");
    }

    /// <summary>
    /// Translates the stored string into a handle type. A missing preference, a blank value or an
    /// unknown string gives Undefined.
    /// </summary>
    private GainHandleType GetPreferenceSelectedHandleType()
    {
        var handleType = GainHandleType.Undefined;

        var preference = Preferences.GetPreference(HandleSizePreferenceValue);
        if (preference != null)
        {
            var preferenceValue = Preferences.GetValue<string>(HandleSizePreferenceValue);

            if (!string.IsNullOrWhiteSpace(preferenceValue))
            {
                handleType = preferenceValue.Equals("MinNumber", StringComparison.Ordinal)
                    ? GainHandleType.Min
                    : preferenceValue.Equals("MidNumber", StringComparison.Ordinal)
                        ? GainHandleType.Mid
                        : preferenceValue.Equals("MaxNumber", StringComparison.Ordinal)
                            ? GainHandleType.Max
                            : GainHandleType.Undefined;
            }
        }

        return handleType;
    }

    /// <summary>
    /// Stores the selected handle's size under this side's key. The size is named by comparing its
    /// options with the product's Min and Mid options, and anything else is saved as the max name.
    /// Nothing is written when there is no product or selection, the preference is absent, or it
    /// already holds that name.
    /// </summary>
    private void SetPreferenceSelectedHandleType()
    {
        if (Product == null || !SelectedGainHandle.HasValue)
        {
            return;
        }

        var handleOptions = SelectedGainHandle.Value.HandleOptions;
        if (handleOptions.Equals(GainHandleOptions.Undefined)) // case not possible, but precaution
        {
            return;
        }

        var preference = Preferences.GetPreference(HandleSizePreferenceValue);
        if (preference == null)
        {
            return;
        }

        // Determine which toggle should be used according to current size of gain handle (Min, Mid, Max)
        var preferenceValue = handleOptions.Equals(Product.GainHandleMin)
            ? "MinNumber"
            : handleOptions.Equals(Product.GainHandleMid)
                ? "MidNumber"
                : "MaxNumber";

        if (preferenceValue.Equals(preference.Value, StringComparison.Ordinal))
        {
            return;
        }

        // The new value is taken only if it is one of the preference's allowed IDs.
        var value = preference.Values.Find(v => v.Id == preferenceValue)?.Id;
        if (value != null)
        {
            preference.Value = value;
            preference.EditValue = value;
        }

        // Preferences are saved and waited on before the caller's handle change continues.
        Preferences.SavePreferences().Await();
    }

    /// <summary>
    /// With no handles, the backing field is cleared directly, so no property change is raised and
    /// no update is scheduled. A single handle is taken as is. With several, the remembered size is
    /// preferred, then Mid, then the last handle.
    /// </summary>
    private void InitializeSelectedGainHandle()
    {
        GainHandle? handle = null;
        if ((GainHandles?.Count ?? 0) == 0)
        {
            _SelectedGainHandle = null;
            return;
        }

        if (GainHandles?.Count == 1)
        {
            handle = GainHandles[0];
        }
        else
        {
            var handleType = GetPreferenceSelectedHandleType();
            handle = GainHandles.FirstOrDefault(g=> g.HandleType == handleType);

            if (handle == null || handle.Value.HandleType == GainHandleType.Undefined) // Neither Min nor Mid is available
            {
                handle = GainHandles.FirstOrDefault(g=> g.HandleType == GainHandleType.Mid);
                if(handle == null || handle.Value.HandleType == GainHandleType.Undefined)
                {
                    handle = GainHandles.LastOrDefault();
                }
            }
        }

        SelectGainHandle(handle);
    }

    /// <summary>
    /// Replaces each medium point with the mean of the soft and loud points at the same frequency.
    /// Example: soft 20 and loud 10 give 15. Nothing changes unless all three curves exist, and
    /// frequencies missing from soft or loud keep their medium value.
    /// </summary>
    private void SetMediumCurveFromSoftLoud(CurveCollection gains)
    {
        var softCurve = gains.FirstOrDefault(c => c?.SoundInputLevel == InputLevel.Soft);
        var mediumCurve = gains.FirstOrDefault(c => c?.SoundInputLevel == InputLevel.Medium);
        var loudCurve = gains.FirstOrDefault(c => c?.SoundInputLevel == InputLevel.Loud);
        if (softCurve != null && mediumCurve != null && loudCurve != null)
        {
            mediumCurve.CurvePoints?.ToList().ForEach(p =>
            {
                var softPoint = softCurve.CurvePoints.FirstOrDefault(x => x.Frequency == p.Frequency);
                var loudPoint = loudCurve.CurvePoints.FirstOrDefault(x => x.Frequency == p.Frequency);
                if (softPoint != null && loudPoint != null)
                {
                    // Set as average of soft and loud
                    p.Intensity = (softPoint.Intensity + loudPoint.Intensity) / 2.0;
                }
            });
        }
    }

    #region Api calls

    /// <summary>
    /// Declared async void because the base method returns void. Each change of CompressionMode to
    /// a non-null value is written to the program, and the device is synchronized afterwards, in
    /// that order.
    /// </summary>
    protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        base.OnPropertyChanged(args);

        if (args.PropertyName == nameof(CompressionMode) && CompressionMode != null)
        {
            await SetCompressionMode();
            await SessionHandler.SynchronizeWithDevice();
        }
    }

    #endregion

    /// <summary>
    /// Regenerates row titles in the current language and rewrites the first-column header cells by
    /// row index. The title list must therefore line up with the rows the cells creator produced.
    /// </summary>
    public void UpdateGridHeaderAfterLanguageChange()
    {
        if (CurveCells != null && CurveCells.Count > 0)
        {
            _CellsCreator.Properties.RowTitles = GenerateRowTitles();
            
            foreach (var cell in CurveCells.Where(c => c.IsHeader && c.Column == 0))
            {
                cell.Content = _CellsCreator.Properties.RowTitles[cell.Row];
            }
        }
    }

    /// <summary>
    /// WDRC is always reported as available. Any other mode must be in the current list, and only
    /// while the device offers selectable modes.
    /// </summary>
    public bool HasCurveCompressionMode(CurveCompressionMode curveCompressionMode)
    {
        if (curveCompressionMode == CurveCompressionMode.WDRC)
        {
            return true; // All instruments support 'Normal'-mode
        }

        if (!DeviceHasCompressionModes)
        {
            return false;
        }

        return CompressionModes?.Any(f => f.CurveCompressionMode == curveCompressionMode) ?? false;
    }

    /// <summary>
    /// Clears IsSelected on every cell and empties SelectedCells in place. No highlight event is
    /// published.
    /// </summary>
    public void ClearCurveCellSelections()
    {
        if (CurveCells != null)
        {
            foreach (var cell in CurveCells)
            {
                cell.IsSelected = false;
            }
        }

        SelectedCells?.Clear();
    }

    /// <summary>
    /// A reset first clears the chart highlights by publishing null frequencies. With bReShade
    /// false it stops there and leaves SelectedCells untouched.
    /// </summary>
    public void UpdateSelectedCellList(bool bResetCellSelction, bool bReShade = true)
    {
        ResetCellSelction = bResetCellSelction;

        if (bResetCellSelction) // In this case, we don't want to update the shades in the chart, we reset everything
        {
            EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>()
                .Publish(new ChartContext()
                {
                    Side = this.Side,
                    Frequencies = null
                });

            if (!bReShade)
            {
                return;
            }
        }

        SelectedCells = new List<ICurveCell>();

        if (CurveCells != null)
        {
            // Rebuilds the selection from the cells' IsSelected flags and publishes its distinct
            // frequencies for highlighting. When nothing is selected, no event is sent and the
            // previous highlights stay.
            SelectedCells = CurveCells.Where(x => x.IsSelected).ToList();
            
            var selectedFreqs = SelectedCells.OfType<GainCellViewModel>()
                .Select(x => (int)x.Frequency).Distinct().ToList();
            
            if (selectedFreqs.Any())
            {
                EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>().Publish(new ChartContext()
                {
                    Side = this.Side,
                    Frequencies = selectedFreqs
                });
            }
        }
    }

    public bool HasFrequency(short frequency) => CurveCells?.OfType<GainCellViewModel>().Any(x => x.Frequency == frequency) ?? false;

    /// <summary>
    /// Response cells of the active type get the step, expanded with grouped frequencies. If none
    /// are selected, the step goes to MPO cells instead. While satisfy is active, the current
    /// satisfy gains are changed first and the regular gains second.
    /// </summary>
    public async Task UpdateGains(int changeValue)
    {
        if (RequeryHasData())
        {            
            var curveType = IsSatisfyActive ? CurveType.SatisfyGains : CurveType.DisplayResponses;
            var selectedResponseCells =
                SelectedCells?.OfType<GainCellViewModel>()
                    .Where(x => x.IsSelected && x.CurveType == curveType).ToList();
            
            if (selectedResponseCells != null && selectedResponseCells.Any())
            {
                AddMappedInterpolatedCells(selectedResponseCells);

                if (IsSatisfyActive)
                {
                    // The soft-curve bound checks apply only when these two collections compare
                    // equal. Otherwise both updates go ahead unchecked.
                    if (CurrentProgram.Gains.Equals(CurrentProgram.SatisfyCurrentGains))
                    {
                        var softGains = CurrentProgram.SatisfyCurrentGains
                            .FirstOrDefault(c => c?.SoundInputLevel == InputLevel.Soft);

                        if (softGains?.CurvePoints?.Any() == true)
                        {
                            if (changeValue > 0)
                            {
                                // If the change is positive, don't do it if the CurveCell max level is already been hit, because we cannot hold Unselected(non-highlighted) Frequencies
                                var activeProduct = Side == EarSide.Right ? SessionHandler?.RightActiveProduct : Side == EarSide.Left ? SessionHandler?.LeftActiveProduct : (IActiveProduct)null;
                                var maxSoftCurve = activeProduct?.MaximumGains?.FirstOrDefault(c => c?.SoundInputLevel == InputLevel.Soft);
                                // Example: if every soft point is within 1e-6 of its maximum, a
                                // positive step does nothing. A single point below its maximum
                                // lets the whole step through, and individual points are not
                                // clamped.
                                if (!softGains.CurvePoints.Any(p => p.Intensity < (maxSoftCurve[p.Frequency] - _EPS)))
                                {
                                    return;
                                }
                            }
                            else if (changeValue < 0)
                            {
                                // If the change is negative, don't do it if the satisfy min level is already been hit, because we cannot hold Unselected(non-highlighted) Frequencies
                                if (!softGains.CurvePoints.Any(p => p.Intensity > _EPS))
                                {
                                    return;
                                }
                            }
                        }
                    }

                    await UpdateGains(changeValue, selectedResponseCells, SatisfyCurves.Current);
                }

                await UpdateGains(changeValue, selectedResponseCells, SatisfyCurves.EndNone);
            }
            else
            {
                await CheckAndSetMPO(changeValue);
            }
        }
    }

    /// <summary>
    /// Works on a clone of the chosen collection (Start, EndNone, or otherwise the current satisfy
    /// gains) and adds the step at each cell's input level and frequency. Linear compression copies
    /// the low curve to mid and high. The result goes to the gain handler with the same curve
    /// selector.
    /// </summary>
    private Task UpdateGains(int changeValue, List<GainCellViewModel> selectedResponseCells, SatisfyCurves eCurves)
    {
        CurveCollection gains;
        if (eCurves == SatisfyCurves.Start)
        {
            gains = CurrentProgram.SatisfyStartGains.Clone() as CurveCollection;
        }
        else if (eCurves == SatisfyCurves.EndNone)
        {
            gains = CurrentProgram.Gains.Clone() as CurveCollection;
        }
        else
        {
            gains = CurrentProgram.SatisfyCurrentGains.Clone() as CurveCollection;
        }

        selectedResponseCells.ForEach((GainCellViewModel cell) =>
        {
            var curves = gains.FirstOrDefault(x => x.SoundInputLevel.Equals(cell.InputLevel));
            var curvePoint = curves?.CurvePoints.FirstOrDefault(x => x.Frequency == cell.Frequency);
            if (curvePoint != null)
            {
                curvePoint.Intensity += changeValue;
            }
        });
        
        if (CurrentProgram != null &&  FittingProgramsHandler.CurrentCompressionMode(Side) == CurveCompressionMode.Linear)
        {
            gains.CopyCurvesFromLowToMidAndHigh();
        }

        // Medium is recomputed after the step so it stays the mean of the edited soft and loud
        // curves.
        if ((InputLevelStrings?.Count ?? 0) == 2) // when only soft and loud
        {
            SetMediumCurveFromSoftLoud(gains);
        }

        return _FittingGainHandler.SetCurrentProgramGain(Side, gains, eCurves);
    }

    /// <summary>
    /// Event subscriptions made in InitializeAsync are removed before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
        UnsubscribeFromEvents();
        base.Dispose();
    }

    #endregion

}
