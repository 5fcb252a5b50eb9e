/*
 * Holds one side's options for pediatric real-ear measurement: which measurement is used, whether
 * the measured one may be chosen, and the stored measurement's date. RegionContext and SideREMType
 * must be set before Initialize, which reads that side's used measurement and creation date from
 * the context. Afterwards each reported change of PediatricsUsedMeasurement is written back to the
 * context and passed to OnOptionsChanged. Disabling the measured option forces the choice back to
 * Predicted.
 */
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System;
using System.ComponentModel;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class OptionsViewModel : BaseViewModel, IOptionsViewModel
    {
        ISideREMType _SideREMType;
        PediatricsUsedMeasurement _PediatricsUsedMeasurement;
        DateTime? _MeasurementDate;
        bool _IsMeasuredMeasurementEnabled;

        /// <summary>
        /// Invoked only for changes of PediatricsUsedMeasurement, with this view model and the
        /// event args.
        /// </summary>
        public Action<IOptionsViewModel, PropertyChangedEventArgs> OnOptionsChanged { get; set; }
        public IPediatricsContext RegionContext { get; set; }

        public ISideREMType SideREMType
        {
            get => _SideREMType;
            set => SetProperty(ref _SideREMType, value);
        }

        public PediatricsUsedMeasurement PediatricsUsedMeasurement
        {
            get => _PediatricsUsedMeasurement;
            set => SetProperty(ref _PediatricsUsedMeasurement, value);
        }

        public DateTime? MeasurementDate
        {
            get => _MeasurementDate;
            // Only UpdateMeasurementDate assigns this; null means there is no measurement date.
            private set => SetProperty(ref _MeasurementDate, value);
        }

        public bool IsMeasuredMeasurementEnabled
        {
            get => _IsMeasuredMeasurementEnabled;
            set => SetProperty(ref _IsMeasuredMeasurementEnabled, value);
        }


        #region RunTimeStrings

        /// <summary>
        /// String IDs added to the view model's strings by AddStrings during Initialize.
        /// </summary>
        static class RunTimeStringIDs
        {
            public const string RECDPredictionMeasurement = "10139";
            public const string RECDEnteredMeasurement = "10140";
            public const string REUGPredictionMeasurement = "10141";
            public const string REUGEnteredMeasurement = "10142";
            public const string PredictedMeasurement = "10143";
            public const string MeasuredMeasurement = "10144";
            public const string MeasurementUsed = "10145";
        }
        #endregion RunTimeStrings

        public OptionsViewModel(IStringServiceManager stringServiceManager,ICyveZoDialogService cyvezoDialogService) : base(stringServiceManager, cyvezoDialogService) { }

        public override void Initialize()
        {
            // Repeat calls do nothing; Dispose clears the flag so a later call initializes again.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));
                // With no context the null result falls back to default, so the cast yields the
                // enum's default value.
                PediatricsUsedMeasurement = (PediatricsUsedMeasurement)(RegionContext?.GetRealEarUsedMeasurement(SideREMType) ?? default);
                UpdateMeasurementDate();
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                IsInitialized = false;
                base.Dispose();
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(PediatricsUsedMeasurement))
            {
                RegionContext?.SetRealEarUsedMeasurement(PediatricsUsedMeasurement, SideREMType);
                OnOptionsChanged?.Invoke(this, args);
            }

            // The assignment below goes back through the property setter, so a reported change
            // also reaches the branch above and updates the context.
            if(args.PropertyName == nameof(IsMeasuredMeasurementEnabled) && IsMeasuredMeasurementEnabled == false)
            {
                PediatricsUsedMeasurement = PediatricsUsedMeasurement.Predicted;
            }
        }

        public void UpdateMeasurementDate()
        {
            var date = RegionContext?.GetRealEarMeasurementCreationDate(SideREMType) ?? default;
            // Without a context the fallback is default, which matches this minimum date, so
            // MeasurementDate becomes null as for a stored minimum date.
            if (date != DateTimeOffset.MinValue.Date)
            {
                MeasurementDate = date;
            } else
            {
                MeasurementDate = null;
            }
        }
    }
}
