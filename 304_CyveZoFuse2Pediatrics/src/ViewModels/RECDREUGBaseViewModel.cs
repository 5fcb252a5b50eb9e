/*
 * Coordinates the right-ear and left-ear side view models with the center view model, using the
 * REM data kind that each subclass supplies. Initialize gives both sides an ear-specific
 * SideREMType, the shared RegionContext and a user-input callback. It gives the center the same
 * context and a copy callback. A copy request from the center comes back through OnCopy, which
 * moves measured values, the selected condition and options from one ear to the other. The
 * center's per-ear dirty flags are recomputed from whether each side has any non-blank measured
 * value. The private _IsSupressingCopyAction flag makes callbacks that arrive during a copy do
 * nothing.
 */
using Prism.Events;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels;

public abstract partial class RECDREUGBaseViewModel : BaseViewModel, IRegionContextAware<IPediatricsContext>, IRECDREUGBaseViewModel
{
    private readonly IEventAggregator _EventAggregator;
    /// <summary>
    /// True only while OnCopy runs; OnUserInputChanged and nested OnCopy calls do nothing while it
    /// is set.
    /// </summary>
    private bool _IsSupressingCopyAction;

    private IRECDREUGSideViewModel _RightRECDREUGSideViewModel;

    public IRECDREUGSideViewModel RightRECDREUGSideViewModel
    {
        get { return _RightRECDREUGSideViewModel; }
        set { SetProperty(ref _RightRECDREUGSideViewModel, value); }
    }

    private IRECDREUGSideViewModel _LeftRECDREUGSideViewModel;

    public IRECDREUGSideViewModel LeftRECDREUGSideViewModel
    {
        get { return _LeftRECDREUGSideViewModel; }
        set { SetProperty(ref _LeftRECDREUGSideViewModel, value); }
    }

    private IRECDREUGCenterViewModel _CenterRECDREUGViewModel;

    public IRECDREUGCenterViewModel CenterRECDREUGViewModel
    {
        get { return _CenterRECDREUGViewModel; }
        set { SetProperty(ref _CenterRECDREUGViewModel, value); }
    }

    /// <summary>
    /// Supplied by each subclass; combined with the ear side to build each side's SideREMType
    /// during Initialize.
    /// </summary>
    protected abstract RemDataType RemDataType { get; }

    /// <summary>
    /// Must be assigned before Initialize, because Initialize passes this value to all three child
    /// view models.
    /// </summary>
    public IPediatricsContext RegionContext { get; set; }


    /// <summary>
    /// Parameterless path with every dependency null; the null checks in Initialize, Dispose and
    /// the helpers then skip the missing children.
    /// </summary>
    protected RECDREUGBaseViewModel() : this(null, null, null, null, null, null) { }

    protected RECDREUGBaseViewModel(IStringServiceManager stringServiceManager,
                                    ICyveZoDialogService cyvezoDialogService,
                                    IEventAggregator eventAggregator,
                                    IRECDREUGSideViewModel rightSideViewModel,
                                    IRECDREUGSideViewModel leftSideViewModel,
                                    IRECDREUGCenterViewModel centerViewModel) : base(stringServiceManager, cyvezoDialogService)
    {
        _EventAggregator = eventAggregator;

        RightRECDREUGSideViewModel = rightSideViewModel;
        LeftRECDREUGSideViewModel = leftSideViewModel;
        CenterRECDREUGViewModel = centerViewModel;
    }

    /// <summary>
    /// Runs only once until Dispose clears IsInitialized. SideREMType and RegionContext are set on
    /// each side before its Initialize, because the side's Initialize reads both to load REM data.
    /// </summary>
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();

            AddStrings(typeof(RunTimeStringIDs));

            if (RightRECDREUGSideViewModel != null)
            {
                RightRECDREUGSideViewModel.SideREMType = new SideREMType(EarSide.Right, RemDataType);
                RightRECDREUGSideViewModel.RegionContext = RegionContext;
                RightRECDREUGSideViewModel.OnUserInputChanged = OnUserInputChanged;
                RightRECDREUGSideViewModel.Initialize();
            }

            if (LeftRECDREUGSideViewModel != null)
            {
                LeftRECDREUGSideViewModel.SideREMType = new SideREMType(EarSide.Left, RemDataType);
                LeftRECDREUGSideViewModel.RegionContext = RegionContext;
                LeftRECDREUGSideViewModel.OnUserInputChanged = OnUserInputChanged;
                LeftRECDREUGSideViewModel.Initialize();
            }

            if (CenterRECDREUGViewModel != null)
            {
                CenterRECDREUGViewModel.PediatricContext = RegionContext;
                CenterRECDREUGViewModel.OnCopy = OnCopy;
                CenterRECDREUGViewModel.Initialize();
            }

            // Sets the center's dirty flags from whatever values the sides hold after their own
            // initialization.
            HandleMeasurementIsDirty();

            IsInitialized = true;
        }
    }

    public override void Dispose()
    {
        RightRECDREUGSideViewModel?.Dispose();
        LeftRECDREUGSideViewModel?.Dispose();
        CenterRECDREUGViewModel?.Dispose();

        base.Dispose();

        IsInitialized = false;
    }

    /// <summary>
    /// Called by a side after a user edit. It is ignored while a copy is running, because OnCopy
    /// recomputes dirty state itself at the end.
    /// </summary>
    private void OnUserInputChanged(ISideREMType sideREMType)
    {
        if (!_IsSupressingCopyAction)
        {
            HandleMeasurementIsDirty();
            HandleOptionsUserInputChanged(sideREMType);
        }
    }

    /// <summary>
    /// The side argument names the source ear: Right copies right to left, Left copies left to
    /// right. For any other value, from and to stay null and every helper below does nothing.
    /// </summary>
    private void OnCopy(EarSide side)
    {
        if (!_IsSupressingCopyAction)
        {
            // Set before any data moves, so callbacks raised by the target side while it is being
            // overwritten are ignored.
            _IsSupressingCopyAction = true;

            IRECDREUGSideViewModel from = null; IRECDREUGSideViewModel to = null;
            if (side == EarSide.Right) { from = RightRECDREUGSideViewModel; to = LeftRECDREUGSideViewModel; }
            else if (side == EarSide.Left) { from = LeftRECDREUGSideViewModel; to = RightRECDREUGSideViewModel; }

            HandleMeasurementCopy(from, to);
            HandleConditionCopy(from, to);
            HandleOptionsCopy(to);
            // Recomputed once, after all copying, so both dirty flags reflect the target's new
            // values.
            HandleMeasurementIsDirty();

            _IsSupressingCopyAction = false;
        }
    }

    /// <summary>
    /// An ear counts as dirty when at least one of its fields is non-null with non-blank text, or
    /// when a field is null. Example: right values "", "12" and left values "", "" give
    /// IsRightDirty true and IsLeftDirty false. If either list is missing or the counts differ,
    /// both flags keep their previous values.
    /// </summary>
    private void HandleMeasurementIsDirty()
    {
        if (CenterRECDREUGViewModel != null)
        {
            var countRight = RightRECDREUGSideViewModel?.MeasurementFieldsViewModel?.MeasurementFields?.Count;
            var countLeft = LeftRECDREUGSideViewModel?.MeasurementFieldsViewModel?.MeasurementFields?.Count;
            if (countRight != null && countRight == countLeft)
            {
                var isMeasuredValueRightEmpty = true; var IsMeasuredValueLeftEmpty = true;
                for (int i = 0; i < RightRECDREUGSideViewModel.MeasurementFieldsViewModel.MeasurementFields.Count; i++)
                {
                    var measurementFieldRight = RightRECDREUGSideViewModel.MeasurementFieldsViewModel.MeasurementFields[i];
                    var measurementFieldLeft = LeftRECDREUGSideViewModel.MeasurementFieldsViewModel.MeasurementFields[i];

                    isMeasuredValueRightEmpty &= measurementFieldRight != null && string.IsNullOrWhiteSpace(measurementFieldRight.MeasuredValue);
                    IsMeasuredValueLeftEmpty &= measurementFieldLeft != null && string.IsNullOrWhiteSpace(measurementFieldLeft.MeasuredValue);

                    // Once both ears are known to be non-empty, later fields cannot change either
                    // flag, so the loop stops early.
                    if (!isMeasuredValueRightEmpty && !IsMeasuredValueLeftEmpty)
                    {
                        break;
                    }
                }

                CenterRECDREUGViewModel.IsRightDirty = !isMeasuredValueRightEmpty;
                CenterRECDREUGViewModel.IsLeftDirty = !IsMeasuredValueLeftEmpty;
            }
        }
    }

    /// <summary>
    /// Fields are paired by list position, not by frequency, and nothing is copied unless both
    /// lists have the same count. Null entries on either side are skipped, and Update is called
    /// once after the whole loop.
    /// </summary>
    private void HandleMeasurementCopy(IRECDREUGSideViewModel fromSide, IRECDREUGSideViewModel toSide)
    {
        var fromMeasurements = fromSide?.MeasurementFieldsViewModel?.MeasurementFields;
        var toMeasurements = toSide?.MeasurementFieldsViewModel?.MeasurementFields;

        if (fromMeasurements != null && toMeasurements != null && fromMeasurements.Count == toMeasurements.Count)
        {
            for (int i = 0; i < fromMeasurements.Count; i++)
            {
                var from = fromMeasurements[i];
                var to = toMeasurements[i];

                if (from != null && to != null)
                {
                    to.MeasuredValue = from.MeasuredValue;
                }
            }
            toSide.MeasurementFieldsViewModel.Update();
        }
    }

    /// <summary>
    /// Selects the target entry whose Value equals the source's selected condition. If no entry
    /// matches, the target keeps its current selection.
    /// </summary>
    private void HandleConditionCopy(IRECDREUGSideViewModel fromSide, IRECDREUGSideViewModel toSide)
    {
        var toConditions = toSide?.ConditionsViewModel?.Conditions;

        if (fromSide?.ConditionsViewModel != null && toConditions != null)
        {
            Acoustic_Transform_Procedures condition = fromSide.ConditionsViewModel.SelectedCondition;

            foreach (var item in toConditions)
            {
                if (item != null && item.Value == condition)
                {
                    toSide.ConditionsViewModel.SelectedCondition = item.Value;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// After a copy the target is switched to using measured data, and its measurement date is
    /// refreshed.
    /// </summary>
    private void HandleOptionsCopy(IRECDREUGSideViewModel toSide)
    {
        if (toSide?.OptionsViewModel != null)
        {
            toSide.OptionsViewModel.UpdateMeasurementDate();
            toSide.OptionsViewModel.PediatricsUsedMeasurement = PediatricsUsedMeasurement.Measured;
        }
    }

    /// <summary>
    /// Refreshes the measurement date only on the ear that reported the edit. Nothing happens
    /// without a RegionContext or for a side value other than Right or Left.
    /// </summary>
    private void HandleOptionsUserInputChanged(ISideREMType sideREMType)
    {
        if (RegionContext != null && sideREMType != null)
        {
            IRECDREUGSideViewModel viewModel = null;
            if (sideREMType.Side == EarSide.Right) { viewModel = RightRECDREUGSideViewModel; }
            else if (sideREMType.Side == EarSide.Left) { viewModel = LeftRECDREUGSideViewModel; }

            if(viewModel != null)
            {
                viewModel.OptionsViewModel?.UpdateMeasurementDate();
            }
        }
    }
}
