using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    /// <summary>
    /// Offers the acoustic transform procedures that the preferences list for this side's REM type
    /// (RECD or REUG). It writes the chosen one, with a creation date, back to the pediatrics
    /// context.
    /// </summary>
    public class ConditionsViewModel : BaseViewModel, IConditionsViewModel
    {
        #region RunTimeStringIDs

        private static class RunTimeStringIDs
        {
            public const string MeasurementCondition = "10158";
        }

        #endregion RunTimeStringIDs

        #region Fields
        private readonly IPreferenceService _PreferenceService;
        private ISideREMType _SideREMType;
        private System.Collections.ObjectModel.ObservableCollection<ConditionItemViewModel> _Conditions;
        private Acoustic_Transform_Procedures _SelectedCondition;

        #endregion Fields

        #region Properties

        public Action<IConditionsViewModel, PropertyChangedEventArgs> OnConditionsChanged { get; set; }

        /// <inheritdoc />
        public IPediatricsContext RegionContext { get; set; }

        public ISideREMType SideREMType
        {
            get => _SideREMType;
            set => SetProperty(ref _SideREMType, value);
        }

        public System.Collections.ObjectModel.ObservableCollection<ConditionItemViewModel> Conditions
        {
            get { return _Conditions; }
            private set { SetProperty(ref _Conditions, value); }
        }

        public Acoustic_Transform_Procedures SelectedCondition
        {
            get { return _SelectedCondition; }
            set { SetProperty(ref _SelectedCondition, value); }
        }

        #endregion Properties

        #region Constructors

        public ConditionsViewModel()
            : this(null, null, null)
        {
        }
        public ConditionsViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IPreferenceService preferenceService)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _PreferenceService = preferenceService;
        }

        #endregion Constructors

        #region Methods

        #region Public Methods

        /// <summary>
        /// Conditions are built before the selection. IsInitialized is set last, so the initial
        /// SelectedCondition assignment neither writes to the context nor raises
        /// OnConditionsChanged.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                InitializeConditions();
                InitializeSelectedCondition();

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

        /// <summary>
        /// After initialization, each selection change stores the date first and then the condition
        /// for this side, and only then notifies. DateTimeOffset.Now.DateTime is local clock time
        /// with the offset dropped.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (IsInitialized)
            {
                switch (args.PropertyName)
                {
                    case nameof(SelectedCondition):
                        if (RegionContext != null)
                        {
                            RegionContext.SetRealEarMeasurementCreationDate(DateTimeOffset.Now.DateTime, SideREMType);
                            RegionContext.SetRealEarMeasurementCondition(SelectedCondition, SideREMType);
                        }
                        OnConditionsChanged?.Invoke(this, args);
                        break;
                }
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Preference order is kept and null entries are skipped. Any other REM type, or missing
        /// preferences, leaves Conditions null rather than empty.
        /// </summary>
        private void InitializeConditions()
        {
            #region Get Acoustic ransform procedures from the preferences for RECD or REUG
            IList<Tuple<Acoustic_Transform_Procedures, string>> procedures = new List<Tuple<Acoustic_Transform_Procedures, string>>();

            if (SideREMType?.RemDataType == RemDataType.RECD)
            {
                var atp = _PreferenceService?.PediatricsPreferences?.PreferenceRECDInputs?.AcousticTransformProcedures;
                if (atp != null)
                {
                    foreach (var item in atp)
                    {
                        if (item != null)
                        {
                            procedures.Add(Tuple.Create(item.AcousticTransformProcedure, item.StringID));
                        }
                    }
                }
            }
            else if (SideREMType?.RemDataType == RemDataType.REUG)
            {
                var atp = _PreferenceService?.PediatricsPreferences?.PreferenceREUGInputs?.AcousticTransformProcedures;
                if (atp != null)
                {
                    foreach (var item in atp)
                    {
                        if (item != null)
                        {
                            procedures.Add(Tuple.Create(item.AcousticTransformProcedure, item.StringID));
                        }
                    }
                }
            }
            #endregion

            #region Initialize Conditons list
            var list = new List<ConditionItemViewModel>();
            if (procedures != null && procedures.Count > 0)
            {
                foreach (var item in procedures)
                {
                    // Item2 is a string ID, resolved to the display text here.
                    var conditionName = GetString(item.Item2);
                    var condition = item.Item1;
                    var conditionViewModel = new ConditionItemViewModel(condition, conditionName);
                    list.Add(conditionViewModel);
                }
            }
            Conditions = list.Count > 0 ? new(list) : null;

            #endregion
           
        }

        /// <summary>
        /// A condition stored in the context takes priority. When it is None, the preference
        /// default for RECD or REUG is used, then a fixed fallback (short canal for RECD, long
        /// canal for REUG). Other types stay None. The result does not have to appear in
        /// Conditions.
        /// </summary>
        private void InitializeSelectedCondition()
        {
            #region Initialize Selected Condition
            var conditionType = RegionContext?.GetRealEarMeasurementCondition(SideREMType) ?? Acoustic_Transform_Procedures.None;
            if (SideREMType?.RemDataType == RemDataType.RECD && conditionType == Acoustic_Transform_Procedures.None)
            {
                conditionType = _PreferenceService?.PediatricsPreferences?.PreferenceRECDInputs?.DefaultAcousticTransformProcedure ?? Acoustic_Transform_Procedures.AverageEar_ShortCanal;
            }
            if (SideREMType?.RemDataType == RemDataType.REUG && conditionType == Acoustic_Transform_Procedures.None)
            {
                conditionType = _PreferenceService?.PediatricsPreferences?.PreferenceREUGInputs?.DefaultAcousticTransformProcedure ?? Acoustic_Transform_Procedures.AverageEar_LongCanal;
            }

            SelectedCondition = conditionType;
            #endregion
        }
        #endregion Private Methods
        #endregion Methods
    }
}
