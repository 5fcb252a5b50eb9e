/*
 * Drives one ear side's noise tracker screen: a preset selector plus a row of classifier sliders
 * whose values go to the fitting program as one integer array. InitializeAsync first checks that
 * the side is active. It then builds the preset and sliders either from the live program through
 * the features handler, or from DummyUIProgram when a dummy program is active. The selected preset
 * decides the mode: the per-environment preset makes the sliders editable and loads them from the
 * program's reset values, while any other preset locks them at a fixed number for that preset.
 * HandleNoiseTrackerChanged repeats that decision when the preset changes,
 * ChangeFrameworkClassifier pushes slider values back, and ReturnToOriginalValues restores what
 * was captured at initialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Fitting;

namespace CyveZo.Fuse2.AdvancedFeatures.Models
{
    public sealed class NoiseTrackerSoloSideModel : BaseViewModel
    {
        /// <summary>
        /// Source of features when a dummy program is active; InitializeDummyNoiseTracker,
        /// InitializeDummyClassifiers and ChangeFrameworkClassifier read its Features, so it must
        /// be assigned before InitializeAsync runs in that mode.
        /// </summary>
        private IDummyUIProgram _DummyUIProgram;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        /// <summary>
        /// Preset captured when the noise tracker is built; ReturnToOriginalValues writes it back
        /// to the program if the preset has since changed.
        /// </summary>
        private IFeatureValue _OriginalNoiseTrackerValue;
        /// <summary>
        /// Set from the constructor and read only in InitializeAsync, where a true value makes a
        /// per-environment start reset the sliders to the program's reset values.
        /// </summary>
        private readonly bool _IsClassifiersChangedOutside;
        /// <summary>
        /// Read from the TSGEnabled feature in InitializeNoiseTracker; it stays false on the dummy
        /// path, which keeps IsTsgEditingRestricted false there.
        /// </summary>
        private bool _IsTsgEnabled;

        private ObjectName _NaText;
        private EarSide _Side;
        private bool _IsAvailable;
        private bool _IsTsgEditingRestricted;
        private bool _IsEnabled;
        private bool _IsResetEnabled;
        private bool _IsSupported;
        /// <summary>
        /// Preset selector; stays null when the live program has no noise tracker feature.
        /// </summary>
        private SingleSideComboFeature _NoiseTracker;
        /// <summary>
        /// Sliders in the same order as the classifier array; null until a classifier list is
        /// built, which several methods check before doing anything.
        /// </summary>
        private ObservableCollection<SingleSideClassifierFeature> _PNRNoiseReductions;
        private bool _IsSimulatedSideWhileOneSideIsConnected;
        private bool _IsOffLabelVisible;
        private bool _IsMildLabelVisible;
        private bool _IsMediumLabelVisible;
        private bool _IsStrongLabelVisible;
        private bool _IsVeryStrongLabelVisible;

        public IDummyUIProgram DummyUIProgram
        {
            get { return _DummyUIProgram; }
            set { _DummyUIProgram = value; }
        }

        public ObjectName NAText
        {
            get { return _NaText; }
            set { SetProperty(ref _NaText, value); }
        }

        public EarSide Side
        {
            get { return _Side; }
            set { SetProperty(ref _Side, value); }
        }

        public bool IsAvailable
        {
            get { return _IsAvailable; }
            set { SetProperty(ref _IsAvailable, value); }
        }

        /// <summary>
        /// Reports true only when TSG is enabled and the session restricts editing; the stored flag
        /// alone is ignored.
        /// </summary>
        public bool IsTsgEditingRestricted
        {
            get { return _IsTsgEnabled && _IsTsgEditingRestricted; }
            set
            {
                // IsEnabled is computed from this property, so the view is told to re-read it
                // whenever the stored flag actually changes.
                if (SetProperty(ref _IsTsgEditingRestricted, value))
                {
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Combines the stored flag with the TSG restriction: with _IsEnabled true and TSG
        /// restricted, the getter still returns false.
        /// </summary>
        public bool IsEnabled
        {
            get { return (!IsTsgEditingRestricted) && _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        public bool IsResetEnabled
        {
            get { return _IsResetEnabled; }
            set { SetProperty(ref _IsResetEnabled, value); }
        }

        public bool IsSupported
        {
            get { return _IsSupported; }
            set { SetProperty(ref _IsSupported, value); }
        }

        public ICommand SetToDefaultCommand { get; private set; }

        public SingleSideComboFeature NoiseTracker
        {
            get { return _NoiseTracker; }
            set { SetProperty(ref _NoiseTracker, value); }
        }

        public ObservableCollection<SingleSideClassifierFeature> PNRNoiseReductions
        {
            get { return _PNRNoiseReductions; }
            set { SetProperty(ref _PNRNoiseReductions, value); }
        }

        /// <summary>
        /// Set by HandleOneSideSimulatedOneSideConnected and never cleared in this class; while
        /// true, HandleNoiseTrackerChanged ignores preset changes.
        /// </summary>
        public bool IsSimulatedSideWhileOneSideIsConnected
        {
            get { return _IsSimulatedSideWhileOneSideIsConnected; }
            set { SetProperty(ref _IsSimulatedSideWhileOneSideIsConnected, value); }
        }

        /// <summary>
        /// Each label flag tells whether the noise tracker offers that preset;
        /// UpdateLabelVisibility recomputes all five together.
        /// </summary>
        public bool IsOffLabelVisible
        {
            get { return _IsOffLabelVisible; }
            set { SetProperty(ref _IsOffLabelVisible, value); }
        }

        public bool IsMildLabelVisible
        {
            get { return _IsMildLabelVisible; }
            set { SetProperty(ref _IsMildLabelVisible, value); }
        }

        public bool IsMediumLabelVisible
        {
            get { return _IsMediumLabelVisible; }
            set { SetProperty(ref _IsMediumLabelVisible, value); }
        }

        public bool IsStrongLabelVisible
        {
            get { return _IsStrongLabelVisible; }
            set { SetProperty(ref _IsStrongLabelVisible, value); }
        }

        public bool IsVeryStrongLabelVisible
        {
            get { return _IsVeryStrongLabelVisible; }
            set { SetProperty(ref _IsVeryStrongLabelVisible, value); }
        }

        internal IFeatureValue OriginalFeatureValue
        {
            get { return _OriginalNoiseTrackerValue; }
        }

        /// <summary>
        /// Stores the handlers and the outside-change flag; no fitting data is read until
        /// InitializeAsync.
        /// </summary>
        public NoiseTrackerSoloSideModel(IStringServiceManager stringService, ICyveZoLogger logger, IFittingAPIFeaturesHandler featuresHandler, EarSide side, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIProgramsHandler programsHandler, bool isClassifiersChanged)
            : base (stringService)
        {
            _Logger = logger;
            _FeaturesHandler = featuresHandler;
            _SessionHandler = sessionHandler;
            _ProgramsHandler = programsHandler;
            _IsClassifiersChangedOutside = isClassifiersChanged;
            Side = side;
        }

        public override void Initialize()
        {
            // Design mode registers the literal fallback texts from DesignTimeStringIDs; at run
            // time the ID set is registered instead.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // The NA text is requested with the run-time ID in both modes.
            NAText = StringService.GetString(RunTimeStringIDs.NAText);

            // The delegate itself returns nothing, so the Task from ResetToPFFValues is handed to
            // Await.
            SetToDefaultCommand = new AnalyticsDelegateCommand(() => ResetToPFFValues().Await(), NoiseTrackerAutomationIds.ResetAction);
        }

        /// <summary>
        /// Asks the programs handler to reset this side's classifiers to their reset values. On
        /// success the EVFT features are fetched again, and the sliders reload both current and
        /// original values from the classifier array. On failure every slider falls back to its own
        /// default through SetToDefault.
        /// </summary>
        private async Task ResetToPFFValues()
        {
            // Returns early when there is no classifier list.
            if (PNRNoiseReductions == null)
            {
                return;
            }

            bool resetSucceded = await _ProgramsHandler.ResetCurrentProgramPNRToPFFValues(Side);
            if (resetSucceded)
            {
                var pnrFeatures = await _FeaturesHandler.GetCurrentProgramFeatures(Side, UICategories.EVFT, true);
                if (pnrFeatures != null)
                {

                    // Only the classifiers feature is needed here; its int array drives
                    // SetInitialClassifierValues.
                    Feature classifiers = pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTClassifiers) as Feature;
                    SetInitialClassifierValues(classifiers);
                }
            }
            else
            {
                await SetToDefault();
            }
        }

        /// <summary>
        /// Order matters: the noise tracker must exist before IsSupported and
        /// IsPerEnvironmentSelected inspect it, and the sliders must exist before any reset or
        /// SetAllClassifiersTo can touch them.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // A side without an active product stays unavailable, and everything else, including
            // IsSupported, is left at its default.
            IsAvailable = _SessionHandler.GetActiveProductSide().ContainsSide(Side);

            if (!IsAvailable)
            {
                return;
            }

            // Starts true and can only be narrowed below: SetToPNRMode clears it if the program
            // has no fitting mode feature, and the per-environment check clears it if that preset
            // is missing.
            IsSupported = true;

            //Real Instrument in Fitting
            if (!_SessionHandler.IsDummyProgramActive)
            {
                // The noise tracker is built first; SetToPNRMode then switches the fitting mode to
                // the VolAndPnrMode value before the sliders are created from the same feature
                // list.
                await InitializeNoiseTracker();
                var pnrFeatures = await _FeaturesHandler.GetCurrentProgramFeatures(Side, UICategories.EVFT, true);
                if (pnrFeatures != null)
                {
                    await SetToPNRMode(pnrFeatures);
                    InitializeClassifiers(pnrFeatures);
                }

            }

            //Dummy usage
            else
            {
                InitializeDummyNoiseTracker();
                InitializeDummyClassifiers();
            }


            // Example: if the preset list offers Off, Mild and Medium but no PerEnvValue,
            // IsSupported becomes false and the sliders stay disabled even in the per-environment
            // branch. A null NoiseTracker also gives false.
            IsSupported = IsSupported && NoiseTracker?.FeatureValues?.FirstOrDefault(fv => fv?.FeatureValueId == FittingBHTServiceStrings.PerEnvValue) != null;

            if (IsPerEnvironmentSelected())
            {
                // Classifiers changed elsewhere are replaced by the program's reset values before
                // editing starts.
                if (_IsClassifiersChangedOutside)
                {
                    await ResetToPFFValues();
                }

                IsEnabled = IsSupported;
                IsResetEnabled = true;
            }
            else
            {
                // Any fixed preset locks the sliders at the value mapped from that preset; with no
                // noise tracker, a null value reaches SetAllClassifiersTo and nothing changes.
                SetAllClassifiersTo(((SingleSideFeature)NoiseTracker)?.FeatureValue as FeatureValue);

                IsEnabled = false;
                IsResetEnabled = false;
            }

            // Label visibility and device sync run in both branches, after the slider values are
            // final.
            HandleOneSideSimulatedOneSideConnected();
            UpdateLabelVisibility();
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// Builds the preset selector from the dummy program; it is always enabled and marked as
        /// dummy, and the per-environment preset also enables the sliders and reset.
        /// </summary>
        private void InitializeDummyNoiseTracker()
        {
            IFeature noiseTrackerFeature = DummyUIProgram.Features?.FirstOrDefault(f => f.FeatureID == FittingBHTServiceStrings.NoiseTracker);
            NoiseTracker = new SingleSideComboFeature(Side, noiseTrackerFeature, _FeaturesHandler, _SessionHandler, _Logger, StringService);
            NoiseTracker.IsEnabled = true;
            NoiseTracker.IsDummyFeature = true;

            if (IsPerEnvironmentSelected())
            {
                IsEnabled = true;
                IsResetEnabled = true;
            }

            // Captured as the baseline for ReturnToOriginalValues.
            _OriginalNoiseTrackerValue = NoiseTracker.FeatureValue as IFeatureValue;
        }

        /// <summary>
        /// Builds dummy sliders from the dummy program's EVFT features by the same rules as
        /// InitializeClassifiers: nothing is built unless the classifiers, minimum and maximum
        /// features are all present.
        /// </summary>
        private void InitializeDummyClassifiers()
        {
            var pnrFeatures = DummyUIProgram.Features.Where(f => f.UICategory == UICategories.EVFT).ToList();
            if (pnrFeatures == null)
            {
                return;
            }

            Feature classifiers = pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTClassifiers) as Feature;

            Feature rangeMin = pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTMinValue) as Feature;

            Feature rangeMax = pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTMaxValue) as Feature;

            if (classifiers != null && rangeMax != null && rangeMin != null)
            {
                // Min and max come from each feature's default value as text; a missing or
                // non-integer default becomes 0.
                if (!int.TryParse(rangeMin.DefaultFeatureValue?.ToString(), out int minClassifierValue))
                {
                    minClassifierValue = 0;
                }
                if (!int.TryParse(rangeMax.DefaultFeatureValue?.ToString(), out int maxClassifierValue))
                {
                    maxClassifierValue = 0;
                }

                // One slider per classifier value, each sharing the classifiers feature and the
                // parsed range.
                PNRNoiseReductions = new ObservableCollection<SingleSideClassifierFeature>();

                classifiers = pnrFeatures.FirstOrDefault(f => f.FeatureID == FittingEVFTServiceStrings.EVFTClassifiers) as Feature;

                foreach (IFeatureValue classifier in classifiers.FeatureValues)
                {
                    SingleSideClassifierFeature classifierFeature = new SingleSideClassifierFeature(Side, classifiers,
                            classifier, _FeaturesHandler, _SessionHandler, _Logger, StringService, minClassifierValue, maxClassifierValue) { IsDummyFeature = true };

                    PNRNoiseReductions.Add(classifierFeature);
                }

                // Sliders then take their current and original values from the dummy program's int
                // array.
                SetInitialClassifierValues(classifiers);
            }
        }

        /// <summary>
        /// Maps a fixed preset to the value every slider is set to: Off 0, Mild -3, Medium -6,
        /// Strong -8, VeryStrong -10. A null value throws ArgumentNullException; any other ID,
        /// including PerEnvValue, is logged as an error and gives 0.
        /// </summary>
        private int GetClassifierPredeterminedValue(FeatureValue featureValue)
        {
            if (featureValue == null)
            {
                throw new ArgumentNullException(nameof(featureValue), "Feature Value in Noise Tracker Window is null.");
            }
            else if (featureValue.FeatureValueId == FittingBHTServiceStrings.OffValue)
            {
                return 0;
            }
            else if (featureValue.FeatureValueId == FittingBHTServiceStrings.MildValue)
            {
                return -3;
            }
            else if (featureValue.FeatureValueId == FittingBHTServiceStrings.MediumValue)
            {
                return -6;
            }
            else if (featureValue.FeatureValueId == FittingBHTServiceStrings.StrongValue)
            {
                return -8;
            }
            else if (featureValue.FeatureValueId == FittingBHTServiceStrings.VeryStrongValue)
            {
                return -10;
            }
            _Logger.Log("Couldn`t find predetermined value. Returning 0.", Category.Error);
            return 0;
        }

        /// <summary>
        /// True only when the noise tracker's current value is a FeatureValue whose ID is
        /// PerEnvValue; a missing tracker or value gives false.
        /// </summary>
        private bool IsPerEnvironmentSelected()
        {
            return NoiseTracker != null && ((SingleSideFeature)NoiseTracker)?.FeatureValue != null &&
                ((SingleSideFeature)NoiseTracker).FeatureValue is FeatureValue &&
                (((SingleSideFeature)NoiseTracker).FeatureValue as FeatureValue).FeatureValueId == FittingBHTServiceStrings.PerEnvValue;
        }

        /// <summary>
        /// Undoes edits: each slider returns to its original value. On a real program the slider
        /// array is then written back, and the preset is restored to _OriginalNoiseTrackerValue if
        /// its ID differs. Does nothing when unsupported or when no sliders were built.
        /// </summary>
        public async Task ReturnToOriginalValues()
        {
            if (!IsSupported || PNRNoiseReductions == null)
            {
                return;
            }

            foreach (SingleSideClassifierFeature pnrNoiseReduction in PNRNoiseReductions)
            {
                pnrNoiseReduction.SetToOriginal();
            }

            if (!_SessionHandler.IsDummyProgramActive)
            {
                await ChangeFrameworkClassifier();

                var fvr = _FeaturesHandler.GetProgramFeatureById(Side, FittingBHTServiceStrings.NoiseTracker);
                if (fvr?.FeatureValue is IFeatureValue fv && _OriginalNoiseTrackerValue != null && fv.FeatureValueId != _OriginalNoiseTrackerValue.FeatureValueId)
                {
                    // The preset is left alone while TSG is on with the microphone off.
                    if (!await IsTsgOnMicOff(Side))
                    {
                        fvr.FeatureValue = _OriginalNoiseTrackerValue;
                    }
                }
            }
        }

        /// <summary>
        /// Writes all slider values as one array, in the order of PNRNoiseReductions, to the live
        /// program, or on a dummy program to the dummy EVFTClassifiers feature.
        /// </summary>
        public async Task ChangeFrameworkClassifier()
        {
            int[] newClassifierValue = CreateClassifierValueForFramework();
            if (!_SessionHandler.IsDummyProgramActive)
            {
                await _FeaturesHandler.SetCurrentProgramClassifierFeatureOnSide(Side, FittingEVFTServiceStrings.EVFTClassifiers, newClassifierValue);
            }
            else
            {
                Feature evftClassifier = DummyUIProgram.Features.FirstOrDefault(f => f.FeatureID == FittingEVFTServiceStrings.EVFTClassifiers) as Feature;
                if (evftClassifier != null)
                {
                    evftClassifier.FeatureValue = newClassifierValue;
                }
            }
        }

        /// <summary>
        /// Sets every slider to the value mapped from a fixed preset; a null preset or missing
        /// sliders leaves everything unchanged. Example: Strong sets every slider to -8.
        /// </summary>
        public void SetAllClassifiersTo(FeatureValue featureValue)
        {
            if (featureValue != null && PNRNoiseReductions != null)
            {
                int value = GetClassifierPredeterminedValue(featureValue);
                foreach (SingleSideClassifierFeature noiseReduction in PNRNoiseReductions)
                {
                    noiseReduction.ClassifierValue = value;
                }
            }
        }

        /// <summary>
        /// Runs after a new preset is picked. Per-environment always resets the sliders to the
        /// program's reset values, unlike InitializeAsync, which does so only when classifiers
        /// changed outside. Any other preset locks the sliders at the mapped value. Nothing happens
        /// on the side flagged by HandleOneSideSimulatedOneSideConnected.
        /// </summary>
        public async Task HandleNoiseTrackerChanged()
        {
            if (IsSimulatedSideWhileOneSideIsConnected)
            {
                return;
            }

            if (IsPerEnvironmentSelected())
            {

                await ResetToPFFValues();

                IsEnabled = IsSupported;
                IsResetEnabled = true;
            }
            else
            {
                // NoiseTracker must be set here, since its FeatureValue is read without a null
                // check.
                SetAllClassifiersTo(((SingleSideFeature)NoiseTracker).FeatureValue as FeatureValue);
                IsEnabled = false;
                IsResetEnabled = false;
            }

            UpdateLabelVisibility();
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// Each label is shown only if the noise tracker offers that preset.
        /// </summary>
        private void UpdateLabelVisibility()
        {
            IsOffLabelVisible = CalculateLabelVisibility(FittingBHTServiceStrings.OffValue);
            IsMildLabelVisible = CalculateLabelVisibility(FittingBHTServiceStrings.MildValue);
            IsMediumLabelVisible = CalculateLabelVisibility(FittingBHTServiceStrings.MediumValue);
            IsStrongLabelVisible = CalculateLabelVisibility(FittingBHTServiceStrings.StrongValue);
            IsVeryStrongLabelVisible = CalculateLabelVisibility(FittingBHTServiceStrings.VeryStrongValue);
        }

        /// <summary>
        /// Compares IDs ignoring case; a missing tracker or value list hides the label.
        /// </summary>
        private bool CalculateLabelVisibility(string featureValueId)
        {
            bool isVisible = false;
            if (((SingleSideFeature)NoiseTracker)?.FeatureValues != null && ((SingleSideFeature)NoiseTracker).FeatureValues.Any(f => string.Equals(f.FeatureValueId, featureValueId, StringComparison.OrdinalIgnoreCase)))
            {
                isVisible = true;
            }
            return isVisible;
        }

        /// <summary>
        /// When TSG is disabled the stored restriction is left as it is, which has no effect
        /// because the getter then returns false.
        /// </summary>
        internal void UpdateTsgEditingRestricted()
        {
            if (_IsTsgEnabled)
            {
                IsTsgEditingRestricted = _SessionHandler.IsTsgEditingRestricted();
            }
        }

        /// <summary>
        /// Builds the preset selector from the live program's advanced features. TSGEnabled is read
        /// first so the editing restriction is known. The tracker is then enabled unless TSG is on
        /// with the microphone off, and per-environment overrides IsEnabled to true and enables
        /// reset.
        /// </summary>
        private async Task InitializeNoiseTracker()
        {
            var noiseTrackerFeatures = await _FeaturesHandler.GetCurrentProgramFeatures(Side, UICategories.AdvancedFeature, true);
            if (noiseTrackerFeatures != null)
            {
                object isEnabled = _FeaturesHandler.GetCurrentProgramFeatureValue(Side, FittingBHTServiceStrings.TSGEnabled);
                // A missing TSGEnabled value counts as disabled.
                _IsTsgEnabled = isEnabled != null && (bool)isEnabled;

                UpdateTsgEditingRestricted();

                var noiseTrackerFeature = noiseTrackerFeatures.FirstOrDefault(f => f.FeatureID == FittingBHTServiceStrings.NoiseTracker);
                if (noiseTrackerFeature == null)
                {
                    // Without a noise tracker feature, NoiseTracker stays null and later checks
                    // treat the preset as not per-environment.
                    return;
                }

                NoiseTracker = new SingleSideComboFeature(Side, noiseTrackerFeature, _FeaturesHandler, _SessionHandler, _Logger, StringService);

                var retVal = await IsTsgOnMicOff(Side);
                IsEnabled = !retVal;

                NoiseTracker.IsEnabled = IsEnabled;

                if (IsPerEnvironmentSelected())
                {
                    IsEnabled = true;
                    IsResetEnabled = true;
                }

                _OriginalNoiseTrackerValue = NoiseTracker.FeatureValue as IFeatureValue;

                NoiseTracker.AutomationId = NoiseTrackerAutomationIds.PresetItems;
                // Preset items is a segmented button so each value gets a different automation id
                foreach (FeatureValue fv in NoiseTracker.FeatureValues)
                {
                    // Each ID combines the side and the value ID, so left and right buttons stay
                    // distinct.
                    fv.AutomationId = NoiseTrackerAutomationIds.GetPresetItemsAutomationIds(Side.ToString(), fv.FeatureValueId);
                }
            }
        }

        /// <summary>
        /// Builds the live sliders only when the classifiers, minimum and maximum features are all
        /// in the EVFT list. The range comes from that list, but the sliders are built from the
        /// classifiers feature fetched again through GetProgramClassifiersFromSide, and
        /// SetInitialClassifierValues reads that same copy.
        /// </summary>
        private void InitializeClassifiers(List<IFeature> pnrFeatures)
        {
            if (pnrFeatures == null)
            {
                return;
            }

            if (pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTClassifiers) is Feature pnrGainDeptClassifiers &&
                pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTMinValue) is Feature rangeMin &&
                pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.EVFTMaxValue) is Feature rangeMax)
            {
                {
                    if (!int.TryParse(rangeMin.DefaultFeatureValue?.ToString(), out int minClassifierValue))
                    {
                        minClassifierValue = 0;
                    }
                    if (!int.TryParse(rangeMax.DefaultFeatureValue?.ToString(), out int maxClassifierValue))
                    {
                        maxClassifierValue = 0;
                    }

                    PNRNoiseReductions = new ObservableCollection<SingleSideClassifierFeature>();

                    Feature pnrClassifiers = _FeaturesHandler.GetProgramClassifiersFromSide(Side, FittingEVFTServiceStrings.EVFTClassifiers);

                    foreach (FeatureValue noiseReductionValue in pnrClassifiers.FeatureValues)
                    {
                        SingleSideClassifierFeature classifierFeature = new SingleSideClassifierFeature(Side, pnrClassifiers,
                            noiseReductionValue, _FeaturesHandler, _SessionHandler, _Logger, StringService, minClassifierValue, maxClassifierValue)
                        { AutomationId = NoiseTrackerAutomationIds.GetClassifierRangeAutomationIds(Side.ToString(), noiseReductionValue.FeatureValueId) };

                        PNRNoiseReductions.Add(classifierFeature);
                    }

                    SetInitialClassifierValues(pnrClassifiers);
                }
            }
        }

        /// <summary>
        /// Puts the program in the VolAndPnrMode fitting mode; a program without a fitting mode
        /// feature marks this side unsupported and disabled instead.
        /// </summary>
        private async Task SetToPNRMode(List<IFeature> pnrFeatures)
        {
            if (pnrFeatures == null)
            {
                return;
            }

            if (pnrFeatures.FirstOrDefault(feature => feature.FeatureID == FittingEVFTServiceStrings.FittingMode) is Feature featureMode)
            {
                FeatureValue featureValue = featureMode.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == FittingEVFTServiceStrings.VolAndPnrMode);
                await _FeaturesHandler.SetFeatureOnCurrentProgram(Side, FittingEVFTServiceStrings.FittingMode, featureValue);
            }
            else
            {
                IsSupported = false;
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies the program's int array into the sliders by position, as both OriginalValue and
        /// ClassifierValue, so the loaded value becomes the baseline. Nothing happens unless
        /// FeatureValue is an int array, and the array needs at least one entry per slider.
        /// Example: [0, -3] sets slider 0 to 0 and slider 1 to -3.
        /// </summary>
        private void SetInitialClassifierValues(Feature pnrClassifiers)
        {
            if (pnrClassifiers.FeatureValue is int[] values)
            {
                int index = 0;
                int[] pnrClassifiersArray = pnrClassifiers.FeatureValue as int[];
                foreach (SingleSideClassifierFeature pnrNoiseReduction in PNRNoiseReductions)
                {
                    pnrNoiseReduction.OriginalValue = pnrClassifiersArray[index];
                    pnrNoiseReduction.ClassifierValue = pnrClassifiersArray[index++];
                }
            }
        }

        /// <summary>
        /// Fallback used when the reset request fails: each slider takes its own default, then a
        /// real program receives the new array and the device is synchronized. On a dummy program
        /// only the slider objects change.
        /// </summary>
        private async Task SetToDefault()
        {
            if (PNRNoiseReductions == null)
            {
                return;
            }

            foreach (SingleSideClassifierFeature classifier in PNRNoiseReductions)
            {
                classifier.SetToDefault();
            }

            if (!_SessionHandler.IsDummyProgramActive)
            {
                await ChangeFrameworkClassifier();

                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        /// <summary>
        /// Example: sliders at -3, -6 and 0 give [-3, -6, 0]; PNRNoiseReductions must not be null.
        /// </summary>
        private int[] CreateClassifierValueForFramework()
        {
            int[] frameworkClassifierValue = new int[PNRNoiseReductions.Count];
            for (int i = 0; i < PNRNoiseReductions.Count; i++)
            {
                frameworkClassifierValue[i] = PNRNoiseReductions[i].ClassifierValue;
            }
            return frameworkClassifierValue;
        }

        /// <summary>
        /// In a session with one side connected and the other simulated, the connected side is
        /// taken to be left when the left product is connected, otherwise right; the flag is set
        /// when that side matches Side.
        /// </summary>
        private void HandleOneSideSimulatedOneSideConnected()
        {
            if (_SessionHandler.IsOneSideConnectedOneSideSimulated())
            {
                EarSide connectedSide = _SessionHandler.LeftActiveProduct.State == ActiveProductState.Connected ? EarSide.Left : EarSide.Right;

                if (connectedSide == Side)
                {
                    IsSimulatedSideWhileOneSideIsConnected = true;
                }
            }
        }

        /// <summary>
        /// Reports whether TSG is on with its microphone off. No TSG features, or no TSGEnabled
        /// feature, gives false. Without a TSGMicEnabled feature, the remote control mute is used
        /// instead: true when TSG and mute are both true. Otherwise true only when both values are
        /// bools, TSG is true and the microphone is false.
        /// </summary>
        private async Task<bool> IsTsgOnMicOff(EarSide side)
        {
            var noiseTrackerFeatures = await _FeaturesHandler.GetCurrentProgramFeatures(side, UICategories.TSG, true);
            if (noiseTrackerFeatures != null && noiseTrackerFeatures.Any())
            {
                var tsgEnabled = noiseTrackerFeatures.FirstOrDefault(f => f.FeatureID == FittingBHTServiceStrings.TSGEnabled);
                if (tsgEnabled == null)
                {
                    return false;
                }

                var tsgMicEnabled = noiseTrackerFeatures.FirstOrDefault(f => f.FeatureID == FittingBHTServiceStrings.TSGMicEnabled);
                if (tsgMicEnabled == null)
                {
                    var tsgRCMicEnabled = noiseTrackerFeatures.FirstOrDefault(f => f.FeatureID == FittingBHTServiceStrings.TSGRemoteControlMute);
                    if (tsgRCMicEnabled == null || tsgRCMicEnabled.FeatureValue == null)
                    {
                        return false;
                    }

                    return (bool)tsgEnabled.FeatureValue && (bool)tsgRCMicEnabled.FeatureValue;
                }

                return tsgEnabled.FeatureValue is bool && tsgMicEnabled.FeatureValue is bool && (bool)tsgEnabled.FeatureValue && !(bool)tsgMicEnabled.FeatureValue;
            }
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Fallback texts for design mode; each pairs a key with an ObjectName carrying -1 and a
        /// literal text.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> OffText = new Tuple<string, ObjectName>(nameof(OffText), new ObjectName(-1, "Off"));
            public static readonly Tuple<string, ObjectName> MildText = new Tuple<string, ObjectName>(nameof(MildText), new ObjectName(-1, "Mild"));
            public static readonly Tuple<string, ObjectName> ModerateText = new Tuple<string, ObjectName>(nameof(ModerateText), new ObjectName(-1, "Moderate"));
            public static readonly Tuple<string, ObjectName> ConsiderableText = new Tuple<string, ObjectName>(nameof(ConsiderableText), new ObjectName(-1, "Considerable"));
            public static readonly Tuple<string, ObjectName> StrongText = new Tuple<string, ObjectName>(nameof(StrongText), new ObjectName(-1, "Strong"));
            public static readonly Tuple<string, ObjectName> DefaultsText = new Tuple<string, ObjectName>(nameof(DefaultsText), new ObjectName(-1, "DefaultsText"));
            public static readonly Tuple<string, ObjectName> ResetToText = new Tuple<string, ObjectName>(nameof(ResetToText), new ObjectName(-1, "ResetToText"));
            public static readonly Tuple<string, ObjectName> NAText = new Tuple<string, ObjectName>(nameof(NAText), new ObjectName(-1, "NAText"));
        }

        /// <summary>
        /// IDs looked up in the string service at run time; only NAText is read directly in this
        /// class.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string OFF = "295";
            public const string MILD = "296";
            public const string MODERATE = "297";
            public const string CONSIDERABLE = "298";
            public const string STRONG = "299";
            public const string ResetText = "2891";
            public const string ResetToText = "6709";
            public const string NAText = "2881";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
        }

    }
}
