/*
 * Turns the session's curve configuration into per-input-level choices for the gain and target
 * curves, and mirrors the session's display flags (gain or output view, vent offsets, DFS
 * calibration curve, speech banana) as bindable properties. The constructor registers the string
 * IDs and stores the services. InitializeAsync then builds the band dictionaries, loads the flags,
 * checks DFS calibration data and subscribes to two events, which Dispose unsubscribes again. The
 * Medium band entries hold state derived from both the view mode and the band configuration, and
 * are refreshed when the dictionaries are built and when the output view flag changes.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UICommon;
using System.Collections.Generic;

using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    public class DisplayOptionsViewModel : BaseViewModel
    {
        private IFittingAPISessionPropertiesHandler _SessionProperties;  
        private IEventAggregator _EventAggregator;
        private IPreferenceService _PreferenceService;
        private IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        /// <summary>
        /// Keyed by InputLevel; after PopulatePowerBandItems, Soft and Loud are always present,
        /// while Medium exists only for configurations that have a medium band.
        /// </summary>
        private Dictionary<InputLevel, PowerBandDisplayItem> _TargetCurvesOptions;
        private Dictionary<InputLevel, PowerBandDisplayItem> _GainCurvesOptions;
        /// <summary>
        /// Gain and output visibility live in two separate fields; only InitializeOptions keeps
        /// them opposite, and neither setter updates the other.
        /// </summary>
        private bool _IsGainView = true;
        /// <summary>
        /// The constructor hands this type to AddStrings, and GetString later resolves these
        /// constants to display text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string DISPLAY_OPTIONS = "3367";
            public const string DISPLAY_OPTIONS2 = "10780";
            public const string DISPLAY_OPTIONS_TOOLTIP = "9623";
            public const string GAIN_VIEW = "2896";
            public const string OUTPUT_VIEW = "2897";
            public const string DFS_CALIBRATION = "10833";
            public const string DFS_CALIBRATION_TOOLTIP = "10836";
            public const string VENT_CORRECTIONS = "8566";
            public const string SPEECH_BANANA = "226";
            public const string GAIN_CURVES = "8015";
            public const string TARGET_CURVES = "8016";
            public const string CURRENT_END_CURVES = "9843";
            public const string _50 = "7677";
            public const string _65 = "8012";
            public const string _80 = "8013";
            public const string _70 = "3498";
            public const string _90 = "3500";
        }

        public Dictionary<InputLevel, PowerBandDisplayItem> TargetCurvesOptions
        {
            get { return _TargetCurvesOptions; }
            set { this.SetProperty(ref _TargetCurvesOptions, value); }
        }
        public Dictionary<InputLevel, PowerBandDisplayItem> GainCurvesOptions
        {
            get { return _GainCurvesOptions; }
            set { this.SetProperty(ref _GainCurvesOptions, value); }
        }

        /// <summary>
        /// Is the GainView current visible in the Gain Adjustment module. If not the OutputView is visible.
        /// </summary>
        public bool IsGainViewVisible
        {
            get { return _IsGainView; }
            set { this.SetProperty(ref _IsGainView, value); }
        }

        private bool _IsOutputViewVisible;
        /// <summary>
        /// Is the OutputView visibility
        /// </summary>
        public bool IsOutputViewVisible
        {
            get { return _IsOutputViewVisible; }
            set
            {
                // The status refresh runs only when SetProperty reports that the value actually
                // changed.
                if (SetProperty(ref _IsOutputViewVisible, value))
                {
                    // When switching between output and gain we update medium band since
                    // the 50% band will be removed from Gain values if it is equal to compression 1
                    UpdateMediumBandStatus();
                }
            }
        }
        /// <summary>
        /// Is the display vent offset selected
        /// </summary>
        private bool _DisplayVentOffsets;

        public bool DisplayVentOffsets
        {
            get { return _DisplayVentOffsets; }
            set { this.SetProperty(ref _DisplayVentOffsets, value); }
        }

        private bool _IsDisplayVentOffsetsEnabled;

        public bool IsDisplayVentOffsetsEnabled
        {
            get { return _IsDisplayVentOffsetsEnabled; }
            set { this.SetProperty(ref _IsDisplayVentOffsetsEnabled, value); }
        }

        private bool _IsDisplayDFSCalibrationEnabled;

        public bool IsDisplayDFSCalibrationEnabled
        {
            get { return _IsDisplayDFSCalibrationEnabled; }
            set { this.SetProperty(ref _IsDisplayDFSCalibrationEnabled, value); }
        }

        /// <summary>
        /// Is the DFS Calibration Curve  displayed.
        /// </summary>
        private bool _IsDFSCalibrationCurveVisible;

        public bool IsDFSCalibrationCurveVisible
        {
            get { return _IsDFSCalibrationCurveVisible; }
            set { this.SetProperty(ref _IsDFSCalibrationCurveVisible, value); }
        }

        private bool _IsSpeechBananaVisible;

        public bool IsSpeechBananaVisible
        {
            get { return _IsSpeechBananaVisible; }
            set { this.SetProperty(ref _IsSpeechBananaVisible, value); }
        }

        private bool _IsSatisfyActive;

        public bool IsSatisfyActive
        {
            get { return _IsSatisfyActive; }
            set { this.SetProperty(ref _IsSatisfyActive, value); }
        }

        /// <summary>
        /// Stays true until PopulatePowerBandItems recomputes it from the session's configuration;
        /// only this class can set it.
        /// </summary>
        private bool _IsMediumGainBandAvailable = true;
        public bool IsMediumGainBandAvailable
        {
            get { return _IsMediumGainBandAvailable; }
            private set { this.SetProperty(ref _IsMediumGainBandAvailable, value); }
        }

        #region Constructor

        public DisplayOptionsViewModel(
            IStringServiceManager stringService, 
            IPreferenceService preferenceService, 
            IFittingAPISessionPropertiesHandler sessionProperties, 
            IEventAggregator eventAggregator, 
            IFittingAPIDfsCalibrationHandler calibrationHandler) : base(stringService, null)
        {
            // Must run before any GetString call, including those in PopulatePowerBandItems.
            AddStrings(typeof(RunTimeStringIDs));
            _PreferenceService = preferenceService;
            _SessionProperties = sessionProperties;
            _CalibrationHandler = calibrationHandler;
            _EventAggregator = eventAggregator;
        }

        #endregion Constructor

        /// <summary>
        /// The base initialization completes first; the rest runs on a thread-pool task, so
        /// property-change notifications from it are raised off the calling thread.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await Task.Run(() =>
            {
                // The dictionaries are built before InitializeOptions, so when that method changes
                // IsOutputViewVisible, the setter's status refresh finds the Medium entries.
                PopulatePowerBandItems();
                InitializeOptions();

                // Check if DFS calibration is available
                IsDisplayDFSCalibrationEnabled = HasCalibrationData();

                // Both subscriptions are removed in Dispose.
                _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);
                _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(OnDFSCalibrationCompleted);

                CanModify = _SessionProperties.CanModifySession;
            });
        }

        private bool HasCalibrationData()
        {
            // Returns false when no handler was injected, and true when either ear has DFS data.
            return _CalibrationHandler != null &&
                (_CalibrationHandler.DoesSessionHaveDFS(EarSide.Left) ||
                 _CalibrationHandler.DoesSessionHaveDFS(EarSide.Right));
        }

        /// <summary>
        /// Initial setting based on stored preference options of the current session
        /// </summary>
        private void InitializeOptions()
        {
            // Both view flags come from one session value, so they start out opposite; setting
            // IsOutputViewVisible may refresh the Medium band entries.
            IsGainViewVisible = _SessionProperties.IsGainViewVisible;
            IsOutputViewVisible = !_SessionProperties.IsGainViewVisible;
            DisplayVentOffsets = _SessionProperties.DisplayVentOffsets;
            IsDisplayVentOffsetsEnabled = _SessionProperties.IsDisplayVentOffsetsEnabled;
            IsDFSCalibrationCurveVisible = _SessionProperties.IsDFSCalibrationCurveVisible;
            IsSpeechBananaVisible = _SessionProperties.IsSpeechBananaVisible;
        }

        internal void PopulatePowerBandItems()
        {
            // Create dictionaries of options for the target curve and gain curves
            // The banding has to match with what is set in the functional domain layer under PowerBandCurveData
            var gainCurveDictionary = new Dictionary<InputLevel, PowerBandDisplayItem>();
            var targetCurveDictionary = new Dictionary<InputLevel, PowerBandDisplayItem>();
            var currentPowerBandConfiguration = _SessionProperties.CurrentCurveConfiguration;
            // Traced cases: ThreePowerBands_507090 gives names _50, _70, _90 with Medium
            // available; MPBFlex gives _50, _65, _80 with Medium available; HFC gives _50, _65,
            // _80 with a Medium entry whose availability is false; any other configuration gives
            // only Soft (_50) and Loud (_80).
            bool use3Bands = (currentPowerBandConfiguration == PowerBands.ThreePowerBands_507090);
            bool use5Bands = (currentPowerBandConfiguration == PowerBands.MPBFlex);
            bool useHFC = (currentPowerBandConfiguration == PowerBands.HFC);
            IsMediumGainBandAvailable = use3Bands || use5Bands;
            // HFC adds a Medium entry even though IsMediumGainBandAvailable is false for it.
            bool hasMediumBand = IsMediumGainBandAvailable || useHFC;

            gainCurveDictionary[InputLevel.Soft] = new PowerBandDisplayItem(true)
            {
                Name = GetString(RunTimeStringIDs._50)
            };
            
            if (hasMediumBand)
            {
                // The constructor argument is the availability flag, so HFC builds this item with
                // false and the other medium-band configurations build it with true.
                gainCurveDictionary[InputLevel.Medium] = new PowerBandDisplayItem(IsMediumGainBandAvailable)
                {
                    Name = use3Bands ? GetString(RunTimeStringIDs._70) : GetString(RunTimeStringIDs._65)
                };
            }

            gainCurveDictionary[InputLevel.Loud] = new PowerBandDisplayItem(true)
            {
                Name = use3Bands ? GetString(RunTimeStringIDs._90) : GetString(RunTimeStringIDs._80),
            };

            targetCurveDictionary[InputLevel.Soft] = new PowerBandDisplayItem(true)
            {
                Name = GetString(RunTimeStringIDs._50)
            };

            if (hasMediumBand)
            {
                targetCurveDictionary[InputLevel.Medium] = new PowerBandDisplayItem(IsMediumGainBandAvailable)
                {
                    Name = use3Bands ? GetString(RunTimeStringIDs._70) : GetString(RunTimeStringIDs._65)
                };
            }

            targetCurveDictionary[InputLevel.Loud] = new PowerBandDisplayItem(true)
            {
                Name = use3Bands ? GetString(RunTimeStringIDs._90) : GetString(RunTimeStringIDs._80),
            };

            // Each call creates new dictionary instances, so assigning them always counts as a
            // change and notifies bindings with the complete contents.
            GainCurvesOptions = gainCurveDictionary;
            TargetCurvesOptions = targetCurveDictionary;

            // The items were just created, so their output-mode and availability flags are synced
            // here with the current view state.
            UpdateMediumBandStatus();
        }

        /// <summary>
        /// Applies the same value in both dictionaries; a null dictionary or a missing level, such
        /// as Medium in a configuration without a medium band, is skipped.
        /// </summary>
        private void SetBandEnabled(InputLevel inputLevel, bool value)
        {
            if (GainCurvesOptions != null && GainCurvesOptions.TryGetValue(inputLevel, out PowerBandDisplayItem displayItem))
            {
                displayItem.IsEnabled = value;
            }
            if (TargetCurvesOptions != null && TargetCurvesOptions.TryGetValue(inputLevel, out  displayItem))
            {
                displayItem.IsEnabled = value;
            }
        }

        // Update the 'Medium' values due to that 50% are added in output mode and use 65% instead of 70
        private void UpdateMediumBandStatus()
        {
            // Does nothing when there is no Medium entry; otherwise both Medium items receive the
            // same output-mode and availability values.
            if (GainCurvesOptions != null && GainCurvesOptions.TryGetValue(InputLevel.Medium, out PowerBandDisplayItem displayItem))
            {
                displayItem.IsOutputMode = IsOutputViewVisible;
                displayItem.IsBandAvailable = IsMediumGainBandAvailable;
            }
            if (TargetCurvesOptions != null && TargetCurvesOptions.TryGetValue(InputLevel.Medium, out displayItem))
            {
                displayItem.IsOutputMode = IsOutputViewVisible;
                displayItem.IsBandAvailable = IsMediumGainBandAvailable;
            }
        }

        private void OnDFSCalibrationCompleted(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> args)
        {
            // Re-evaluates both ears whichever ear the event reports.
            IsDisplayDFSCalibrationEnabled = HasCalibrationData();
        }

        private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel remoteServiceRequestModel)
        {
            // A null request model is ignored; otherwise only the display flags are reloaded from
            // the session, and the band dictionaries are left as they are.
            if (remoteServiceRequestModel != null)
            {
                InitializeOptions();
            }
        }

        /// <summary>
        /// Uses IsOutputViewVisible as it stands at call time. Example: if isLinear is true and the
        /// gain view is shown, Medium and Loud are disabled; if isLinear is true and the output
        /// view is shown, or isLinear is false, both are enabled. Soft is never changed here.
        /// </summary>
        public void UpdateOptionsForCompressionMode(bool isLinear)
        {
            // Medium and Loud band should only be possible to change once we are in Output since these
            // can not be changed while in compression 1
            SetBandEnabled(InputLevel.Medium, !isLinear || (IsOutputViewVisible));
            SetBandEnabled(InputLevel.Loud, !isLinear || (IsOutputViewVisible));
        }


        /// <summary>
        /// Unsubscribes both handlers that InitializeAsync registered before the base class
        /// disposes.
        /// </summary>
        public override void Dispose()
        {
            _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);
            _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(OnDFSCalibrationCompleted);
            base.Dispose();
        }
    }
}
