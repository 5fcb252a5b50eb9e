/*
 * Manages one ear's REM panel, which owns child view models for a chart, measurement fields,
 * options and conditions. Initialize loads this ear's REM data into the shared region context,
 * then wires each child with the same SideREMType, the context and change callbacks. A value typed
 * into a field is mirrored onto the chart's measured curve and the region context; a dragged chart
 * point is written back into the matching field. Field edits also update the creation date, the
 * options and the owner's callback. A change of condition recomputes the estimated curve.
 * SideREMType and RegionContext must be assigned before Initialize.
 */
using Prism.Events;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class RECDREUGSideViewModel : BaseViewModel, IRECDREUGSideViewModel
    {
        public static class RunTimeStringIDs
        {
            public readonly static string RightEar = "7569";
            public readonly static string LeftEar = "7570";
        }

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        #region Properties

        public IPediatricsContext RegionContext { get; set; }

        private IChartViewModel _ChartViewModel;

        public IChartViewModel ChartViewModel
        {
            get { return _ChartViewModel; }
            set { SetProperty(ref _ChartViewModel, value); }
        }

        private IMeasurementFieldsViewModel _MeasurementFieldsViewModel;
        public IMeasurementFieldsViewModel MeasurementFieldsViewModel
        {
            get { return _MeasurementFieldsViewModel; }
            set { SetProperty(ref _MeasurementFieldsViewModel, value); }
        }

        private IOptionsViewModel _OptionsViewModel;
        public IOptionsViewModel OptionsViewModel
        {
            get { return _OptionsViewModel; }
            set { SetProperty(ref _OptionsViewModel, value); }
        }

        private IConditionsViewModel _ConditionsViewModel;
        public IConditionsViewModel ConditionsViewModel
        {
            get { return _ConditionsViewModel; }
            set { SetProperty(ref _ConditionsViewModel, value); }
        }

        private ISideREMType _SideREMType;

        public ISideREMType SideREMType
        {
            get { return _SideREMType; }
            set { SetProperty(ref _SideREMType, value); }
        }

        /// <summary>
        /// Set by the owning view model; invoked after every measurement field edit, carrying this
        /// side's SideREMType.
        /// </summary>
        public Action<ISideREMType> OnUserInputChanged { get; set; }

        private bool _IsNalNl3;

        public bool IsNalNl3
        {
            get { return _IsNalNl3; }
            set { SetProperty(ref _IsNalNl3, value); }
        }

        #endregion

        public RECDREUGSideViewModel() : this(null,
                                              null,
                                              null,
                                              null,
                                              null,
                                              null,
                                              null,
                                              null,
                                              null) { }

        public RECDREUGSideViewModel(IStringServiceManager stringServiceManager,
                                     ICyveZoDialogService cyvezoDialogService,
                                     IEventAggregator eventAggregator,
                                     IFittingAPIFittingRuleHandler fittingRuleHandler,
                                     IChartViewModel chartViewModel,
                                     IMeasurementFieldsViewModel measurementFieldsViewModel,
                                     IOptionsViewModel optionsViewModel,
                                     IConditionsViewModel conditionsViewModel,
                                     IFittingAPISessionPropertiesHandler sessionProperties) : base(stringServiceManager, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
            _FittingRuleHandler = fittingRuleHandler;
            _SessionProperties = sessionProperties;
            MeasurementFieldsViewModel = measurementFieldsViewModel;
            OptionsViewModel = optionsViewModel;
            ConditionsViewModel = conditionsViewModel;
            ChartViewModel = chartViewModel;
        }

        /// <summary>
        /// Runs only once until Dispose. REM data for this side's type and ear is stored in the
        /// region context first, so the child view models initialized next can use it.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                RegionContext.SetRealEarMeasurementData(_FittingRuleHandler.GetRealEarMeasurementData(SideREMType.RemDataType, SideREMType.Side));

                InitializeMeasurementFields();
                InitializeChartViewModel();
                InitializeOptions();
                InitializeConditions();

                // Set before IsNalNl3 is assigned, so UpdateIsDirty calls made from here on notify
                // the context.
                IsInitialized = true;
                IsNalNl3 = _SessionProperties.IsFittingRuleNAL_NL3();
            }
        }

        public override void Dispose()
        {
            ChartViewModel?.Dispose();
            OptionsViewModel?.Dispose();
            ConditionsViewModel?.Dispose();

            base.Dispose();

            IsInitialized = false;
        }

        /// <summary>
        /// The change callback is assigned after the child's Initialize returns, so it is not yet
        /// set while the child initializes.
        /// </summary>
        private void InitializeMeasurementFields()
        {
            if (MeasurementFieldsViewModel != null)
            {
                MeasurementFieldsViewModel.SideREMType = SideREMType;
                MeasurementFieldsViewModel.PediatricsContext = RegionContext;
                MeasurementFieldsViewModel.Initialize();
                MeasurementFieldsViewModel.OnMeasurementFieldChanged = OnMeasurementFieldValueChanged;
            }
        }

        private void InitializeChartViewModel()
        {
            if (ChartViewModel != null)
            {
                ChartViewModel.SideREMType = SideREMType;
                ChartViewModel.RegionContext = RegionContext;
                ChartViewModel.Initialize();
                ChartViewModel.OnChartCurvePointChanged = OnChartCurvePointChanged;
                ChartViewModel.OnChartCurvePointsChanged = OnChartCurvePointsChanged;
            }
        }

        /// <summary>
        /// Unlike the fields, the options callback is attached before Initialize. The final call
        /// only enables the measured option and does not switch to it, because the edit flag is
        /// false.
        /// </summary>
        private void InitializeOptions()
        {
            if (OptionsViewModel != null)
            {
                OptionsViewModel.SideREMType = SideREMType;
                OptionsViewModel.RegionContext = RegionContext;
                OptionsViewModel.OnOptionsChanged = OnOptionsChanged;
                OptionsViewModel.Initialize();

                UpdateOptionsViewModel();
            }
        }

        /// <summary>
        /// Computes the estimated curve right away, so the context has one before any condition
        /// change occurs.
        /// </summary>
        private void InitializeConditions()
        {
            if (ConditionsViewModel != null)
            {
                ConditionsViewModel.SideREMType = SideREMType;
                ConditionsViewModel.RegionContext = RegionContext;
                ConditionsViewModel.OnConditionsChanged = OnConditionsChanged;
                ConditionsViewModel.Initialize();

                UpdateEstimatedRealEarMeasurementCurve(ConditionsViewModel);
            }
        }

        /// <summary>
        /// Keeps the region context and the chart in line with one edited field, then updates
        /// options and dirty state. These last two steps run even when the field or the context is
        /// null.
        /// </summary>
        private void OnMeasurementFieldValueChanged(MeasurementFieldItemViewModel measurementField)
        {
            if (measurementField != null && RegionContext != null)
            {
                bool isEmpty = MeasurementFieldsViewModel?.IsEmpty() ?? false;

                // Clearing the last non-empty field resets the creation date to the minimum value;
                // any other edit stamps the current time. Example: emptying the only filled field
                // makes both conditions true, so the date becomes the minimum.
                DateTime dateTime = measurementField.HasNoValue() && isEmpty ? DateTimeOffset.MinValue.DateTime : DateTimeOffset.Now.DateTime;
                RegionContext.SetRealEarMeasurementCreationDate(dateTime, SideREMType);

                RegionContext.SynchronizeMeasuredPoint(SideREMType, measurementField.Frequency, measurementField.GetMeasuredValue());

                // Looks up the chart's current point at the same frequency. Together with the
                // field's value, that decides whether the point is removed, replaced or added.
                SynchronizeFieldAndPoint(measurementField, ChartViewModel.GetMeasuredPointByFrequency(measurementField.Frequency));

                OnUserInputChanged?.Invoke(SideREMType);
            }  

            UpdateOptionsViewModel(true);
            UpdateIsDirty();
        }

        /// <summary>
        /// Applies a batch of moved chart points one by one. A null or empty batch does nothing.
        /// </summary>
        private void OnChartCurvePointsChanged(IEnumerable<IPoint> points)
        {
            if (points != null && points.Any())
            {
                foreach (var point in points)
                {
                    OnChartCurvePointChanged(point);
                }
            }
        }

        private void OnChartCurvePointChanged(IPoint point)
        {
            if(point != null)
            {
                // Writes the point's intensity into the field with the same frequency, and then
                // records the point in the context.
                SynchronizeFieldAndPoint(point, MeasurementFieldsViewModel?.GetMeasurementFieldByFrequency(point.Frequency));

                RegionContext.SynchronizeMeasuredPoint(SideREMType, point.Frequency, point.Intensity);
            }      
        }

        /// <summary>
        /// Writes the field only when the point and the field report the same frequency. The
        /// intensity is stored as text through ToString.
        /// </summary>
        private void SynchronizeFieldAndPoint(IPoint point, MeasurementFieldItemViewModel measurementFieldItem)
        {
            if (point?.Frequency == measurementFieldItem?.Frequency)
            {
                measurementFieldItem.MeasuredValue = point.Intensity.ToString();
            }
        }

        /// <summary>
        /// Any options change is reported as a dirty-state change for this REM data type.
        /// </summary>
        private void OnOptionsChanged(IOptionsViewModel optionsViewModel, PropertyChangedEventArgs args)
        {
            if (optionsViewModel != null)
            {
                var pediatricsUsedMeasurement = OptionsViewModel.PediatricsUsedMeasurement;
            }

            UpdateIsDirty();
        }

        private void OnConditionsChanged(IConditionsViewModel conditionsViewModel, PropertyChangedEventArgs args)
        {
            UpdateEstimatedRealEarMeasurementCurve(conditionsViewModel);
            UpdateIsDirty();
        }

        /// <summary>
        /// Reads the selected condition from this side's own ConditionsViewModel, not from the
        /// argument. A missing SideREMType falls back to Unknown data on the left ear. A missing
        /// rule handler yields a null curve, which is still passed to the context.
        /// </summary>
        private void UpdateEstimatedRealEarMeasurementCurve(IConditionsViewModel conditionsViewModel)
        {
            if (conditionsViewModel != null)
            {
                var acoustic_Transform_Procedures = ConditionsViewModel.SelectedCondition;
                var remDataType = SideREMType?.RemDataType ?? RemDataType.Unknown;
                var ear = SideREMType?.Side ?? EarSide.Left;
                var estimatedRealEarMeasurementCurve = _FittingRuleHandler?.GetEstimatedRealEarMeasurementCurve(ear, remDataType, acoustic_Transform_Procedures);
                RegionContext.UpdateEstimatedRealEarMeasurementCurve(estimatedRealEarMeasurementCurve, SideREMType);
            }
        }

        /// <summary>
        /// The measured option is enabled when any field holds non-empty text. It is switched to
        /// Measured only when the change came from editing. Example: during initialization with
        /// saved values, the option is enabled but the stored choice is kept.
        /// </summary>
        private void UpdateOptionsViewModel(bool isChangeFromEditing = false)
        {
            if (MeasurementFieldsViewModel != null && OptionsViewModel != null)
            {
                var isMeasuredMeasurementEnabled = MeasurementFieldsViewModel.MeasurementFields.Any(m => !string.IsNullOrEmpty(m.MeasuredValue));
                OptionsViewModel.IsMeasuredMeasurementEnabled = isMeasuredMeasurementEnabled;
                if(isMeasuredMeasurementEnabled && isChangeFromEditing)
                {
                    OptionsViewModel.PediatricsUsedMeasurement = PediatricsUsedMeasurement.Measured;
                }
            }
        }

        /// <summary>
        /// A field with no value removes the chart point at its frequency. Otherwise the chart
        /// point is set to the field's value.
        /// </summary>
        private void SynchronizeFieldAndPoint(MeasurementFieldItemViewModel measurementFieldItem, IPoint point)
        {
            if (measurementFieldItem != null)
            {
                if (measurementFieldItem.HasNoValue())
                {
                    ChartViewModel.RemovePointFromMeasuredCurve(measurementFieldItem.Frequency);
                    return;
                }
                PutMeasuredValueInChart(point, measurementFieldItem.Frequency, measurementFieldItem.GetMeasuredValue());
            }
        }

        /// <summary>
        /// Replaces the point when the chart already has one at this frequency, and adds a new one
        /// otherwise.
        /// </summary>
        private void PutMeasuredValueInChart(IPoint point, short frequency, double value)
        {
            if (point != null)
            {
                ChartViewModel.ReplacePointToMeasuredCurve(frequency, value);
            }
            else
            {
                ChartViewModel.AddPointToMeasuredCurve(frequency, value);
            }
        }

        /// <summary>
        /// Skipped until Initialize has marked the view model as initialized, so the setup work in
        /// Initialize does not report this side as dirty.
        /// </summary>
        private void UpdateIsDirty()
        {
            if (IsInitialized && RegionContext != null)
            {
                RegionContext.NotifyIsDirtyChanged(SideREMType.RemDataType);
            }
        }
    }
}
