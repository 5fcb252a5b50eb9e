/*
 * Drives the manual-controls page for a left and a right hearing instrument. It covers push-button
 * program change, manual volume and its range limits, flight (wireless) mode and per-event button
 * actions, and hosts child pages for LED patterns, tap control, hands-free and BLE audio.
 * InitializeAsync runs once and then calls DoUpdate, and SetupPage rebuilds everything from the
 * session's active products and the features handler, with _UpdatingSide limiting the rebuild to
 * one ear or both. User changes are written back through the features handler and followed by a
 * session sync, but only once initialized and not loading. Aggregator events about products,
 * connections, reads and ear-to-ear changes schedule a fresh update.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.BeepsVC.Models;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

#endregion

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class ManualControlsViewModel : BaseViewModelEx, INavigationAware
    {
        /// <summary>
        /// Feature value IDs for the two states of the Os.WirelessMode feature.
        /// InitButtonOptionsForSide uses them to pick the enabled and disabled feature values, and
        /// InitFlightModeFeature uses them to turn the device's current value back into the On/Off
        /// flags.
        /// </summary>
        private class FlightModeState
        {
            public const string Disabled = "Off";
            public const string Enabled = "On";
        }

        /// <summary>
        /// The whole type is passed to AddStrings in the constructor, so every constant here is
        /// registered. GetString later resolves the ones used to build labels, such as
        /// ButtonOptions for the container and Up, Down and UpDown for the rocker items. Two
        /// constants share one identifier, so they resolve to the same text.
        /// </summary>
        internal static class RuntimeStringIds
        {
            public const string PushButtonWarning = "5741";
            public const string CopySideToSide = "9227";
            public const string Copy = "5488";
            public const string ManualProgramSwitch = "6882";
            public const string ManualVolumeControl = "314";
            public const string SynchronizeVolumeChanges = "6416";
            public const string SwitchProgramWarning = "9695";
            public const string ButtonOptions = "9530";
            public const string VolumeControlRange = "4123";
            public const string VolumeMessage = "7840";
            public const string FlightMode = "3663";
            public const string TapControl = "10903";
            public const string E2ESidesMustBeIdenticalWarningMessage = "9676";
            public const string E2EVolumeChangeWarningMessage = "9833";
            public const string VolumeControlInfoMessage = "7840";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string Up = "5763";
            public const string Down = "5764";
            public const string UpDown = "10815";
            public const string ShortPush = "5712";
            public const string LongPush = "5713";
            public const string CopyFromRight = "9658";
            public const string CopyFromLeft = "9659";
            public const string FlightModeInfoMessage = "9777";
            public const string TapControlInfoMessage = "10905";
            public const string Enabled = "9964";
            public const string VolumeRangeUp = "10709";
            public const string VolumeRangeDown = "10710";
            public const string LedLightControls = "10793";
            public const string ChangeProgram = "5709";
            public const string Call = "10955";
            public const string SimulationOrRemoteService = "10962";
            public const string HandsFreeEnable = "11035";
            public const string HandsFreeInfoMessage = "11036";
            public const string BleAudioEnable = "11222";
            public const string BleAudioInfoMessage = "11223";
        }

        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Source of the feature lists and the writer for feature values and for push button and
        /// volume control state; every device write in this class goes through it.
        /// </summary>
        private readonly IFittingAPIFeaturesHandler _Features;

        /// <summary>
        /// Reports whether CROS/BiCROS is on and which ear transmits. The transmitting ear uses the
        /// Cros range limits in InitVolumeRanges and is exempt from volume up/down removal.
        /// </summary>
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        /// <summary>
        /// Session state used throughout: the active product per ear, the binaural and ear-to-ear
        /// flags, and SynchronizeWithDevice, which is awaited after each write and after each
        /// button selection.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _Session;

        /// <summary>
        /// Ear-to-ear handler, queried for whether E2E.IsMSVCEnabled and OS.WirelessProgramSync are
        /// synced, and given the new volume sync state in OnPropertyChanged.
        /// </summary>
        private readonly IFittingAPIEarToEarHandler _EarToEar;

        private readonly IComponentFactory _ComponentFactory;
        private readonly IPatternFactory _PatternFactory;
        private readonly IPreferenceService _PreferenceService;

        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        private bool _IsVolumeControlInfoDisplayed;
        private bool _IsE2EIdenticalButtonEventsWarningMessageDisplayed;
        private bool _IsCopySideToSideAvailable;
        private bool _IsButtonEventsMessageVisible;
        private bool _IsProgramChangeWarningDisplayed;
        private bool _IsE2EVolumeChangeWarningMessageDisplayed;
        /// <summary>
        /// Os.WirelessMode features captured per ear by the init methods. InitFlightModeFeature
        /// reads their current value, and null means that ear has no flight mode feature, so its
        /// flag is left alone.
        /// </summary>
        private IFeature _LeftFlightModeFeature;
        private IFeature _RightFlightModeFeature;

        /// <summary>
        /// Feature values written when a flight mode flag changes: OnPropertyChanged sends the
        /// Enabled value for true and the Disabled value for false. Each stays null when the
        /// feature has no value with the matching ID, and keeps its old value when the feature is
        /// absent on a refresh.
        /// </summary>
        private IFeatureValue LeftFlightModeDisabledValue { get; set; }
        private IFeatureValue LeftFlightModeEnabledValue { get; set; }

        private IFeatureValue RightFlightModeDisabledValue { get; set; }
        private IFeatureValue RightFlightModeEnabledValue { get; set; }

        private bool _IsVCSyncAvailable;
        private bool _IsVolumeSynchronized;
        private bool _IsVCSyncEnabled;
        private StandardBeepItemViewModel _ShortPushUp;
        private StandardBeepItemViewModel _ShortPushDown;
        private StandardBeepItemViewModel _LongPushUp;
        private StandardBeepItemViewModel _LongPushDown;
        private StandardBeepItemViewModel _ShortPush;

        private StandardBeepItemViewModel _LongPush;

        /// <summary>
        /// Button event features keyed by FeatureID, each pairing a left and a right feature with
        /// that ID; an event found on one ear only leaves the other slot null. InitButtonOptions
        /// clears and refills it on every refresh, and the six creation methods read it to build
        /// one StandardBeepItemViewModel per event.
        /// </summary>
        private readonly Dictionary<string, CombinedFeature> _CombinedButtonFeatures = new Dictionary<string, CombinedFeature>();
        private CombinedHearingInstrumentViewModel _CombinedHearingInstrumentViewModel;

        private LedLightPatternOptionsViewModel _LedLightPatternViewModel;

        private TapControlViewModel _TapControlViewModel;

        private HandsFreeViewModel _HandsFreeViewModel;

        private BleAudioViewModel _BleAudioViewModel;

        private bool _IsLeftSingleButton;

        private bool _IsRightSingleButton;

        private bool _IsRightMultiButton;

        private bool _IsLeftMultiButton;

        private bool _IsLeftLongPush;

        private bool _IsRightLongPush;

        /// <summary>
        /// These start true so an ear stays editable until HandleOneSideSimulatedOneSideConnected
        /// decides otherwise; that method resets them to true at the start of every setup.
        /// </summary>
        private bool _IsLeftSideEnabled = true;

        private bool _IsRightSideEnabled = true;

        /// <summary>
        /// Program change and flight mode flags start true and are overwritten from the device
        /// during setup when the ear offers the control.
        /// </summary>
        private bool _IsRightProgramChangeOn = true;

        private bool _IsLeftProgramChangeOn = true;

        private bool _IsRightFlightModeOn = true;

        private bool _IsLeftFlightModeOn = true;

        /// <summary>
        /// Range feature viewModel for the high volume range on the left hearing instrument
        /// </summary>
        private RangeFeature _LeftVolumeRangeHigh;

        /// <summary>
        /// Range feature viewModel for the low volume range on the left hearing instrument
        /// </summary>
        private RangeFeature _LeftVolumeRangeLow;

        /// <summary>
        /// Range feature viewModel for the high volume range on the right hearing instrument
        /// </summary>
        private RangeFeature _RightVolumeRangeHigh;

        /// <summary>
        /// Range feature viewModel for the low volume range on the right hearing instrument
        /// </summary>
        private RangeFeature _RightVolumeRangeLow;

        /// <summary>
        /// Backing values for the volume range limits. The properties below clamp, adjust and write
        /// them, and the zero checks there read these fields directly rather than the properties.
        /// </summary>
        private int _LowRangeVolumeLeft;
        private int _LowRangeVolumeRight;
        private int _HighRangeVolumeLeft;
        private int _HighRangeVolumeRight;

        /// <summary>
        /// Feature ID of the event currently hovered on each ear, or empty when nothing is hovered;
        /// SetAction may replace short and long button IDs with custom ones.
        /// </summary>
        private string _FeatureIDActionLeft = string.Empty;

        private string _FeatureIDActionRight = string.Empty;

        private bool _IsLeftSideConnected;
        private bool _IsRightSideConnected;

        /// <summary>
        /// Starts true; SetupPage sets it false and InitButtonOptions recomputes it from both ears
        /// on each refresh.
        /// </summary>
        private bool _IsButtonOptionsAvailable = true;

        private bool _LeftDeviceHasVolumeControl;
        private bool _RightDeviceHasVolumeControl;
        private bool _IsLeftManualVolumeOn;
        private bool _IsRightManualVolumeOn;
        private bool _IsRightSideVCAvailable;
        private bool _IsLeftSideVCAvailable;
        private bool _IsCrosBiCrosEnabled;
        private bool _IsRightSidePBAvailable;
        private bool _IsLeftSidePBAvailable;
        private VCMode _LeftVCMode;
        private VCMode _RightVCMode;
        private bool _IsRightButtonOptionsAvailable;
        private bool _IsLeftButtonOptionsAvailable;
        private bool _IsLeftFlightModeAvailable;
        private bool _IsRightFlightModeAvailable;
        private VolumeRanges _LeftSideVolumeRanges;
        private VolumeRanges _RightSideVolumeRanges;

        private bool _IsLeftLedLightPatternSupported;
        private bool _IsRightLedLightPatternSupported;

        private bool _AreButtonsEventsDisabled;
        /// <summary>
        /// Which ear the current refresh covers: Left, Right or Both. DoUpdate sets it from the
        /// update level and ear-to-ear changes force Both; the init methods skip an ear when this
        /// names the other one, so Both refreshes both.
        /// </summary>
        private EarSide _UpdatingSide;

        /// <summary>
        /// Rows loaded from ProductToAnimationFileMapping.json. It stays null when the file is
        /// absent, and SetAnimationFilename then leaves the animation fields untouched.
        /// </summary>
        private List<ProductToAnimationModel> _ProductToAnimationFileMapping;
        private string _RightAnimationFilename;
        private string _LeftAnimationFilename;

        /// <summary>
        /// Set while one volume range setter copies its value to the other ear, so the other ear's
        /// setter does not copy the value back and recurse endlessly.
        /// </summary>
        private bool VolumeRangeInSyncProcess { get; set; }
        private ISystemStateService _SystemStateService;
        private ICommand _CopySideToSideCommand;
        private Uri _RightAnimationUri;
        private Uri _LeftAnimationUri;
        /// <summary>
        /// Prefix for pack URIs that resolve animation files relative to the application's site of
        /// origin; the file name from the mapping is appended as is.
        /// </summary>
        private const string SiteOfOrigin = "pack://siteoforigin:,,,";

        public bool IsE2EVolumeChangeWarningMessageDisplayed
        {
            get { return _IsE2EVolumeChangeWarningMessageDisplayed; }
            set { SetProperty(ref _IsE2EVolumeChangeWarningMessageDisplayed, value, nameof(IsE2EVolumeChangeWarningMessageDisplayed)); }
        }

        public VolumeRanges LeftSideVolumeRanges
        {
            get { return _LeftSideVolumeRanges; }
            set { SetProperty(ref _LeftSideVolumeRanges, value, nameof(LeftSideVolumeRanges)); }
        }

        public VolumeRanges RightSideVolumeRanges
        {
            get { return _RightSideVolumeRanges; }
            set { SetProperty(ref _RightSideVolumeRanges, value, nameof(RightSideVolumeRanges)); }
        }

        public RangeFeature LeftVolumeRangeHigh
        {
            get { return _LeftVolumeRangeHigh; }
            set { SetProperty(ref _LeftVolumeRangeHigh, value, nameof(LeftVolumeRangeHigh)); }
        }

        public RangeFeature LeftVolumeRangeLow
        {
            get { return _LeftVolumeRangeLow; }
            set { SetProperty(ref _LeftVolumeRangeLow, value, nameof(LeftVolumeRangeLow)); }
        }

        public RangeFeature RightVolumeRangeHigh
        {
            get { return _RightVolumeRangeHigh; }
            set { SetProperty(ref _RightVolumeRangeHigh, value, nameof(RightVolumeRangeHigh)); }
        }

        public RangeFeature RightVolumeRangeLow
        {
            get { return _RightVolumeRangeLow; }
            set { SetProperty(ref _RightVolumeRangeLow, value, nameof(RightVolumeRangeLow)); }
        }

        /// <summary>
        /// Whether E2E or EBL (Cros or BiCros) are enabled
        /// </summary>
        public bool IsVCSyncEnabled
        {
            get
            {
                return _IsVCSyncEnabled;
            }

            set
            {
                SetProperty(ref _IsVCSyncEnabled, value, nameof(IsVCSyncEnabled));
            }
        }

        public bool IsVolumeControlInfoDisplayed
        {
            get
            {
                return _IsVolumeControlInfoDisplayed;
            }

            set
            {
                SetProperty(ref _IsVolumeControlInfoDisplayed, value, nameof(IsVolumeControlInfoDisplayed));
            }
        }

        public bool IsButtonEventsMessageVisible
        {
            get { return _IsButtonEventsMessageVisible; }
            set { SetProperty(ref _IsButtonEventsMessageVisible, value, nameof(IsButtonEventsMessageVisible)); }
        }

        public bool IsCopySideToSideAvailable
        {
            get
            {
                return _IsCopySideToSideAvailable;
            }

            set
            {
                SetProperty(ref _IsCopySideToSideAvailable, value, nameof(IsCopySideToSideAvailable));
            }
        }

        public bool IsLeftSideEnabled
        {
            get
            {
                return _IsLeftSideEnabled;
            }

            set
            {
                // Only an actual change reaches EnableDisableSide, which enables or disables the
                // left column of every button event item and then re-evaluates volume sync
                // availability.
                if (SetProperty(ref _IsLeftSideEnabled, value, nameof(IsLeftSideEnabled)))
                {
                    EnableDisableSide(EarSide.Left, value);
                }
            }
        }

        public bool IsRightSideEnabled
        {
            get
            {
                return _IsRightSideEnabled;
            }

            set
            {
                // Same as the left ear: an actual change updates the right column of every event
                // item and re-evaluates volume sync.
                if (SetProperty(ref _IsRightSideEnabled, value, nameof(IsRightSideEnabled)))
                {
                    EnableDisableSide(EarSide.Right, value);
                }
            }
        }

        public bool IsE2EIdenticalButtonEventsWarningMessageDisplayed
        {
            get { return _IsE2EIdenticalButtonEventsWarningMessageDisplayed; }
            set { SetProperty(ref _IsE2EIdenticalButtonEventsWarningMessageDisplayed, value, nameof(IsE2EIdenticalButtonEventsWarningMessageDisplayed)); }
        }

        public CombinedHearingInstrumentViewModel CombinedHearingInstrumentViewModel
        {
            get
            {
                return _CombinedHearingInstrumentViewModel;
            }

            set
            {
                SetProperty(ref _CombinedHearingInstrumentViewModel, value, nameof(CombinedHearingInstrumentViewModel));
            }
        }

        public IHearingInstrumentViewModel LeftHearingInstrumentViewModel
        {
            get
            {
                // Stored on the combined view model rather than here, so this returns null until
                // that view model exists; OnProductCleared clears it there directly, without this
                // setter's notification.
                return CombinedHearingInstrumentViewModel?.LeftHearingInstrumentViewModel;
            }

            set
            {
                // The setter dereferences the combined view model without a null check, so it must
                // be created first, which the constructor does.
                if (CombinedHearingInstrumentViewModel.LeftHearingInstrumentViewModel != value)
                {
                    CombinedHearingInstrumentViewModel.LeftHearingInstrumentViewModel = value;
                    RaisePropertyChanged(nameof(LeftHearingInstrumentViewModel));
                }
            }
        }

        public IHearingInstrumentViewModel RightHearingInstrumentViewModel
        {
            get
            {
                return CombinedHearingInstrumentViewModel?.RightHearingInstrumentViewModel;
            }

            set
            {
                if (CombinedHearingInstrumentViewModel.RightHearingInstrumentViewModel != value)
                {
                    CombinedHearingInstrumentViewModel.RightHearingInstrumentViewModel = value;
                    RaisePropertyChanged(nameof(RightHearingInstrumentViewModel));
                }
            }
        }

        public string LeftFamilyName
        {
            get
            {
                // Read through the header's full name; any missing link in the chain gives null.
                return CombinedHearingInstrumentViewModel?.LeftInstrumentHeaderViewModel?.FullName?.Family?.Text?.ToString();
            }

            set
            {
                // Writes only when a text already exists and differs, so setting a name before the
                // header has one does nothing and raises no notification.
                if (CombinedHearingInstrumentViewModel?.LeftInstrumentHeaderViewModel?.FullName?.Family?.Text != null
                    && CombinedHearingInstrumentViewModel.LeftInstrumentHeaderViewModel.FullName.Family.Text.ToString() != value)
                {
                    CombinedHearingInstrumentViewModel.LeftInstrumentHeaderViewModel.FullName.Family.Text = value;
                    RaisePropertyChanged(nameof(LeftFamilyName));
                }
            }
        }

        public string RightFamilyName
        {
            get
            {
                return CombinedHearingInstrumentViewModel?.RightInstrumentHeaderViewModel?.FullName?.Family?.Text?.ToString();
            }

            set
            {
                if (CombinedHearingInstrumentViewModel?.RightInstrumentHeaderViewModel?.FullName?.Family?.Text != null
                    && CombinedHearingInstrumentViewModel.RightInstrumentHeaderViewModel.FullName.Family.Text.ToString() != value)
                {
                    CombinedHearingInstrumentViewModel.RightInstrumentHeaderViewModel.FullName.Family.Text = value;
                    RaisePropertyChanged(nameof(RightFamilyName));
                }
            }
        }

        public string LeftModelName
        {
            get
            {
                return CombinedHearingInstrumentViewModel?.LeftInstrumentHeaderViewModel?.FullName?.Model?.Text?.ToString();
            }

            set
            {
                if (CombinedHearingInstrumentViewModel?.LeftInstrumentHeaderViewModel?.FullName?.Model?.Text != null
                    && CombinedHearingInstrumentViewModel.LeftInstrumentHeaderViewModel.FullName.Model.Text.ToString() != value)
                {
                    CombinedHearingInstrumentViewModel.LeftInstrumentHeaderViewModel.FullName.Model.Text = value;
                    RaisePropertyChanged(nameof(LeftModelName));
                }
            }
        }

        public string RightModelName
        {
            get
            {
                return CombinedHearingInstrumentViewModel?.RightInstrumentHeaderViewModel?.FullName?.Model?.Text?.ToString();
            }

            set
            {
                if (CombinedHearingInstrumentViewModel?.RightInstrumentHeaderViewModel?.FullName?.Model?.Text != null
                    && CombinedHearingInstrumentViewModel.RightInstrumentHeaderViewModel.FullName.Model.Text.ToString() != value)
                {
                    CombinedHearingInstrumentViewModel.RightInstrumentHeaderViewModel.FullName.Model.Text = value;
                    RaisePropertyChanged(nameof(RightModelName));
                }
            }
        }

        /// <summary>
        /// Whether E2E or EBL (Cros or BiCros) are available
        /// </summary>
        public bool IsVCSyncAvailable
        {
            get
            {
                return _IsVCSyncAvailable;
            }

            set
            {
                SetProperty(ref _IsVCSyncAvailable, value, nameof(IsVCSyncAvailable));
            }
        }

        public bool IsDeviceMultiButton
        {
            get; private set;
        }

        public bool IsLeftSideConnected
        {
            get
            {
                return _IsLeftSideConnected;
            }

            set
            {
                SetProperty(ref _IsLeftSideConnected, value, nameof(IsLeftSideConnected));
            }
        }

        public bool IsRightSideConnected
        {
            get
            {
                return _IsRightSideConnected;
            }

            set
            {
                SetProperty(ref _IsRightSideConnected, value, nameof(IsRightSideConnected));
            }
        }

        public StandardBeepItemViewModel ButtonOptions
        {
            get; set;
        }

        /// <summary>
        /// True if stereo volume + tone are controlled as a single unit
        /// False if they are two independent controls (Volume & Tone)
        /// </summary>
        public bool IsVolumeSynchronized
        {
            get
            {
                return _IsVolumeSynchronized;
            }

            set
            {
                SetProperty(ref _IsVolumeSynchronized, value, nameof(IsVolumeSynchronized));
            }
        }

        /// <summary>
        /// Boolean indicating whether curren state of button options will cause a program shift not possible state.
        /// </summary>
        public bool IsProgramChangeWarningDisplayed
        {
            get
            {
                return _IsProgramChangeWarningDisplayed;
            }

            set
            {
                SetProperty(ref _IsProgramChangeWarningDisplayed, value, nameof(IsProgramChangeWarningDisplayed));
            }
        }

        public bool IsRightProgramChangeOn
        {
            get
            {
                return _IsRightProgramChangeOn;
            }

            set
            {
                if (SetProperty(ref _IsRightProgramChangeOn, value, nameof(IsRightProgramChangeOn)))
                {
                    // On a real change the program switch warning is refreshed first, then the
                    // push button state is written. EnableDisablePushButton writes only when
                    // initialized and not loading, so values loaded from the device during setup
                    // are not written back.
                    HandleProgramSwitchWarning();
                    EnableDisablePushButton(EarSide.Right, value);
                }
            }
        }

        public bool IsLeftProgramChangeOn
        {
            get
            {
                return _IsLeftProgramChangeOn;
            }

            set
            {
                if (SetProperty(ref _IsLeftProgramChangeOn, value, nameof(IsLeftProgramChangeOn)))
                {
                    // Same order as the right ear: warning refresh, then a push button write that
                    // is skipped while loading.
                    HandleProgramSwitchWarning();
                    EnableDisablePushButton(EarSide.Left, value);
                }
            }
        }

        public bool IsRightFlightModeOn
        {
            get
            {
                return _IsRightFlightModeOn;
            }

            set
            {
                SetProperty(ref _IsRightFlightModeOn, value, nameof(IsRightFlightModeOn));
            }
        }

        public bool IsLeftFlightModeOn
        {
            get
            {
                return _IsLeftFlightModeOn;
            }

            set
            {
                SetProperty(ref _IsLeftFlightModeOn, value, nameof(IsLeftFlightModeOn));
            }
        }

        public bool IsLeftFlightModeAvailable
        {
            get
            {
                return _IsLeftFlightModeAvailable;
            }

            set
            {
                SetProperty(ref _IsLeftFlightModeAvailable, value, nameof(IsLeftFlightModeAvailable));
            }
        }

        public bool IsRightFlightModeAvailable
        {
            get
            {
                return _IsRightFlightModeAvailable;
            }

            set
            {
                SetProperty(ref _IsRightFlightModeAvailable, value, nameof(IsRightFlightModeAvailable));
            }
        }

        public bool IsRightManualVolumeOn
        {
            get
            {
                return _IsRightManualVolumeOn;
            }

            set
            {
                // An actual change writes the volume control state through
                // EnableDisableVolumeControl, which is skipped before initialization and while
                // loading.
                if (SetProperty(ref _IsRightManualVolumeOn, value, nameof(IsRightManualVolumeOn)))
                {
                    EnableDisableVolumeControl(EarSide.Right, value);
                }
            }
        }

        public bool IsLeftManualVolumeOn
        {
            get
            {
                return _IsLeftManualVolumeOn;
            }

            set
            {
                if (SetProperty(ref _IsLeftManualVolumeOn, value, nameof(IsLeftManualVolumeOn)))
                {
                    EnableDisableVolumeControl(EarSide.Left, value);
                }
            }
        }

        public int LowRangeVolumeRight
        {
            get
            {
                return _LowRangeVolumeRight;
            }

            set
            {
                // The value is clamped to the low range feature's Min and Max when that feature is
                // loaded; with no feature, as right after DoUpdate clears them, the value is kept
                // as given.
                _LowRangeVolumeRight = value;

                if (RightVolumeRangeLow != null)
                {
                    _LowRangeVolumeRight = MathHelper.ClampValue(_LowRangeVolumeRight, RightVolumeRangeLow.Min, RightVolumeRangeLow.Max);
                }

                // After initialization, a request for 0 while the high limit is also 0 stores -1,
                // one step below. This step comes after the clamp. Example: value 0 with high 0
                // gives -1, which is then written as MaxVolDecreaseHI.
                if (InitializationFinished && value == 0 && _HighRangeVolumeRight == 0)
                {
                    _LowRangeVolumeRight -= 1;
                }

                // Blocks the caller until the write and the device sync finish;
                // SetInstrumentFeature skips both before initialization and while loading.
                SetInstrumentFeatureAndWait(EarSide.Right, "MaxVolDecreaseHI", _LowRangeVolumeRight);

                // With synchronized volume, the same value goes to the left ear while the flag
                // stops the left setter from copying back. Example: setting right low to 3 sets
                // left low to 3, which writes the left device, and the flag is then cleared.
                if (InitializationFinished && IsVolumeSynchronized && !VolumeRangeInSyncProcess)
                {
                    VolumeRangeInSyncProcess = true;
                    LowRangeVolumeLeft = _LowRangeVolumeRight;
                    VolumeRangeInSyncProcess = false;
                }

                // Raised every time, even for an unchanged value, because this setter assigns the
                // field itself instead of going through SetProperty.
                RaisePropertyChanged(nameof(LowRangeVolumeRight));
            }
        }

        public int LowRangeVolumeLeft
        {
            get
            {
                return _LowRangeVolumeLeft;
            }

            set
            {
                // Mirror of the right-ear low setter: clamp to the left low feature, step to -1
                // when both limits are 0 after initialization, write MaxVolDecreaseHI, then copy
                // to the right ear when synchronized.
                _LowRangeVolumeLeft = value;

                if (LeftVolumeRangeLow != null)
                {
                    _LowRangeVolumeLeft = MathHelper.ClampValue(_LowRangeVolumeLeft, LeftVolumeRangeLow.Min, LeftVolumeRangeLow.Max);
                }

                if (InitializationFinished && value == 0 && _HighRangeVolumeLeft == 0)
                {
                    _LowRangeVolumeLeft -= 1;
                }

                SetInstrumentFeatureAndWait(EarSide.Left, "MaxVolDecreaseHI", _LowRangeVolumeLeft);

                if (InitializationFinished && IsVolumeSynchronized && !VolumeRangeInSyncProcess)
                {
                    VolumeRangeInSyncProcess = true;
                    LowRangeVolumeRight = _LowRangeVolumeLeft;
                    VolumeRangeInSyncProcess = false;
                }

                RaisePropertyChanged(nameof(LowRangeVolumeLeft));
            }
        }

        public int HighRangeVolumeRight
        {
            get
            {
                return _HighRangeVolumeRight;
            }

            set
            {
                // Clamped to the high range feature's Min and Max when that feature is loaded,
                // otherwise kept as given.
                _HighRangeVolumeRight = value;

                if (RightVolumeRangeHigh != null)
                {
                    _HighRangeVolumeRight = MathHelper.ClampValue(_HighRangeVolumeRight, RightVolumeRangeHigh.Min, RightVolumeRangeHigh.Max);
                }

                // After initialization, a request for 0 while the low limit is also 0 stores one
                // above the low limit. Example: value 0 with low 0 gives high 1, written as
                // MaxVolIncreaseHI.
                if (InitializationFinished && value == 0 && _LowRangeVolumeRight == 0)
                {
                    _HighRangeVolumeRight = _LowRangeVolumeRight + 1;
                }

                SetInstrumentFeatureAndWait(EarSide.Right, "MaxVolIncreaseHI", _HighRangeVolumeRight);

                // When synchronized, the value is copied to the left ear under the recursion flag,
                // exactly as the low setters do.
                if (InitializationFinished && IsVolumeSynchronized && !VolumeRangeInSyncProcess)
                {
                    VolumeRangeInSyncProcess = true;
                    HighRangeVolumeLeft = _HighRangeVolumeRight;
                    VolumeRangeInSyncProcess = false;
                }

                RaisePropertyChanged(nameof(HighRangeVolumeRight));
            }
        }

        public int HighRangeVolumeLeft
        {
            get
            {
                return _HighRangeVolumeLeft;
            }

            set
            {
                _HighRangeVolumeLeft = value;

                if (LeftVolumeRangeHigh != null)
                {
                    _HighRangeVolumeLeft = MathHelper.ClampValue(_HighRangeVolumeLeft, LeftVolumeRangeHigh.Min, LeftVolumeRangeHigh.Max);
                }

                // Reads the LowRangeVolumeLeft property, which returns the same field the
                // right-ear setter reads directly; with low 0 the stored high becomes 1.
                if (InitializationFinished && value == 0 && LowRangeVolumeLeft == 0)
                {
                    _HighRangeVolumeLeft = LowRangeVolumeLeft + 1;
                }

                SetInstrumentFeatureAndWait(EarSide.Left, "MaxVolIncreaseHI", _HighRangeVolumeLeft);

                if (InitializationFinished && IsVolumeSynchronized && !VolumeRangeInSyncProcess)
                {
                    VolumeRangeInSyncProcess = true;
                    HighRangeVolumeRight = _HighRangeVolumeLeft;
                    VolumeRangeInSyncProcess = false;
                }

                RaisePropertyChanged(nameof(HighRangeVolumeLeft));
            }
        }

        /// <summary>
        /// Gets the feature id of the right button action.
        /// </summary>
        public string FeatureIDActionRight
        {
            get
            {
                return _FeatureIDActionRight;
            }

            set
            {
                SetProperty(ref _FeatureIDActionRight, value, nameof(FeatureIDActionRight));
            }
        }

        /// <summary>
        /// Gets the feature id of the left button action.
        /// </summary>
        public string FeatureIDActionLeft
        {
            get
            {
                return _FeatureIDActionLeft;
            }

            set
            {
                SetProperty(ref _FeatureIDActionLeft, value, nameof(FeatureIDActionLeft));
            }
        }

        public bool IsButtonOptionsAvailable
        {
            get
            {
                return _IsButtonOptionsAvailable;
            }

            set
            {
                // IsDeviceMultiButton flips to the opposite only on an actual change, so the
                // direct assignments in SetupPage and InitButtonOptions decide it otherwise.
                if (SetProperty(ref _IsButtonOptionsAvailable, value, nameof(IsButtonOptionsAvailable)))
                {
                    IsDeviceMultiButton = !value;
                }
            }
        }

        /// <summary>
        /// True if right side is Volume Control (vs Program Button only) for a stereo product and false if right side is Program Button only for a stereo dispenser
        /// So, for the right side this decoupling is needed because because RCP can only show two options (VC+PB or just PB)
        /// So for stereo dispensers we need a third option (PB Only)
        /// </summary>
        public bool RightDeviceHasVolumeControl
        {
            get
            {
                return _RightDeviceHasVolumeControl;
            }

            set
            {
                SetProperty(ref _RightDeviceHasVolumeControl, value, "RightDeviceHasVolumeControl");
            }
        }

        /// <summary>
        /// True if left side is Volume Control (vs Program Button only) for a stereo product and false if left side is Program Button only for a stereo dispenser,
        /// So, for the left side this decoupling is needed because because RCP can only show two options (VC+PB or just PB)
        /// So for stereo dispensers we need a third option (PB Only)
        /// </summary>
        public bool LeftDeviceHasVolumeControl
        {
            get
            {
                return _LeftDeviceHasVolumeControl;
            }

            set
            {
                SetProperty(ref _LeftDeviceHasVolumeControl, value, "LeftDeviceHasVolumeControl");
            }
        }

        public bool IsLeftSideVCAvailable { get { return _IsLeftSideVCAvailable; } set { SetProperty(ref _IsLeftSideVCAvailable, value, nameof(IsLeftSideVCAvailable)); } }

        public bool IsRightSideVCAvailable { get { return _IsRightSideVCAvailable; } set { SetProperty(ref _IsRightSideVCAvailable, value, nameof(IsRightSideVCAvailable)); } }

        public bool IsCrosBiCrosEnabled { get { return _IsCrosBiCrosEnabled; } set { SetProperty(ref _IsCrosBiCrosEnabled, value, nameof(IsCrosBiCrosEnabled)); } }

        public bool IsLeftSidePBAvailable { get { return _IsLeftSidePBAvailable; } set { SetProperty(ref _IsLeftSidePBAvailable, value, nameof(IsLeftSidePBAvailable)); } }

        public bool IsRightSidePBAvailable { get { return _IsRightSidePBAvailable; } set { SetProperty(ref _IsRightSidePBAvailable, value, nameof(IsRightSidePBAvailable)); } }

        public bool IsLeftSideVCPBAsMultiButtonDevice { get; set; }

        public bool IsRightSideVCPBAsMultiButtonDevice { get; set; }

        public StandardBeepItemViewModel ShortPushUp { get { return _ShortPushUp; } set { SetProperty(ref _ShortPushUp, value, nameof(ShortPushUp)); } }

        public StandardBeepItemViewModel ShortPushDown { get { return _ShortPushDown; } set { SetProperty(ref _ShortPushDown, value, nameof(ShortPushDown)); } }

        public StandardBeepItemViewModel LongPushUp { get { return _LongPushUp; } set { SetProperty(ref _LongPushUp, value, nameof(LongPushUp)); } }

        public StandardBeepItemViewModel LongPushDown { get { return _LongPushDown; } set { SetProperty(ref _LongPushDown, value, nameof(LongPushDown)); } }

        public StandardBeepItemViewModel ShortPush { get { return _ShortPush; } set { SetProperty(ref _ShortPush, value, nameof(ShortPush)); } }

        public StandardBeepItemViewModel LongPush { get { return _LongPush; } set { SetProperty(ref _LongPush, value, nameof(LongPush)); } }

        public bool IsLeftButtonOptionsAvailable { get { return _IsLeftButtonOptionsAvailable; } set { SetProperty(ref _IsLeftButtonOptionsAvailable, value, nameof(IsLeftButtonOptionsAvailable)); } }

        public bool IsRightButtonOptionsAvailable { get { return _IsRightButtonOptionsAvailable; } set { SetProperty(ref _IsRightButtonOptionsAvailable, value, nameof(IsRightButtonOptionsAvailable)); } }

        public VCMode LeftVCMode { get { return _LeftVCMode; } set { SetProperty(ref _LeftVCMode, value, nameof(LeftVCMode)); } }

        public VCMode RightVCMode { get { return _RightVCMode; } set { SetProperty(ref _RightVCMode, value, nameof(RightVCMode)); } }

        public bool IsLeftSingleButton { get { return _IsLeftSingleButton; } set { SetProperty(ref _IsLeftSingleButton, value, nameof(IsLeftSingleButton)); } }

        public bool IsRightSingleButton { get { return _IsRightSingleButton; } set { SetProperty(ref _IsRightSingleButton, value, nameof(IsRightSingleButton)); } }

        public bool IsRightMultiButton { get { return _IsRightMultiButton; } set { SetProperty(ref _IsRightMultiButton, value, nameof(IsRightMultiButton)); } }

        public bool IsLeftMultiButton { get { return _IsLeftMultiButton; } set { SetProperty(ref _IsLeftMultiButton, value, nameof(IsLeftMultiButton)); } }

        public ICommand CopySideToSideCommand { get { return _CopySideToSideCommand; } set { SetProperty(ref _CopySideToSideCommand, value, nameof(CopySideToSideCommand)); } }

        public bool IsLeftLongPush { get { return _IsLeftLongPush; } set { SetProperty(ref _IsLeftLongPush, value, nameof(IsLeftLongPush)); } }

        public bool IsRightLongPush { get { return _IsRightLongPush; } set { SetProperty(ref _IsRightLongPush, value, nameof(IsRightLongPush)); } }

        public bool AreButtonEventsDisabled
        {
            get
            {
                return _AreButtonsEventsDisabled;
            }

            set
            {
                SetProperty(ref _AreButtonsEventsDisabled, value, nameof(AreButtonEventsDisabled));
            }
        }

        public LedLightPatternOptionsViewModel LedLightPatternViewModel
        {
            get
            {
                return _LedLightPatternViewModel;
            }

            set
            {
                SetProperty(ref _LedLightPatternViewModel, value, nameof(LedLightPatternViewModel));
            }
        }

        public TapControlViewModel TapControlViewModel
        {
            get
            {
                return _TapControlViewModel;
            }

            set
            {
                SetProperty(ref _TapControlViewModel, value, nameof(TapControlViewModel));
            }
        }

        public HandsFreeViewModel HandsFreeViewModel
        {
            get
            {
                return _HandsFreeViewModel;
            }

            set
            {
                SetProperty(ref _HandsFreeViewModel, value, nameof(HandsFreeViewModel));
            }
        }

        public BleAudioViewModel BleAudioViewModel
        {
            get
            {
                return _BleAudioViewModel;
            }

            set
            {
                SetProperty(ref _BleAudioViewModel, value, nameof(BleAudioViewModel));
            }
        }

        public bool IsLeftLedLightPatternSupported
        {
            get
            {
                return _IsLeftLedLightPatternSupported;
            }

            set
            {
                SetProperty(ref _IsLeftLedLightPatternSupported, value, nameof(IsLeftLedLightPatternSupported));
            }
        }

        public bool IsRightLedLightPatternSupported
        {
            get
            {
                return _IsRightLedLightPatternSupported;
            }

            set
            {
                SetProperty(ref _IsRightLedLightPatternSupported, value, nameof(IsRightLedLightPatternSupported));
            }
        }

        public string RightAnimationFilename
        {
            get { return _RightAnimationFilename; }
            set { SetProperty(ref _RightAnimationFilename, value, nameof(RightAnimationFilename)); }
        }

        public Uri RightAnimationUri
        {
            get { return _RightAnimationUri; }
            set
            {
                SetProperty(ref _RightAnimationUri, value, nameof(RightAnimationUri));
            }
        }


        public string LeftAnimationFilename
        {
            get { return _LeftAnimationFilename; }
            set { SetProperty(ref _LeftAnimationFilename, value, nameof(LeftAnimationFilename)); }
        }

        public Uri LeftAnimationUri
        {
            get { return _LeftAnimationUri; }
            set
            {
                SetProperty(ref _LeftAnimationUri, value, nameof(LeftAnimationUri));
            }
        }

        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }

            set
            {
                // Forwards the flag to the four child view models before setting it on the base.
                // The setter dereferences them without null checks, and they are created in the
                // constructor.
                LedLightPatternViewModel.IsLoading = value;
                TapControlViewModel.IsLoading = value;
                HandsFreeViewModel.IsLoading = value;
                BleAudioViewModel.IsLoading = value;

                base.IsLoading = value;
            }
        }

        public override bool IsLoadingAsync
        {
            get
            {
                return base.IsLoadingAsync;
            }

            set
            {
                // Same forwarding for the asynchronous loading flag.
                LedLightPatternViewModel.IsLoadingAsync = value;
                TapControlViewModel.IsLoadingAsync = value;
                HandsFreeViewModel.IsLoadingAsync = value;
                BleAudioViewModel.IsLoadingAsync = value;

                base.IsLoadingAsync = value;
            }
        }
        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualControlsViewModel"/> class.
        /// </summary>
        public ManualControlsViewModel(IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
            IStringServiceManager stringServiceManager,
            IFittingAPISessionPropertiesHandler session,
            IFittingAPIEarToEarHandler earToEar,
            IEventAggregator eventAggregator,
            IPatternFactory patternFactory,
            IComponentFactory componentFactory,
            IBindableFactory bindableFactory,
            IFittingAPIDeviceReadHandler readHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            ISystemStateService systemStateService,
            IPreferenceService preferenceService,
            IFittingAPIHostHandler fittingAPIHostHandler,
            IFittingAPIConnectionValidation connectionValidation,
            ICyveZoLogger logger,
            IFittingAPIConnectionHandler connectionHandler)
            : base(stringServiceManager, eventAggregator)
        {
            // Registers every constant in RuntimeStringIds so GetString can resolve them later.
            AddStrings(typeof(RuntimeStringIds));

            _Features = fittingAPIFeaturesHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _Session = session;
            _EarToEar = earToEar;
            _PatternFactory = patternFactory;
            _ComponentFactory = componentFactory;
            _SystemStateService = systemStateService;
            _PreferenceService = preferenceService;
            _ConnectionValidation = connectionValidation;
            _Logger = logger;
            _ConnectionHandler = connectionHandler;

            // The combined view model shares the session, CROS and connection handlers and
            // supplies the per-ear instrument view models and headers that the name properties
            // read.
            CombinedHearingInstrumentViewModel = new CombinedHearingInstrumentViewModel(_Session, StringService, EventAggregator, _PatternFactory, _ComponentFactory, _CrosBiCrosHandler, _ConnectionHandler);

            LedLightPatternViewModel = new LedLightPatternOptionsViewModel(StringService, bindableFactory, fittingAPIFeaturesHandler, fittingAPIHostHandler, eventAggregator, session);

            // Tap control receives this page's hover callbacks, so hovering one of its items sets
            // the action ID and animation shown here.
            TapControlViewModel = new TapControlViewModel(StringService, fittingAPIFeaturesHandler, fittingAPIHostHandler, preferenceService, connectionValidation, eventAggregator, session, o => OnMouseEnter(o), side => OnMouseLeave(side));

            HandsFreeViewModel = new HandsFreeViewModel(StringService, fittingAPIFeaturesHandler, preferenceService, eventAggregator, session);

            BleAudioViewModel = new BleAudioViewModel(StringService, connectionValidation, eventAggregator, session);
        }

        public override void Dispose()
        {
            // Button option items are released first so their selection handlers are detached,
            // then the aggregator subscriptions are removed, and the base is disposed last.
            CleanupButtonOptions();
            UnsubscribeFromEvents();
            base.Dispose();
        }

        private void CleanupButtonOptions()
        {
            // Returns at once when no container exists, which also skips disposing the instrument
            // view models. DoUpdate calls this on every refresh before SetupPage rebuilds the
            // items.
            if (ButtonOptions == null)
            {
                return;
            }

            // The explicit casts throw InvalidCastException for a per-ear view model that does not
            // implement IDisposable; a null one is skipped by the null-conditional call.
            CombinedHearingInstrumentViewModel?.Dispose();
            ((IDisposable)RightHearingInstrumentViewModel)?.Dispose();
            ((IDisposable)LeftHearingInstrumentViewModel)?.Dispose();

            // Removing a handler that was never attached is a no-op for .NET events, so each
            // notification can be detached unconditionally.
            foreach (var item in ButtonOptions.Notifications)
            {
                item.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
            }

            // Each event item is detached, disposed and set to null; the property setters raise
            // change notifications, so bound views drop the items too.
            if (ShortPush != null)
            {
                ShortPush.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                ShortPush.Dispose();
                ShortPush = null;
            }

            if (LongPush != null)
            {
                LongPush.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                LongPush.Dispose();
                LongPush = null;
            }

            if (ShortPushUp != null)
            {
                ShortPushUp.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                ShortPushUp.Dispose();
                ShortPushUp = null;
            }

            if (ShortPushDown != null)
            {
                ShortPushDown.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                ShortPushDown.Dispose();
                ShortPushDown = null;
            }

            if (LongPushUp != null)
            {
                LongPushUp.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                LongPushUp.Dispose();
                LongPushUp = null;
            }

            if (LongPushDown != null)
            {
                LongPushDown.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                LongPushDown.Dispose();
                LongPushDown = null;
            }

            ButtonOptions?.Dispose();
            ButtonOptions = null;
        }


        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Synchronous setup of this page and its children; each child is skipped when null.
            CombinedHearingInstrumentViewModel?.Initialize();
            LedLightPatternViewModel?.Initialize();
            TapControlViewModel?.Initialize();
            HandsFreeViewModel?.Initialize();
            BleAudioViewModel?.Initialize();

            // Loads the animation mapping used by hover animations; a missing file leaves the
            // mapping null.
            LoadAnimationFileMappings().Await();
        }

        public override async Task InitializeAsync()
        {
            // Runs only once; later refreshes arrive through ScheduleUpdate and DoUpdate.
            if (!IsInitializedAsync)
            {
                // Keeps the range setters from adjusting zero limits and from copying values
                // across ears while the first load fills them.
                InitializationFinished = false;

                UpdateEnabled = false;

                // ConfigureAwait(false) lets the continuation run on a thread-pool thread instead
                // of the captured context.
                await base.InitializeAsync().ConfigureAwait(false);

                await LedLightPatternViewModel.InitializeAsync();
                await TapControlViewModel.InitializeAsync();
                await HandsFreeViewModel.InitializeAsync();
                await BleAudioViewModel.InitializeAsync();

                // Session-dependent state is computed on the thread pool, and the aggregator
                // handlers are subscribed only at the end, after that initial state exists.
                await Task.Run(() =>
                {
                    HandleOneSideSimulatedOneSideConnected();

                    if (!_Session.IsOneSideConnectedOneSideSimulated())
                    {
                        HandleIsVCSyncEnabledDisabled();
                        HandleEarToEarChanged();
                    }

                    IsCrosBiCrosEnabled = _CrosBiCrosHandler.CrosBiCrosEnabled();
                    CanModify = _Session.CanModifySession;

                    SubscribeToEvents();
                });

                IsVisible = true;

                UpdateEnabled = true;

                // Runs the first full refresh directly rather than through ScheduleUpdate;
                // DoUpdate treats a level that is not a defined EarSide value as Both.
                await DoUpdate(int.MaxValue);
                InitializationFinished = true;
                // With InitializationFinished now true, ValidateVolumeRange can re-run
                // InitVolumeRanges so the zero adjustments in the range setters take effect.
                ValidateVolumeRange();
                InitializationFinished = true;
            }
        }

        private bool InitializationFinished { get; set; } = false;

        private void ValidateVolumeRange()
        {
            // Example: left connected, device reporting 0 for both limits. InitVolumeRanges sets
            // the high limit first: value 0 with low 0 becomes 1. The low setter then sees high 1
            // and keeps 0, leaving low 0 and high 1, both written to the device.
            if ((IsRightSideConnected && _HighRangeVolumeRight == 0 && _LowRangeVolumeRight == 0) ||
                (IsLeftSideConnected && _HighRangeVolumeLeft == 0 && _LowRangeVolumeLeft == 0))
            {
                InitVolumeRanges();
            }
        }

        private void InitFlightModeFeature()
        {
            // Not Right means Left or Both. Each refreshed, connected ear's Os.WirelessMode value
            // sets its flag through the backing field plus a raised notification; a value other
            // than On or Off leaves the flag as it was. It relies on the features captured by
            // InitButtonOptions.
            if (_UpdatingSide != EarSide.Right && IsLeftSideConnected)
            {
                if (_LeftFlightModeFeature?.FeatureValue != null)
                {
                    if ((_LeftFlightModeFeature.FeatureValue as FeatureValue).FeatureValueId == FlightModeState.Disabled)
                    {
                        _IsLeftFlightModeOn = false;
                        RaisePropertyChanged(nameof(IsLeftFlightModeOn));
                    }

                    if ((_LeftFlightModeFeature.FeatureValue as FeatureValue).FeatureValueId == FlightModeState.Enabled)
                    {
                        _IsLeftFlightModeOn = true;
                        RaisePropertyChanged(nameof(IsLeftFlightModeOn));
                    }
                }
            }

            if (_UpdatingSide != EarSide.Left && IsRightSideConnected)
            {
                if (_RightFlightModeFeature?.FeatureValue != null)
                {
                    if ((_RightFlightModeFeature.FeatureValue as FeatureValue).FeatureValueId == FlightModeState.Disabled)
                    {
                        _IsRightFlightModeOn = false;
                        RaisePropertyChanged(nameof(IsRightFlightModeOn));
                    }

                    if ((_RightFlightModeFeature.FeatureValue as FeatureValue).FeatureValueId == FlightModeState.Enabled)
                    {
                        _IsRightFlightModeOn = true;
                        RaisePropertyChanged(nameof(IsRightFlightModeOn));
                    }
                }
            }
        }

        private void InitRightSideOptions()
        {
            // Resets the right ear's button flags and, when connected, fills them from its
            // filtered features, captures flight mode, picks the VC mode and merges into
            // _CombinedButtonFeatures. Unlike InitButtonOptionsForSide it has no custom-device
            // volume check.
            IsRightSidePBAvailable = false;
            IsRightSideVCAvailable = false;
            IsRightSingleButton = false;
            IsRightMultiButton = false;
            IsRightButtonOptionsAvailable = false;
            IsRightLongPush = false;

            if (IsRightSideConnected)
            {
                List<IMultiButtonFeature> rightFeatures = _Features.GetMultiButtonFeatures(EarSide.Right);
                rightFeatures = FilterMultiButtonFeatures(EarSide.Right, rightFeatures);

                // Push button and volume control come from the device options only for long-push
                // products or when at most one event feature exists; with several events those
                // flags stay false and the event items take over.
                if (_Session.RightActiveProduct.ProductStore.IsLongPushSupported || rightFeatures == null || rightFeatures.Count == 0 || rightFeatures.Count == 1)
                {
                    IsRightSidePBAvailable = _Session.RightActiveProduct.HasDeviceOption(DeviceOptions.PushButton);
                    IsRightSideVCAvailable = _Session.RightActiveProduct.HasDeviceOption(DeviceOptions.VC);
                }

                if (rightFeatures != null)
                {
                    _RightFlightModeFeature = rightFeatures.FirstOrDefault(x => x.FeatureID == "Os.WirelessMode");

                    if (_RightFlightModeFeature != null)
                    {
                        RightFlightModeDisabledValue = (_RightFlightModeFeature as Feature).FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Disabled);
                        RightFlightModeEnabledValue = (_RightFlightModeFeature as Feature).FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Enabled);
                    }

                    // Button options exist when any feature other than Os.WirelessMode is present,
                    // so a list holding only the flight mode feature gives none.
                    IsRightButtonOptionsAvailable = rightFeatures.Any(x => x.FeatureID != "Os.WirelessMode");
                    // VC mode precedence is VC/PB-as-multi-button, then multi-button, then long
                    // push; a product with none of these keeps the current mode.
                    if (_Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                    {
                        RightVCMode = VCMode.SingleButton;
                        IsRightSingleButton = true;
                        IsRightMultiButton = false;
                    }
                    else if (_Session.RightActiveProduct.ProductStore.IsMultiButtonDevice)
                    {
                        RightVCMode = VCMode.MultiButton;
                        IsRightSingleButton = false;
                        IsRightMultiButton = true;
                    }
                    else if (_Session.RightActiveProduct.ProductStore.IsLongPushSupported)
                    {
                        RightVCMode = VCMode.LongPush;
                        IsRightLongPush = true;
                    }
                    // Merges by FeatureID: an existing entry gets its right slot filled, otherwise
                    // a new entry holds only the right feature.
                    foreach (var feature in rightFeatures)
                    {
                        CombinedFeature value = new CombinedFeature(null, feature);
                        if (_CombinedButtonFeatures.ContainsKey(feature.FeatureID))
                        {
                            CombinedFeature existingFeature = _CombinedButtonFeatures[feature.FeatureID];
                            existingFeature.RightFeature = feature;
                        }
                        else
                        {
                            _CombinedButtonFeatures.Add(feature.FeatureID, value);
                        }
                    }
                }
            }
        }

        private void HandleButtonEventsMessage()
        {
            // Shows the message when either ear reports more than one multi-button feature,
            // counted before filtering; a null list counts as none.
            IsButtonEventsMessageVisible = false;
            List<IMultiButtonFeature> leftFeatures = _Features.GetMultiButtonFeatures(EarSide.Left);

            if (leftFeatures?.Count > 1)
            {
                IsButtonEventsMessageVisible = true;
            }

            List<IMultiButtonFeature> rightFeatures = _Features.GetMultiButtonFeatures(EarSide.Right);

            if (rightFeatures?.Count > 1)
            {
                IsButtonEventsMessageVisible = true;
            }
        }

        private void InitButtonOptionsForSide(EarSide side)
        {
            // Rebuilds one ear's button state. It clears the ear's flags, then for a connected ear
            // reads and filters its features, sets push button and volume availability, captures
            // flight mode, picks the VC mode and merges the features into _CombinedButtonFeatures.
            // A disconnected ear keeps every flag false and adds no features.
            if (side == EarSide.Left)
            {
                IsLeftSidePBAvailable = false;
                IsLeftSideVCAvailable = false;
                IsLeftSingleButton = false;
                IsLeftMultiButton = false;
                IsLeftButtonOptionsAvailable = false;
                IsLeftLongPush = false;
            }
            else if (side == EarSide.Right)
            {
                IsRightSidePBAvailable = false;
                IsRightSideVCAvailable = false;
                IsRightSingleButton = false;
                IsRightMultiButton = false;
                IsRightButtonOptionsAvailable = false;
                IsRightLongPush = false;
            }

            bool sideIsConnected = side == EarSide.Right ? IsRightSideConnected : IsLeftSideConnected;
            if (sideIsConnected)
            {
                List<IMultiButtonFeature> features = _Features.GetMultiButtonFeatures(side);
                // FilterMultiButtonFeatures copies the list and may drop short and long button
                // events for VC/PB products without the push button option.
                features = FilterMultiButtonFeatures(side, features);
                IActiveProduct activeProduct = side == EarSide.Right ? _Session.RightActiveProduct : _Session.LeftActiveProduct;
                // Custom devices take volume availability from the device option however many
                // events they have; the next block may set it again from the same option.
                if (activeProduct.ProductStore.IsCustomDevice())
                {
                    bool isVolumeControlEnabled = activeProduct.HasDeviceOption(DeviceOptions.VC);
                    if (side == EarSide.Left)
                    {
                        IsLeftSideVCAvailable = isVolumeControlEnabled;
                    }
                    else if (side == EarSide.Right)
                    {
                        IsRightSideVCAvailable = isVolumeControlEnabled;
                    }
                }

                // Device options decide push button and volume availability only for long-push
                // products or with at most one event; otherwise both flags stay false.
                if (activeProduct.ProductStore.IsLongPushSupported || features == null || features.Count == 0 || features.Count == 1)
                {
                    bool isPushButtonEnabled = activeProduct.HasDeviceOption(DeviceOptions.PushButton);
                    bool isVolumeControlEnabled = activeProduct.HasDeviceOption(DeviceOptions.VC);

                    if (side == EarSide.Left)
                    {
                        IsLeftSidePBAvailable = isPushButtonEnabled;
                        IsLeftSideVCAvailable = isVolumeControlEnabled;
                    }
                    else if (side == EarSide.Right)
                    {
                        IsRightSidePBAvailable = isPushButtonEnabled;
                        IsRightSideVCAvailable = isVolumeControlEnabled;
                    }
                }

                if (features != null)
                {
                    // The captured feature is replaced on every call, becoming null when the list
                    // lacks Os.WirelessMode. The enabled and disabled values are refreshed only
                    // when it exists, so older values remain otherwise.
                    Feature flightModeFeature = features.FirstOrDefault(x => x.FeatureID == "Os.WirelessMode") as Feature;
                    if (side == EarSide.Left)
                    {
                        _LeftFlightModeFeature = flightModeFeature;
                    }
                    else if (side == EarSide.Right)
                    {
                        _RightFlightModeFeature = flightModeFeature;
                    }

                    if (flightModeFeature != null)
                    {
                        if (side == EarSide.Left)
                        {
                            LeftFlightModeDisabledValue = flightModeFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Disabled);
                            LeftFlightModeEnabledValue = flightModeFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Enabled);
                        }
                        else if (side == EarSide.Right)
                        {
                            RightFlightModeDisabledValue = flightModeFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Disabled);
                            RightFlightModeEnabledValue = flightModeFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Enabled);
                        }
                    }

                    // Any feature besides Os.WirelessMode makes button options available for this
                    // ear.
                    bool isButtonOptionsAvailable = features.Any(x => x.FeatureID != "Os.WirelessMode");
                    if (side == EarSide.Left)
                    {
                        IsLeftButtonOptionsAvailable = isButtonOptionsAvailable;
                    }
                    else if (side == EarSide.Right)
                    {
                        IsRightButtonOptionsAvailable = isButtonOptionsAvailable;
                    }

                    // Same precedence as elsewhere: VC/PB as multi-button, then multi-button, then
                    // long push; with none, the NormalPbVc mode set by InitButtonOptions stays.
                    if (activeProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                    {
                        if (side == EarSide.Left)
                        {
                            LeftVCMode = VCMode.SingleButton;
                            IsLeftSingleButton = true;
                            IsLeftMultiButton = false;
                        }
                        else if (side == EarSide.Right)
                        {
                            RightVCMode = VCMode.SingleButton;
                            IsRightSingleButton = true;
                            IsRightMultiButton = false;
                        }
                    }
                    else if (activeProduct.ProductStore.IsMultiButtonDevice)
                    {
                        if (side == EarSide.Left)
                        {
                            LeftVCMode = VCMode.MultiButton;
                            IsLeftSingleButton = false;
                            IsLeftMultiButton = true;
                        }
                        else if (side == EarSide.Right)
                        {
                            RightVCMode = VCMode.MultiButton;
                            IsRightSingleButton = false;
                            IsRightMultiButton = true;
                        }
                    }
                    else if (activeProduct.ProductStore.IsLongPushSupported)
                    {
                        if (side == EarSide.Left)
                        {
                            LeftVCMode = VCMode.LongPush;
                            IsLeftLongPush = true;
                        }
                        else if (side == EarSide.Right)
                        {
                            RightVCMode = VCMode.LongPush;
                            IsRightLongPush = true;
                        }
                    }
                    // An entry already added by the other ear gets this ear's slot; otherwise a
                    // new entry holds the feature alone. Example: left adds Os.ButtonShortEvent as
                    // (left, null), and right then fills it to (left, right).
                    foreach (var feature in features)
                    {
                        CombinedFeature value;
                        _CombinedButtonFeatures.TryGetValue(feature.FeatureID, out value);

                        if (value != null)
                        {
                            if (side == EarSide.Left)
                            {
                                value.LeftFeature = feature;
                            }
                            else if (side == EarSide.Right)
                            {
                                value.RightFeature = feature;
                            }
                        }
                        else
                        {
                            if (side == EarSide.Left)
                            {
                                value = new CombinedFeature(feature, null);
                            }
                            else if (side == EarSide.Right)
                            {
                                value = new CombinedFeature(null, feature);
                            }
                            _CombinedButtonFeatures.Add(feature.FeatureID, value);
                        }
                    }
                }
            }
        }

        private void InitLeftSideOptions()
        {

            // Left-ear counterpart of InitRightSideOptions, with the same rules and merge into the
            // shared map, filling the left slots.
            IsLeftSidePBAvailable = false;
            IsLeftSideVCAvailable = false;
            IsLeftSingleButton = false;
            IsLeftMultiButton = false;
            IsLeftButtonOptionsAvailable = false;
            IsLeftLongPush = false;

            if (IsLeftSideConnected)
            {
                List<IMultiButtonFeature> leftFeatures = _Features.GetMultiButtonFeatures(EarSide.Left);
                leftFeatures = FilterMultiButtonFeatures(EarSide.Left, leftFeatures);

                if (_Session.LeftActiveProduct.ProductStore.IsLongPushSupported || leftFeatures == null || leftFeatures.Count == 0 || leftFeatures.Count == 1)
                {
                    IsLeftSidePBAvailable = _Session.LeftActiveProduct.HasDeviceOption(DeviceOptions.PushButton);
                    IsLeftSideVCAvailable = _Session.LeftActiveProduct.HasDeviceOption(DeviceOptions.VC);
                }

                if (leftFeatures != null)
                {
                    _LeftFlightModeFeature = leftFeatures.FirstOrDefault(x => x.FeatureID == "Os.WirelessMode");

                    if (_LeftFlightModeFeature != null)
                    {
                        LeftFlightModeDisabledValue = (_LeftFlightModeFeature as Feature).FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Disabled);
                        LeftFlightModeEnabledValue = (_LeftFlightModeFeature as Feature).FeatureValues.FirstOrDefault(x => x.FeatureValueId == FlightModeState.Enabled);
                    }

                    IsLeftButtonOptionsAvailable = leftFeatures.Any(x => x.FeatureID != "Os.WirelessMode");
                    if (_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                    {
                        LeftVCMode = VCMode.SingleButton;
                        IsLeftSingleButton = true;
                        IsLeftMultiButton = false;
                    }
                    else if (_Session.LeftActiveProduct.ProductStore.IsMultiButtonDevice)
                    {
                        LeftVCMode = VCMode.MultiButton;
                        IsLeftSingleButton = false;
                        IsLeftMultiButton = true;
                    }
                    else if (_Session.LeftActiveProduct.ProductStore.IsLongPushSupported)
                    {
                        LeftVCMode = VCMode.LongPush;
                        IsLeftLongPush = true;
                    }
                    foreach (var feature in leftFeatures)
                    {
                        CombinedFeature value;
                        _CombinedButtonFeatures.TryGetValue(feature.FeatureID, out value);

                        if (value != null)
                        {
                            value.LeftFeature = feature;
                        }
                        else
                        {
                            value = new CombinedFeature(feature, null);
                            _CombinedButtonFeatures.Add(feature.FeatureID, value);
                        }
                    }
                }
            }
        }

        private void InitButtonOptions()
        {
            // The map is cleared on every call, so a one-ear refresh builds items without the
            // other ear's features, leaving those slots null.
            _CombinedButtonFeatures.Clear();

            // The container holds no features of its own; its Notifications collection is what
            // CopySideToSide and CleanupButtonOptions walk.
            ButtonOptions = new StandardBeepItemViewModel(GetString(RuntimeStringIds.ButtonOptions), null, null, false, false, _Features, StringService, _Session, _CrosBiCrosHandler, null);

            // A full refresh resets availability, and the direct assignment after it fixes
            // IsDeviceMultiButton regardless of what the availability setter did.
            if (_UpdatingSide == EarSide.Both)
            {
                IsButtonOptionsAvailable = false;
                IsDeviceMultiButton = false;
            }

            // Not Right covers Left and Both. The ear's VC mode starts as NormalPbVc and
            // InitButtonOptionsForSide may override it.
            if (_UpdatingSide != EarSide.Right)
            {
                LeftVCMode = VCMode.NormalPbVc;
                InitButtonOptionsForSide(EarSide.Left);
            }

            if (_UpdatingSide != EarSide.Left)
            {
                RightVCMode = VCMode.NormalPbVc;
                InitButtonOptionsForSide(EarSide.Right);
            }

            // Runs after the per-ear init because it reads the push button and volume availability
            // flags set there.
            InitPBAndVCStates();
            // The non-short-circuit OR gives the same result as || here, since both operands are
            // plain property reads.
            IsButtonOptionsAvailable = IsLeftButtonOptionsAvailable | IsRightButtonOptionsAvailable;
            if (IsButtonOptionsAvailable)
            {
                // Each creation method builds its item only when the map holds a matching event
                // feature, so events the ears lack leave their item null.
                HandleShortPushCreation();
                HandleLongPushCreation();
                HandleShortPushUpCreation();
                HandleShortPushDownCreation();
                HandleLongPushUpCreation();
                HandleLongPushDownCreation();
            }
        }

        #endregion

        #region PRIVATE METHODS

        private void OnMouseEnter(MouseCallbackArgs args)
        {
            // Hover handler shared by the event items and tap control: with hover animation on, it
            // sets the action ID for the hovered ear and looks up the animation file.
            if (PlayHoverAnimation())
            {
                SetAction(args.FeatureID, args.EarSide);
                SetAnimationFilename(args.FeatureID, args.EarSide);
            }
        }

        private bool PlayHoverAnimation()
        {
            // Reads the PlayHoverAnimation preference; with no preference service, the
            // null-conditional yields null and animations default to on.
            return _PreferenceService?.GetValue<bool>("PlayHoverAnimation") ?? true;
        }

        private void SetAnimationFilename(string featureId, EarSide side)
        {
            // Finds the first mapping row matching the ear's product on custom type,
            // rechargeability, algorithm package, ear, form factor and event ID, then builds a
            // site-of-origin pack URI from its file name. No match clears the URI, and any side
            // other than Left is treated as Right.
            if (_ProductToAnimationFileMapping != null)
            {
                if (side == EarSide.Left)
                {
                    IProduct leftActiveProduct = _Session.LeftActiveProduct.ProductStore;
                    LeftAnimationFilename = _ProductToAnimationFileMapping.Where(
                        x => x.IsCustomDevice == leftActiveProduct.IsCustomDevice()
                             && x.IsRechargeable == leftActiveProduct.IsRechargeable
                             && x.AlgoPackage == leftActiveProduct.AlgoPackage
                             && x.EarSide == EarSide.Left
                             && x.FormFactor == leftActiveProduct.AidType
                             && x.ButtonActionEvent == featureId).Select(a => a.Filename).FirstOrDefault();
                    if (LeftAnimationFilename != null)
                    {
                        LeftAnimationUri = new Uri(SiteOfOrigin + LeftAnimationFilename);
                    }
                    else
                    {
                        LeftAnimationUri = null;
                    }
                }
                else
                {
                    IProduct rightActiveProduct = _Session.RightActiveProduct.ProductStore;
                    RightAnimationFilename = _ProductToAnimationFileMapping.Where(
                        x => x.IsCustomDevice == rightActiveProduct.IsCustomDevice()
                             && x.IsRechargeable == rightActiveProduct.IsRechargeable
                             && x.AlgoPackage == rightActiveProduct.AlgoPackage
                             && x.EarSide == EarSide.Right
                             && x.FormFactor == rightActiveProduct.AidType
                             && x.ButtonActionEvent == featureId).Select(a => a.Filename).FirstOrDefault();
                    if (RightAnimationFilename != null)
                    {
                        RightAnimationUri = new Uri(SiteOfOrigin + RightAnimationFilename);
                    }
                    else
                    {
                        RightAnimationUri = null;
                    }
                }
            }
        }

        private void SetAction(string featureId, EarSide side)
        {
            // Custom devices report their short and long button events as CustomShortPress and
            // CustomLongPress; every other event ID, and every ID on non-custom devices, passes
            // through unchanged. Both is ignored in both branches.
            if (featureId == "Os.ButtonShortEvent" || featureId == "Os.ButtonLongEvent")
            {
                switch (side)
                {
                    case EarSide.Left:
                        if (_Session.LeftActiveProduct.ProductStore.IsCustomDevice())
                        {
                            FeatureIDActionLeft = featureId == "Os.ButtonShortEvent" ? "CustomShortPress" : "CustomLongPress";
                        }
                        else
                        {
                            FeatureIDActionLeft = featureId;
                        }
                        break;

                    case EarSide.Right:
                        if (_Session.RightActiveProduct.ProductStore.IsCustomDevice())
                        {
                            FeatureIDActionRight = featureId == "Os.ButtonShortEvent" ? "CustomShortPress" : "CustomLongPress";
                        }
                        else
                        {
                            FeatureIDActionRight = featureId;
                        }
                        break;

                        // Binaural doesn't apply for this
                }
            }
            else
            {
                switch (side)
                {
                    case EarSide.Left:
                        FeatureIDActionLeft = featureId;
                        break;

                    case EarSide.Right:
                        FeatureIDActionRight = featureId;
                        break;

                        // Binaural doesn't apply for this
                }
            }
        }

        private void OnMouseLeave(EarSide side)
        {
            // Clears the file name and the action ID for that ear; the animation URI keeps its
            // last value.
            switch (side)
            {
                case EarSide.Left:
                    LeftAnimationFilename = null;
                    FeatureIDActionLeft = string.Empty;
                    break;

                case EarSide.Right:
                    RightAnimationFilename = null;
                    FeatureIDActionRight = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Copies the manual control configuration from one side to another
        /// </summary>
        private async Task<bool> CopySideToSide(EarSide fromSide, EarSide toSide)
        {
            // Copies the manual controls from fromSide to toSide: on/off flags where both ears
            // offer the control, volume limits, the container's selections, then each event item
            // and child page. Only fromSide picks the branch here; toSide is forwarded to the
            // items. Any exception is logged and returns false, and steps already done stay
            // applied.
            try
            {
                if (fromSide == EarSide.Right)
                {
                    if (IsLeftSidePBAvailable && IsRightSidePBAvailable)
                    {
                        IsLeftProgramChangeOn = IsRightProgramChangeOn;
                    }

                    if (IsLeftSideVCAvailable && IsRightSideVCAvailable)
                    {
                        IsLeftManualVolumeOn = IsRightManualVolumeOn;
                    }

                    if (IsLeftFlightModeAvailable && IsRightFlightModeAvailable)
                    {
                        IsLeftFlightModeOn = IsRightFlightModeOn;
                    }

                    // Without range sync, these assignments write the left device through the
                    // setters; with sync, each left setter also copies back to the right ear.
                    LowRangeVolumeLeft = LowRangeVolumeRight;
                    HighRangeVolumeLeft = HighRangeVolumeRight;

                    // The low limit is set again because the low setter may have stored -1 while
                    // the left high limit was still 0. Example without range sync: right low 0,
                    // high 5, left high 0. Left low becomes -1, left high becomes 5, then this
                    // check sees -1 versus 0 and stores 0.
                    if (LowRangeVolumeLeft != LowRangeVolumeRight)
                    {
                        LowRangeVolumeLeft = LowRangeVolumeRight;
                    }

                    // Selections are matched by FeatureValueId, since each ear has its own item
                    // list; no match leaves the target selection null.
                    foreach (var item in ButtonOptions.Notifications)
                    {
                        var rightValueId = item.RightComboBoxValue?.FeatureValue?.FeatureValueId;
                        item.LeftComboBoxValue = item.LeftComboBoxItems.FirstOrDefault(x => x.FeatureValue?.FeatureValueId == rightValueId);
                    }
                }
                else
                {
                    if (IsRightSidePBAvailable && IsLeftSidePBAvailable)
                    {
                        IsRightProgramChangeOn = IsLeftProgramChangeOn;
                    }

                    if (IsRightSideVCAvailable && IsLeftSideVCAvailable)
                    {
                        IsRightManualVolumeOn = IsLeftManualVolumeOn;
                    }

                    if (IsRightFlightModeAvailable && IsLeftFlightModeAvailable)
                    {
                        IsRightFlightModeOn = IsLeftFlightModeOn;
                    }

                    LowRangeVolumeRight = LowRangeVolumeLeft;
                    HighRangeVolumeRight = HighRangeVolumeLeft;

                    if (LowRangeVolumeRight != LowRangeVolumeLeft)
                    {
                        LowRangeVolumeRight = LowRangeVolumeLeft;
                    }

                    foreach (var item in ButtonOptions.Notifications)
                    {
                        var leftValueId = item.LeftComboBoxValue?.FeatureValue?.FeatureValueId;
                        item.RightComboBoxValue = item.RightComboBoxItems.FirstOrDefault(x => x.FeatureValue?.FeatureValueId == leftValueId);
                    }
                }

                // Event items copy after the flags and ranges. Missing items and child pages are
                // skipped; the LED page call is not awaited, while the other three child pages
                // are.
                await ButtonOptions.CopySideToSide(fromSide, toSide);
                if (ShortPush != null)
                {
                    await ShortPush.CopySideToSide(fromSide, toSide);
                }

                if (LongPush != null)
                {
                    await LongPush.CopySideToSide(fromSide, toSide);
                }

                if (ShortPushUp != null)
                {
                    await ShortPushUp.CopySideToSide(fromSide, toSide);
                }

                if (ShortPushDown != null)
                {
                    await ShortPushDown.CopySideToSide(fromSide, toSide);
                }

                if (LongPushUp != null)
                {
                    await LongPushUp.CopySideToSide(fromSide, toSide);
                }

                if (LongPushDown != null)
                {
                    await LongPushDown.CopySideToSide(fromSide, toSide);
                }

                LedLightPatternViewModel?.CopySideToSide(fromSide, toSide);
                await (TapControlViewModel?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (HandsFreeViewModel?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (BleAudioViewModel?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
            }
            catch (Exception err)
            {
                CyveZoLogger.Instance.LogException(err);
                return false;
            }
            return true;
        }

        private void InitVolumeRanges()
        {
            // Volume counts as synchronized only when the ear-to-ear volume feature is synced and
            // the fit is not one ear simulated with the other connected.
            IsVolumeSynchronized = _EarToEar.IsFeatureSynced("E2E.IsMSVCEnabled") && !_Session.IsOneSideConnectedOneSideSimulated();
            IsCrosBiCrosEnabled = _CrosBiCrosHandler.CrosBiCrosEnabled();

            // Loads volume limits for each refreshed, connected ear: MaxVolIncreaseHI is the high
            // limit and MaxVolDecreaseHI the low. The slider ranges use the Cros limits on the
            // CROS transmitting ear when CROS/BiCROS is on, while the setters clamp against the
            // plain Min and Max.
            if (_UpdatingSide != EarSide.Right && _IsLeftSideConnected)
            {
                LeftSideVolumeRanges = new VolumeRanges();

                // Only range-typed instrument-level features are searched, so a missing limit
                // leaves its RangeFeature null and its slider range unset.
                List<Feature> leftFeatures = _Features.GetHearingInstrumentLevelFeatures(EarSide.Left, FeatureDataType.Range);

                LeftVolumeRangeHigh = leftFeatures.FirstOrDefault(x => x.FeatureID == "MaxVolIncreaseHI") as RangeFeature;
                LeftVolumeRangeLow = leftFeatures.FirstOrDefault(x => x.FeatureID == "MaxVolDecreaseHI") as RangeFeature;

                bool left = _CrosBiCrosHandler.IsTxSide(EarSide.Left) && IsCrosBiCrosEnabled;

                if (LeftVolumeRangeHigh != null)
                {
                    int max = left ? LeftVolumeRangeHigh.CrosMaxValue : LeftVolumeRangeHigh.Max;
                    int min = left ? LeftVolumeRangeHigh.CrosMinValue : LeftVolumeRangeHigh.Min;

                    LeftSideVolumeRanges.HighRangeMax = max;
                    LeftSideVolumeRanges.HighRangeMin = min;
                    RaisePropertyChanged(nameof(LeftSideVolumeRanges));

                    // Assigning the property runs the setter: it clamps, writes to the device when
                    // allowed and, after initialization, copies to the other ear when
                    // synchronized. The high limit is set before the low, so the low setter's zero
                    // check sees the new high. Convert.ToInt32 turns a null value into 0.
                    HighRangeVolumeLeft = Convert.ToInt32(LeftVolumeRangeHigh.FeatureValue, CultureInfo.InvariantCulture);
                }

                if (LeftVolumeRangeLow != null)
                {
                    int max = left ? LeftVolumeRangeLow.CrosMaxValue : LeftVolumeRangeLow.Max;
                    int min = left ? LeftVolumeRangeLow.CrosMinValue : LeftVolumeRangeLow.Min;

                    LeftSideVolumeRanges.LowRangeMax = max;
                    LeftSideVolumeRanges.LowRangeMin = min;
                    RaisePropertyChanged(nameof(LeftSideVolumeRanges));

                    LowRangeVolumeLeft = Convert.ToInt32(LeftVolumeRangeLow.FeatureValue, CultureInfo.InvariantCulture);
                }
            }

            if (_UpdatingSide != EarSide.Left && _IsRightSideConnected)
            {
                // The right ear loads after the left, so on a synchronized refresh of both ears
                // after initialization, the right ear's device values end up on both ears.
                RightSideVolumeRanges = new VolumeRanges();

                List<Feature> rightFeatures = _Features.GetHearingInstrumentLevelFeatures(EarSide.Right, FeatureDataType.Range);

                RightVolumeRangeHigh = rightFeatures.FirstOrDefault(x => x.FeatureID == "MaxVolIncreaseHI") as RangeFeature;
                RightVolumeRangeLow = rightFeatures.FirstOrDefault(x => x.FeatureID == "MaxVolDecreaseHI") as RangeFeature;

                bool right = _CrosBiCrosHandler.IsTxSide(EarSide.Right) && IsCrosBiCrosEnabled;

                if (RightVolumeRangeHigh != null)
                {
                    int max = right ? RightVolumeRangeHigh.CrosMaxValue : RightVolumeRangeHigh.Max;
                    int min = right ? RightVolumeRangeHigh.CrosMinValue : RightVolumeRangeHigh.Min;

                    RightSideVolumeRanges.HighRangeMax = max;
                    RightSideVolumeRanges.HighRangeMin = min;
                    RaisePropertyChanged(nameof(RightSideVolumeRanges));

                    HighRangeVolumeRight = Convert.ToInt32(RightVolumeRangeHigh.FeatureValue, CultureInfo.InvariantCulture);
                }

                if (RightVolumeRangeLow != null)
                {
                    int max = right ? RightVolumeRangeLow.CrosMaxValue : RightVolumeRangeLow.Max;
                    int min = right ? RightVolumeRangeLow.CrosMinValue : RightVolumeRangeLow.Min;

                    RightSideVolumeRanges.LowRangeMax = max;
                    RightSideVolumeRanges.LowRangeMin = min;
                    RaisePropertyChanged(nameof(RightSideVolumeRanges));

                    LowRangeVolumeRight = Convert.ToInt32(RightVolumeRangeLow.FeatureValue, CultureInfo.InvariantCulture);
                }
            }
        }

        private async void OnButtonPressSelectionChanged(object sender, StandardBeepItemViewModel.ButtonPressSelectionChangedEventArgs e)
        {
            // Reacts to a user choosing an action for one ear of one event. It first clears
            // partners of a replaced volume choice, then pairs a new VolumeUp or VolumeDown with
            // its opposite, resets unpaired volume choices on binaural single-button fits,
            // refreshes the three warnings and finally syncs. Nothing happens before
            // initialization or without a new value.
            if (IsInitialized)
            {
                StandardBeepItemViewModel standardBeepItemViewModel = sender as StandardBeepItemViewModel;

                if (standardBeepItemViewModel != null)
                {
                    if (e?.FeatureValueViewModel != null)
                    {
                        // Detached from the sender while the cascade runs, since the follow-up
                        // selections can change this same item and would re-enter the handler; it
                        // is reattached before the awaited sync.
                        standardBeepItemViewModel.ButtonPressSelectionChanged -= OnButtonPressSelectionChanged;
                        var newFeatureValueId = e.FeatureValueViewModel.FeatureValue.FeatureValueId;
                        HandlePreviousSelectionWasVolumeChange(e);

                        if (newFeatureValueId == "VolumeUp" || newFeatureValueId == "VolumeDown")
                        {
                            // Single-button (VC/PB as multi-button) ears pair the short and long
                            // push; multi-button ears pair the up and down events of the same
                            // press length.
                            if ((e.EarSide == EarSide.Left && _Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice) ||
                                (e.EarSide == EarSide.Right && _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice))
                            {
                                switch (e.FeatureID)
                                {
                                    case "Os.ButtonShortEvent":
                                        HandleShortPush(e);
                                        break;
                                    case "Os.ButtonLongEvent":
                                        HandleLongPush(e);
                                        break;
                                }
                            }
                            else if ((e.EarSide == EarSide.Left && _Session.LeftActiveProduct.ProductStore.IsMultiButtonDevice) ||
                                     (e.EarSide == EarSide.Right && _Session.RightActiveProduct.ProductStore.IsMultiButtonDevice))
                            {
                                switch (e.FeatureID)
                                {
                                    case "Os.VolumeDownShortEvent":
                                    case "Os.VolumeUpShortEvent":
                                        HandleVolumeRockerShortPush(e);
                                        break;
                                    case "Os.VolumeDownLongEvent":
                                    case "Os.VolumeUpLongEvent":
                                        HandleVolumeRockerLongPush(e);
                                        break;
                                }
                            }
                        }

                        // The orphan check for both ears runs only when both are single-button
                        // devices in a binaural fit.
                        if (_Session.IsBinaural && _Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice && _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                        {
                            EnsureNoOrphanedVolumeUpDown(EarSide.Left);
                            EnsureNoOrphanedVolumeUpDown(EarSide.Right);
                        }

                        HandleVolumeChangeEarToEarWarningMessage();
                        HandleButtonEventsMustBeSameOnBothSidesWarningMessage();
                        HandleProgramSwitchWarning();
                        standardBeepItemViewModel.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;

                        // The sync is awaited after reattaching, so the code raising the event
                        // does not wait for it.
                        await _Session.SynchronizeWithDevice();
                    }
                }
            }
        }

        private void HandleShortPush(StandardBeepItemViewModel.ButtonPressSelectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Gives a new short-push volume choice its opposite partner. Example: left short push
            // set to VolumeUp selects VolumeDown on the right short push in a matching,
            // synchronized binaural fit, or on the left long push otherwise. Any value other than
            // VolumeDown maps to VolumeDown.
            var init = e.FeatureValueViewModel?.FeatureValue?.FeatureValueId;

            if (_Session.IsBinaural && DoPushButtonConfigsMatch() && IsVolumeSynchronized)
            {
                ShortPush?.SelectComboBoxItemWithFeatureValueId(e.EarSide.ReturnOppositeSide(), init == "VolumeDown" ? "VolumeUp" : "VolumeDown", false);
            }
            else
            {
                LongPush?.SelectComboBoxItemWithFeatureValueId(e.EarSide, init == "VolumeDown" ? "VolumeUp" : "VolumeDown", false);
            }
        }

        private void HandleLongPush(StandardBeepItemViewModel.ButtonPressSelectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Mirror of HandleShortPush: the synchronized partner is the other ear's long push,
            // otherwise this ear's short push gets the opposite direction.
            var init = e.FeatureValueViewModel?.FeatureValue?.FeatureValueId;

            if (_Session.IsBinaural && DoPushButtonConfigsMatch() && IsVolumeSynchronized)
            {
                LongPush?.SelectComboBoxItemWithFeatureValueId(e.EarSide.ReturnOppositeSide(), init == "VolumeDown" ? "VolumeUp" : "VolumeDown", false);
            }
            else
            {
                ShortPush?.SelectComboBoxItemWithFeatureValueId(e.EarSide, init == "VolumeDown" ? "VolumeUp" : "VolumeDown", false);
            }
        }

        private void EnsureNoOrphanedVolumeUpDown(EarSide side)
        {
            // Resets unpaired volume choices on this ear. With synchronized volume in a matching
            // binaural fit, a VolumeUp here needs VolumeDown on the same event of the other ear,
            // and the reverse; a choice without its partner goes back to the default.
            if (_Session.IsBinaural && !_Session.IsOneSideConnectedOneSideSimulated() && DoPushButtonConfigsMatch() && IsVolumeSynchronized)
            {
                if ((IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeUp") && !IsButtonEventSetToFeatureValueID(side.ReturnOppositeSide(), ShortPush, "VolumeDown"))
                    || (IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeDown") && !IsButtonEventSetToFeatureValueID(side.ReturnOppositeSide(), ShortPush, "VolumeUp")))
                {
                    ShortPush?.SelectComboBoxItemDefaultFeaturevalueId(side, false);
                }

                if ((IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeUp") && !IsButtonEventSetToFeatureValueID(side.ReturnOppositeSide(), LongPush, "VolumeDown"))
                    || (IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeDown") && !IsButtonEventSetToFeatureValueID(side.ReturnOppositeSide(), LongPush, "VolumeUp")))
                {
                    LongPush?.SelectComboBoxItemDefaultFeaturevalueId(side, false);
                }
            }
            else if (!_Session.IsOneSideConnectedOneSideSimulated())
            {
                // Otherwise, outside a one-ear-simulated fit, this ear's short and long push must
                // hold opposite directions. Example: short VolumeUp with long None matches the
                // first case, so shortPushFlag is true and longPushFlag false; in a binaural fit
                // without sync both reset, otherwise only the short push resets.
                if ((IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeUp") && !IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeDown"))
                    || (IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeDown") && !IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeUp"))
                    || (!IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeUp") && IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeDown"))
                    || (!IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeDown") && IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeUp")))
                {
                    var shortPushFlag = IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeUp") || IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeDown");
                    var longPushFlag = IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeUp") || IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeDown");
                    if (_Session.IsBinaural && !IsVolumeSynchronized && (shortPushFlag || longPushFlag))
                    {
                        ShortPush?.SelectComboBoxItemDefaultFeaturevalueId(side, false);
                        LongPush?.SelectComboBoxItemDefaultFeaturevalueId(side, false);
                    }
                    else
                    {
                        if (shortPushFlag)
                        {
                            ShortPush?.SelectComboBoxItemDefaultFeaturevalueId(side, false);
                        }
                        if (longPushFlag)
                        {
                            LongPush?.SelectComboBoxItemDefaultFeaturevalueId(side, false);
                        }
                    }
                }
            }
        }

        private void HandleVolumeRockerShortPush(StandardBeepItemViewModel.ButtonPressSelectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // On a multi-button ear, choosing VolumeUp for the short up event sets the short down
            // event of the same ear to VolumeDown, and the reverse; any other choice changes
            // nothing.
            if (e.FeatureID == "Os.VolumeUpShortEvent")
            {
                if (e.FeatureValueViewModel?.FeatureValue?.FeatureValueId == "VolumeUp")
                {
                    ShortPushDown?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "VolumeDown", false);
                }
            }

            if (e.FeatureID == "Os.VolumeDownShortEvent")
            {
                if (e.FeatureValueViewModel?.FeatureValue?.FeatureValueId == "VolumeDown")
                {
                    ShortPushUp?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "VolumeUp", false);
                }
            }
        }

        private void HandleVolumeRockerLongPush(StandardBeepItemViewModel.ButtonPressSelectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Same pairing for the long up and down events of the same ear.
            if (e.FeatureID == "Os.VolumeUpLongEvent")
            {
                if (e.FeatureValueViewModel?.FeatureValue?.FeatureValueId == "VolumeUp")
                {
                    LongPushDown?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "VolumeDown", false);
                }
            }

            if (e.FeatureID == "Os.VolumeDownLongEvent")
            {
                if (e.FeatureValueViewModel?.FeatureValue?.FeatureValueId == "VolumeDown")
                {
                    LongPushUp?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "VolumeUp", false);
                }
            }
        }

        private void HandlePreviousSelectionWasVolumeChange(StandardBeepItemViewModel.ButtonPressSelectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.FeatureValueViewModel?.FeatureValue?.FeatureValueId != "VolumeUp" || e.FeatureValueViewModel?.FeatureValue?.FeatureValueId != "VolumeDown")
            {
                // Applies only when the replaced choice was VolumeUp or VolumeDown, clearing the
                // partner that the pairing handlers set for it.
                if (e.PreviousFeatureValueViewModel?.FeatureValue?.FeatureValueId == "VolumeUp" || e.PreviousFeatureValueViewModel?.FeatureValue?.FeatureValueId == "VolumeDown")
                {
                    // With synchronized volume, rocker partners become None. For a short or long
                    // push whose opposite ear is single-button, that ear's same event is reset to
                    // default if it holds a volume direction; otherwise this ear's other push
                    // becomes None.
                    if (IsVolumeSynchronized)
                    {
                        switch (e.FeatureID)
                        {
                            case "Os.VolumeDownLongEvent":
                                LongPushUp?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.VolumeUpLongEvent":
                                LongPushDown?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.VolumeDownShortEvent":
                                ShortPushUp?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.VolumeUpShortEvent":
                                ShortPushDown?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.ButtonShortEvent":
                                // Looks at the opposite ear, because the synchronized partner of a
                                // short push lives there.
                                var isSingleButton = e.EarSide.ReturnOppositeSide() == EarSide.Left ? IsLeftSingleButton : IsRightSingleButton;
                                if (IsVolumeSynchronized && isSingleButton)
                                {
                                    if (IsButtonEventSetToFeatureValueID(e.EarSide.ReturnOppositeSide(), ShortPush, "VolumeDown") || IsButtonEventSetToFeatureValueID(e.EarSide.ReturnOppositeSide(), ShortPush, "VolumeUp"))
                                    {
                                        ShortPush?.SelectComboBoxItemDefaultFeaturevalueId(e.EarSide.ReturnOppositeSide(), false);
                                    }
                                }
                                else
                                {
                                    LongPush?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                }

                                break;
                            case "Os.ButtonLongEvent":
                                isSingleButton = e.EarSide.ReturnOppositeSide() == EarSide.Left ? IsLeftSingleButton : IsRightSingleButton;
                                if (IsVolumeSynchronized && isSingleButton)
                                {
                                    if (IsButtonEventSetToFeatureValueID(e.EarSide.ReturnOppositeSide(), LongPush, "VolumeDown") || IsButtonEventSetToFeatureValueID(e.EarSide.ReturnOppositeSide(), LongPush, "VolumeUp"))
                                    {
                                        LongPush?.SelectComboBoxItemDefaultFeaturevalueId(e.EarSide.ReturnOppositeSide(), false);
                                    }
                                }
                                else
                                {
                                    ShortPush?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Without synchronization, short and long push reset each other to default
                        // on the same ear, and rocker partners become None.
                        switch (e.FeatureID)
                        {
                            case "Os.ButtonShortEvent":
                                LongPush?.SelectComboBoxItemDefaultFeaturevalueId(e.EarSide, false);
                                break;
                            case "Os.ButtonLongEvent":
                                ShortPush?.SelectComboBoxItemDefaultFeaturevalueId(e.EarSide, false);
                                break;
                            case "Os.VolumeDownLongEvent":
                                LongPushUp?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.VolumeUpLongEvent":
                                LongPushDown?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.VolumeDownShortEvent":
                                ShortPushUp?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                            case "Os.VolumeUpShortEvent":
                                ShortPushDown?.SelectComboBoxItemWithFeatureValueId(e.EarSide, "None", false);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// There are two hearing instruments, but only one of the may be configured for Volume+PB.
        /// </summary>
        private bool DoPushButtonConfigsMatch()
        {
            // Example: both ears VC/PB as multi-button gives true with no further checks; both not
            // VC/PB gives true only if multi-button and long-push support also agree; differing
            // VC/PB flags, or a monaural fit, give false.
            bool check = false;
            if (_Session.IsBinaural)
            {
                var check2 = false;
                if (_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice == _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                {
                    check2 = _Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice == false
                             && _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice == false;
                    check = true;
                }

                if (check && check2)
                {
                    if (_Session.LeftActiveProduct.ProductStore.IsMultiButtonDevice == _Session.RightActiveProduct.ProductStore.IsMultiButtonDevice &&
                        _Session.LeftActiveProduct.ProductStore.IsLongPushSupported == _Session.RightActiveProduct.ProductStore.IsLongPushSupported)
                    {
                        check = true;
                    }
                    else
                    {
                        check = false;
                    }
                }
            }

            return check;
        }

        private void HandleShortPushCreation()
        {
            // Uses the first map entry whose left or right feature is Os.ButtonShortEvent; the
            // item's feature ID comes from the right feature when present. It carries no label,
            // unlike the up and down items, and its selections go to
            // OnButtonPressSelectionChanged.
            CombinedFeature tempCombinedFeature = _CombinedButtonFeatures.Values.FirstOrDefault(x => x.LeftFeature?.FeatureID == "Os.ButtonShortEvent" || x.RightFeature?.FeatureID == "Os.ButtonShortEvent");
            if (tempCombinedFeature != null)
            {
                string featureId = tempCombinedFeature.RightFeature != null ? tempCombinedFeature.RightFeature.FeatureID : tempCombinedFeature.LeftFeature.FeatureID;
                ShortPush = new StandardBeepItemViewModel(ButtonOptions, tempCombinedFeature.LeftFeature, tempCombinedFeature.RightFeature, _Features, _CrosBiCrosHandler, null, featureId, mouseEnterCallback: args => OnMouseEnter(args), mouseLeaveCallback: side => OnMouseLeave(side), stringService: StringService, session: _Session, soundManager: null);
                ShortPush.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;
            }
        }

        private void HandleLongPushCreation()
        {
            // Same construction for Os.ButtonLongEvent, also without a label.
            CombinedFeature tempCombinedFeature = _CombinedButtonFeatures.Values.FirstOrDefault(x => x.LeftFeature?.FeatureID == "Os.ButtonLongEvent" || x.RightFeature?.FeatureID == "Os.ButtonLongEvent");
            if (tempCombinedFeature != null)
            {
                string featureId = tempCombinedFeature.RightFeature != null ? tempCombinedFeature.RightFeature.FeatureID : tempCombinedFeature.LeftFeature.FeatureID;
                LongPush = new StandardBeepItemViewModel(ButtonOptions, tempCombinedFeature.LeftFeature, tempCombinedFeature.RightFeature, _Features, _CrosBiCrosHandler, null, featureId, mouseEnterCallback: args => OnMouseEnter(args), mouseLeaveCallback: side => OnMouseLeave(side), stringService: StringService, session: _Session, soundManager: null);
                LongPush.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;
            }
        }

        private void HandleShortPushUpCreation()
        {
            // Up item for short presses, labelled with the Up string and wired to the shared
            // selection handler.
            CombinedFeature tempCombinedFeature = _CombinedButtonFeatures.Values.FirstOrDefault(x => x.LeftFeature?.FeatureID == "Os.VolumeUpShortEvent" || x.RightFeature?.FeatureID == "Os.VolumeUpShortEvent");
            if (tempCombinedFeature != null)
            {
                string featureId = tempCombinedFeature.RightFeature != null ? tempCombinedFeature.RightFeature.FeatureID : tempCombinedFeature.LeftFeature.FeatureID;
                ShortPushUp = new StandardBeepItemViewModel(ButtonOptions, tempCombinedFeature.LeftFeature, tempCombinedFeature.RightFeature, _Features, _CrosBiCrosHandler, GetString(RuntimeStringIds.Up), featureId, mouseEnterCallback: args => OnMouseEnter(args), mouseLeaveCallback: side => OnMouseLeave(side), stringService: StringService, session: _Session, soundManager: null);
                ShortPushUp.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;
            }
        }

        private void HandleShortPushDownCreation()
        {
            // Down item for short presses, labelled with the Down string.
            CombinedFeature tempCombinedFeature = _CombinedButtonFeatures.Values.FirstOrDefault(x => x.LeftFeature?.FeatureID == "Os.VolumeDownShortEvent" || x.RightFeature?.FeatureID == "Os.VolumeDownShortEvent");
            if (tempCombinedFeature != null)
            {
                string featureId = tempCombinedFeature.RightFeature != null ? tempCombinedFeature.RightFeature.FeatureID : tempCombinedFeature.LeftFeature.FeatureID;
                ShortPushDown = new StandardBeepItemViewModel(ButtonOptions, tempCombinedFeature.LeftFeature, tempCombinedFeature.RightFeature, _Features, _CrosBiCrosHandler, GetString(RuntimeStringIds.Down), featureId, mouseEnterCallback: args => OnMouseEnter(args), mouseLeaveCallback: side => OnMouseLeave(side), stringService: StringService, session: _Session, soundManager: null);
                ShortPushDown.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;
            }
        }

        private void HandleLongPushUpCreation()
        {
            // Up item for long presses, labelled with the Up string.
            CombinedFeature tempCombinedFeature = _CombinedButtonFeatures.Values.FirstOrDefault(x => x.LeftFeature?.FeatureID == "Os.VolumeUpLongEvent" || x.RightFeature?.FeatureID == "Os.VolumeUpLongEvent");
            if (tempCombinedFeature != null)
            {
                string featureId = tempCombinedFeature.RightFeature != null ? tempCombinedFeature.RightFeature.FeatureID : tempCombinedFeature.LeftFeature.FeatureID;
                LongPushUp = new StandardBeepItemViewModel(ButtonOptions, tempCombinedFeature.LeftFeature, tempCombinedFeature.RightFeature, _Features, _CrosBiCrosHandler, GetString(RuntimeStringIds.Up), featureId, mouseEnterCallback: args => OnMouseEnter(args), mouseLeaveCallback: side => OnMouseLeave(side), stringService: StringService, session: _Session, soundManager: null);
                LongPushUp.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;
            }
        }

        private void HandleLongPushDownCreation()
        {
            CombinedFeature tempCombinedFeature = _CombinedButtonFeatures.Values.FirstOrDefault(x => x.LeftFeature?.FeatureID == "Os.VolumeDownLongEvent" || x.RightFeature?.FeatureID == "Os.VolumeDownLongEvent");
            if (tempCombinedFeature != null)
            {
                // The side is right when the entry has a right feature, else left; the session is
                // asked about that ear only.
                EarSide side = tempCombinedFeature.RightFeature != null ? EarSide.Right : EarSide.Left;
                string featureId = tempCombinedFeature.RightFeature != null ? tempCombinedFeature.RightFeature.FeatureID : tempCombinedFeature.LeftFeature.FeatureID;
                // When the session reports synchronized up/down long push for that ear, the label
                // is UpDown instead of Down.
                ObjectName objectName = _Session.HasSynchronizedUpDownLongButtonPush(side)
                    ? GetString(RuntimeStringIds.UpDown)
                    : GetString(RuntimeStringIds.Down);

                LongPushDown = new StandardBeepItemViewModel(ButtonOptions, tempCombinedFeature.LeftFeature, tempCombinedFeature.RightFeature, _Features, _CrosBiCrosHandler, objectName, featureId, mouseEnterCallback: args => OnMouseEnter(args), mouseLeaveCallback: leaveSide => OnMouseLeave(leaveSide), stringService: StringService, session: _Session, soundManager: null);

                LongPushDown.ButtonPressSelectionChanged += OnButtonPressSelectionChanged;
            }
        }

        private void InitPBAndVCStates()
        {
            // Loads push button and volume on/off states for refreshed ears that offer them;
            // unavailable controls keep their last value. The setters' device writes apply only
            // when initialized and not loading.
            if (_UpdatingSide != EarSide.Right)
            {
                if (IsLeftSidePBAvailable)
                {
                    IsLeftProgramChangeOn = _Features.IsPushButtonEnabled(EarSide.Left);
                }

                if (IsLeftSideVCAvailable)
                {
                    IsLeftManualVolumeOn = _Features.IsVolumeControlEnabled(EarSide.Left);
                }
            }

            if (_UpdatingSide != EarSide.Left)
            {
                if (IsRightSidePBAvailable)
                {
                    IsRightProgramChangeOn = _Features.IsPushButtonEnabled(EarSide.Right);
                }

                if (IsRightSideVCAvailable)
                {
                    IsRightManualVolumeOn = _Features.IsVolumeControlEnabled(EarSide.Right);
                }
            }
        }

        /// <summary>
        /// 	Determines whether this side has any manual control features
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this side has a push button, a volume control or a wireless mode feature.
        /// </returns>
        private bool SideHasManualControlFeatures(EarSide side)
        {
            // Only Os.WirelessMode is counted among the multi-button features, so other button
            // events alone do not qualify an ear; a null active product gives false.
            bool result = false;

            var activeProduct = side == EarSide.Left ? _Session.LeftActiveProduct : _Session.RightActiveProduct;
            if (activeProduct != null)
            {
                // check product store options

                bool isVolumeControlEnabled = activeProduct.HasDeviceOption(DeviceOptions.VC);
                bool isPushButtonEnabled = activeProduct.HasDeviceOption(DeviceOptions.PushButton);

                // check for any features
                List<IMultiButtonFeature> features = _Features.GetMultiButtonFeatures(side);
                int manualFeatures = features.Count(x => x.FeatureID == "Os.WirelessMode");

                result = (isVolumeControlEnabled || isPushButtonEnabled || manualFeatures > 0);
            }

            return result;
        }

        #region SUBSCRIBE TO EVENTS
        protected override void SubscribeToEvents()
        {
            // Subscribes only when an aggregator exists. Every handler except OnEarToEarChanged
            // ends by scheduling an update with level uint.MaxValue.
            if (EventAggregator != null)
            {
                base.SubscribeToEvents();
                EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
                EventAggregator.GetEvent<EarToEarChangedEvent>().Subscribe(OnEarToEarChanged);
                EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);

                EventAggregator.GetEvent<HostDataProcessedEvent>()?.Subscribe(OnHostDataProcessed);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Subscribe(OnInstrumentReadCompleted);
                EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Subscribe(OnInitialFitCompleted);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);
                EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Subscribe(OnReadStatusChanged);
            }
        }

        protected override void UnsubscribeFromEvents()
        {
            // Mirrors SubscribeToEvents so disposing the page stops every handler registered
            // there.
            if (EventAggregator != null)
            {
                base.UnsubscribeFromEvents();
                EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
                EventAggregator.GetEvent<EarToEarChangedEvent>().Unsubscribe(OnEarToEarChanged);
                EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
                EventAggregator.GetEvent<HostDataProcessedEvent>()?.Unsubscribe(OnHostDataProcessed);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Unsubscribe(OnInstrumentReadCompleted);
                EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Unsubscribe(OnInitialFitCompleted);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);
                EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Unsubscribe(OnReadStatusChanged);
            }
        }

        private void OnInitialFitCompleted(EventArgs<EarSide> side)
        {
            ScheduleUpdate(uint.MaxValue, "OnInitialFitCompleted");
        }

        private void OnHostDataProcessed(EventArgs e)
        {
            // Can only turn volume sync off here: when the ear-to-ear volume feature is no longer
            // synced, the flag is cleared before the update; a synced feature is left for the
            // update to pick up.
            bool E2E_enabled = _EarToEar.IsFeatureSynced("E2E.IsMSVCEnabled");

            if (!E2E_enabled)
            {
                IsVolumeSynchronized = E2E_enabled;
            }

            ScheduleUpdate(uint.MaxValue, "OnHostDataProcessed");
        }

        private void OnInstrumentReadCompleted(EventArgs e)
        {
            // Same rule after a device read: only a lost sync is applied immediately.
            bool E2E_enabled = _EarToEar.IsFeatureSynced("E2E.IsMSVCEnabled");

            if (!E2E_enabled)
            {
                IsVolumeSynchronized = E2E_enabled;
            }

            ScheduleUpdate(uint.MaxValue, "OnInstrumentReadCompleted");
        }

        private void OnProductCleared(EventArgs<EarSide> side)
        {
            // Marks the cleared ear disconnected and detaches its instrument view model before the
            // update, so the refresh treats that ear as absent until an active product returns.
            if (side.Value == EarSide.Left)
            {
                IsLeftSideConnected = false;
                CombinedHearingInstrumentViewModel.LeftHearingInstrumentViewModel = null;
            }

            if (side.Value == EarSide.Right)
            {
                IsRightSideConnected = false;
                CombinedHearingInstrumentViewModel.RightHearingInstrumentViewModel = null;
            }

            ScheduleUpdate(uint.MaxValue, "OnProductCleared");
        }

        private void OnProductActivated(EventArgs<EarSide> side)
        {
            ScheduleUpdate(uint.MaxValue, "OnProductActivated");
        }

        private void OnConnectionLost(EarSide side)
        {
            ScheduleUpdate(uint.MaxValue, "OnConnectionLost");
        }

        private void OnConnectionEstablished(EarSide side)
        {
            ScheduleUpdate(uint.MaxValue, "OnConnectionEstablished");
        }

        private void OnConnectionStatusChanged(EarSide side)
        {
            ScheduleUpdate(uint.MaxValue, "OnConnectionStatusChanged");
        }

        private void OnMajorFirmwareVersionChanged()
        {
            ScheduleUpdate(uint.MaxValue, "OnMajorFirmwareVersionChanged");
        }

        private void OnReadStatusChanged(Tuple<object, int?, bool> args)
        {
            ScheduleUpdate(uint.MaxValue, "OnReadStatusChanged");
        }

        private void OnEarToEarChanged(EventArgs e)
        {
            // Forces later init passes to cover both ears, then acts only on a null argument or
            // one whose string form is E2E.IsMSVCEnabled. It re-reads sync state directly without
            // scheduling an update.
            _UpdatingSide = EarSide.Both;

            if (e != null && e.ToString() != "E2E.IsMSVCEnabled")
            {
                return;
            }

            HandleEarToEarChanged();
            HandleIsVCSyncEnabledDisabled();
        }

        private void HandleEarToEarChanged()
        {
            // In a binaural fit with ear-to-ear on, sync is first taken from the handler and then
            // overwritten by whether both ears' current program has E2E.IsMSVCEnabled set true.
            // Example: left true, right missing gives false. Each change reaches
            // OnPropertyChanged, which passes the state to the ear-to-ear handler.
            _UpdatingSide = EarSide.Both;

            if (_Session.IsBinaural && _Session.IsEarToEarEnabled)
            {
                IsVolumeSynchronized = _EarToEar.IsFeatureSynced("E2E.IsMSVCEnabled");

                List<IFeature> featuresLeft = _Features.GetCurrentProgramFeatures(EarSide.Left, FeatureRestrictionType.IsE2E);
                List<IFeature> featuresRight = _Features.GetCurrentProgramFeatures(EarSide.Right, FeatureRestrictionType.IsE2E);
                bool leftE2E = false;
                bool rightE2E = false;

                if (featuresLeft != null)
                {
                    IFeature leftE2EFeatureInLeft = featuresLeft.FirstOrDefault(x => x.FeatureID == "E2E.IsMSVCEnabled");
                    if (leftE2EFeatureInLeft != null)
                    {
                        // A null feature value counts as false; otherwise the value is cast to
                        // bool.
                        leftE2E = leftE2EFeatureInLeft.FeatureValue != null ? (bool)leftE2EFeatureInLeft.FeatureValue : false;
                    }
                }

                if (featuresRight != null)
                {
                    IFeature rightE2EFeatureInRight = featuresRight.FirstOrDefault(x => x.FeatureID == "E2E.IsMSVCEnabled");
                    if (rightE2EFeatureInRight != null)
                    {
                        rightE2E = rightE2EFeatureInRight.FeatureValue != null ? (bool)rightE2EFeatureInRight.FeatureValue : false;
                    }
                }

                IsVolumeSynchronized = leftE2E && rightE2E;
            }
        }
        #endregion

        protected override async Task<bool> DoUpdate(uint level)
        {
            // Does nothing outside a fitting session but still reports success.
            if (_SystemStateService.IsInFittingSession)
            {
                IsLoadingAsync = LedLightPatternViewModel.IsLoadingAsync = IsLoading = LedLightPatternViewModel.IsLoading = true;

                // The level becomes an EarSide when its int value names one; any other value
                // refreshes both ears.
                _UpdatingSide = Enum.IsDefined(typeof(EarSide), (int)level) ? (EarSide)level : EarSide.Both;

                //Cleanup
                LeftVolumeRangeHigh = null;
                // Clearing the range features means the range setters skip clamping until
                // InitVolumeRanges reloads them.
                LeftVolumeRangeLow = null;
                RightVolumeRangeHigh = null;
                RightVolumeRangeLow = null;
                CleanupButtonOptions();

                // After the rebuild, the loading flags are restored from IsDataLoading rather than
                // simply cleared.
                await SetupPage();

                IsLoadingAsync = LedLightPatternViewModel.IsLoadingAsync = IsDataLoading;
                IsLoading = LedLightPatternViewModel.IsLoading = IsDataLoading;
            }

            return true;
        }

        private async Task SetupPage()
        {
            // Order matters here: connection and flight mode availability come first because the
            // init methods check them, InitFlightModeFeature needs features captured by
            // InitButtonOptions, and volume up/down removal needs the event items to exist.
            FeatureIDActionLeft = null;
            FeatureIDActionRight = null;

            IsDeviceMultiButton = false;
            IsButtonOptionsAvailable = false;

            // An ear counts as connected whenever it has an active product, simulated or not.
            IsRightSideConnected = _Session.RightActiveProduct != null;
            IsLeftSideConnected = _Session.LeftActiveProduct != null;

            IsRightFlightModeAvailable = false;
            if (IsRightSideConnected && _Session.RightActiveProduct != null)
            {
                IsRightFlightModeAvailable = _Session.RightActiveProduct.IsWireless;
            }

            IsLeftFlightModeAvailable = false;
            if (IsLeftSideConnected && _Session.LeftActiveProduct != null)
            {
                IsLeftFlightModeAvailable = _Session.LeftActiveProduct.IsWireless;
            }

            HandleVolumeControlInfoDisplayState();
            InitButtonOptions();
            InitFlightModeFeature();
            InitVolumeRanges();
            HandleCopySideToSideAvailability();

            // The header name notifications are raised only after the combined view model has
            // initialized its headers.
            await CombinedHearingInstrumentViewModel.InitializeAsync();

            RaisePropertyChanged(nameof(LeftHearingInstrumentViewModel));
            RaisePropertyChanged(nameof(LeftFamilyName));
            RaisePropertyChanged(nameof(LeftModelName));
            RaisePropertyChanged(nameof(RightHearingInstrumentViewModel));
            RaisePropertyChanged(nameof(RightFamilyName));
            RaisePropertyChanged(nameof(RightModelName));

            if (!_Session.IsOneSideConnectedOneSideSimulated())
            {
                HandleRemoveVolumeUpDownWhenApplicable();
            }
            // Recreated on each setup; the command parameter is the ear to copy from, and a null
            // parameter does nothing.
            CopySideToSideCommand = new DelegateCommand<EarSide?>(p => OnCopySideToSide(p).Await());

            // Runs after the event items exist, because changing an ear's enabled flag updates
            // their columns.
            HandleOneSideSimulatedOneSideConnected();

            // Skipped while the session is reading a device, leaving sync flags from the previous
            // pass.
            if (!_Session.IsOneSideConnectedOneSideSimulated() && !_Session.IsReadingDevice)
            {
                HandleIsVCSyncEnabledDisabled();
                HandleEarToEarChanged();
            }

            HandleProgramSwitchWarning();
            HandleButtonEventsMessage();
            // A missing product counts as not supporting LED light patterns.
            IsLeftLedLightPatternSupported = _Session.LeftActiveProduct?.ProductStore.IsLEDLightPatternSupported ?? false;
            IsRightLedLightPatternSupported = _Session.RightActiveProduct?.ProductStore.IsLEDLightPatternSupported ?? false;
        }

        private void HandleRemoveVolumeUpDownWhenApplicable()
        {
            // Removes VolumeUp and VolumeDown from a single-button ear's short and long push lists
            // unless that ear is the CROS transmitting side. In a monaural fit, custom
            // monaural-volume products and non-custom VC/PB-only products keep them.
            if (!_Session.IsBinaural)
            {
                var activeProductSide = _Session.GetActiveProductSide();
                var activeProduct = _Session.GetActiveProduct(activeProductSide);
                if(activeProduct != null)
                {
                    if(IsCustomWithMonauralVolume(activeProduct) ||
                        (!activeProduct.ProductStore.IsCustomDevice()
                        && IsDeviceWithSupportForPBVCASMultiButtonOnly(activeProduct)))
                    {
                        return;
                    }
                }
            }

            // The && terms bind before ||, so this reads: monaural, or binaural with exactly one
            // ear being a VC/PB as multi-button device.
            if (!_Session.IsBinaural || (_Session.IsBinaural &&
                (_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice &&
                !_Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                || (!_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice &&
                _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)))
            {
                EarSide side = _Session.GetActiveProductSide();
                bool isSingleButton = false;
                switch (side)
                {
                    case EarSide.Left:
                        isSingleButton = _Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice;
                        break;
                    case EarSide.Right:
                        isSingleButton = _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice;
                        break;
                    // For Both, the VC/PB ear is chosen, left first.
                    case EarSide.Both:
                        isSingleButton = _Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice ||
                                         _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice;
                        if (_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                        {
                            side = EarSide.Left;
                        }
                        else if (_Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                        {
                            side = EarSide.Right;
                        }
                        break;
                }

                if (isSingleButton && side != _CrosBiCrosHandler.TxSide)
                {
                    // Logged under the Error category before the lists are changed.
                    _Logger.Log($"ManualControlsViewModel: Remove Volume UpDown From ShortLong Push For Side {side}", XPlatform.Logging.Interfaces.Category.Error);
                    RemoveVolumeUpDownFromShortLongPushForSide(side);
                }
            }
        }

        private bool IsCustomWithMonauralVolume(IActiveProduct activeProduct)
        {
            // Custom, wireless and using the CustomMonauralVolume algorithm package.
            return activeProduct.ProductStore.IsCustomDevice() &&
                                activeProduct.IsWireless &&
                                activeProduct.ProductStore.AlgoPackage == AlgoPackage.CustomMonauralVolume;
        }

        private bool IsDeviceWithSupportForPBVCASMultiButtonOnly(IActiveProduct activeProduct)
        {
            // VC/PB as multi-button without also being a multi-button device; a null product or
            // store gives false.
            return activeProduct?.ProductStore?.IsVCPBAsMultiButtonDevice == true &&
                !activeProduct.ProductStore.IsMultiButtonDevice;
        }

        private void HandleIsVCSyncEnabledDisabled()
        {
            // Example: binaural, both wireless, ear-to-ear available and on, CROS off: available
            // and enabled, and sync follows the E2E.IsMSVCEnabled sync state. With CROS on, sync
            // is available but not enabled and volume sync is forced off.
            IsVCSyncEnabled = false;
            IsVCSyncAvailable = false;

            IsVCSyncAvailable = !_Session.IsOneSideConnectedOneSideSimulated()
                                           && IsDeviceWireless(EarSide.Both)
                                           && (_EarToEar.IsEarToEarAvailable() || _CrosBiCrosHandler.CrosBiCrosEnabled());
            IsVCSyncEnabled = IsVCSyncAvailable && _Session.IsEarToEarEnabled && !_CrosBiCrosHandler.CrosBiCrosEnabled();
            // Changing IsVolumeSynchronized here reaches OnPropertyChanged, which calls this
            // method again.
            if (!IsVCSyncEnabled && !_Session.IsOneSideConnectedOneSideSimulated())
            {
                IsVolumeSynchronized = false;
            }

            if (IsVCSyncAvailable && _Session.LeftActiveProduct != null && _Session.RightActiveProduct != null)
            {
                IsCrosBiCrosEnabled = _CrosBiCrosHandler.CrosBiCrosEnabled();
                if (_EarToEar.IsFeatureAvailable("E2E.IsMSVCEnabled") &&
                    _Session.IsEarToEarEnabled)
                {
                    IsVolumeSynchronized = _EarToEar.IsFeatureSynced("E2E.IsMSVCEnabled") && !IsCrosBiCrosEnabled;
                }
            }
            // Ends by resetting unpaired volume choices on both ears under the new sync state.
            EnsureNoOrphanedVolumeUpDown(EarSide.Left);
            EnsureNoOrphanedVolumeUpDown(EarSide.Right);
        }

        private void RemoveVolumeUpDownFromShortLongPushForSide(EarSide side)
        {
            // Needs both the short and long push items and a fit without a simulated ear.
            if (_Session.IsOneSideConnectedOneSideSimulated() || LongPush == null || ShortPush == null)
            {
                return;
            }

            List<FeatureValueViewModel> longComboBoxItems = side == EarSide.Left ? LongPush.LeftComboBoxItems.ToList() : LongPush.RightComboBoxItems.ToList();
            List<FeatureValueViewModel> shortComboBoxItems = side == EarSide.Left ? ShortPush.LeftComboBoxItems.ToList() : ShortPush.RightComboBoxItems.ToList();

            // Builds new item lists without VolumeUp and VolumeDown; the current selection IDs are
            // taken before the lists are swapped so they can be reselected.
            longComboBoxItems = longComboBoxItems.Where(x => x.FeatureValue.FeatureValueId != "VolumeDown" && x.FeatureValue.FeatureValueId != "VolumeUp").ToList();
            shortComboBoxItems = shortComboBoxItems.Where(x => x.FeatureValue.FeatureValueId != "VolumeDown" && x.FeatureValue.FeatureValueId != "VolumeUp").ToList();

            bool isLongEventsVolumeUpDown = IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeUp") || IsButtonEventSetToFeatureValueID(side, LongPush, "VolumeDown");
            bool isShortEventsVolumeUpDown = IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeUp") || IsButtonEventSetToFeatureValueID(side, ShortPush, "VolumeDown");

            string longFeatureValueId = string.Empty;
            string shortFeatureValueId = string.Empty;
            switch (side)
            {
                case EarSide.Left:
                    longFeatureValueId = LongPush.LeftComboBoxValue?.FeatureValue.FeatureValueId;
                    shortFeatureValueId = ShortPush.LeftComboBoxValue?.FeatureValue.FeatureValueId;
                    LongPush.LeftComboBoxItems = new ObservableCollection<FeatureValueViewModel>(longComboBoxItems);
                    ShortPush.LeftComboBoxItems = new ObservableCollection<FeatureValueViewModel>(shortComboBoxItems);
                    break;
                case EarSide.Right:
                    longFeatureValueId = LongPush.RightComboBoxValue?.FeatureValue.FeatureValueId;
                    shortFeatureValueId = ShortPush.RightComboBoxValue?.FeatureValue.FeatureValueId;
                    LongPush.RightComboBoxItems.Clear();
                    ShortPush.RightComboBoxItems.Clear();
                    LongPush.RightComboBoxItems = new ObservableCollection<FeatureValueViewModel>(longComboBoxItems);
                    ShortPush.RightComboBoxItems = new ObservableCollection<FeatureValueViewModel>(shortComboBoxItems);
                    break;
            }

            // A volume choice that was removed falls back to the default; any other choice is
            // reselected by ID in the new list.
            if (isLongEventsVolumeUpDown)
            {
                LongPush.SelectComboBoxItemDefaultFeaturevalueId(side, false);
            }
            else
            {
                LongPush.SelectComboBoxItemWithFeatureValueId(side, longFeatureValueId, false);
            }

            if (isShortEventsVolumeUpDown)
            {
                ShortPush.SelectComboBoxItemDefaultFeaturevalueId(side, false);
            }
            else
            {
                ShortPush.SelectComboBoxItemWithFeatureValueId(side, shortFeatureValueId, false);
            }
        }

        private void HandleVolumeControlInfoDisplayState()
        {
            // The volume control info message shows when either ear's product is wireless.
            IsVolumeControlInfoDisplayed = false;

            if ((_Session.LeftActiveProduct != null && _Session.LeftActiveProduct.IsWireless)
                || (_Session.RightActiveProduct != null && _Session.RightActiveProduct.IsWireless))
            {
                IsVolumeControlInfoDisplayed = true;
            }
        }

        private void HandleCopySideToSideAvailability()
        {
            // Copy is offered only for a binaural fit with no simulated ear and matching push
            // button configurations, and only when both ears have a push button, volume control or
            // flight mode feature.
            IsCopySideToSideAvailable = false;

            if (_Session.IsBinaural && !IsOneSideSimulatedOneSideConnected() && DoPushButtonConfigsMatch())
            {
                if (_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice == _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice || _Session.LeftActiveProduct.ProductStore.IsMultiButtonDevice == _Session.RightActiveProduct.ProductStore.IsMultiButtonDevice)
                {
                    IsCopySideToSideAvailable = SideHasManualControlFeatures(EarSide.Left) &&
                        SideHasManualControlFeatures(EarSide.Right);
                }
            }
        }

        private async Task OnCopySideToSide(EarSide? side)
        {
            // A null parameter does nothing; otherwise the copy goes to the opposite ear.
            if (side.HasValue)
            {
                await CopySideToSide(side.Value, side.Value.ReturnOppositeSide());
            }
        }

        private void HandleVolumeChangeEarToEarWarningMessage()
        {
            // Warns when two multi-button ears in a binaural fit with ear-to-ear available have
            // program sync but not volume sync, and their up/down events hold volume choices that
            // do not agree. When both short and long checks apply, the long one decides the
            // result.
            IsE2EVolumeChangeWarningMessageDisplayed = false;

            if (_Session.IsBinaural && _Session.IsEarToEarAvailable)
            {
                if (_Session.LeftActiveProduct.ProductStore.IsMultiButtonDevice && _Session.RightActiveProduct.ProductStore.IsMultiButtonDevice)
                {
                    if (!_EarToEar.IsFeatureSynced("E2E.IsMSVCEnabled") && _EarToEar.IsFeatureSynced("OS.WirelessProgramSync"))
                    {
                        if (IsButtonEventSetToFeatureValueID(EarSide.Left, ShortPushUp, "VolumeUp")
                            || IsButtonEventSetToFeatureValueID(EarSide.Right, ShortPushUp, "VolumeUp")
                            || IsButtonEventSetToFeatureValueID(EarSide.Left, ShortPushDown, "VolumeDown")
                            || IsButtonEventSetToFeatureValueID(EarSide.Right, ShortPushDown, "VolumeDown"))
                        {
                            IsE2EVolumeChangeWarningMessageDisplayed = (!ShortPushUp.DoLeftAndRightComboBoxValuesMatch("VolumeUp")
                                || !ShortPushDown.DoLeftAndRightComboBoxValuesMatch("VolumeDown"));
                        }

                        if (IsButtonEventSetToFeatureValueID(EarSide.Left, LongPushUp, "VolumeUp")
                            || IsButtonEventSetToFeatureValueID(EarSide.Right, LongPushUp, "VolumeUp")
                            || IsButtonEventSetToFeatureValueID(EarSide.Left, LongPushDown, "VolumeDown")
                            || IsButtonEventSetToFeatureValueID(EarSide.Right, LongPushDown, "VolumeDown"))
                        {
                            IsE2EVolumeChangeWarningMessageDisplayed = (!LongPushUp.DoLeftAndRightComboBoxValuesMatch("VolumeUp")
                                || !LongPushDown.DoLeftAndRightComboBoxValuesMatch("VolumeDown"));
                        }
                    }
                }
            }

        }

        private void HandleButtonEventsMustBeSameOnBothSidesWarningMessage()
        {
            // Without volume sync, two multi-button ears must agree on all four up/down events; a
            // missing item counts as a mismatch, so the warning then shows.
            IsE2EIdenticalButtonEventsWarningMessageDisplayed = false;

            if (_Session.IsBinaural && _Session.IsEarToEarAvailable)
            {
                if (_Session.LeftActiveProduct.ProductStore?.IsMultiButtonDevice ?? false)
                {
                    if (_Session.RightActiveProduct.ProductStore?.IsMultiButtonDevice ?? false)
                    {
                        if (!IsVolumeSynchronized)
                        {
                            bool check1 = (ShortPushUp?.DoLeftAndRightComboBoxValuesMatch() ?? false) && (ShortPushDown?.DoLeftAndRightComboBoxValuesMatch() ?? false);
                            bool check2 = (LongPushUp?.DoLeftAndRightComboBoxValuesMatch() ?? false) && (LongPushDown?.DoLeftAndRightComboBoxValuesMatch() ?? false);
                            IsE2EIdenticalButtonEventsWarningMessageDisplayed = !(check1 && check2);
                        }
                    }
                }
            }
        }

        private void HandleProgramSwitchWarning()
        {
            // Example: binaural, left with 3 programs, no program sync and not in-situ compare;
            // left push button on, right off: both are required, so the warning shows. With
            // program sync, one ear suffices and no warning shows. A fit with at most one program
            // per ear keeps hasChangeProgram true.
            bool hasChangeProgram = true;

            if (!_Session.IsBinaural)
            {
                EarSide side = _Session.GetActiveProductSide();
                ActiveProduct activeProduct = (side == EarSide.Left ? _Session.LeftActiveProduct : _Session.RightActiveProduct) as ActiveProduct;
                if (activeProduct != null && activeProduct.AvailablePrograms.Count > 1)
                {
                    if (activeProduct.ProductStore.IsVCPBAsMultiButtonDevice || activeProduct.ProductStore.IsMultiButtonDevice)
                    {
                        hasChangeProgram = IsAnyButtonEventsSetToFeatureValueIDForSide(side, "ProgramShift");
                    }
                    else
                    {
                        hasChangeProgram = activeProduct.EarSide == EarSide.Left ? IsLeftProgramChangeOn : IsRightProgramChangeOn;
                    }
                }
            }
            else
            {
                ActiveProduct leftActiveProduct = _Session.LeftActiveProduct as ActiveProduct;
                ActiveProduct rightActiveProduct = _Session.RightActiveProduct as ActiveProduct;

                if (leftActiveProduct != null && rightActiveProduct != null)
                {
                    if ((leftActiveProduct?.AvailablePrograms.Count > 1) || (rightActiveProduct?.AvailablePrograms.Count > 1))
                    {
                        // A single- or multi-button ear can change program when any of its events
                        // is set to ProgramShift; other ears use the program change switch.
                        bool leftHasPBCPower = _IsLeftSingleButton || _IsLeftMultiButton ? IsAnyButtonEventsSetToFeatureValueIDForSide(EarSide.Left, "ProgramShift") : IsLeftProgramChangeOn;
                        bool rightHasPBCPower = IsRightSingleButton || _IsRightMultiButton ? IsAnyButtonEventsSetToFeatureValueIDForSide(EarSide.Right, "ProgramShift") : IsRightProgramChangeOn;
                        if ((_Session.IsEarToEarEnabled && _EarToEar.IsFeatureSynced("OS.WirelessProgramSync")) || (_Session.FittingType == FittingTypes.InSituCompare))
                        {
                            hasChangeProgram = leftHasPBCPower || rightHasPBCPower;
                        }
                        else
                        {
                            hasChangeProgram = leftHasPBCPower && rightHasPBCPower;
                        }
                    }
                }
            }

            IsProgramChangeWarningDisplayed = !hasChangeProgram;
        }

        private bool IsAnyButtonEventsSetToFeatureValueIDForSide(EarSide side, string featureValueId)
        {
            // Returns true unless it can check: for Both, a product that is not an ActiveProduct,
            // or a device that is neither kind of button device, the answer is true, which
            // suppresses the warning.
            bool returnValue = true;

            if (side.IsMonaural())
            {
                ActiveProduct activeProduct = (side == EarSide.Left ? _Session.LeftActiveProduct : _Session.RightActiveProduct) as ActiveProduct;
                if (activeProduct != null)
                {

                    if (activeProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                    {
                        returnValue = IsButtonEventSetToFeatureValueID(side, ShortPush, featureValueId) || IsButtonEventSetToFeatureValueID(side, LongPush, featureValueId);
                    }
                    else if (activeProduct.ProductStore.IsMultiButtonDevice)
                    {
                        returnValue = IsButtonEventSetToFeatureValueID(side, ShortPushUp, featureValueId) || IsButtonEventSetToFeatureValueID(side, ShortPushDown, featureValueId) || IsButtonEventSetToFeatureValueID(side, LongPushUp, featureValueId) || IsButtonEventSetToFeatureValueID(side, LongPushDown, featureValueId);
                    }
                }
            }

            return returnValue;
        }

        private bool IsButtonEventSetToFeatureValueID(EarSide side, StandardBeepItemViewModel sbvm, string featureValueID)
        {
            // False for Both, a null item or a null ID; otherwise compares the ear's selected
            // value ID.
            bool returnValue = false;
            if (side.IsMonaural())
            {
                if (sbvm != null && featureValueID != null)
                {
                    switch (side)
                    {
                        case EarSide.Left:
                            if (sbvm.LeftComboBoxValue?.FeatureValue?.FeatureValueId == featureValueID)
                            {
                                returnValue = true;
                            }

                            break;

                        case EarSide.Right:
                            if (sbvm.RightComboBoxValue?.FeatureValue?.FeatureValueId == featureValueID)
                            {
                                returnValue = true;
                            }
                            break;

                            //Binaural does not apply
                    }
                }
            }

            return returnValue;
        }

        private void HandleOneSideSimulatedOneSideConnected()
        {
            // Re-enables both ears, then in a binaural fit with one ear simulated and the other
            // connected disables the simulated ear; button events are disabled when either ear is
            // VC/PB as multi-button.
            IsLeftSideEnabled = true;
            IsRightSideEnabled = true;
            AreButtonEventsDisabled = false;

            if (IsOneSideSimulatedOneSideConnected())
            {
                EarSide side = _Session.LeftActiveProduct.State == ActiveProductState.Simulated ? EarSide.Left : EarSide.Right;

                switch (side)
                {
                    case EarSide.Left:
                        IsLeftSideEnabled = false;
                        break;

                    case EarSide.Right:
                        IsRightSideEnabled = false;
                        break;
                }

                if (_Session.LeftActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice || _Session.RightActiveProduct.ProductStore.IsVCPBAsMultiButtonDevice)
                {
                    AreButtonEventsDisabled = true;
                }
            }
        }

        private void EnableDisableSide(EarSide side, bool value)
        {
            // Called only when an ear's enabled flag really changes.
            switch (side)
            {
                case EarSide.Left:
                    SetButtonEventsEnabledState(EarSide.Left, value);
                    HandleIsVCSyncEnabledDisabled();
                    break;

                case EarSide.Right:
                    SetButtonEventsEnabledState(EarSide.Right, value);
                    HandleIsVCSyncEnabledDisabled();
                    break;
            }
        }

        private bool IsOneSideSimulatedOneSideConnected()
        {
            bool returnValue = false;

            if (_Session.IsBinaural)
            {
                returnValue = _Session.LeftActiveProduct.State == ActiveProductState.Connected && _Session.RightActiveProduct.State == ActiveProductState.Simulated || _Session.LeftActiveProduct.State == ActiveProductState.Simulated && _Session.RightActiveProduct.State == ActiveProductState.Connected;
            }

            return returnValue;
        }

        private void SetButtonEventsEnabledState(EarSide side, bool enabledState)
        {
            // Applies the state to every existing event item; null items are skipped.
            switch (side)
            {
                case EarSide.Left:
                    {
                        if (ShortPush != null)
                        {
                            ShortPush.IsLeftSideEnabled = enabledState;
                        }

                        if (LongPush != null)
                        {
                            LongPush.IsLeftSideEnabled = enabledState;
                        }

                        if (ShortPushUp != null)
                        {
                            ShortPushUp.IsLeftSideEnabled = enabledState;
                        }

                        if (ShortPushDown != null)
                        {
                            ShortPushDown.IsLeftSideEnabled = enabledState;
                        }

                        if (LongPushUp != null)
                        {
                            LongPushUp.IsLeftSideEnabled = enabledState;
                        }

                        if (LongPushDown != null)
                        {
                            LongPushDown.IsLeftSideEnabled = enabledState;
                        }
                        break;
                    }

                case EarSide.Right:
                    {
                        if (ShortPush != null)
                        {
                            ShortPush.IsRightSideEnabled = enabledState;
                        }

                        if (LongPush != null)
                        {
                            LongPush.IsRightSideEnabled = enabledState;
                        }

                        if (ShortPushUp != null)
                        {
                            ShortPushUp.IsRightSideEnabled = enabledState;
                        }

                        if (ShortPushDown != null)
                        {
                            ShortPushDown.IsRightSideEnabled = enabledState;
                        }

                        if (LongPushUp != null)
                        {
                            LongPushUp.IsRightSideEnabled = enabledState;
                        }

                        if (LongPushDown != null)
                        {
                            LongPushDown.IsRightSideEnabled = enabledState;
                        }
                        break;
                    }
            }
        }

        private async Task SetInstrumentFeature(EarSide side, string featureID, object featureValue)
        {
            // Writes a feature and waits for the session sync, only when initialized and not
            // loading; otherwise the value stays in this view model only.
            if (IsInitialized && !IsDataLoading)
            {
                _Features.SetInstrumentFeature(side, featureID, featureValue, true);
                await _Session.SynchronizeWithDevice();
            }
        }

        /// <summary>
        /// Runs SetInstrumentFeature on the thread pool and blocks the caller until the write and
        /// the device sync finish.
        /// </summary>
        private void SetInstrumentFeatureAndWait(EarSide side, string featureID, object featureValue)
            => Task.Run(() => SetInstrumentFeature(side, featureID, featureValue)).Wait();

        private void EnableDisablePushButton(EarSide side, bool enable)
        {
            // Skipped before initialization and while loading.
            if (IsInitialized && !IsDataLoading)
            {
                _Features.EnableDisablePushButton(side, enable);
            }
        }

        private void EnableDisableVolumeControl(EarSide side, bool enable)
        {
            if (IsInitialized && !IsDataLoading)
            {
                _Features.EnableDisableVolumeControl(side, enable);
            }
        }

        private bool IsDeviceWireless(EarSide side)
        {
            // True when any ear named by side has a wireless product; Both checks both ears.
            bool returnValue = false;

            if (side.ContainsSide(EarSide.Left))
            {
                if (_Session.LeftActiveProduct != null)
                {
                    returnValue |= _Session.LeftActiveProduct.IsWireless;
                }
            }

            if (side.ContainsSide(EarSide.Right))
            {
                if (_Session.RightActiveProduct != null)
                {
                    returnValue |= _Session.RightActiveProduct.IsWireless;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Removes the short and long button events when the active product has no push button option
        /// but is a VC/PB as multi button device.
        /// </summary>
        private List<IMultiButtonFeature> FilterMultiButtonFeatures(EarSide side, List<IMultiButtonFeature> features)
        {
            // Works on a copy, so the handler's list is unchanged; the argument must not be null.
            // Example: a right ear with a VC/PB product and no push button option loses
            // Os.ButtonShortEvent and Os.ButtonLongEvent, while Both keeps the list.
            List<IMultiButtonFeature> filteredFeatures = new List<IMultiButtonFeature>(features);

            if (side.IsMonaural() && _Session.GetActiveProduct(side) is ActiveProduct activeProduct && !activeProduct.HasDeviceOption(DeviceOptions.PushButton) && activeProduct.ProductStore.IsVCPBAsMultiButtonDevice)
            {
                List<IMultiButtonFeature> filteredResult = filteredFeatures.Where(x => x.FeatureID == "Os.ButtonShortEvent" || x.FeatureID == "Os.ButtonLongEvent").ToList();
                if (filteredResult != null)
                {
                    foreach (IMultiButtonFeature ftr in filteredResult)
                    {
                        IMultiButtonFeature multiButtonFeature = filteredFeatures.FirstOrDefault(x => x.FeatureID == ftr.FeatureID);
                        filteredFeatures.Remove(multiButtonFeature);
                    }
                }
            }

            return filteredFeatures;
        }
        private async Task LoadAnimationFileMappings()
        {
            // Read from the working directory; a missing file leaves the mapping null, and
            // malformed JSON throws from the deserializer.
            var filePath = string.Format(Directory.GetCurrentDirectory() + @"\ProductToAnimationFileMapping.json");
            if (File.Exists(filePath))
            {
                var fileContent = await File.ReadAllTextAsync(filePath);
                _ProductToAnimationFileMapping = JsonConvert.DeserializeObject<List<ProductToAnimationModel>>(fileContent);
            }
        }

        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // Runs after the base handling. A volume sync change goes to the ear-to-ear handler
            // once initialized, then re-evaluates VC sync and all three warnings; becoming visible
            // rechecks the program switch warning; flight mode flags write Os.WirelessMode.
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(IsVolumeSynchronized))
            {
                if (IsInitialized)
                {
                    await _EarToEar.SetVolume(IsVolumeSynchronized);
                }

                HandleIsVCSyncEnabledDisabled();
                HandleButtonEventsMustBeSameOnBothSidesWarningMessage();
                HandleVolumeChangeEarToEarWarningMessage();
                HandleProgramSwitchWarning();
            }
            else if (args.PropertyName == nameof(IsVisible))
            {
                if (IsVisible && IsInitialized)
                {
                    HandleProgramSwitchWarning();
                }
            }
            else if (args.PropertyName == nameof(IsRightFlightModeOn))
            {
                // The value object comes from the init methods and is null when the feature lacks
                // that state; the write happens only when initialized and not loading.
                await SetInstrumentFeature(EarSide.Right, "Os.WirelessMode", IsRightFlightModeOn ? RightFlightModeEnabledValue : RightFlightModeDisabledValue);
            }
            else if (args.PropertyName == nameof(IsLeftFlightModeOn))
            {
                await SetInstrumentFeature(EarSide.Left, "Os.WirelessMode", IsLeftFlightModeOn ? LeftFlightModeEnabledValue : LeftFlightModeDisabledValue);
            }
        }

        #endregion

        #region EVENT HANDLERS

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Becomes visible only once initialized, so navigating before setup leaves it hidden
            // until InitializeAsync sets IsVisible.
            IsVisible = IsInitialized;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets the region reuse this instance for every navigation request.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsVisible = false;
        }

        #endregion
    }
}
