/*
 * Shows the advanced hearing-aid features of a fitting session as left/right pairs and keeps that
 * list in step with session events. InitializeAsync builds a CombinedFeaturesManager off the UI
 * thread and subscribes to the aggregator events. It then turns updates on and runs DoUpdate on
 * the dispatcher. Most events only call ScheduleUpdate, which eventually runs DoInitializeFeatures
 * to rebuild CombinedFeatures, split off mix-in features, apply side, TSG and CROS enablement, and
 * filter by the selected navigation page. The _DataLoading flag, set by the domain-data loading
 * events, blocks updates while data loads, and the completed event rebuilds the list directly once
 * the loaded sides match the active product side.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using CyveZo.Fuse2.AdvancedFeatures.Models;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.ViewModels
{
    /// <summary>
    /// The viewmodel for the Advanced features
    /// </summary>
    public sealed class AdvancedFeaturesViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {

        #region private fields

        /// <summary>
        /// Left dummy program whose features are edited directly while a dummy program is active;
        /// not readonly because PartialInitialize and OnDummyProgramSelected replace it.
        /// </summary>
        private IDummyUIProgram _LeftDummyProgram;

        /// <summary>
        /// Right dummy program, paired with _LeftDummyProgram; OnDummyProgramUnselected marks it
        /// inactive but keeps the reference.
        /// </summary>
        private IDummyUIProgram _RightDummyProgram;

        private readonly ICyveZoLogger _Logger;

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;

        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;

        private readonly IFittingAPIEarToEarHandler _EarToEarHandler;

        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;

        private readonly IFittingAPIProgramsHandler _ProgramHandler;

        private readonly IFittingAPISpeechInNoiseConverterHandler _SpeechInNoiseHandler;

        private readonly IConfigMan _Config;

        private readonly IPreferenceService _PreferenceService;

        private readonly ISyneNia _SyneNia;

        /// <summary>
        /// Created in InitializeAsync; it stays null until then, so DoInitializeFeatures,
        /// InitializeDummyFeatures and UnsubscribeFromDummyProgramEvents all depend on
        /// InitializeAsync having run.
        /// </summary>
        private CombinedFeaturesManager _FeaturesManager;

        /// <summary>
        /// Backing field for <see cref="CombinedFeatures"/>
        /// </summary>
        private ObservableCollection<CyveZo.Fuse2.AdvancedFeatures.Models.CombinedFeature> _CombinedFeatures;

        /// <summary>
        /// Backing field for <see cref="AvailableSide"/>
        /// </summary>
        private EarSide _AvailableSide;

        /// <summary>
        /// Backing field for <see cref="IsLeftSideEnabled"/>
        /// </summary>
        private bool _IsLeftSideEnabled;

        /// <summary>
        /// Backing field for <see cref="IsRightSideEnabled"/>
        /// </summary>
        private bool _IsRightSideEnabled;

        /// <summary>
        /// Backing field for <see cref="IsRFTShown"/>
        /// </summary>
        private bool _IsRFTShown;

        /// <summary>
        /// Holds the value for RegionContext.
        /// </summary>
        private FittingContext _RegionContext;

        /// <summary>
        /// Each entry pairs a key name with an ObjectName whose id is -1 and whose text is a
        /// readable fallback string.
        /// </summary>
        private static class DesignTimeStringIDs
		{
            public static readonly Tuple<string, ObjectName> RightInstrument = new(nameof(RightInstrument), new(-1, nameof(RightInstrument)));
            public static readonly Tuple<string, ObjectName> LeftInstrument = new(nameof(LeftInstrument), new(-1, nameof(LeftInstrument)));
            public static readonly Tuple<string, ObjectName> OnText = new(nameof(OnText), new(-1, nameof(OnText)));
            public static readonly Tuple<string, ObjectName> OffText = new(nameof(OffText), new(-1, nameof(OffText)));
            public static readonly Tuple<string, ObjectName> NAText = new(nameof(NAText), new(-1, nameof(NAText)));
            public static readonly Tuple<string, ObjectName> IndicateRFTToolTip = new(nameof(IndicateRFTToolTip), new(-1, "The value represents what the patient had set before sending their remote optimization request"));
            public static readonly Tuple<string, ObjectName> NoRightInstrument = new(nameof(NoRightInstrument), new(-1, "No Right Instrument"));
            public static readonly Tuple<string, ObjectName> NoLeftInstrument = new(nameof(NoLeftInstrument), new(-1, "No Left Instrument"));
            public static readonly Tuple<string, ObjectName> PerEnvironment = new(nameof(PerEnvironment), new(-1, "Per Environment ..."));
            public static readonly Tuple<string, ObjectName> PhoneAccessoriesTitle = new(nameof(PhoneAccessoriesTitle), new(-1, "Phone Accessories"));
            public static readonly Tuple<string, ObjectName> PhoneAccessoriesSubTitle = new(nameof(PhoneAccessoriesSubTitle), new(-1, "Phone Accessory strings are the same for each program.  Therefore - any changes below will also change the settings for any current and future program in use."));
            public static readonly Tuple<string, ObjectName> NotSupported = new(nameof(NotSupported), new(-1, "Not Supported"));
        }

        /// <summary>
        /// String service identifiers kept as text constants; their names overlap with
        /// DesignTimeStringIDs but the two sets are not identical.
        /// </summary>
        private static class RunTimeStringIDs
		{
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string OnText = "5951";
            public const string OffText = "5952";
            public const string NAText = "2881";
            public const string IndicateRFTToolTip = "9403 ";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string PerEnvironment = "3855";
            public const string NotSupported = "7650";
            public const string BiModalInstrument = "11410";
        }
        /// <summary>
        /// Backing field for <see cref="UIDedicatedBimodalEarSide"/>
        /// Indicates the bimodal ear side if binaural or UI dedicated AHS+CI setup, otherwise body worn which is accessible from both ear sides
        /// </summary>
        private EarSide _UIDedicatedBimodalEarSide;

        /// <summary>
        /// Features that TSG mode disables on a side when IsTsgOnAndMicOff reports true for it;
        /// each ID here is also in _TsgAffectedFeatures.
        /// </summary>
        private readonly List<string> _TsgMicAffectedFeatures = new()
		{
            EvoConstants.ComfortFeatureIds.SensitivityFactor,
            EvoConstants.ComfortFeatureIds.MicDynamicSetting,
            EvoConstants.ComfortFeatureIds.DirectionalFactor
        };

        /// <summary>
        /// Features whose enabled state and tooltip UpdateTsgAffectedFeatures rewrites on any side
        /// where TSG.Enabled is true; RefinedMicUse is gated only by side and restriction, not by
        /// the mic check.
        /// </summary>
        private readonly List<string> _TsgAffectedFeatures = new()
		{
            EvoConstants.ComfortFeatureIds.RefinedMicUse,
            EvoConstants.ComfortFeatureIds.SensitivityFactor,
            EvoConstants.ComfortFeatureIds.MicDynamicSetting,
            EvoConstants.ComfortFeatureIds.DirectionalFactor
        };

        /// <summary>
        /// True between the domain-data loading started and completed events; volatile because
        /// event handlers write it while ScheduleUpdate and DoUpdate read it, possibly from other
        /// threads.
        /// </summary>
        private volatile bool _DataLoading;

        /// <summary>
        /// Sides whose domain-data loading has completed; compared with the active product side to
        /// decide when to rebuild, then reset to None.
        /// </summary>
        private EarSide _DomainDataloadedComletedSide;

		#endregion

        /// <summary>
        /// Takes the session's fitting handlers, the configuration (the speech and comfort feature
        /// lists) and the navigation its speech and comfort pages filter on.
        /// </summary>
        public AdvancedFeaturesViewModel(
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IControlsExtendedFactory controlsExtendedFactory,
            IFittingAPIDfsCalibrationHandler calibrationHandler,
            IFittingAPIFeaturesHandler featuresHandler,
            IFittingAPIEarToEarHandler earToEarHandler,
            IFittingAPICrosBiCrosHandler crosHandler,
            IFittingAPIProgramsHandler programHandler,
            IFittingAPISpeechInNoiseConverterHandler speechInNoiseHandler,
            IConfigMan config,
            IPreferenceService preferenceService,
            ISyneNia syneNia) : base(stringServiceManager, cyvezoDialogService, eventAggregator)
        {
            // The constructor only stores dependencies; the features manager and event
            // subscriptions are created later in InitializeAsync.
            _Logger = logger;
            _SessionProperties = sessionProperties;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CalibrationHandler = calibrationHandler;
            _FeaturesHandler = featuresHandler;
            _EarToEarHandler = earToEarHandler;
            _CrosHandler = crosHandler;
            _ProgramHandler = programHandler;
            _SpeechInNoiseHandler = speechInNoiseHandler;
            _Config = config;
            _PreferenceService = preferenceService;
            _SyneNia = syneNia;
        }

		#region private methods

		/// <summary>
		/// Initializes the dummy features.
		/// </summary>
		private void InitializeDummyFeatures()
        {
            // A fresh collection is raised through SetProperty, so the view rebinds before the
            // dummy features are merged into it.
            CombinedFeatures = new ObservableCollection<CombinedFeature>();
            // The noise tracker context must know both dummy programs before the
            // NoiseTrackerValueChanged handler is attached at the end of this method.
            _FeaturesManager.SetNoiseTrackerViewContext(_LeftDummyProgram, _RightDummyProgram);

            if (_LeftDummyProgram != null)
            {
                // Only features in the advanced category are shown; a null Features list gives a
                // null list, which CreateFeaturesListForDummy ignores.
                var features = _LeftDummyProgram.Features?.Where(f => f.UICategory == UICategories.AdvancedFeature).ToList();
                CreateFeaturesListForDummy(features, EarSide.Left);
            }

            if (_RightDummyProgram != null)
            {
                var features = _RightDummyProgram.Features?.Where(f => f.UICategory == UICategories.AdvancedFeature).ToList();
                CreateFeaturesListForDummy(features, EarSide.Right);
            }

            // Handlers are attached only after both sides are merged, so each combined entry has
            // both its left and right single-side features wired.
            foreach (var cbFeature in CombinedFeatures)
            {
                AttachEventToFeature(cbFeature.RightFeature);
                AttachEventToFeature(cbFeature.LeftFeature);
            }

            // Slider positions for NoiseTracker follow this context's changes; see
            // NoiseTrackerViewContext_NoiseTrackerValueChanged.
            _FeaturesManager.NoiseTrackerViewContext.NoiseTrackerValueChanged += NoiseTrackerViewContext_NoiseTrackerValueChanged;
        }

        /// <summary>
        /// Merges one side's dummy features into CombinedFeatures by FeatureID. For example, left
        /// features A and B followed by right features A and C give three entries: A with both
        /// sides, B with left only, and C with right only.
        /// </summary>
        private void CreateFeaturesListForDummy (List <IFeature> features , EarSide side)
		{
            if (features == null)
                return;

            // The foreach casts each IFeature to Feature, so any other implementation in the list
            // throws InvalidCastException.
            foreach (Feature feature in features)
			{
                CombinedFeature cbFeature = CombinedFeatures?.FirstOrDefault(cf => cf.FeatureID == feature.FeatureID);

                // Invisible values are removed in place from the dummy program's own feature, not
                // from a copy.
                feature.FeatureValues?.RemoveAll(fv => !fv.IsVisible);

                // Accessory features get no combined entry here.
                if (!AccessoriesFeaturesManager.IsAccessoryFeature(feature))
                {
                    if (cbFeature == null)
                    {
                        cbFeature = new CombinedFeature(_Logger, StringService, _FeaturesHandler, _SessionProperties, _ControlsExtendedFactory, EventAggregator);
                        CombinedFeatures.Add(cbFeature);
                    }
                    // The final argument passes true for this side's feature, whether the entry is
                    // new or already existed from the other side.
                    cbFeature.ChangeFeatureOnCombinedManager(side, feature, true);
                }
            }
		}

        /// <summary>
        /// Picks the handler that matches the single-side control type: combo, toggle switch or
        /// slider; a null feature or any other type gets no handler.
        /// </summary>
        private void AttachEventToFeature(SingleSideFeature singleSideFeature)
        {
            if (singleSideFeature != null)
            {
                if (singleSideFeature is SingleSideComboFeature)
                {
                    (singleSideFeature as SingleSideComboFeature).OnFeatureValueChanged += DummyComboFeatureChanged;
                }
                else if (singleSideFeature is SingleSideToggleSwitchFeature)
                {
                    (singleSideFeature as SingleSideToggleSwitchFeature).OnToggleSwitchChanged += DummyOnOffFeatureChanged;
                }
                else if (singleSideFeature is SingleSideSliderFeature)
                {
                    (singleSideFeature as SingleSideSliderFeature).OnFeatureIndexChanged += DummySliderFeatureChanged;
                }
            }
        }

        /// <summary>
        /// Mirror of AttachEventToFeature; it must remove the same handler per type, or edits made
        /// after unselection would still write into the old dummy programs.
        /// </summary>
        private void DetachEventToFeature(SingleSideFeature singleSideFeature)
        {
            if (singleSideFeature != null)
            {
                if (singleSideFeature is SingleSideComboFeature)
                {
                    (singleSideFeature as SingleSideComboFeature).OnFeatureValueChanged -= DummyComboFeatureChanged;
                }
                else if (singleSideFeature is SingleSideToggleSwitchFeature)
                {
                    (singleSideFeature as SingleSideToggleSwitchFeature).OnToggleSwitchChanged -= DummyOnOffFeatureChanged;
                }
                else if (singleSideFeature is SingleSideSliderFeature)
                {
                    (singleSideFeature as SingleSideSliderFeature).OnFeatureIndexChanged -= DummySliderFeatureChanged;
                }
            }
        }

        /// <summary>
        /// Finds the combined entry with the same FeatureID and returns its other half: the right
        /// feature for Left, and the left feature for any other side. Returns null when no entry
        /// matches.
        /// </summary>
        private SingleSideFeature GetOppositeSideFeature(SingleSideFeature singleFeature, EarSide side)
        {
            CombinedFeature cbFeature =
                CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == singleFeature.FeatureID);
            if (cbFeature != null)
            {
                return side == EarSide.Left ? cbFeature.RightFeature : cbFeature.LeftFeature;
            }

            return null;
        }

        /// <summary>
        /// The event carries two programs: Value is used as the left dummy program and OldValue as
        /// the right. Both are cast with as, so anything that is not an IDummyUIProgram becomes
        /// null, and that side gets no features.
        /// </summary>
        private void OnDummyProgramSelected(EventArgs<IUIProgram, IUIProgram> eventArgs)
        {

            if (eventArgs == null)
            {
                return;
            }
            _LeftDummyProgram = eventArgs.Value as IDummyUIProgram;
            _RightDummyProgram = eventArgs.OldValue as IDummyUIProgram;
            InitializeDummyFeatures();
        }

        /// <summary>
        /// Writes a slider move into the matching dummy program feature; a side other than Left or
        /// Right finds no dummy and does nothing.
        /// </summary>
        private void DummySliderFeatureChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            IDummyUIProgram dummy = side == EarSide.Right ? _RightDummyProgram :
                                    side == EarSide.Left ? _LeftDummyProgram : null;
            if (dummy != null)
            {
                if (dummy.Features.FirstOrDefault(f => f.FeatureID == sender.FeatureID) is not Feature feature)
                {
                    return;
                }
                // The slider index is 1-based: newIndex 3 selects FeatureValues[2]. An index of 0
                // or one past the list size throws.
                feature.FeatureValue = feature.FeatureValues[newIndex - 1];
                if (RegionContext.IsUILinked)
                {
                    // In linked mode the other side follows, but only if it is an enabled slider,
                    // has a different index, and the index is within its Maximum. Setting its
                    // index raises that side's own handler, which then sees equal indices and
                    // stops.
                    if (GetOppositeSideFeature(sender, side) is SingleSideSliderFeature singleFeature
                        && singleFeature.IsEnabled
                        && singleFeature.FeatureValueIndex != newIndex
                        && newIndex <= singleFeature.Maximum)
                    {
                        singleFeature.FeatureValueIndex = newIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the combo's new value on the dummy feature unchanged; unlike the slider and
        /// toggle handlers, it does not copy the value to the other side in linked mode.
        /// </summary>
        private void DummyComboFeatureChanged(SingleSideComboFeature sender, EarSide side, object newValue)
        {
            IDummyUIProgram dummy = side == EarSide.Right ? _RightDummyProgram :
                                    side == EarSide.Left ? _LeftDummyProgram : null;
            if (dummy != null)
            {
                if (dummy.Features.FirstOrDefault(f => f.FeatureID == sender.FeatureID) is not Feature feature)
                {
                    return;
                }
                feature.FeatureValue = newValue;
            }
        }

        /// <summary>
        /// Stores the toggle value on the dummy feature and, in linked mode, flips the opposite
        /// enabled toggle; the IsChecked inequality check stops the mirrored change from bouncing
        /// back.
        /// </summary>
        private void DummyOnOffFeatureChanged(SingleSideToggleSwitchFeature sender, EarSide side, bool newValue)
        {
            IDummyUIProgram dummy = side == EarSide.Right ? _RightDummyProgram :
                                    side == EarSide.Left ? _LeftDummyProgram : null;
            if (dummy != null)
            {
                if (dummy.Features.FirstOrDefault(f => f.FeatureID == sender.FeatureID) is not Feature feature)
                {
                    return;
                }
                feature.FeatureValue = newValue;
                if (RegionContext.IsUILinked)
                {
                    if (GetOppositeSideFeature(sender, side) is SingleSideToggleSwitchFeature singleFeature && singleFeature.IsEnabled)
                    {
                        if (singleFeature.ToggleSwitch != null && singleFeature.ToggleSwitch.IsChecked != newValue)
                        {
                            singleFeature.ToggleSwitch.IsChecked = newValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the noise tracker event onto the NoiseTracker sliders: Value updates the right
        /// slider and OldValue the left. Nothing happens when no NoiseTracker entry exists.
        /// </summary>
        private void NoiseTrackerViewContext_NoiseTrackerValueChanged(object sender, EventArgs<SingleSideComboFeature, SingleSideComboFeature> e)
        {
            CombinedFeature noiseTrackerCBFeature = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == "NoiseTracker");
            if (noiseTrackerCBFeature != null)
            {
                (noiseTrackerCBFeature.RightFeature as SingleSideSliderFeature)?.ConvertFeatureValueToIndex(e?.Value?.FeatureValue);
                (noiseTrackerCBFeature.LeftFeature as SingleSideSliderFeature)?.ConvertFeatureValueToIndex(e?.OldValue?.FeatureValue);
            }
        }

        /// <summary>
        /// Called when dummy program is unselected
        /// Clear all dummy features from <see cref="CombinedFeatures"/> list
        /// </summary>
        private void OnDummyProgramUnselected()
        {
            // ToList takes snapshots, so handlers are detached from every entry before the
            // collection is cleared.
            CombinedFeatures?.ToList()?.ForEach(cf => DetachEventToFeature(cf.LeftFeature));
            CombinedFeatures?.ToList()?.ForEach(cf => DetachEventToFeature(cf.RightFeature));
            CombinedFeatures.Clear();
            if (_RightDummyProgram != null)
            {
                _RightDummyProgram.IsActive = false;
            }
            if (_LeftDummyProgram != null)
            {
                _LeftDummyProgram.IsActive = false;
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets the list of combined features.
        /// </summary>
        public ObservableCollection<CombinedFeature> CombinedFeatures
        {
            // Replaced wholesale by DoInitializeFeatures and FilterCombinedFeatures; SetProperty
            // raises the change so the view rebinds to each new collection.
            get { return _CombinedFeatures; }
            set { SetProperty(ref _CombinedFeatures, value); }
        }
        /// <summary>
        /// Gets or sets the Available Sides.
        /// </summary>
        public EarSide AvailableSide
        {
            get { return _AvailableSide; }
            // Set by SetAvailableSide from which programs the features manager reports as
            // available; OnSolutionApplied ignores sides not contained in it.
            set { SetProperty(ref _AvailableSide, value); }
        }

        /// <summary>
        /// gets or sets the bool value for whether the Left side is enabled
        /// </summary>
        public bool IsLeftSideEnabled
        {
            get { return _IsLeftSideEnabled; }
            // Derived from the session by UpdateSidesEnableStatus and the CROS variants; a change
            // of either side flag there schedules an update.
            set { SetProperty(ref _IsLeftSideEnabled, value); }
        }

        /// <summary>
        /// gets or sets the bool value for whether the Right side is enabled
        /// </summary>
        public bool IsRightSideEnabled
        {
            get { return _IsRightSideEnabled; }
            set { SetProperty(ref _IsRightSideEnabled, value); }
        }

        /// <summary>
        /// determines if the project is RFT , for the RFT icon to be shown on the side
        /// </summary>
        public bool IsRFTShown
        {
            // Comes from the patient's remote service request state in UpdateIsRFTShown, and is
            // overridden by IndicateRFTChangedEvent.
            get { return _IsRFTShown; }
            set { SetProperty(ref _IsRFTShown, value); }
        }

        /// <summary>
        /// Gets or sets the region context.
        /// </summary>
        public FittingContext RegionContext
        {
            get => _RegionContext;
            // The handler is removed from the old context before the swap and added to the new
            // one, so flag changes on a replaced context no longer reach this view model.
            set
            {
                if (_RegionContext != null)
                {
                    _RegionContext.PropertyChanged -= OnRegionContextPropertyChanged;
                }

                _ = SetProperty(ref _RegionContext, value);
                if (_RegionContext != null)
                {
                    _RegionContext.PropertyChanged += OnRegionContextPropertyChanged;
                }

                // Runs on every assignment, including null; UpdateSidesEnableStatus schedules an
                // update only if a side's enabled state actually changed.
                UpdateSidesEnableStatus(true);
            }
        }

        /// <summary>
        /// Gets or sets the UI dedicated bimodal ear side. This is only applicable to AHS +CI scenario which is controlled by same UX.
        /// Indicates the bimodal ear side if binaural or UI dedicated AHS+CI setup, otherwise body worn which is accessible from both ear sides
        /// </summary>
        public EarSide UIDedicatedBimodalEarSide
        {
            // Left unchanged in binaural sessions; DoInitializeFeatures sets it for one-sided
            // sessions, to None unless the enabled side's product is bimodal-dedicated.
            get => _UIDedicatedBimodalEarSide;
            set => SetProperty(ref _UIDedicatedBimodalEarSide, value);
        }
        /// <summary>
        /// Initializes the view model asynchronously.
        /// </summary>
        public override async Task InitializeAsync()
        {
            // Runs once; a later call after IsInitializedAsync is set does nothing.
            if (!IsInitializedAsync)
            {
                // Keeps DoUpdate from doing any work while the manager and subscriptions are still
                // being created.
                UpdateEnabled = false;
                await base.InitializeAsync();
                // Setup runs on a worker thread; the manager takes RegionContext as it is at this
                // moment.
                await Task.Run(() =>
                {
                    _FeaturesManager = new CombinedFeaturesManager(_FeaturesHandler, _EarToEarHandler, _SessionProperties,
                       _ProgramHandler, _SpeechInNoiseHandler, _Logger, CyveZoDialogService, RegionContext, EventAggregator, _Config, _PreferenceService, _ControlsExtendedFactory);
                    UpdateIsRFTShown();
                    CanModify = _SessionProperties.CanModifySession;
                    PartialInitialize();
                    SubscribeToEvents();
                });
                // Visibility and the first update happen on the UI dispatcher at Input priority,
                // after the background setup has finished.
                await Application.Current.Dispatcher.InvokeAsync(
                    () =>
                    {
                        IsVisible = true;
                        UpdateEnabled = true;
                        // uint.MaxValue is the same level that ScheduleUpdate uses by default.
                        DoUpdate(uint.MaxValue).Await();
                    }, DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Take care of partial initialization of thread-sensitive members
        /// </summary>
        private void PartialInitialize()
        {
            // ??= keeps any dummy program already delivered by OnDummyProgramSelected, and only
            // falls back to the session's dummy programs when none is set.
            _LeftDummyProgram ??= _SessionProperties.LeftDummyUIProgram;
            _RightDummyProgram ??= _SessionProperties.RightDummyUIProgram;
            EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Subscribe(OnDummyProgramUnselected);
            EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Subscribe(OnDummyProgramSelected);
        }

        /// <summary>
        /// Forces the user control to update itself.
        /// </summary>
        public void UpdateFeatures()
        {
            // Public entry point for a refresh; it goes through ScheduleUpdate, so it is dropped
            // while domain data is loading.
            ScheduleUpdate();
        }

        /// <summary>
        /// Step 2.
        /// </summary>
        private void UpdateIsRFTShown()
        {
            // A missing patient or remote request counts as not applied, giving false.
            IsRFTShown = _SessionProperties.Patient?.RemoteServiceRequest?.IsApplied ?? false; 
        }

        private void OnRegionContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string property = e.PropertyName;
            // Only these three context flags affect side enablement; other property changes are
            // ignored.
            if (property == nameof(RegionContext.IsBinaural)
                || property == nameof(RegionContext.IsOneSideSimulatedOneSideConnected)
                || property == nameof(RegionContext.IsLinkHiddenDueToCROSS))
            {
                UpdateSidesEnableStatus(true);
            }
        }

        private void UpdateRegionContext()
        {
            if (RegionContext != null)
            {
                // Copies session state into the shared context. These assignments can reach
                // OnRegionContextPropertyChanged, which recomputes side enablement and may
                // schedule another update.
                RegionContext.IsBinaural = _SessionProperties?.IsBinaural ?? false;
                RegionContext.IsOneSideSimulatedOneSideConnected = _SessionProperties?.IsOneSideConnectedOneSideSimulated() ?? false;
                // The link flag is hidden exactly when the fitting type is CROS, and
                // IsGainAdjustment is always reset to false here.
                RegionContext.IsLinkHiddenDueToCROSS = _SessionProperties?.FittingType == FittingTypes.CROS;
                RegionContext.IsGainAdjustment = false;
            }
        }

        /// <summary>
        /// Derives both side flags from the session, then, when sheduleUpdate is true, schedules an
        /// update only if either flag differs from its previous value. Example: not CROS, one side
        /// simulated, left connected and right not connected gives left enabled and right disabled.
        /// </summary>
        private void UpdateSidesEnableStatus(bool sheduleUpdate = true)
        {
            bool wasLeftSideEnabled = IsLeftSideEnabled;
            bool wasRightSideEnabled = IsRightSideEnabled;
            bool isOneSideSimulatedOneSideConnected = RegionContext?.IsOneSideSimulatedOneSideConnected ?? false;
            // Without session properties both flags keep their previous values, so no update is
            // scheduled.
            if (_SessionProperties != null)
            {
                if (_SessionProperties?.FittingType == FittingTypes.CROS)
                {
                    UpdateSidesEnableStatusForCROSFittingType(isOneSideSimulatedOneSideConnected);
                }
                else if (isOneSideSimulatedOneSideConnected)
                {
                    IsLeftSideEnabled = _SessionProperties.LeftActiveProduct?.IsConnected ?? false;
                    IsRightSideEnabled = _SessionProperties.RightActiveProduct?.IsConnected ?? false;
                }
                else
                {
                    // In a normal session a side is enabled whenever an active product exists for
                    // it, connected or not.
                    IsLeftSideEnabled = _SessionProperties.LeftActiveProduct != null;
                    IsRightSideEnabled = _SessionProperties.RightActiveProduct != null;
                }
            }
            if (sheduleUpdate)
            {
                if (wasRightSideEnabled != IsRightSideEnabled || wasLeftSideEnabled != IsLeftSideEnabled)
                {
                    ScheduleUpdate();
                }
            }
        }

        /// <summary>
        /// For CROS, a side restricted by the fitting type is always disabled; in the mixed
        /// simulated/connected case the side must also be connected.
        /// </summary>
        private void UpdateSidesEnableStatusForCROSFittingType(bool isOneSideSimulatedOneSideConnected)
        {
            if (_SessionProperties?.FittingType != FittingTypes.CROS)
            {
                return;
            }
            if (isOneSideSimulatedOneSideConnected)
            {
                IsLeftSideEnabled = (_SessionProperties.LeftActiveProduct?.IsConnected ?? false) && !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Left);
                IsRightSideEnabled = (_SessionProperties.RightActiveProduct?.IsConnected ?? false) && !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Right);
                return;
            }
            IsLeftSideEnabled = !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Left);
            IsRightSideEnabled = !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Right);
        }

        /// <summary>
        /// Step 1.
        /// </summary>
        private async Task DoInitializeFeatures()
        {
            // Busy state is raised before the manager reloads and lowered at the end only if no
            // data loading is still reported.
            IsLoadingAsync = IsLoading = true;
            await _FeaturesManager.InitializeAsync().ConfigureAwait(true);
            UpdateRegionContext();
            CanModify = _SessionProperties.CanModifySession;
            // For CROS this sets both side flags before the bimodal side check below reads
            // _IsLeftSideEnabled.
            UpdateAvailabilityForCROSFittingType();

            if (!_SessionProperties.IsBinaural)
            {
                // In a one-sided session the enabled side is taken as left if left is enabled,
                // otherwise right. If that side's product is bimodal-dedicated, the dedicated
                // bimodal side becomes the side ReturnOppositeSide gives for it.
                EarSide oppositeSide = _IsLeftSideEnabled ? EarSide.Left : EarSide.Right;
                IActiveProduct product = _SessionProperties.GetActiveProduct(oppositeSide);
                if (product != null && product.ProductStore.IsBimodalDedicatedProduct())
                {
                    UIDedicatedBimodalEarSide = oppositeSide.ReturnOppositeSide();
                }
                else
                {
                    UIDedicatedBimodalEarSide = EarSide.None;
                }
            }

            if (_FeaturesManager != null)
            {
                _Logger.Log($"DoInitializeFeatures in ADVANCED FEATURES{Environment.NewLine}IsDataLoading = {IsDataLoading.ToString()}; _DataLoading = {_DataLoading.ToString()}", XPlatform.Logging.Interfaces.Category.Continuous);

                // With a dummy program active, the dummy features are built first and handed to
                // the manager, so the loop below draws from them instead of the manager's own
                // list.
                if (_SessionProperties.IsDummyProgramActive)
                {
                    InitializeDummyFeatures();
                    _FeaturesManager.CombinedFeatures = CombinedFeatures;
                }
                // A new collection is created because the old one may be the very instance just
                // given to the manager and iterated below.
                CombinedFeatures = new ObservableCollection<CombinedFeature>();
                ObservableCollection<CombinedFeature> mixInFeatures = new ObservableCollection<CombinedFeature>();

                foreach (CombinedFeature feature in _FeaturesManager.CombinedFeatures)
                {
                    // Features whose IDs the manager lists as mix-in shared are collected apart
                    // and not shown in CombinedFeatures.
                    if (_FeaturesManager.MixInSharedFeatureIds.Contains(feature.FeatureID))
                    {
                        mixInFeatures.Add(feature);
                    }
                    else
                    {
                        CombinedFeatures.Add(feature);
                    }
                }
                if (RegionContext.IsOneSideSimulatedOneSideConnected)
                {
                    DisableFeatures(CombinedFeatures);
                }

                if(_SessionProperties.FittingType == FittingTypes.CROS)
                {
                    DisableFeaturesOnRestrictedSide(CombinedFeatures);
                }

                // Passing false recomputes the side flags without queuing another update from
                // inside this update.
                UpdateSidesEnableStatus(false);

                // TSG rules are applied after the side disabling above, so they can override the
                // enabled state of affected features.
                await UpdateTsgAffectedFeatures();
                UpdateIsRFTShown();

                SetAvailableSide();
                // IsLoading follows IsDataLoading rather than being cleared outright, so the busy
                // state stays on if loading is still reported.
                IsLoadingAsync = IsLoading = IsDataLoading;
                FilterCombinedFeatures();
            }
            _Logger.Log($"Re-loaded all features from framework; DoInitializeFeatures in ADVANCED FEATURES", XPlatform.Logging.Interfaces.Category.Scheduled);
        }

        /// <summary>
        /// Same side rules as UpdateSidesEnableStatusForCROSFittingType for CROS. In the mixed
        /// simulated/connected case it reads IsConnected on both active products directly, so both
        /// must be present; non-CROS sessions are left untouched.
        /// </summary>
        private void UpdateAvailabilityForCROSFittingType()
        {
            if (_SessionProperties.FittingType == FittingTypes.CROS && RegionContext.IsOneSideSimulatedOneSideConnected)
            {
                IsLeftSideEnabled = !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Left) && _SessionProperties.LeftActiveProduct.IsConnected;
                IsRightSideEnabled = !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Right) && _SessionProperties.RightActiveProduct.IsConnected;
            }
            else if(_SessionProperties.FittingType == FittingTypes.CROS)
            {
                IsLeftSideEnabled = !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Left);
                IsRightSideEnabled = !_SessionProperties.IsSideRestrictedByFittingType(EarSide.Right);
            }
        }

        /// <summary>
        /// For CROS, every feature on a side whose flag is off is disabled; unlike DisableFeatures,
        /// the other side is not touched.
        /// </summary>
        private void DisableFeaturesOnRestrictedSide(ObservableCollection<CombinedFeature> features)
        {
            foreach(CombinedFeature cbFeature in features)
            {
                if (!IsLeftSideEnabled)
                {
                    if (cbFeature?.LeftFeature != null)
                    {
                        cbFeature.LeftFeature.IsEnabled = false;
                    }

                }
                if (!IsRightSideEnabled)
                {
                    if (cbFeature?.RightFeature != null)
                    {
                        cbFeature.RightFeature.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Filters comfort and speech features
        /// </summary>
        private void FilterCombinedFeatures()
        {
            // The list holds the IDs to remove: speech IDs when the Comfort page is selected,
            // comfort IDs when the Speech page is selected.
            List<string> speechFeatures = null;

            if (_SyneNia.GetNavigationItem("Comfort").IsSelected)
            {
                // The cast only succeeds for the concrete ConfigMan type; any other configuration
                // yields null, and filtering is skipped.
                speechFeatures = (_Config as CyveZo.Fuse2.Config.ConfigMan)?.GetSpeechFeatureIds();
            }
            else if(_SyneNia.GetNavigationItem("Speech").IsSelected)
            {
                speechFeatures = (_Config as CyveZo.Fuse2.Config.ConfigMan)?.GetComfortFeatureIds();
            }

            // When neither page is selected, CombinedFeatures is left unfiltered.
            if (speechFeatures == null)
            {
                return;
            }
            ObservableCollection<CombinedFeature> combinedFeatures = new ObservableCollection<CombinedFeature>();

            foreach (CombinedFeature feature in CombinedFeatures)
            {
                if (!speechFeatures.Contains(feature.FeatureID))
                {
                    combinedFeatures.Add(feature);
                }
            }
            // Assigning a new collection raises the property change, so the view shows only the
            // kept features in their original order.
            CombinedFeatures = combinedFeatures;
        }

        private void NotifyRfuChanged()
        {
           // Sends the session's current teleaudiology status to the aggregator's
           // TeleaudiologyStatusChangedEvent subscribers.
           EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Publish(_SessionProperties.TeleaudiologyStatus);
        }

        /// <summary>
		/// Disables features w/ binaural or simulated dependency.
		/// </summary>
		/// <param name="features">the features.</param>
		private void DisableFeatures(ObservableCollection<CombinedFeature> features)
        {
            // When a side is off, its features are disabled and the other side's features are
            // enabled only if they do not need binaural. DFS and AfxdfsInitFree keep their state.
            // Example: left off, right feature needs binaural gives right disabled. The right-side
            // block runs second, so its assignments win if both sides are off.
            foreach (var cbFeature in features)
            {
                if (!IsLeftSideEnabled)
                {
                    if (cbFeature?.LeftFeature != null)
                    {
                        cbFeature.LeftFeature.IsEnabled = false;
                    }

                    if (cbFeature?.RightFeature != null
                            && cbFeature.RightFeature.FeatureID != "DFS"
                            && cbFeature.RightFeature.FeatureID != "AfxdfsInitFree")
                    {
                        cbFeature.RightFeature.IsEnabled = !cbFeature.RightFeature.Feature.NeedsBinaural;
                    }
                }

                if (!IsRightSideEnabled)
                {
                    if (cbFeature?.RightFeature != null)
                    {
                        cbFeature.RightFeature.IsEnabled = false;
                    }

                    if (cbFeature?.LeftFeature != null
                            && cbFeature.LeftFeature.FeatureID != "DFS"
                            && cbFeature.LeftFeature.FeatureID != "AfxdfsInitFree")
                    {
                        cbFeature.LeftFeature.IsEnabled = !cbFeature.LeftFeature.Feature.NeedsBinaural;
                    }
                }
            }

        }

        /// <summary>
        /// Sets the available side.
        /// </summary>
        private void SetAvailableSide()
        {
            // Both programs available gives Both, one gives that side, and none gives None.
            AvailableSide = _FeaturesManager.IsRightProgramAvailable && _FeaturesManager.IsLeftProgramAvailable ? EarSide.Both
                                   : _FeaturesManager.IsRightProgramAvailable ? EarSide.Right
                                   : _FeaturesManager.IsLeftProgramAvailable ? EarSide.Left : EarSide.None;
        }

        /// <summary>
        /// Locks TSG-affected features on each side where the current program's TSG.Enabled is
        /// true; features on a side with TSG off are left as they are. Editing is allowed only when
        /// TSG editing is not restricted and the side is enabled.
        /// </summary>
        private async Task UpdateTsgAffectedFeatures()
        {
            if (CombinedFeatures != null)
            {
                object value = _FeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Left, "TSG.Enabled");
                // The value counts as on only when it is a boxed bool equal to true; null or any
                // other type counts as off.
                bool isLeftTsgOn = value != null && value is bool && (bool)value;

                value = _FeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Right, "TSG.Enabled");
                bool isRightTsgOn = value != null && value is bool && (bool)value;

                if (isLeftTsgOn || isRightTsgOn)
                {
                    bool isEnabled = !_SessionProperties.IsTsgEditingRestricted();
                    var tsgAffectedFeatures = CombinedFeatures.Where(f => _TsgAffectedFeatures.Contains(f?.FeatureID)).ToList();

                    // Features are processed with the awaited callback, and each mic-affected
                    // feature may query the manager per side.
                    await tsgAffectedFeatures.ForEachAsync(async cf =>
                    {
                        bool isSideEnabled;
                        bool featureEnabled;
                        if (isRightTsgOn && cf.RightFeature != null)
                        {
                            isSideEnabled = isEnabled && IsRightSideEnabled;
                            featureEnabled = isSideEnabled;
                            if (_TsgMicAffectedFeatures.Contains(cf.RightFeature.FeatureID) && featureEnabled)
                            {
                                // Even with editing allowed, mic-affected features are disabled
                                // when the manager reports TSG on with mic off for this side.
                                bool bothTsgOnHiMicOn = await _FeaturesManager.IsTsgOnAndMicOff(EarSide.Right);
                                featureEnabled = !bothTsgOnHiMicOn;
                            }
                            cf.RightFeature.IsEnabled = featureEnabled;
                            // The tooltip explains the lock only when the side itself is blocked;
                            // a feature disabled only by the mic check keeps its normal tooltip.
                            cf.RightFeature.ToolTip = isSideEnabled ? cf.RightToolTip :
                                                      GetString(new object[] { GetString("{0} settings cannot be changed via remote fine tuning because TSG is active in this program. Please change these settings in an office visit with the patient present."), cf.RightFeatureName });
                        }

                        // Same rules as the right side, using left flags, names and tooltips.
                        if (isLeftTsgOn && cf.LeftFeature != null)
                        {
                            isSideEnabled = isEnabled && IsLeftSideEnabled;
                            featureEnabled = isSideEnabled;
                            if (_TsgMicAffectedFeatures.Contains(cf.LeftFeature.FeatureID) && featureEnabled)
                            {
                                bool bothTsgOnHiMicOn = await _FeaturesManager.IsTsgOnAndMicOff(EarSide.Left);
                                featureEnabled = !bothTsgOnHiMicOn;
                            }
                            cf.LeftFeature.IsEnabled = featureEnabled;
                            cf.LeftFeature.ToolTip = isSideEnabled ? cf.LeftToolTip :
                                                     GetString(new object[] { GetString("{0} settings cannot be changed via remote fine tuning because TSG is active in this program. Please change these settings in an office visit with the patient present."), cf.LeftFeatureName });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Called when e2e session is changed.
        /// </summary>
        private void OnEarToEarChanged(EventArgs obj)
        {
            // Like most handlers below, this only logs and schedules a full rebuild, which is
            // dropped while domain data is loading.
            _Logger.Log("E2E changed", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        /// <summary>
        /// Called when program fiiting is done
        /// </summary>
        private void OnProgramFitted(EventArgs<EarSide, int> obj)
        {
            _Logger.Log("Program fitted", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        /// <summary>
        /// Called when Product is activated.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            _Logger.Log("Product activated", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
            // Filtering runs right away on the current list, while the scheduled rebuild filters
            // again when it runs.
            FilterCombinedFeatures();
        }

        /// <summary>
        /// Called when host loading is completed.
        /// </summary>
        private void OnHostLoadCompleted(EventArgs obj)
        {
            _Logger.Log("Host Loaded", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        /// <summary>
        /// Called when a remote request is launched
        /// </summary>
        /// <param name="remoteSettingModel"></param>
        private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel remoteSettingModel)
        {
            _Logger.Log("Remote Service request launched", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        private void OnCurrentProgramChanged(EventArgs<EarSide> obj)
        {
            _Logger.Log("Current Program Changed", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        /// <summary>
        /// Called when solution is applied.
        /// </summary>
        /// <param name="args">The side and the feature id.</param>
        private void OnSolutionApplied(EventArgs<EarSide, string> args)
        {
            // Value is the ear side and OldValue the feature ID; an update is scheduled only for a
            // side in AvailableSide, a non-blank ID, and an existing feature in the advanced
            // category.
            if (!AvailableSide.ContainsSide(args.Value))
            {
                return;
            }

            string featureId = args.OldValue;
            if (string.IsNullOrWhiteSpace(featureId))
            {
                return;
            }

            IFeature feature = _FeaturesHandler.GetProgramFeatureById(args.Value, featureId);
            if (feature == null)
            {
                return;
            }

            if (feature.UICategory != UICategories.AdvancedFeature)
            {
                return;
            }
         
            _Logger.Log("Advanced Feature Changed; ID = " + featureId + "; side = " + args.Value.ToString(), XPlatform.Logging.Interfaces.Category.Scheduled);

            ScheduleUpdate();          
        }

        /// <summary>
        /// Called when a product is cleared.
        /// </summary>
        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            _Logger.Log("Product cleared.", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        /// <summary>
        /// Called when the Accept Fit is done
        /// </summary>
        private void OnInitialFitCompleted(EventArgs<EarSide> obj)
        {
            _Logger.Log("Initial Fit Completed", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
            // For CROS fittings the CROS handler processes features with true after scheduling the
            // rebuild.
            if(_SessionProperties.FittingType == FittingTypes.CROS)
            {
                _CrosHandler.ProcessFeaturesForCros(true).Await();
            }
        }

        /// <summary>
        /// Called when DFS calibration sucessfully completes
        /// </summary>
        /// <param name="side"></param>
        private void OnDFSCalibrationCompleted(EventArgs<EarSide> side)
        {
            _Logger.Log("DFS Calibration Completed", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        private void OnIndicateRFT(EventArgs<bool> isRFT)
        {
            _Logger.Log($"Indicate RFT is {isRFT} in advanced feature", XPlatform.Logging.Interfaces.Category.Scheduled);
            // Sets IsRFTShown straight from the event, without a rebuild.
            if (isRFT != null)
            {
                IsRFTShown = isRFT.Value;
            }
        }

        private void OnTsgOnMicOffChanged(EventArgs<EarSide> obj)
        {
            _Logger.Log("TSG is On and Hi is Off.", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        private void OnCurrentCompressionModeChanged(EventArgs<EarSide> obj)
        {
            _Logger.Log("Compression Mode changed. Reloading advanced features module", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        private void OnAutoRelateCompleted(bool obj)
        {
            _Logger.Log("Auto relate completed. Reloading advanced features module", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        private void OnConnectionStatusChanged(EarSide obj)
        {
            _Logger.Log("Connection status changed. Reloading advanced features module", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        private void OnTeleaudiologySession(ITeleAudiologyViewModel obj)
        {
            // The TSG rules are reapplied only after the init-free values have been written.
            UpdateInitFreeIfNeeded().Await(() =>
            {
                UpdateTsgAffectedFeatures().Await();
            });
        }

        /// <summary>
        /// In a teleaudiology session with a connected device and no MaRIE receivers,
        /// AfxdfsInitFree is set to true on all programs for each side that has an active product
        /// but no DFS in the session.
        /// </summary>
        private async Task UpdateInitFreeIfNeeded()
        {
            if (DevicesConnectedInTASession() && !_SessionProperties.HasMaRIEReceivers())
            {
                if (_SessionProperties.LeftActiveProduct != null && !_CalibrationHandler.DoesSessionHaveDFS(EarSide.Left))
                {
                    await _FeaturesHandler.SetFeatureOnAllPrograms(EarSide.Left, "AfxdfsInitFree", true);
                }
                if (_SessionProperties.RightActiveProduct != null && !_CalibrationHandler.DoesSessionHaveDFS(EarSide.Right))
                {
                    await _FeaturesHandler.SetFeatureOnAllPrograms(EarSide.Right, "AfxdfsInitFree", true);
                }
            }
        }

        /// <summary>
        /// True only when TA is in session and at least one active product is connected.
        /// </summary>
        private bool DevicesConnectedInTASession()
        {
            if (_SessionProperties.IsTAInSession)
            {
                return (_SessionProperties.LeftActiveProduct?.IsConnected ?? false) || (_SessionProperties.RightActiveProduct?.IsConnected ?? false);
            }
            return false;
        }
        private void OnAcceptedReceiverSetEvent(EarSide obj)
        {
            _Logger.Log("Accepted Receiver changed. Reloading advanced features module", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

		#endregion

		#region overrides

		/// <summary>
		/// Releases unused memory.
		/// </summary>
		public override void Dispose()
        {
            // The manager is disposed first, then the context handler is removed, since the base
            // Dispose does not know about either.
            _FeaturesManager?.Dispose();
            if (_RegionContext != null)
            {
                _RegionContext.PropertyChanged -= OnRegionContextPropertyChanged;
            }
            base.Dispose();
        }
        /// <summary>
        /// Subscribes to events.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            // Without an aggregator nothing is subscribed, including the base subscriptions.
            if (EventAggregator != null)
            {
                base.SubscribeToEvents();
                EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnCurrentProgramChanged);
                EventAggregator.GetEvent<SolutionAppliedEvent>().Subscribe(OnSolutionApplied);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);
                EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                EventAggregator.GetEvent<ProgramFittedEvent>().Subscribe(OnProgramFitted);
                EventAggregator.GetEvent<EarToEarChangedEvent>().Subscribe(OnEarToEarChanged);
                EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                EventAggregator.GetEvent<IndicateRFTChangedEvent>().Subscribe(OnIndicateRFT);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
                EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(OnDFSCalibrationCompleted);
                EventAggregator.GetEvent<TsgOnHiMicOffEvent>().Subscribe(OnTsgOnMicOffChanged);
                EventAggregator.GetEvent<CurrentCompressionModeChangedEvent>().Subscribe(OnCurrentCompressionModeChanged);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<AutoRelateEvent>().Subscribe(OnAutoRelateCompleted);
                EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
                EventAggregator.GetEvent<ReceiverAcceptedEvent>().Subscribe(OnAcceptedReceiverSetEvent);
                // The loading events drive _DataLoading, which gates every ScheduleUpdate and
                // DoUpdate in this class.
                EventAggregator.GetEvent<DomainDataLoadingEventStarted>().Subscribe(OnDomainDataLoadingStartedEvent);
                EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainDataLoadingCompletedEvent);
                EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Subscribe(OnPatientExperienceLevelChanged);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);
                EventAggregator.GetEvent<DFSValueRecalculatedEvent>().Subscribe(OnDFSValueRecalculatedEvent);
                EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
            }
        }

        /// <summary>
        /// UnSubscribes from events.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            // Mirrors SubscribeToEvents one for one, so each handler added there is removed here.
            if (EventAggregator != null)
            {
                base.UnsubscribeFromEvents();
                EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(OnCurrentProgramChanged);
                EventAggregator.GetEvent<SolutionAppliedEvent>().Unsubscribe(OnSolutionApplied);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
                EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);
                EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                EventAggregator.GetEvent<ProgramFittedEvent>().Unsubscribe(OnProgramFitted);
                EventAggregator.GetEvent<EarToEarChangedEvent>().Unsubscribe(OnEarToEarChanged);
                EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                EventAggregator.GetEvent<IndicateRFTChangedEvent>().Unsubscribe(OnIndicateRFT);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
                EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(OnDFSCalibrationCompleted);
                EventAggregator.GetEvent<TsgOnHiMicOffEvent>().Unsubscribe(OnTsgOnMicOffChanged);
                EventAggregator.GetEvent<CurrentCompressionModeChangedEvent>().Unsubscribe(OnCurrentCompressionModeChanged);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<AutoRelateEvent>().Unsubscribe(OnAutoRelateCompleted);
                EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
                EventAggregator.GetEvent<ReceiverAcceptedEvent>().Unsubscribe(OnAcceptedReceiverSetEvent);
                EventAggregator.GetEvent<DomainDataLoadingEventStarted>().Unsubscribe(OnDomainDataLoadingStartedEvent);
                EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainDataLoadingCompletedEvent);
                EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Unsubscribe(OnPatientExperienceLevelChanged);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);
                EventAggregator.GetEvent<DFSValueRecalculatedEvent>().Unsubscribe(OnDFSValueRecalculatedEvent);
                EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
                // Also removes the noise tracker handler, which needs _FeaturesManager to exist.
                UnsubscribeFromDummyProgramEvents();
            }
        }

        /// <summary>
        /// A change from Undefined to Bilateral only rebuilds. Any other change first resets both
        /// sides to the initial fit and rebuilds once that finishes.
        /// </summary>
        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> eventArgs)
        {
            if (eventArgs.OldValue == FittingTypes.Undefined && eventArgs.Value == FittingTypes.Bilateral)
            {
                ScheduleUpdate();
            }
            else
            {
                _SessionProperties.ResetToInitialFitAsync(EarSide.Both).Await(() =>
                {
                    ScheduleUpdate();
                });
            }
        }

        private void OnTxSideChanged(EventArgs<EarSide> eventArgs)
        {
            ScheduleUpdate();
        }

        private void OnDFSValueRecalculatedEvent(EventArgs<EarSide> obj)
        {
            ScheduleUpdate();
        }

        private void OnMajorFirmwareVersionChanged()
        {
            ScheduleUpdate();
        }

        /// <summary>
        /// Unsubscribe Events for Dummy Program
        /// </summary>
        private void UnsubscribeFromDummyProgramEvents()
        {
            // Unlike the rest of this method, it dereferences _FeaturesManager and its noise
            // tracker context without a null check.
            _FeaturesManager.NoiseTrackerViewContext.NoiseTrackerValueChanged -= NoiseTrackerViewContext_NoiseTrackerValueChanged;

            EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Unsubscribe(OnDummyProgramUnselected);
            EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Unsubscribe(OnDummyProgramSelected);
        }

        /// <summary>
        /// Called when patient experience level is changed.
        /// </summary>
        private void OnPatientExperienceLevelChanged(EventArgs<DRANOZA.Fitting.Preferences.PreferenceValue> obj)
        {
            _Logger.Log("Patient Experience Level Changed", XPlatform.Logging.Interfaces.Category.Scheduled);
            ScheduleUpdate();
        }

        /// <summary>
        /// Do the actual update work.
        /// </summary>
        /// <returns></returns>
        protected override async Task<bool> DoUpdate(uint level)
        {
            if (UpdateEnabled)
            {
                _Logger.Log($"DoUpdate in ADVANCED FEATURES{Environment.NewLine}IsDataLoading = {IsDataLoading.ToString()}; _DataLoading = {_DataLoading.ToString()}", XPlatform.Logging.Interfaces.Category.Continuous);
                // Either loading flag blocks the rebuild; the completed event later calls
                // DoInitializeFeatures directly.
                if (IsDataLoading || _DataLoading)  // skip this update - abilities to display is on loading.
                {
                    return false;
                }

                await DoInitializeFeatures();
            }
            return true;
        }

        /// <summary>
        /// Hides the base ScheduleUpdate for calls in this class; requests made while _DataLoading
        /// is true are discarded rather than queued.
        /// </summary>
        private void ScheduleUpdate(uint level = uint.MaxValue)
        {         
            if (!_DataLoading)
                base.ScheduleUpdate(level);
        }

        /// <summary>
        /// Records the completed side and clears the loading flag, then stops the base timer. Once
        /// the recorded side equals the session's active product side, it rebuilds and resets the
        /// record to None.
        /// </summary>
        private void OnDomainDataLoadingCompletedEvent(EventArgs<EarSide> completedSide)
        {
            _DomainDataloadedComletedSide.Include(completedSide.Value);
            // Cleared before the rebuild so that ScheduleUpdate and DoUpdate accept work again.
            _DataLoading = false;
            StopTimer();
            _Logger.Log($"OnDomainDataLoadingCompleteddEvent in ADVANCED FEATURES{Environment.NewLine}IsDataLoading = {IsDataLoading.ToString()}; _DataLoading = {_DataLoading.ToString()}", XPlatform.Logging.Interfaces.Category.Continuous);

            if (_DomainDataloadedComletedSide == _SessionProperties.GetActiveProductSide())
            {
                DoInitializeFeatures().Await();
                _DomainDataloadedComletedSide = EarSide.None;
            }
        }

        private void OnDomainDataLoadingStartedEvent(EventArgs<EarSide> obj)
        {
            // Set before the timer stops, so no update scheduled during loading can start a
            // rebuild.
            _DataLoading = true;
            StopTimer();
            _Logger.Log($"OnDomainDataLoadingStartedEvent in ADVANCED FEATURES{Environment.NewLine}IsDataLoading = {IsDataLoading.ToString()}; _DataLoading = {_DataLoading.ToString()}", XPlatform.Logging.Interfaces.Category.Continuous);
        }
		#endregion

		#region INavigationAware implementation
		public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The view becomes visible only if initialization has completed, and an update is
            // requested on each navigation here.
            IsVisible = IsInitialized;
            UpdateFeatures();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for any navigation request to the
            // view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Only hides the view; subscriptions and features stay in place for the next visit.
            IsVisible = false;
        }
		#endregion
	}
}
