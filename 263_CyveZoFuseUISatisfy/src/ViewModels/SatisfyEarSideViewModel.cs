using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.SatisfyServiceImpl;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Satisfy.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.Satisfy.ViewModels
{
    /// <summary>
    /// One ear of the Satisfy dialog over the Satisfy service: adaptation on or off, its duration and
    /// average daily wear, preserved fine tuning and synchronized progress, and the adaptation time left
    /// (in hours of use, shown as months, weeks and days). Each change is reported to the main view model
    /// (true when switching adaptation on or off, so it weighs the sync option again); linked, a change is
    /// made on the other ear too. Save writes the ear's choices to the instruments.
    /// </summary>
    public class SatisfyEarSideViewModel : BaseNotifyViewModel
    {
        private readonly ISatisfyService _SatisfyService;
        private readonly EarSide _Side;
        private readonly Action<bool> _OnChanged;
        private bool _IsOn;
        private bool _IsSyncProgress;
        private bool _PreserveFineTuning;
        private bool _IsChanged;
        private SatisfyDuration _SelectedDuration;
        private SatisfyPerDay _SelectedAverageDailyWear;
        private double _UIRemainingDuration;
        private EstimatedRemainingTime _RemainingTime;

        public SatisfyEarSideViewModel(ISession session, IStringServiceManager stringService, EarSide side, Action<bool> onChanged)
            : base(stringService)
        {
            _Side = side;
            _OnChanged = onChanged;
            _SatisfyService = new SatisfyService(session);

            Durations = Enum.GetValues(typeof(SatisfyDurationDays)).Cast<SatisfyDurationDays>()
                .Select(d => new SatisfyDuration(d, d.ToObjectName(stringService))).ToList();
            AverageDailyWears = Enum.GetValues(typeof(SatisfyPerDayHours)).Cast<SatisfyPerDayHours>()
                .Select(h => new SatisfyPerDay(h, h.ToObjectName(stringService))).ToList();

            var activeProduct = side == EarSide.LEFT_EAR ? session.ActiveProductLeft : session.ActiveProductRight;
            IsSatisfyAvailable = _SatisfyService.IsSatisfyAvailable(side);
            IsE2EOn = activeProduct != null && activeProduct.IsE2EAvailable() && activeProduct.IsE2EEnabled();
            IsInitialized = _SatisfyService.IsSatisfyEnabled(side);
            _IsOn = IsInitialized;
            _IsSyncProgress = IsSatisfyAvailable && _SatisfyService.GetSatisfySynch(side);

            short days = _SatisfyService.GetSatisfyDurationPeriod(side);
            short hours = _SatisfyService.GetSatisfyPerDayHours(side);
            _SelectedDuration = Durations.FirstOrDefault(d => (short)d.Duration == days)
                ?? Durations.First(d => d.Duration == _SatisfyService.DefaultDurationPeriod);
            _SelectedAverageDailyWear = AverageDailyWears.FirstOrDefault(h => (short)h.AverageUseTime == hours)
                ?? AverageDailyWears.First(h => h.AverageUseTime == _SatisfyService.DefaultPerDayHours);

            SetUIRemainingTime();
        }

        public SatisfyEarSideViewModel OtherSideViewModel { get; set; }

        public bool UILinked { get; set; }

        public bool IsSatisfyAvailable { get; private set; }

        /// <summary>
        /// The ear's instruments talk to each other (ear-to-ear on), so their progress can be kept together.
        /// </summary>
        public bool IsE2EOn { get; private set; }

        /// <summary>
        /// Adaptation was already running on this ear when the dialog opened.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public List<SatisfyDuration> Durations { get; private set; }

        public List<SatisfyPerDay> AverageDailyWears { get; private set; }

        public bool IsOn
        {
            get { return _IsOn; }
            set
            {
                if (ChangeAndNotifyPropertyChanged(ref _IsOn, value, () => IsOn))
                {
                    OnChanged(true, other => other.IsOn = value);
                }
            }
        }

        public SatisfyDuration SelectedDuration
        {
            get { return _SelectedDuration; }
            set
            {
                if (value != null && ChangeAndNotifyPropertyChanged(ref _SelectedDuration, value, () => SelectedDuration))
                {
                    SetUIRemainingTime();
                    OnChanged(false, other => other.SelectedDuration = other.Durations.First(d => d.Duration == value.Duration));
                }
            }
        }

        public SatisfyPerDay SelectedAverageDailyWear
        {
            get { return _SelectedAverageDailyWear; }
            set
            {
                if (value != null && ChangeAndNotifyPropertyChanged(ref _SelectedAverageDailyWear, value, () => SelectedAverageDailyWear))
                {
                    SetUIRemainingTime();
                    OnChanged(false, other => other.SelectedAverageDailyWear = other.AverageDailyWears.First(h => h.AverageUseTime == value.AverageUseTime));
                }
            }
        }

        public bool PreserveFineTuning
        {
            get { return _PreserveFineTuning; }
            set
            {
                if (ChangeAndNotifyPropertyChanged(ref _PreserveFineTuning, value, () => PreserveFineTuning))
                {
                    OnChanged(false, other => other.PreserveFineTuning = value);
                }
            }
        }

        public bool IsSyncProgress
        {
            get { return _IsSyncProgress; }
            set
            {
                if (ChangeAndNotifyPropertyChanged(ref _IsSyncProgress, value, () => IsSyncProgress))
                {
                    _IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Hours of use left: what the instruments have still to go of a running adaptation, else the
        /// whole duration at the chosen daily wear.
        /// </summary>
        public double UIRemainingDuration
        {
            get { return _UIRemainingDuration; }
        }

        public EstimatedRemainingTime RemainingTime
        {
            get { return _RemainingTime; }
        }

        /// <summary>
        /// Works the time left out again from this ear's own settings.
        /// </summary>
        public void SetUIRemainingTime()
        {
            double hours = IsInitialized && IsOn
                ? _SatisfyService.GetSatisfyRemainingDuration(_Side)
                : (short)SelectedDuration.Duration * (short)SelectedAverageDailyWear.AverageUseTime;
            SetRemainingTime(hours);
        }

        /// <summary>
        /// Takes the other ear's time left and daily wear (synchronized progress); a new adaptation takes
        /// the duration that lasts that long at that wear.
        /// </summary>
        public void SetUIRemainingTime(double remainingHours, SatisfyPerDay averageDailyWear)
        {
            ChangeAndNotifyPropertyChanged(ref _SelectedAverageDailyWear, AverageDailyWears.First(h => h.AverageUseTime == averageDailyWear.AverageUseTime), () => SelectedAverageDailyWear);
            ChangeAndNotifyPropertyChanged(ref _SelectedDuration, Durations.FirstOrDefault(d => (short)d.Duration * (short)averageDailyWear.AverageUseTime == remainingHours) ?? _SelectedDuration, () => SelectedDuration);
            _IsChanged = true;
            SetRemainingTime(remainingHours);
        }

        /// <summary>
        /// Writes a changed ear to its instruments: adaptation started (or its settings written again)
        /// with the chosen duration, wear, fine tuning and sync, or stopped.
        /// </summary>
        public void Save()
        {
            if (!IsSatisfyAvailable || !_IsChanged)
            {
                return;
            }

            if (IsOn)
            {
                _SatisfyService.SatisfyDurationPeriod = (short)SelectedDuration.Duration;
                _SatisfyService.SatisfyPerDay = (short)SelectedAverageDailyWear.AverageUseTime;
                _SatisfyService.IsPreserveFineTuning = PreserveFineTuning;
                _SatisfyService.IsSynchEnabled = IsSyncProgress;
                _SatisfyService.EnableSatisfy(_Side);
            }
            else if (_SatisfyService.IsSatisfyEnabled(_Side))
            {
                _SatisfyService.DisableSatisfy(_Side);
            }

            _IsChanged = false;
        }

        private void SetRemainingTime(double hours)
        {
            ChangeAndNotifyPropertyChanged(ref _UIRemainingDuration, hours, () => UIRemainingDuration);
            ChangeAndNotifyPropertyChanged(ref _RemainingTime, RemainingTimeEstimator.GetRemainingTime(hours, SelectedAverageDailyWear), () => RemainingTime, true);
        }

        private void OnChanged(bool processSync, Action<SatisfyEarSideViewModel> onOtherSide)
        {
            _IsChanged = true;
            if (UILinked && OtherSideViewModel != null && OtherSideViewModel.IsSatisfyAvailable)
            {
                onOtherSide(OtherSideViewModel);
            }

            _OnChanged?.Invoke(processSync);
        }
    }
}
