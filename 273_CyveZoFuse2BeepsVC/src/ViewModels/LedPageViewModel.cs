/*
 * Backs a page that shows the LED signal settings of the left and right hearing instruments and
 * lets the user switch them on and off per side. Initialize first finds which sides have an active
 * product. It then fetches each side's LED features and merges the left and right features that
 * share a command into combined rows, grouped under four parent rows. It also builds the combined
 * instrument header view model. Each of the four side switches writes an instrument feature flag
 * through the features handler and then updates the parent rows. Turning a visual switch also
 * drives the status switch of the same side. The switches assume Initialize has already run once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Events;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class LedPageViewModel : BaseViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IFittingAPIFeaturesHandler _Features;
        private readonly IPatternFactory _PatternFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// Raw feature lists fetched per side in FindFeaturesBySide; they stay null for a side that
        /// is not connected.
        /// </summary>
        private List<LedFeature> _LeftFeatures;
        private List<LedFeature> _RightFeatures;

        private bool _IsLeftViAvailable;
        private bool _IsRightViAvailable;

        private CombinedHearingInstrumentViewModel _CombinedHearingInstrumentViewModel;
        private bool _IsLeftSideConnected;
        private bool _IsRightSideConnected;
        private LedItemViewModel _StartupSignalLeds;
        private LedItemViewModel _ChangeProgramLeds;
        private LedItemViewModel _ChangeVolumeLeds;
        private LedItemViewModel _LowBatteryLeds;

        /// <summary>
        /// All four switches start on, and Initialize pushes these starting values onto the parent
        /// rows; no instrument value is read for them here.
        /// </summary>
        private bool _isRightViOn = true;
        private bool _isLeftViOn = true;
        private bool _isRightSiOn = true;
        private bool _isLeftSiOn = true;

        /// <summary>
        /// Parent rows driven by the visual switches (only the startup-signal row) and by the
        /// status switches (the program, volume and battery rows). Both lists are null until
        /// Initialize fills them, so assigning any On switch before then fails in the ForEach
        /// calls.
        /// </summary>
        private List<LedItemViewModel> VisualIndicatorViewModels { get; set; }

        private List<LedItemViewModel> StatusIndicatorViewModels { get; set; }

        private Dictionary<string, CombinedFeature<LedFeature>> _FeaturesBySide = new Dictionary<string, CombinedFeature<LedFeature>>();

        /// <summary>
        /// Category buckets of combined left/right features, filled by FindFeaturesBySide and
        /// turned into child rows by PopulateChildren. They are appended to and never cleared, so a
        /// second fill would duplicate entries; the IsInitialized guard keeps it to one.
        /// </summary>
        private List<CombinedFeature<LedFeature>> StatusIndicators { get; set; } = new List<CombinedFeature<LedFeature>>();
        private List<CombinedFeature<LedFeature>> StartupSignal { get; set; } = new List<CombinedFeature<LedFeature>>();
        private List<CombinedFeature<LedFeature>> ChangeProgram { get; set; } = new List<CombinedFeature<LedFeature>>();
        private List<CombinedFeature<LedFeature>> ChangeVolume { get; set; } = new List<CombinedFeature<LedFeature>>();
        private List<CombinedFeature<LedFeature>> LowBattery { get; set; } = new List<CombinedFeature<LedFeature>>();

        public CombinedHearingInstrumentViewModel CombinedHearingInstrumentViewModel
        {
            get { return _CombinedHearingInstrumentViewModel; }
            set
            {
                // The six header and instrument properties below are computed from this object, so
                // a change raises notifications for them as well; before PopulateHIs runs they all
                // read as null.
                if (SetProperty(ref _CombinedHearingInstrumentViewModel, value))
                {
                    RaisePropertyChanged(nameof(LeftHearingInstrumentViewModel));
                    RaisePropertyChanged(nameof(LeftFamilyName));
                    RaisePropertyChanged(nameof(LeftModelName));
                    RaisePropertyChanged(nameof(RightHearingInstrumentViewModel));
                    RaisePropertyChanged(nameof(RightFamilyName));
                    RaisePropertyChanged(nameof(RightModelName));
                }
            }
        }

        public IHearingInstrumentViewModel LeftHearingInstrumentViewModel
        {
            get { return CombinedHearingInstrumentViewModel?.LeftHearingInstrumentViewModel; }
        }

        public IHearingInstrumentViewModel RightHearingInstrumentViewModel
        {
            get { return CombinedHearingInstrumentViewModel?.RightHearingInstrumentViewModel; }
        }

        public string LeftFamilyName
        {
            // A null anywhere along the chain, such as a side with no header, yields null rather
            // than an exception.
            get { return CombinedHearingInstrumentViewModel?.LeftInstrumentHeaderViewModel?.FullName?.Family?.Text?.ToString(); }
        }

        public string RightFamilyName
        {
            get { return CombinedHearingInstrumentViewModel?.RightInstrumentHeaderViewModel?.FullName?.Family?.Text?.ToString(); }
        }

        public string LeftModelName
        {
            get { return CombinedHearingInstrumentViewModel?.LeftInstrumentHeaderViewModel?.FullName?.Model?.Text?.ToString(); }
        }

        public string RightModelName
        {
            get { return CombinedHearingInstrumentViewModel?.RightInstrumentHeaderViewModel?.FullName?.Model?.Text?.ToString(); }
        }

        public bool IsLeftSideConnected
        {
            get { return _IsLeftSideConnected; }
            set { SetProperty(ref _IsLeftSideConnected, value); }
        }

        public bool IsRightSideConnected
        {
            get { return _IsRightSideConnected; }
            set { SetProperty(ref _IsRightSideConnected, value); }
        }

        public LedItemViewModel StartupSignalLeds
        {
            get { return _StartupSignalLeds; }
            set { SetProperty(ref _StartupSignalLeds, value); }
        }

        public LedItemViewModel ChangeProgramLeds
        {
            get { return _ChangeProgramLeds; }
            set { SetProperty(ref _ChangeProgramLeds, value); }
        }

        public LedItemViewModel ChangeVolumeLeds
        {
            get { return _ChangeVolumeLeds; }
            set { SetProperty(ref _ChangeVolumeLeds, value); }
        }

        public LedItemViewModel LowBatteryLeds
        {
            get { return _LowBatteryLeds; }
            set { SetProperty(ref _LowBatteryLeds, value); }
        }

        public bool IsRightViOn
        {
            get => _isRightViOn;
            set
            {
                // Turning the right visual switch off writes the LED player flag to the right
                // instrument. EnableDisableVisualIndicators then sets IsRightSiOn to false, which
                // writes the status flag and switches the status rows off as well. Turning it back
                // on restores both in the same way.
                if (SetProperty(ref _isRightViOn, value))
                {
                    _Features.SetInstrumentFeature(EarSide.Right, "Os.IsLedPlayerEnabled", value, true);
                    EnableDisableVisualIndicators(EarSide.Right, value);
                }
            }
        }

        public bool IsLeftViOn
        {
            get => _isLeftViOn;
            set
            {
                if (SetProperty(ref _isLeftViOn, value))
                {
                    _Features.SetInstrumentFeature(EarSide.Left, "Os.IsLedPlayerEnabled", value, true);
                    EnableDisableVisualIndicators(EarSide.Left, value);
                }
            }
        }

        public bool IsRightSiOn
        {
            get => _isRightSiOn;
            set
            {
                if (SetProperty(ref _isRightSiOn, value))
                {
                    _Features.SetInstrumentFeature(EarSide.Right, "Os.IsLedPlayerStatusEnabled", value, true);
                    EnableDisableStatusIndicators(EarSide.Right, value);
                }
            }
        }

        public bool IsLeftSiOn
        {
            get => _isLeftSiOn;
            set
            {
                // Only a real change sends the status switch to the left instrument. Any
                // assignment, even of the same value, updates the status rows.
                if (SetProperty(ref _isLeftSiOn, value))
                {
                    _Features.SetInstrumentFeature(EarSide.Left, "Os.IsLedPlayerStatusEnabled", value, true);
                }
                EnableDisableStatusIndicators(EarSide.Left, value);
            }
        }

        public bool IsLeftViAvailable
        {
            get { return _IsLeftViAvailable; }
            set { SetProperty(ref _IsLeftViAvailable, value); }
        }

        public bool IsRightViAvailable
        {
            get { return _IsRightViAvailable; }
            set { SetProperty(ref _IsRightViAvailable, value); }
        }

        public LedPageViewModel(IStringServiceManager stringServiceManager,
                                IFittingAPIFeaturesHandler featuresHandler,
                                IFittingAPISessionPropertiesHandler session,
                                IEventAggregator eventAggregator,
                                IPatternFactory patternFactory,
                                IComponentFactory componentFactory,
                                IFittingAPICrosBiCrosHandler crosBiCrosHandler,
                                IFittingAPIConnectionHandler connectionHandler)
            : base(stringServiceManager)
        {
            _Session = session;
            _Features = featuresHandler;

            _EventAggregator = eventAggregator;
            _PatternFactory = patternFactory;
            _ComponentFactory = componentFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _ConnectionHandler = connectionHandler;
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RuntimeStringIds));

                // A side counts as connected when the session has an active product for it; the
                // feature fetch and the switch steps below only touch connected sides.
                IsRightSideConnected = _Session.RightActiveProduct != null;
                IsLeftSideConnected = _Session.LeftActiveProduct != null;

                FindFeaturesBySide();

                // A missing product or product store gives false.
                IsLeftViAvailable = _Session.LeftActiveProduct?.ProductStore?.IsLedSupported ?? false;
                IsRightViAvailable = _Session.RightActiveProduct?.ProductStore?.IsLedSupported ?? false;

                // The four parent rows must exist before PopulateVisualIndicatorViewModels and
                // PopulateStatusIndicatorViewModels store references to them; if they were built
                // later, the lists would hold nulls and the switch loops would fail.
                StartupSignalLeds = new LedItemViewModel(GetString(RuntimeStringIds.StartupSignal));
                ChangeProgramLeds = new LedItemViewModel(GetString(RuntimeStringIds.ChangeProgramLEDs));
                ChangeVolumeLeds = new LedItemViewModel(GetString(RuntimeStringIds.ChangeVolumeLEDs));
                LowBatteryLeds = new LedItemViewModel(GetString(RuntimeStringIds.LowBatteryLEDs));

                PopulateHIs();
                // These lists must be filled before the switch steps below, which iterate them.
                PopulateVisualIndicatorViewModels();
                PopulateStatusIndicatorViewModels();

                if (IsLeftSideConnected)
                {
                    // EnableDisableVisualIndicators also assigns IsLeftSiOn or IsRightSiOn.
                    // Through those setters, this step writes the status switch to the
                    // instrument only when the value changes.
                    EnableDisableVisualIndicators(EarSide.Left, IsLeftViOn);
                    // After the previous line IsLeftSiOn already equals IsLeftViOn, so this call
                    // passes that same value again.
                    EnableDisableVisualIndicators(EarSide.Left, IsLeftSiOn);
                }
                if (IsRightSideConnected)
                {
                    // On the right, the IsRightSiOn setter updates the status rows only when the
                    // value changes. With both right switches at their starting true, these calls
                    // set only the right side of the startup-signal row.
                    EnableDisableVisualIndicators(EarSide.Right, IsRightViOn);
                    EnableDisableVisualIndicators(EarSide.Right, IsRightSiOn);
                }

                // Children are created after the switch steps, which set only the parent rows.
                PopulateChildren(StartupSignalLeds, StartupSignal);
                PopulateChildren(ChangeProgramLeds, ChangeProgram);
                PopulateChildren(ChangeVolumeLeds, ChangeVolume);
                PopulateChildren(LowBatteryLeds, LowBattery);

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        private void PopulateChildren(LedItemViewModel parent, List<CombinedFeature<LedFeature>> features)
        {
            // A null parent is skipped. A null or empty feature list still replaces the parent's
            // children with an empty collection.
            if (parent is null) return;
            var children = new List<LedItemViewModel>();

            if (features is not null && features.Any()) 
            {
                // Each combined feature becomes one child row. Its title comes from the left
                // feature's string id, or from the right one's when the left is missing. Each side
                // gets its own command id, which is null for a side without the feature.
                features.ForEach(x => children?.Add(new LedItemViewModel(parent: parent, title: GetString(x.LeftFeature?.FeatureStringId ?? x.RightFeature?.FeatureStringId),
                                                 leftLedCommandId: x.LeftFeature?.CommandId, rightLedCommandId: x.RightFeature?.CommandId, features: _Features)));
            }

            parent.Children = new ObservableCollection<LedItemViewModel>(children);
        }

        private void PopulateHIs()
        {
            // The header view model gets the same session and handlers and is initialized at once,
            // so the name properties can read from it right after.
            CombinedHearingInstrumentViewModel = new CombinedHearingInstrumentViewModel(_Session, StringService, _EventAggregator, _PatternFactory, _ComponentFactory, _CrosBiCrosHandler, _ConnectionHandler);
            CombinedHearingInstrumentViewModel.Initialize();
        }

        private void FindFeaturesBySide()
        {
            _FeaturesBySide.Clear();

            // Left features are added first as entries with no right half, so that the right pass
            // can pair against them by command id. The VisualIndicators category goes to the
            // StartupSignal bucket, and the other three categories map to their own buckets.
            if (IsLeftSideConnected)
            {
                _LeftFeatures = _Features.GetLedFeatures(EarSide.Left);
                _LeftFeatures?.Where(x => x.Category == LedFeatureCategory.VisualIndicators)?.ToList()?.ForEach(x => StartupSignal.Add(new CombinedFeature<LedFeature>(x, null)));
                _LeftFeatures?.Where(x => x.Category == LedFeatureCategory.ProgramChange)?.ToList()?.ForEach(x => ChangeProgram.Add(new CombinedFeature<LedFeature>(x, null)));
                _LeftFeatures?.Where(x => x.Category == LedFeatureCategory.VolumeControl)?.ToList()?.ForEach(x => ChangeVolume.Add(new CombinedFeature<LedFeature>(x, null)));
                _LeftFeatures?.Where(x => x.Category == LedFeatureCategory.BatteryWarning)?.ToList()?.ForEach(x => LowBattery.Add(new CombinedFeature<LedFeature>(x, null)));
            }

            if (IsRightSideConnected)
            {
                // Right features are merged into the same buckets rather than added alongside, so
                // a command present on both sides yields one row.
                _RightFeatures = _Features.GetLedFeatures(EarSide.Right);
                _RightFeatures?.Where(x => x.Category == LedFeatureCategory.VisualIndicators)?.ToList()?.ForEach(x => AddFeatureToCombinedFeaturesOnRightSide(x, StartupSignal));
                _RightFeatures?.Where(x => x.Category == LedFeatureCategory.ProgramChange)?.ToList()?.ForEach(x => AddFeatureToCombinedFeaturesOnRightSide(x, ChangeProgram));
                _RightFeatures?.Where(x => x.Category == LedFeatureCategory.VolumeControl)?.ToList()?.ForEach(x => AddFeatureToCombinedFeaturesOnRightSide(x, ChangeVolume));
                _RightFeatures?.Where(x => x.Category == LedFeatureCategory.BatteryWarning)?.ToList()?.ForEach(x => AddFeatureToCombinedFeaturesOnRightSide(x, LowBattery));
            }
        }

        /// <summary>
        /// Pairs a right feature with the first bucket entry whose left feature has the same
        /// command id, or otherwise adds a right-only entry. Example: left A and B with right B and
        /// C give (A, none), (B, B) and (none, C). A null feature is ignored.
        /// </summary>
        private void AddFeatureToCombinedFeaturesOnRightSide(LedFeature ledFtr, List<CombinedFeature<LedFeature>> list)
        {
            CombinedFeature<LedFeature> comFtr = null;
            if (ledFtr != null)
            {
                comFtr = list.FirstOrDefault(x => x.LeftFeature?.CommandId == ledFtr.CommandId);
                if (comFtr == null)
                {
                    comFtr = new CombinedFeature<LedFeature>(null, ledFtr);
                    list.Add(comFtr);
                }
                else
                    comFtr.RightFeature = ledFtr;

            }
        }

        /// <summary>
        /// Constants registered through AddStrings in Initialize and resolved to display text with
        /// GetString.
        /// </summary>
        private class RuntimeStringIds
        {
            public const string Program1 = "6786";
            public const string Program2 = "6787";
            public const string Program3 = "6788";
            public const string Program4 = "6789";
            public const string FMStreamer = "6793";
            public const string VolumeUpDown = "6791";
            public const string VolumeLimit = "320";
            public const string BatteryLED = "6792";

            public const string ChangeProgramLEDs = "6785";
            public const string ChangeVolumeLEDs = "6790";
            public const string LowBatteryLEDs = "6792";

            public const string StartupSignal = "6783";
            public const string VisualIndicator = "6804";
            public const string StatusIndicator = "6805";

            public const string LeftInstrument = "3761";
            public const string RightInstrument = "3760";
        }

        /// <summary>
        /// Only the startup-signal row follows the visual switches.
        /// </summary>
        private void PopulateVisualIndicatorViewModels()
        {
            VisualIndicatorViewModels = new List<LedItemViewModel>();

            VisualIndicatorViewModels.Add(StartupSignalLeds);
        }

        /// <summary>
        /// The program, volume and battery rows follow the status switches.
        /// </summary>
        private void PopulateStatusIndicatorViewModels()
        {
            StatusIndicatorViewModels = new List<LedItemViewModel>();

            StatusIndicatorViewModels.Add(ChangeProgramLeds);
            StatusIndicatorViewModels.Add(ChangeVolumeLeds);
            StatusIndicatorViewModels.Add(LowBatteryLeds);
        }

        /// <summary>
        /// Sets the status switch of the same side to the given value first, so its setter may
        /// write the status flag and update the status rows. It then sets that side on each visual
        /// row. A side value other than Left or Right does nothing.
        /// </summary>
        private void EnableDisableVisualIndicators(EarSide side, bool value)
        {
            switch (side)
            {
                case EarSide.Left:
                    IsLeftSiOn = value;
                    VisualIndicatorViewModels.ForEach(x => x.IsLeftSideOn = value);
                    break;
                case EarSide.Right:
                    IsRightSiOn = value;
                    VisualIndicatorViewModels.ForEach(x => x.IsRightSideOn = value);
                    break;
            }
        }

        /// <summary>
        /// Only sets the side flag on each status row; writing to the instrument is left to the
        /// status switch setters.
        /// </summary>
        private void EnableDisableStatusIndicators(EarSide side, bool value)
        {
            switch (side)
            {
                case EarSide.Left:
                    StatusIndicatorViewModels.ForEach(x => x.IsLeftSideOn = value);
                    break;
                case EarSide.Right:
                    StatusIndicatorViewModels.ForEach(x => x.IsRightSideOn = value);
                    break;
            }
        }
    }
}
