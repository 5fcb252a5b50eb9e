/*
 * Lets the user edit measured real-ear curves (RECD and REUG, both ears), tracks whether those
 * edits are unsaved, and on close decides whether to warn, revert and recalculate the fitting.
 * Initialize hooks the region context's IsDirtyChanged event, snapshots the fitting-rule handler's
 * measurement data into two caches, computes the minimum-points flag and builds two tabs that
 * navigate the main content region. Each IsDirtyChanged raise recomputes IsDirty by comparing the
 * live data with both caches, and rechecks point counts; Save is enabled only when both flags
 * hold. Save refreshes the latest cache, while the first cache keeps its earliest entries. Leaving
 * the view is refused unless it goes through NavigateTo.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class PediatricsMeasurementsViewModel : BaseViewModel, IPediatricsMeasurementsViewModel
    {
        /// <summary>
        /// Resource IDs registered through AddStrings in Initialize and resolved with GetString;
        /// some fields share the same ID value.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string RECD = "10131";
            public static readonly string REUG = "6093";
            public static readonly string RECD_REUG = "10132";
            public static readonly string Close = "2874";
            public static readonly string Save = "2184";
            public static readonly string RecalculateTitle = "10196";
            public static readonly string RECDChanges = "10311";
            public static readonly string REUGChanges = "10310";
            public static readonly string RECDandREUGChanges = "10309";
            public static readonly string Recalculate = "10196";
            public static readonly string Cancel = "2190";
            public static readonly string Yes = "840";
            public static readonly string No = "841";
            public static readonly string RecdReugTitle = "10132";
            public static readonly string RecdReugWarningMsg = "10317";
            public static readonly string MinimumPoints = "10314";
        }

        /// <summary>
        /// A curve that has any measured points needs at least this many non-NaN points to be
        /// valid; a curve with none is also accepted.
        /// </summary>
        private const int MINIMUM_POINTS = 2;
        /// <summary>
        /// Caps _FirstCacheRemData at four entries, one per side and type pair, so later saves stop
        /// appending to it.
        /// </summary>
        private const int MAX_CACHE_ENTRY = 4; 
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IUndoRedoService _UndoRedoService;
        /// <summary>
        /// Copies from the most recent snapshot (Initialize or Save); cleared and refilled on save,
        /// and used as the source when edits are reverted on close.
        /// </summary>
        private readonly List<RealEarMeasurementData> _CacheRemData;
        /// <summary>
        /// Earliest snapshot entries; this class never clears it, so comparisons against it survive
        /// later saves.
        /// </summary>
        private readonly List<RealEarMeasurementData> _FirstCacheRemData;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Created just before the recalculate dialog is shown; Recalculate reads its
        /// RecalculateOption after the dialog returns.
        /// </summary>
        private FittingRuleResetRecalculateDialogContext _RecalculateDialogContext;
        /// <summary>
        /// Set only to true by IsDirtyChanged and not reset by Save; these two flags choose the
        /// pending-change text in GetPendingChange.
        /// </summary>
        private bool _IsDirtyRECD;
        private bool _IsDirtyREUG;
        /// <summary>
        /// True only while NavigateTo runs; ConfirmNavigationRequest hands this value to Prism, so
        /// any other navigation away is refused.
        /// </summary>
        private bool _AllowNavigationAway;
        
        private IObjectSegmentedControlViewModel _PediatricsMeasurementsSegments;
        public IObjectSegmentedControlViewModel PediatricsMeasurementsSegments
        {
            get => _PediatricsMeasurementsSegments;
            private set => SetProperty(ref _PediatricsMeasurementsSegments, value);
        }

        private bool _IsMinimumPoints;
        public bool IsMinimumPoints
        {
            get => _IsMinimumPoints;
            private set => SetProperty(ref _IsMinimumPoints, value);
        }

        private bool _IsDirty;
        public bool IsDirty
        {
            get => _IsDirty;
            private set => SetProperty(ref _IsDirty, value);
        }

        public ICommand SaveCommand { get; }

        public ICommand CloseCommand { get; }

        public IPediatricsContext PediatricsRegionContext { get; set; }

        public PediatricsMeasurementsViewModel(IFittingAPISessionPropertiesHandler session,
                                                IRegionManager regionManager,
                                                IStringServiceManager stringService,
                                                IFittingAPIProgramsHandler programsHandler,
                                                IFittingAPIFittingRuleHandler fittingRuleHandler,
                                                IPediatricsContext pediatricsRegionContext,
                                                ICyveZoDialogService cyvezoDialogService,
                                                IUndoRedoService undoRedoService,
                                                IEventAggregator eventAggregator,
                                                IControlsExtendedFactory controlsExtendedFactory) : base(stringService, cyvezoDialogService)
        {
            _SessionHandler = session;
            _RegionManager = regionManager;
            _ProgramsHandler = programsHandler;
            _FittingRuleHandler = fittingRuleHandler;
            _UndoRedoService = undoRedoService;
            _EventAggregator = eventAggregator;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CacheRemData = new List<RealEarMeasurementData>();
            _FirstCacheRemData = new List<RealEarMeasurementData>();


            // The delegate command is synchronous, so the async close flow is started through the
            // Await extension.
            CloseCommand = new DelegateCommand(() => OnCloseRequested().Await());
            // ObservesProperty makes the command re-evaluate CanSave whenever IsMinimumPoints or
            // IsDirty raises a change.
            SaveCommand = new DelegateCommand(OnSaveRequested, CanSave).ObservesProperty(() => IsMinimumPoints).ObservesProperty(() => IsDirty);
            PediatricsRegionContext = pediatricsRegionContext;
        }

        /// <summary>
        /// The IsInitialized guard makes the snapshot happen once per lifetime. Strings are added
        /// before BuildNavigationElements because the tab labels come from GetString.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                InitializeRegionContext();
                PopulateCacheRemDataList();
                UpdateMinimumPoints();
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));
                BuildNavigationElements();
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Unhooking the event stops a disposed instance from reacting to edits; clearing
        /// IsInitialized lets a later Initialize run again.
        /// </summary>
        public override void Dispose()
        {
            UninitializeRegionContext();
            base.Dispose();
            IsInitialized = false;
        }

        private void InitializeRegionContext()
        {
            // Hookup
            if (PediatricsRegionContext != null)
            {
                // Frequencies come from the fitting-rule handler and are null when no handler was
                // injected.
                PediatricsRegionContext.Frequencies = _FittingRuleHandler?.GetDSLv5Frequencies();
                PediatricsRegionContext.IsDirtyChanged += PediatricsRegionContext_IsDirtyChanged;
            }
        }

        private void UninitializeRegionContext()
        {
            if (PediatricsRegionContext != null)
            {
                PediatricsRegionContext.IsDirtyChanged -= PediatricsRegionContext_IsDirtyChanged;
            }
        }

        /// <summary>
        /// Example: editing an RECD point sets _IsDirtyRECD; if the user then types the original
        /// value back, RemDataHasChanged returns false and IsDirty drops to false while
        /// _IsDirtyRECD stays true.
        /// </summary>
        private void PediatricsRegionContext_IsDirtyChanged(object sender, IsDirtyChangedEventArgs e)
        {
            _IsDirtyRECD |= (e.RemDataType == RemDataType.RECD);
            _IsDirtyREUG |= (e.RemDataType == RemDataType.REUG);

            // set IsDirty when any of the points has changed
            IsDirty = RemDataHasChanged() && (_IsDirtyRECD || _IsDirtyREUG);

            // At Least 2 measured points in both sides to enable save button
            UpdateMinimumPoints();
        }

        /// <summary>
        /// The RECD tab starts selected; selecting a tab passes its Content view name to
        /// OnNavigationRequested.
        /// </summary>
        private void BuildNavigationElements()
        {
            PediatricsMeasurementsSegments = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
            PediatricsMeasurementsSegments.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<string>>(OnNavigationRequested);

            // RECD Tab
            var recd = _ControlsExtendedFactory.CreateSegmentedItemViewModel<string>();
            recd.DisplayContent = GetString(RunTimeStringIDs.RECD);
            recd.Content = Constants.RECDView;
            recd.IsSelected = true;
            PediatricsMeasurementsSegments.AddItem(recd);

            // REUG Tab
            var reug = _ControlsExtendedFactory.CreateSegmentedItemViewModel<string>();
            reug.DisplayContent = GetString(RunTimeStringIDs.REUG);
            reug.Content = Constants.REUGView;
            PediatricsMeasurementsSegments.AddItem(reug);
        }

        private void OnNavigationRequested(ISegmentedItemViewModel<string> target)
        {
            // The view is shown in the pediatrics main content region; a null target passes null
            // content to NavigateTo.
            _RegionManager?.NavigateTo(target?.Content)
                          .In(PediatricsNames.PediatricsMainContent);
        }

        private bool CanSave()
        {
            return IsMinimumPoints && IsDirty;
        }

        /// <summary>
        /// With no difference from either cache, it navigates away at once. With differences and
        /// unsaved edits, a warning dialog runs first; with differences that were already saved, it
        /// goes straight to the recalculate dialog.
        /// </summary>
        private async Task OnCloseRequested()
        {
            if (RemDataHasChanged())
            {
                bool isOkToClose = true;
                bool shouldRecalculate = true;
                if (IsDirty)
                {
                    // Bound to "No" and also fired when the dialog is closed, so either choice
                    // keeps the screen open and skips the recalculate dialog.
                    Func<Task> okAction = () =>
                    {
                        isOkToClose = false;
                        return Task.CompletedTask;
                    };

                    // Bound to the "Yes" button: it discards the edits by restoring the cached
                    // values into the live data, then recalculates only if saved changes remain.
                    Func<Task> cancelAction = () =>
                    {
                        _CacheRemData.ForEach((c) =>
                        {
                            RevertCacheValues(c);
                        });
                        // RemDataHasChanged also checks the first cache, so if earlier saves
                        // changed the data, the recalculate dialog still appears after reverting.
                        shouldRecalculate = RemDataHasChanged();
                        return Task.CompletedTask;
                    };

                    var messageViewParameter = new MessageViewParameter
                    {
                        Message = GetString(RunTimeStringIDs.RecdReugWarningMsg),
                        Thumbnail = ProgressStates.Warning,
                        PositiveLabel = GetString(RunTimeStringIDs.Yes),
                        NegativeLabel = GetString(RunTimeStringIDs.No),
                        PositiveAction = cancelAction,
                        NegativeAction = okAction,
                        IsNegativeActionTriggeredOnCloseAction = true,
                    };

                    var topParams = new DialogParameters
                    {
                        { "Title", GetString(RunTimeStringIDs.RecdReugTitle) },
                        {nameof(MessageViewParameter), messageViewParameter}
                    };

                    // Without a dialog service neither action runs, so isOkToClose and
                    // shouldRecalculate stay true and the flow continues without reverting.
                    await (CyveZoDialogService?.ShowDialogAsync("MessageView", topParams) ?? Task.CompletedTask);
                }

                if (isOkToClose)
                {
                    if (shouldRecalculate)
                    {
                        // The context starts with GainsAndMPOOnly; PendingChange is chosen from
                        // the RECD and REUG dirty flags.
                        _RecalculateDialogContext = new FittingRuleResetRecalculateDialogContext()
                        {
                            RecalculateOption = FittingRuleResetRecalculateOption.GainsAndMPOOnly,
                            PendingChange = GetPendingChange()
                        };

                        var parameters = new DialogParameters
                        {
                            {"Title", GetString(RunTimeStringIDs.RecalculateTitle)},
                            {"DialogContext", _RecalculateDialogContext}
                        };

                        // Without a dialog service the result is ButtonResult.None, and
                        // Recalculate then does nothing.
                        var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("FittingRuleResetRecalculateView", parameters) ?? Task.FromResult(new DialogResult(ButtonResult.None) as IDialogResult));
                        await Recalculate(dialogResult);
                    }
                    // Navigation happens whatever the recalculate dialog returned.
                    NavigateTo("MainSystemContentView", "MainSystemContent");
                }
            }
            else
            {
                NavigateTo("MainSystemContentView", "MainSystemContent");
            }
        }

        /// <summary>
        /// The flag is true only for the duration of this call, so a confirmation asked after it
        /// returns sees false and is refused.
        /// </summary>
        private void NavigateTo(string viewName, string regionName)
        {
            _AllowNavigationAway = true;
            _RegionManager?.NavigateTo(viewName)
                          .In(regionName);

            _AllowNavigationAway = false;
        }

        /// <summary>
        /// Data is not written here; Save re-snapshots the handler's data into the latest cache so
        /// later comparisons start from these values.
        /// </summary>
        private void OnSaveRequested()
        {
            IsDirty = false;
            _CacheRemData.Clear();
            PopulateCacheRemDataList();
            // Did we apply Measured for either side
            if ((_CacheRemData.FirstOrDefault(rd =>  (rd.EarSide == EarSide.Left) && rd.DataType == RemDataType.RECD)?.UsingMeasured ?? false) ||
                (_CacheRemData.FirstOrDefault(rd =>  (rd.EarSide == EarSide.Right) && rd.DataType == RemDataType.RECD)?.UsingMeasured ?? false))
            {
                _SessionHandler.DoNotShowRECDSnackbar = false;
            }
        }

        /// <summary>
        /// Priority is both types, then RECD, then REUG; with neither flag set, a new empty
        /// ObjectName is returned.
        /// </summary>
        private ObjectName GetPendingChange()
        {
            var pendingChange = new ObjectName();
            if (_IsDirtyRECD && _IsDirtyREUG)
            {
                pendingChange = GetString(RunTimeStringIDs.RECDandREUGChanges);
            }
            else if (_IsDirtyRECD)
            {
                pendingChange = GetString(RunTimeStringIDs.RECDChanges);
            }
            else if (_IsDirtyREUG)
            {
                pendingChange = GetString(RunTimeStringIDs.REUGChanges);
            }

            return pendingChange;
        }

        /// <summary>
        /// Returns true when the point counts, transducer or UsingMeasured differ, or when any
        /// point differs. Two NaN points count as equal, and exactly one NaN counts as a change:
        /// cache [NaN, 40] against live [35, 40] is different at index 0. Missing live data counts
        /// as unchanged.
        /// </summary>
        private bool ChangedInRemData(RealEarMeasurementData cacheRemData)
        {
            bool isRemDataDifferent = false;
            var sideType = new SideREMType(cacheRemData.EarSide, cacheRemData.DataType);
            RealEarMeasurementData remData = PediatricsRegionContext.GetRealEarMeasurementData(sideType);
            if (remData != null)
            {
                // Equal counts are checked first so the loop can index the cached curve with the
                // live curve's indexes.
                if (remData.Measured.CurvePoints.Count == cacheRemData.Measured.CurvePoints.Count &&
                    remData.Transducer == cacheRemData.Transducer &&
                    remData.UsingMeasured == cacheRemData.UsingMeasured)
                {
                    for (short pointIdx = 0; pointIdx < remData.Measured.CurvePoints.Count; pointIdx++)
                    {
                        IPoint currentPoint = remData.Measured.CurvePoints[pointIdx];
                        if (!double.IsNaN(currentPoint.Intensity) && !double.IsNaN( cacheRemData.Measured.CurvePoints[pointIdx].Intensity))
                        {
                            if (currentPoint.Intensity != cacheRemData.Measured.CurvePoints[pointIdx].Intensity )
                            {
                                isRemDataDifferent = true; break;
                            }
                        }
                        else if (double.IsNaN(currentPoint.Intensity) != double.IsNaN(cacheRemData.Measured.CurvePoints[pointIdx].Intensity))
                        {
                            isRemDataDifferent = true; break;
                        }
                    }
                }
                else
                {
                    isRemDataDifferent = true;
                }
            }
            return isRemDataDifferent;
        }

        private void PopulateCacheRemDataList()
        {
            // Order is right then left for RECD, then the same for REUG; pairs with no data are
            // skipped, so the caches may hold fewer than four entries.
            CacheRemData(EarSide.Right, RemDataType.RECD);
            CacheRemData(EarSide.Left, RemDataType.RECD);
            CacheRemData(EarSide.Right, RemDataType.REUG);
            CacheRemData(EarSide.Left, RemDataType.REUG);
        }

        private void CacheRemData(EarSide side, RemDataType type)
        {
            var actualData = _FittingRuleHandler?.GetRealEarMeasurementData(type, side);
            if (actualData != null)
            {
                // Example: the first call fills both lists with four entries; after a Save the
                // first list stays at four while the latest list gets four new copies.
                if (_FirstCacheRemData.Count < MAX_CACHE_ENTRY)
                {
                    _FirstCacheRemData.Add(CopyOfRemData(side, type, actualData));
                }
                _CacheRemData.Add(CopyOfRemData(side, type, actualData));
            }
        }

        /// <summary>
        /// Side and type are taken from the arguments, not from remData; the curve is stored
        /// through Clone() rather than the live Measured reference.
        /// </summary>
        private RealEarMeasurementData CopyOfRemData(EarSide side, RemDataType type, RealEarMeasurementData remData)
        {
            return new RealEarMeasurementData
            {
                CreationDate = remData.CreationDate,
                EarSide = side,
                DataType = type,
                Measured = (DomainCurve)remData.Measured.Clone(),
                Transducer = remData.Transducer,
                UsingMeasured = remData.UsingMeasured
            };
        }

        /// <summary>
        /// Only a "Yes" result acts. Undo/redo history is cleared first, then the measurement is
        /// applied with EarSide.None. FineTuning recalculates all programs, left then right; any
        /// other option resets gain and MPO.
        /// </summary>
        private async Task Recalculate(IDialogResult dialogResult)
        {
            if (dialogResult?.Result == ButtonResult.Yes)
            {
                _UndoRedoService?.Clear();
                if (_ProgramsHandler != null && _FittingRuleHandler != null)
                {
                    // Apply Measured to DSL
                    _FittingRuleHandler.ApplyRealEarMeasurement( EarSide.None);

                    if (_RecalculateDialogContext?.RecalculateOption == FittingRuleResetRecalculateOption.FineTuning)
                    {
                        // Recalculate Programs
                        await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Left, false, false);
                        await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Right, false, false);
                    }
                    else
                    {
                        await _ProgramsHandler.ResetGainAndMPOForProgramsAsync(EarSide.None); // Reset Targets
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the live data for the cached side and type in the region context and copies the
        /// cached values into it; a pair with no live data is skipped.
        /// </summary>
        private void RevertCacheValues(RealEarMeasurementData copyRemData)
        {
            var sideType = new SideREMType(copyRemData.EarSide, copyRemData.DataType);
            RealEarMeasurementData actualData = PediatricsRegionContext.GetRealEarMeasurementData(sideType);
            if (actualData != null)
            {
                actualData.CopyFrom(copyRemData);
            }
        }

        /// <summary>
        /// Example: the user deletes an ear's points and saves; the latest cache now matches the
        /// live data, but the first cache still holds the points, so the second loop returns true.
        /// </summary>
        private bool RemDataHasChanged()
        {
            bool isDirty = false;

            // Check latest CacheRemData
            foreach (var rd in _CacheRemData)
            {
                // The assignment inside the condition keeps the last comparison result, and the
                // loop stops at the first difference.
                if(isDirty = ChangedInRemData(rd))
                {
                    break;
                }
            }
            
            // measured points deleted in the last step must be accounted for, hence checking the earlier data
            if (!isDirty)
            {
                // Check the first cached entries in the order they were created
                foreach (var rd in _FirstCacheRemData)
                {
                    if (isDirty = ChangedInRemData(rd))
                    {
                        break;
                    }
                }
            }

            return isDirty;
        }

        /// <summary>
        /// Checks run right RECD, left RECD, right REUG, left REUG and stop at the first invalid
        /// curve, so IsMinimumPoints is false if any one of them fails.
        /// </summary>
        private void UpdateMinimumPoints()
        {
            bool allValid = true;

            allValid &= UpdateMinimumPoints(EarSide.Right, RemDataType.RECD);
            if (allValid)
            {
                allValid &= UpdateMinimumPoints(EarSide.Left, RemDataType.RECD);
                if (allValid)
                {
                    allValid &= UpdateMinimumPoints(EarSide.Right, RemDataType.REUG);
                    if (allValid)
                    {
                        allValid &= UpdateMinimumPoints(EarSide.Left, RemDataType.REUG);
                    }
                }
            }

            IsMinimumPoints = allValid;
        }

        /// <summary>
        /// Missing data or a null curve counts as valid. Otherwise only non-null, non-NaN points
        /// are counted: 0 is valid, 1 is invalid, 2 or more is valid.
        /// </summary>
        private bool UpdateMinimumPoints(EarSide side, RemDataType type)
        {
            bool isValid = true;

            var sideType = new SideREMType(side, type);
            RealEarMeasurementData actualData = PediatricsRegionContext?.GetRealEarMeasurementData(sideType);
            if (actualData != null)
            {
                if (actualData.Measured == null || actualData.Measured.CurvePoints == null)
                {
                    isValid = isValid && true;
                }
                else
                {
                    int measuredPointCount = 0;
                    foreach (var point in actualData.Measured.CurvePoints)
                    {
                        if (point != null && !double.IsNaN(point.Intensity))
                        {
                            measuredPointCount++;
                        }
                    }

                    isValid &= measuredPointCount <= 0 || measuredPointCount >= MINIMUM_POINTS;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Prism calls this before leaving the view; passing the flag refuses every navigation that
        /// was not started by NavigateTo.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback?.Invoke(_AllowNavigationAway);
        }

        /// <summary>
        /// Each arrival on this view publishes a request to close any open snackbar.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _EventAggregator?.GetEvent<SnackbarCloseRequestedEvent>()?.Publish();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true; //always, currently.  So we don't create a new instance each time
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
