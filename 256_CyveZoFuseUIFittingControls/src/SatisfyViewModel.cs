/*
 * Exposes one ear side's Satisfy settings (enabled flag, progress slider value, duration label and
 * which gain curves to show), read from the session's active product for that side, and keeps them
 * in step in both directions. The constructor validates its inputs, subscribes to the product and
 * its two Satisfy features, then seeds the bound values. Feature and product change events flow
 * into the bound properties. The slider command writes the local progress back into the progress
 * feature and, when allowed, recalculates gains and commits. Listeners learn of display or
 * progress changes through SatisfyStateChanged, which carries a name from PropertyNames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using System.Windows.Input;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.FittingControls
{
    public  class SatisfyViewModel: BaseNotifyViewModel
    {
        private ISession _Session;
        private Dictionary<ObjectName, SatisfySelectedDisplayCurves> _SatisfyDisplayStateList;
        private IStringServiceManager _StringServiceManager;
        private ObjectName _SatifyDurationLabel;
        private SatisfySelectedDisplayCurves _SelectedSatisfyDisplay;
        private int? _SatisfyProgressValue;
        private ArgumentValidator _Validator = new ArgumentValidator();
        private bool _IsSatisfyEnabled;

        /// <summary>
        /// Raised with PropertyNames.SatisfyState when the curve display is set, and with
        /// PropertyNames.SatisfyProgressValue after a slider-driven progress change.
        /// </summary>
        public event Action<string> SatisfyStateChanged;

        public SatisfyViewModel(ISession session, IStringServiceManager stringServiceManager, EarSide side)
            : base(stringServiceManager)
        {
            _Validator.VerifyParamsNonNull(session, stringServiceManager);
            _Validator.VerifySingleEarSide(side);

            _Session = session;
            _StringServiceManager = stringServiceManager;
            // Side must be set before the handler and initialisation calls below, because every
            // product lookup goes through the session by Side.
            Side = side;
            // The command parameter is ignored; each slider change runs the same progress push.
            SliderValueChangedCommand = new DelegateCommand((p) => SatisfyProgressChanged());
            AssignHandlersForSatisfyFeatures();
            AddStrings(typeof(LocalConstants));            
            InitializeSatisfy();
        }

        #region Properties

        /// <summary>
        /// Stays false after construction when no product is active for the side. Otherwise it is
        /// false only while OnSatisfyFeaturePropertyChanged is applying device-side values. This
        /// class only writes it.
        /// </summary>
        internal bool CanNotifySatisfyChanged { get; set; }

        /// <summary>
        /// Queried afresh on every access, so it and the features looked up from it follow
        /// whichever product the session reports as active at that moment.
        /// </summary>
        private ActiveProduct _ActiveProduct
        {
            get { return _Session.GetActiveProduct(Side); }
        }

        private IFeature _SatisfyProgress
        {
            get
            {
                if (_ActiveProduct == null || _ActiveProduct.HIFeatures.ContainsKey(LocalConstants.SatisfyProgress) == false)
                    return null;

                return _ActiveProduct.HIFeatures[LocalConstants.SatisfyProgress];
            }
        }

        /// <summary>
        /// Unlike _SatisfyProgress, this indexes without a ContainsKey check, relying on the
        /// feature being present whenever the product reports Satisfy as available.
        /// </summary>
        private IFeature _SatisfyEnabled
        {
            get
            {
                if (_ActiveProduct == null || _ActiveProduct.IsSatisfyAvailable == false)
                    return null;

                return _ActiveProduct.HIFeatures[LocalConstants.SatisfyEnabled];
            }
        }

        public EarSide Side { get; set; }

        public DelegateCommand SliderValueChangedCommand { get; set; }

        public ObjectName SatisfyDurationLabel
        {
            get
            {
                // Lazily copied from the product on first read. Once non-null, it is only replaced
                // through the setter, for example from OnActiveProductPropertyChanged.
                if (_ActiveProduct != null && _SatifyDurationLabel == null)
                {
                    _SatifyDurationLabel = _ActiveProduct.SatisfyDurationPeriodText;
                }

                return _SatifyDurationLabel;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SatifyDurationLabel, value, () => SatisfyDurationLabel);
            }
        }

        public Dictionary<ObjectName, SatisfySelectedDisplayCurves> SatisfyDisplayStateList
        {
            get
            {
                // Built once on first access, so the localized keys reflect the strings returned
                // at that time.
                if (_SatisfyDisplayStateList == null)
                {
                    _SatisfyDisplayStateList = new Dictionary<ObjectName, SatisfySelectedDisplayCurves>
                                                {
                                                    {_StringServiceManager.GetString(LocalConstants.CurrentGains), SatisfySelectedDisplayCurves.Current},
                                                    {_StringServiceManager.GetString(LocalConstants.EndGains), SatisfySelectedDisplayCurves.End}
                                                };
                }

                return _SatisfyDisplayStateList;
            }
        }

        public int? SatisfyProgressValue
        {
            get
            {
                // A null backing value triggers a fresh read from the product. Setting null
                // therefore makes the next read fall back to the product's progress.
                if (!_SatisfyProgressValue.HasValue && _ActiveProduct != null)
                {
                    _SatisfyProgressValue = _ActiveProduct.SatisfyProgress;
                }
                return _SatisfyProgressValue;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SatisfyProgressValue, value, () => SatisfyProgressValue);
            }
        }

        public bool IsSatisfyEnabled
        {
            get { return _IsSatisfyEnabled; }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _IsSatisfyEnabled, value, () => IsSatisfyEnabled);
            }
        }

        public SatisfySelectedDisplayCurves SelectedSatisfyDisplay
        {
            get { return _SelectedSatisfyDisplay; }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SelectedSatisfyDisplay, value, () => SelectedSatisfyDisplay);
                // Raised on every set, unconditionally, after the property notification.
                RaiseSatisfyStateChanged(PropertyNames.SatisfyState);
            }
        }

        #endregion

        #region Methods

        private void InitializeSatisfy()
        {
            if(_ActiveProduct != null)
            {
                this.IsSatisfyEnabled = _ActiveProduct.IsSatisfyEnabled;
                this.SatisfyProgressValue = _ActiveProduct.SatisfyProgress;
                // Written to the backing field directly, so construction raises no
                // SatisfyStateChanged event.
                _SelectedSatisfyDisplay = _ActiveProduct.SelectedSatisfyCurves;
                CanNotifySatisfyChanged = true;

            }
        }

        private void SatisfyProgressChanged()
        {
            // Slider moves are ignored when no product is active or it reports Satisfy as
            // unavailable.
            if (_ActiveProduct != null && _ActiveProduct.IsSatisfyAvailable)
            {
                HandleSatisfyProgressChange();
                this.RaiseSatisfyStateChanged(PropertyNames.SatisfyProgressValue);
            }
        }

        private void RaiseSatisfyStateChanged(string propertyName)
        {
            if (SatisfyStateChanged != null)
                SatisfyStateChanged(propertyName);
        }

        private void AssignHandlersForSatisfyFeatures()
        {
            // Both features are looked up through the current product. A feature missing from the
            // product simply gets no subscription.
            if(_SatisfyEnabled != null)
                _SatisfyEnabled.PropertyChanged += OnSatisfyFeaturePropertyChanged;

            if(_SatisfyProgress != null)
                _SatisfyProgress.PropertyChanged += OnSatisfyFeaturePropertyChanged;

            if(_ActiveProduct != null)
                _ActiveProduct.PropertyChanged += OnActiveProductPropertyChanged;
        }

        private void UnAssignHandlersForSatisfyFeatures()
        {
            if(_SatisfyEnabled != null)
                _SatisfyEnabled.PropertyChanged -= OnSatisfyFeaturePropertyChanged;

            if (_SatisfyProgress != null)
                _SatisfyProgress.PropertyChanged -= OnSatisfyFeaturePropertyChanged;

            if(_ActiveProduct != null)
                _ActiveProduct.PropertyChanged -= OnActiveProductPropertyChanged;
        }

        private void OnActiveProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case LocalConstants.SatisfyDurationPeriodText:
                    this.SatisfyDurationLabel = _ActiveProduct.SatisfyDurationPeriodText;
                    break;
                case LocalConstants.CurrentProgram:
                    // Any other product property name falls through the switch and is ignored.
                    this.IsSatisfyEnabled = _ActiveProduct.IsSatisfyEnabled && _ActiveProduct.CurrentProgram != null; //Changing the program will trigger this property changed event prior to the event notifying the IsSatisfyEnabled change. Hence the redundancy
                    break;
            }
        }

        private void OnSatisfyFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var feature = sender as IFeature;

            try
            {
                CanNotifySatisfyChanged = false;

                if (feature != null)
                {
                    // The sender is matched against the feature instances currently held by the
                    // product, so events from an earlier product's features match neither branch.
                    if (feature.Equals(_SatisfyEnabled))
                    {
                        // Assumes the enabled feature's Value holds a bool. Turning Satisfy on or
                        // off also refreshes the displayed curves and progress from the product.
                        this.IsSatisfyEnabled = (bool)feature.Value;
                        this.SelectedSatisfyDisplay = _ActiveProduct.SelectedSatisfyCurves;
                        this.SatisfyProgressValue = _ActiveProduct.SatisfyProgress;
                    }
                    else if (feature.Equals(_SatisfyProgress))
                    {
                        int progress = (int)feature.Value;

                        // Skips redundant notifications. For example, a feature value of 40 with
                        // SatisfyProgressValue already 40 leaves the property untouched.
                        if (this.SatisfyProgressValue != progress)
                            this.SatisfyProgressValue = (int)feature.Value;
                    }
                }
            }
            finally
            {
                // Restored in finally so an exception from a cast or setter cannot leave
                // notifications suppressed.
                CanNotifySatisfyChanged = true;
            }
        }

        public void HandleSatisfyProgressChange()
        {
            if (_ActiveProduct != null)
            {
                try
                {
                    // Handlers are detached first so that writing the feature value below does not
                    // re-enter OnSatisfyFeaturePropertyChanged and overwrite the slider value.
                    // They are reattached in finally even if the commit throws.
                    UnAssignHandlersForSatisfyFeatures();
                    if (_SatisfyProgress != null)
                        _SatisfyProgress.Value = _SatisfyProgressValue;

                    // A full recalculation and commit happen only outside host loading and ADL
                    // reading, and only while Satisfy is enabled on the product.
                    if (_Session.IsLoadingFromHost == false && _Session.IsReadingADL == false && _ActiveProduct.IsSatisfyEnabled)
                    {
                        RecalculateAndCommitSatisfyProgressForCurrentProgram();                        
                    }
                    else if (Domain.Session.Instance.IsLoadingFromHost)
                    {
                        _ActiveProduct.FrameWorkController.CommitSatisfyProgress(Side); //fake commit so the EndGains evaluation can be completed
                    }
                }
                finally
                {
                    AssignHandlersForSatisfyFeatures();
                }
            }
        }

        /// <summary>
        /// Does nothing when the product has no current program.
        /// </summary>
        private void RecalculateAndCommitSatisfyProgressForCurrentProgram()
        {
            if (_ActiveProduct != null)
            {
                IProgram program = _ActiveProduct.CurrentProgram;

                if (program != null)
                {
                    // The wait cursor covers both the gain recalculation and the commit.
                    using (new OverrideCursor(Cursors.Wait))
                    {
                        Logger.LogTimeStudyStart("RecalculatingGains");
                        // Gains are recalculated for the current curves before the commit, and
                        // only that call is wrapped by the time-study log entries.
                        program.ForceToReCalculateGains(SatisfyCurves.Current);
                        Logger.LogTimeStudyEnd("RecalculatingGains", "RecalculatingGains Time");
                        _ActiveProduct.FrameWorkController.CommitSatisfyProgress(Side);
                    }
                }
            }
        }

        #endregion

        #region Clean

        /// <summary>
        /// Detaches the feature and product subscriptions and drops the slider command so this view
        /// model no longer reacts to device changes.
        /// </summary>
        protected override void ClearResourses()
        {
            base.ClearResourses();
            UnAssignHandlersForSatisfyFeatures();
            SliderValueChangedCommand = null;
        }
        #endregion

        /// <summary>
        /// The first two values are keys into the product's HIFeatures. The numeric strings are
        /// keys passed to the string service. The last two match product property names seen in
        /// change events.
        /// </summary>
        private static class LocalConstants
        {
            public const string SatisfyEnabled = "Satisfy.Enabled";
            public const string SatisfyProgress = "Satisfy.Progress";
            public const string AcceptanceManagerProgress = "7990";
            public const string Percentage = "7995";
            public const string Separator = "7996";
            public const string CurrentGains = "7988"; 
            public const string EndGains = "7989";
            public const string A = "7986";
            public const string B = "7987";

            public const string SatisfyDurationPeriodText = "SatisfyDurationPeriodText";
            public const string CurrentProgram = "CurrentProgram";
        }        

        /// <summary>
        /// Values passed to SatisfyStateChanged subscribers to say what changed.
        /// </summary>
        public static class PropertyNames
        {
            public const string SatisfyState = "SatisfyState";
            public const string SatisfyProgressValue = "SatisfyProgressValue";
        }
    }
}
