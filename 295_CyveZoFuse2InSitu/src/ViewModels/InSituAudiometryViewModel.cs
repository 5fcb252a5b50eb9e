/*
 * Runs an in-situ audiometry screen built on WPF and Prism. It owns a left and a right
 * InSituSideViewModel, tracks which connected side is selected, and turns keyboard, mouse and
 * command input into tone presentations and talk-over through the in-situ program handler. Tone
 * playing and talk-over are flags whose setters start the hardware action, refuse to start while
 * the other is active, and recompute button enablement; the handler's ToneCompleted and
 * TalkOverCompleted events are marshalled back to the UI thread to clear them. SaveAudiograms
 * copies each connected side's measured curves into the session, and Apply to Fitting, AutoFit,
 * Continue and the unsaved-changes dialogs all go through it before targets are regenerated or
 * navigation leaves the screen. Leaving is confirmed by ExecuteConfirmNavigationRequest, which
 * restarts the current programs once the in-situ programs started in InitializeAsync are no longer
 * needed, and Dispose stops any tone or talk-over before tearing down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.InSitu.Models;
using CyveZo.Fuse2.InSitu.Views;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

using EventArgs = System.EventArgs;
using Keyboard = System.Windows.Input.Keyboard;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using RandomNumberGenerator = System.Security.Cryptography.RandomNumberGenerator;

namespace CyveZo.Fuse2.InSitu.ViewModels;
/// <summary>
/// Prism calls ConfirmNavigationRequest before navigating away from this view and OnNavigatedTo and
/// OnNavigatedFrom around it; RegionContext carries the patient context from the region.
/// </summary>
public class InSituAudiometryViewModel : BaseViewModel, IRegionContextAware<IPatientContext>, IConfirmNavigationRequest, INavigationAware
{
    /// <summary>
    /// Backing cache for RandomToneSelection. It is static, so it is filled on the first access and
    /// then shared by every instance.
    /// </summary>
    private static List<ManualToneLength> _RandomToneSelection;

    /// <summary>
    /// Keys registered through AddStrings(typeof(StringIDs)) in the constructor and resolved with
    /// GetString. Several constants share one ID, such as InSituTitle, InSituACToolTip and
    /// InSituAudiometryTitle, so they resolve to the same text.
    /// </summary>
    internal static class StringIDs
    {
        public const string InSituUCL = "7781";
        public const string InSituACToolTip = "5869";
        public const string Testing = "5879";
        public const string Mark = "5758";
        public const string MarkEnter = "5883";
        public const string MarkResponse = "6273";
        public const string NoResponse = "6012";
        public const string RemovePoint = "6275";
        public const string RemoveAllPoints = "6276";
        public const string FrequencyTitle = "2836";
        public const string DecibleTitle = "9893";
        public const string InSituTitle = "5869";
        public const string RightInstrument = "7560";
        public const string LeftInstrument = "7561";
        public const string LimitDueToNoise = "5874";
        public const string UntestableRegion = "5946";
        public const string ShowKeyboardShortcuts = "5761";
        public const string Volume = "1538";
        public const string Close = "2874";
        public const string Save = "2184";
        public const string AudiogramChangesSaved = "9235";
        public const string RequiredFreqMustBeEntered = "9594";
        public const string SaveAudiogram = "5015";
        public const string ApplyToFitting = "7545";
        public const string AutoFit = "2165";
        public const string AutoFitAcceptanceManager = "8977";
        public const string ConventionalAudiogram = "5834";
        public const string SessionAudiogram = "11397";
        public const string SpeechBanana = "226";
        public const string SpeechBananaTooltip = "226";
        public const string Phonemes = "227";
        public const string FamiliarSounds = "229";
        public const string TalkOver = "5751";
        public const string TalkOverALT = "5884";
        public const string TalkToPatient = "9217";
        public const string ResetFittingData = "9258";
        public const string TalkOverModeEnabled = "9218";
        public const string TalkOverModeDisabled = "9219";
        public const string SkipToNextFrequency = "9220";
        public const string FreqHeardMissedCount = "9221";
        public const string TestMode = "9677";

        public const string Guided = "7521";
        public const string Manual = "7522";

        public const string GuidedMode = "5753";
        public const string ManualMode = "5752";

        public const string Thresholds = "5932";
        public const string UCL = "6998";
        public const string AudiogramChangeSaved = "9235";
        public const string Yes = "874";
        public const string OK = "2197";
        public const string No = "875";
        public const string Cancel = "2190";
        public const string Back = "7617";
        public const string AutoFitWarningTitle = "9257";
        public const string FittingWarningTitle = "5855";
        public const string InSituAudiometryTitle = "5869";
        public const string InstrumentWarningTitle = "5865";
        public const string UnsavedChangesTitle = "5867";
        public const string ExtendedRange = "5860";
        public const string InstWarning = "5866";
        public const string InstCleanWarning = "5891";
        public const string MaskingRecommended = "5863";
        public const string MaskingIndicated = "5892";
        public const string MaskingTestingRecommended = "5864";
        public const string UnsavedChanges = "5868";
        public const string Continue = "7575";
        public const string ImportACPoint = "9847";
        public const string UnsavedChangesDescription = "10881";
        public const string DiscardChangesOption = "10880";
        public const string SaveChangesOption = "5441";
        public const string ErrorApplyingToFitting = "10882";
        public const string VolumeTitle = "1538";
        public const string Percent = "3804";
        public const string Audiogram = "2148";
        public const string Settings = "9095";
        public const string KeyboardShortcuts = "10908";
        public const string DisplaySettings = "10909";
        public const string DiagnosticsSettings = "10926";
        public const string TestModeInfo = "10916";
        public const string AutoFitNotAvailableTooltip = "11284";
    }

    private readonly IPreferenceService _PreferenceService;
    private readonly IFittingAPIProgramsHandler _ProgramHandler;
    private readonly IFittingAPIInSituProgramHandler _InSituProgramHandler;
    private readonly ICyveZoLogger _Logger;
    private readonly IRegionManager _RegionManager;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPISatisfyHandler _FittingAPISatisfyHandler;
    private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
    private readonly IEventAggregator _EventAggregator;
    private readonly IFittingAPIConnectionValidation _ConnectionValidator;
    private readonly ISystemStateService _SystemStateService;
    private readonly IUndoRedoService _UndoRedoService;
    private readonly IComponentFactory _ComponentFactory;
    private readonly ISyneNia _SyneNia;
    private readonly IFittingAPIPhysicalPropertiesHandler
        _PhysicalPropertiesHandler;
    private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
    private readonly IControlsExtendedFactory _ControlsExtendedFactory;
    /// <summary>
    /// Extended-bandwidth frequencies handed to both side view models, once at construction and
    /// again whenever IsExtendedBandWidthSupported changes.
    /// </summary>
    private readonly List<Hertz> _ExtendedBandwidthFrequences = new List<Hertz>() { Hertz.F8000Hz };
    /// <summary>
    /// Intensity at or above which an imported point counts as extended range in
    /// CheckIfBothSidesHaveExtendedRangeThreshold.
    /// </summary>
    internal const double EXTENDED_RANGE_THRESHOLD = 100.0D;
    internal const double DECIBEL_STEP = 10.0D;
    internal const double DECIBEL_HALF_STEP = 5.0D;
    internal const double DEFAULT_DECIBEL_OFFSET = 10.0D;
    internal const Hertz DEFAULT_FREQUENCY = Hertz.F1000Hz;
    internal const Decibels DEFAULT_DECIBELS = Decibels.Db40;
    /// <summary>
    /// Level that ResetBothSidesIntensities passes to each side.
    /// </summary>
    internal const Decibels SAFE_INTENSITY_LEVEL = Decibels.Db95;
    /// <summary>
    /// Length in milliseconds of the animation that slides the tone sweep back to zero after a tone
    /// completes.
    /// </summary>
    private const double ANIMATION_SPEED = 100.0D;
    /// <summary>
    /// Width of the tone sweep graphic. OnToneDisplaySizeChanged subtracts it, together with the
    /// margins, from the display width.
    /// </summary>
    private const double TONE_GRAPH_ANIMATION_WIDTH = 8.0D;
    private const double TONE_GRAPH_ANIMATION_MARGINS = 3.0D;
    /// <summary>
    /// Tolerance passed to InSituSideViewModel.IsCurveWithinTolerance when comparing the left and
    /// right AC in-situ curves for masking.
    /// </summary>
    private const double TOLERANCE = 50.0D;
    /// <summary>
    /// Point count that ValidateSideAudiogram and NavigateOutOfInSitu ask the connection validator
    /// about.
    /// </summary>
    private const int MinimumAudiogramPoints = 2;
    /// <summary>
    /// Navigation parameter keys read in OnNavigatedTo and written in Back, followed by the
    /// payloads published on InsituTransitionEvent.
    /// </summary>
    private const string IsExpressFitParameter = "IsExpressFit";
    private const string IsInSituFromPatientParameter = "IsInSituFromPatient";
    private const string ContinueParameter = "Continue";
    private const string BackParameter = "Back";
    private const string CancelParameter = "Cancel";
    private const string ExpressFitContent = "ExpressFitContent";
    private const string PatientMainContent = "PatientMainContent";
    /// <summary>
    /// Holds the context of the last fitting-warning dialog.
    /// CheckIfBothSidesHaveExtendedRangeThreshold reads it, so ShowFittingWarningDialog must assign
    /// it first.
    /// </summary>
    private ModalDialogContext _DialogContext;
    /// <summary>
    /// Set only around the reset of IsGuidedModeResponseNeeded in StopGuidedModeCommandAsync, so
    /// that setter skips its button refresh.
    /// </summary>
    private bool _SkipUpdateToneTalkButtons;
    /// <summary>
    /// True while the unsaved-changes dialog from ExecuteConfirmNavigationRequest is open. A
    /// navigation request arriving then skips the dialog branch.
    /// </summary>
    private bool _SkipDisplayDialogBox;
    private InSituSideViewModel _LeftViewModel;

    public InSituSideViewModel LeftViewModel
    {
        get => _LeftViewModel;
        set => SetProperty(ref _LeftViewModel, value);
    }

    private InSituSideViewModel _RightViewModel;

    public InSituSideViewModel RightViewModel
    {
        get => _RightViewModel;
        set => SetProperty(ref _RightViewModel, value);
    }

    private InSituSideViewModel _SelectedViewModel;

    public InSituSideViewModel SelectedViewModel
    {
        get => _SelectedViewModel;
        set => SetProperty(ref _SelectedViewModel, value);
    }

    /// <summary>
    /// Every ManualToneLength value except Hold, built on first use. GetRandomManualToneLength
    /// picks from it, so guided mode never draws a held tone.
    /// </summary>
    static private List<ManualToneLength> RandomToneSelection => _RandomToneSelection ?? (_RandomToneSelection = Enum.GetValues(typeof(ManualToneLength)).Cast<ManualToneLength>().Where((t) => t != ManualToneLength.Hold).ToList());

    public EarSide LastSelectedEarSide { get; private set; }

    /// <summary>
    /// The getter reports None until a side view model has been selected.
    /// </summary>
    public EarSide SelectedEarSide
    {
        get { return SelectedViewModel?.Side ?? EarSide.None; }

        set
        {
            // Switching ears is refused while talk-over runs or a guided-mode answer is pending,
            // so the selected ear stays fixed for the whole presentation.
            if (IsTalkingOver || IsGuidedModeResponseNeeded)
                return;

            // A side is selected only if its device is connected. The other side is deselected
            // first, so at most one side has IsSelected set. Asking for None, Both or a
            // disconnected side leaves the current selection unchanged.
            if (value == EarSide.Right && RightViewModel.IsDeviceConnected)
            {
                LeftViewModel.IsSelected = false;
                SelectedViewModel = RightViewModel;
                RightViewModel.IsSelected = true;
            }
            else if (value == EarSide.Left && LeftViewModel.IsDeviceConnected)
            {
                RightViewModel.IsSelected = false;
                SelectedViewModel = LeftViewModel;
                LeftViewModel.IsSelected = true;
            }
        }
    }

    private bool _IsExpanded;

    public bool IsExpanded
    {
        get => _IsExpanded;
        set => SetProperty(ref _IsExpanded, value);
    }

    private bool _IsAltKeyDown;

    /// <summary>
    /// Both key flags feed UpdateToneTalkButtons, so a real change in either one recomputes the
    /// tone and talk button states.
    /// </summary>
    public bool IsAltKeyDown
    {
        get => _IsAltKeyDown;
        set
        {
            if (SetProperty(ref _IsAltKeyDown, value))
            {
                UpdateToneTalkButtons();
            }
        }
    }

    private bool _IsSpaceKeyDown;

    public bool IsSpaceKeyDown
    {
        get => _IsSpaceKeyDown;
        set
        {
            if (SetProperty(ref _IsSpaceKeyDown, value))
            {
                UpdateToneTalkButtons();
            }
        }
    }

    private bool _IsTonePlaying;
    private bool _IsLeftMouseButtonPressed;

    /// <summary>
    /// Setting this to true is what starts a tone; setting it to false only updates the UI state
    /// and does not stop the hardware.
    /// </summary>
    public bool IsTonePlaying
    {
        get => _IsTonePlaying;

        set
        {
            // Ignored during talk-over and when the value is unchanged, so repeated presses cannot
            // restart a tone that is already playing.
            if (IsTalkingOver || _IsTonePlaying == value)
                return;

            // The tone is started while IsTonePlaying still reads false. The flag is set only
            // after StartTonePlaying has been awaited.
            if (value)
                StartTonePlaying().Await();

            _IsTonePlaying = value;
            UpdateToneTalkButtons();

            // Once the tone ends, the mouse-hold and space-held markers are cleared so the next
            // press can start a new tone. Clearing IsSpaceKeyDown refreshes the buttons again.
            if (!IsTonePlaying)
            {
                _IsLeftMouseButtonPressed = false;
                IsSpaceKeyDown = false;
            }
        }
    }

    private bool _IsToneButtonEnabled;

    public bool IsToneButtonEnabled
    {
        get => _IsToneButtonEnabled;
        set => SetProperty(ref _IsToneButtonEnabled, value);
    }

    private bool _IsTalkingOver;

    public bool IsTalkingOver
    {
        get => _IsTalkingOver;

        // Setting this to true starts talk-over. Setting it to false only resets the UI, so
        // callers stop the hardware first (see OnTalkOverEndedMisc), or the handler's
        // TalkOverCompleted event has already done so.
        set
        {
            // Talk-over cannot begin while a tone plays. An unchanged value returns early, so
            // StartTalkOver never runs twice for one activation.
            if (IsTonePlaying || !SetProperty(ref _IsTalkingOver, value))
                return;

            UpdateToneTalkButtons();

            if(_IsTalkingOver)
            {
                StartTalkOver().Await();
            }
            else
            {
                // Restores input after talk-over: clears the press markers, shows the disabled
                // notice and re-enables the controls that StartTalkOver turned off.
                _IsLeftMouseButtonPressed = false;
                IsAltKeyDown = false;
                NotificationText = GetString(StringIDs.TalkOverModeDisabled);
                AreControlsEnabled = true;
            }
        }
    }

    private bool _IsTalkButtonEnabled;

    public bool IsTalkButtonEnabled
    {
        get => _IsTalkButtonEnabled;
        set => SetProperty(ref _IsTalkButtonEnabled, value);
    }

    public bool IsExtendedRiskAcknowledged { get; set; }
    public bool WasExtendedRangeAccepted { get; set; }
    public bool BothSidesHaveExtendedRangeIntensity { get; set; }
    public bool DisplayExtendedRangeDialogOnceForBothSides { get; set; }

    private  bool _IsExtendedBandWidthSupported;
    /// <summary>
    /// Propagates to both sides only on a real change. The constructor's assignment of false
    /// matches the default, so at startup the sides get the mode through their constructor argument
    /// instead.
    /// </summary>
    private bool IsExtendedBandWidthSupported
    {
        get { return _IsExtendedBandWidthSupported; }
        set
        {
            var changed = SetProperty(ref _IsExtendedBandWidthSupported, value);
            if (changed)
            {
                _RightViewModel?.SetExtendedBandwidthMode(IsExtendedBandWidthSupported, _ExtendedBandwidthFrequences);
                _LeftViewModel?.SetExtendedBandwidthMode(IsExtendedBandWidthSupported, _ExtendedBandwidthFrequences);
            }
        }
    }

    private bool _IsBusy;

    public bool IsBusy
    {
        get => _IsBusy;
        set => SetProperty(ref _IsBusy, value);
    }

    private bool _IsDirty;

    public bool IsDirty
    {
        get => _IsDirty;
        set => SetProperty(ref _IsDirty, value);
    }

    public static double ToneGraphAnimationWidth => TONE_GRAPH_ANIMATION_WIDTH;


    private double _AnimationRootWidth;
    public double AnimationRootWidth
    {
        get => _AnimationRootWidth;
        set => SetProperty(ref _AnimationRootWidth, value);
    }

    private bool _IsExpressfit;
    public bool IsExpressFit
    {
        get => _IsExpressfit;
        set => SetProperty(ref _IsExpressfit, value, nameof(IsExpressFit));
    }

    private bool _IsInSituFromPatient;
    public bool IsInSituFromPatient
    {
        get => _IsInSituFromPatient;
        set => SetProperty(ref _IsInSituFromPatient, value, nameof(IsInSituFromPatient));
    }

    private bool _ShouldHideHeader;
    public bool ShouldHideHeader
    {
        get => _ShouldHideHeader;
        set => SetProperty(ref _ShouldHideHeader, value);
    }

    private AudiogramCurveType _SelectedAudiogramCurveType = AudiogramCurveType.AC_insitu;
    public AudiogramCurveType SelectedAudiogramCurveType
    {
        get => _SelectedAudiogramCurveType;
        set => SetProperty(ref _SelectedAudiogramCurveType, value);
    }

    private bool _AreControlsEnabled = true;

    public bool AreControlsEnabled
    {
        get => _AreControlsEnabled;
        set => SetProperty(ref _AreControlsEnabled, value);
    }

    private TranslateTransform _TranslateTransform = new TranslateTransform();

    public TranslateTransform TranslateTransform
    {
        get => _TranslateTransform;
        set
        {
            // Zeroes the outgoing transform before replacing it, so anything still holding the old
            // instance sees the sweep at rest.
            _TranslateTransform.X = _TranslateTransform.Y = 0;
            SetProperty(ref _TranslateTransform, value);
        }
    }

    private bool _IsShortcutTextVisible;

    public bool IsShortcutTextVisible
    {
        get => _IsShortcutTextVisible;
        set => SetProperty(ref _IsShortcutTextVisible, value);
    }

    private MaterialSnackbarItem _MaterialSnackbarItem;

    public MaterialSnackbarItem MaterialSnackbarItem
    {
        get => _MaterialSnackbarItem;
        set => SetProperty(ref _MaterialSnackbarItem, value);
    }

    private IPatientContext _RegionContext;
    public IPatientContext RegionContext
    {
        get => _RegionContext;
        set
        {
            SetProperty(ref _RegionContext, value);
            // A non-null patient context is always flagged with IsDataLoggingOrTimeLine when it is
            // assigned here.
            if (_RegionContext != null)
                RegionContext.IsDataLoggingOrTimeLine = true;
        }
    }

    private object _AutoFitToolTip;
    public object AutoFitToolTip
    {
        get => _AutoFitToolTip;
        set => SetProperty(ref _AutoFitToolTip, value);
    }

    private bool _IsACVisible;

    public bool IsACVisible
    {
        get => _IsACVisible;
        set => SetProperty(ref _IsACVisible, value);
    }
    private bool _IsFamiliarSoundsVisible;
    public bool IsFamiliarSoundsVisible
    {
        get => _IsFamiliarSoundsVisible;
        set => SetProperty(ref _IsFamiliarSoundsVisible, value);
    }
    private bool _IsSpeechBananaVisible;
    public bool IsSpeechBananaVisible
    {
        get => _IsSpeechBananaVisible;
        set => SetProperty(ref _IsSpeechBananaVisible, value);
    }
    private bool _IsPhonemesVisible;
    public bool IsPhonemesVisible
    {
        get => _IsPhonemesVisible;
        set => SetProperty(ref _IsPhonemesVisible, value);
    }
    private bool _IsPhonemesCheckboxVisible;
    public bool IsPhonemesCheckboxVisible
    {
        get => _IsPhonemesCheckboxVisible;
        set => SetProperty(ref _IsPhonemesCheckboxVisible, value);
    }

    private IObjectSegmentedControlViewModel _Mode;
    public IObjectSegmentedControlViewModel Mode
    {
        get => _Mode;
        set => SetProperty(ref _Mode, value);
    }

    private bool _IsManualMode = true;
    public bool IsManualMode
    {
        get => _IsManualMode;
        set => SetProperty(ref _IsManualMode, value);
    }

    private bool _IsGuidedModeResponseNeeded;

    /// <summary>
    /// Pending means a guided tone was presented and the operator must answer heard, missed or
    /// skip. It blocks ear switching, the tone button and talk-over enablement.
    /// </summary>
    public bool IsGuidedModeResponseNeeded
    {
        get => _IsGuidedModeResponseNeeded;
        set
        {
            // The button refresh is skipped while _SkipUpdateToneTalkButtons is set, which
            // StopGuidedModeCommandAsync does around its reset.
            if (SetProperty(ref _IsGuidedModeResponseNeeded, value) && !_SkipUpdateToneTalkButtons)
            {
                UpdateToneTalkButtons();
            }
        }
    }

    private bool NeedsCleaningDisplayed { get; set; }
    private bool MaskingNeededDisplayed { get; set; }

    private ThresholdType _Threshold = ThresholdType.Conventional;
    /// <summary>
    /// Chooses which curve the screen edits: UCL selects the UCL in-situ curve, any other value the
    /// AC in-situ curve.
    /// </summary>
    public ThresholdType Threshold
    {
        get => _Threshold;
        set
        {
            if (SetProperty(ref _Threshold, value))
            {
                if (_Threshold == ThresholdType.UCL)
                {
                    SelectedAudiogramCurveType = AudiogramCurveType.UCL_insitu;
                    // UCL measurement forces Manual mode. If the Guided item (Content false) is
                    // selected, the first item with Content true is selected instead, and the
                    // setter returns early.
                    if (((IBindableSelectorViewModel<object>)Mode)?.SelectedItem is ISegmentedItemViewModel<bool> model && model.Content == false)
                    {
                        foreach (ISegmentedItemViewModel<bool> item in Mode.ItemsSource)
                        {
                            if (item.Content == true)
                            {
                                item.IsSelected = true;
                                return;
                            }
                        }
                    }
                } else
                    SelectedAudiogramCurveType = AudiogramCurveType.AC_insitu;
            }
        }
    }

    private InSituToneMode _CurrentToneType;
    public InSituToneMode CurrentToneType
    {
        get { return _CurrentToneType; }
        set { SetProperty(ref _CurrentToneType, value); }
    }

    private ManualToneLength _ManualToneLength = ManualToneLength.Sec10;

    /// <summary>
    /// Raises PropertyChanged on every assignment, even when the value is unchanged. Its numeric
    /// value is used as the tone length and the sweep duration.
    /// </summary>
    public ManualToneLength ManualToneLength
    {
        get { return _ManualToneLength; }
        set 
        { 
            _ManualToneLength = value;
            RaisePropertyChanged();
        }
    }

    public DelegateCommand ApplytoFittingCommand { get; set; }
    public ICommand AutoFitCommand { get; set; }
    public ICommand BackCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand CloseCommand { get; set; }
    public DelegateCommand ContinueCommand { get; set; }
    public ICommand PlayTonesCommand { get; set; }
    public ICommand PlayToneStartCommand { get; set; }
    public ICommand PlayToneEndCommand { get; set; }
    public ICommand ToneDisplaySizeChangedCommand { get; set; }
    public ICommand TalkOverStartCommand { get; set; }
    public ICommand TalkOverEndCommand { get; set; }
    public ICommand ToggleSelectedEarSideCommand { get; set; }

    #region Constructor
    /// <summary>
    /// Collaborators are resolved through the container. The constructor builds the in-situ
    /// programs and both side view models, then applies preferences and mode.
    /// </summary>
    public InSituAudiometryViewModel(
        IPreferenceService preferenceService,
        IFittingAPIFittingRuleHandler fittingRuleHandler,
        IFittingAPIInSituProgramHandler inSituProgramHandler,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIConnectionHandler connectionHandler,
        IFittingAPIProgramsHandler ifapHandler,
        IFittingAPISatisfyHandler fittingAPISatisfyHandler,
        IEventAggregator eventAggregator,
        ICyveZoLogger logger,
        IRegionManager regionManager,
        IStringServiceManager stringServiceManager,
        ICyveZoDialogService cyvezoDialogService,
        IFittingAPIConnectionValidation connectionValidator,
        ISystemStateService systemStateService,
        IUndoRedoService undoRedoService,
        IComponentFactory componentFactory,
        ISyneNia syneNia,
        IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
        IFittingAPICrosBiCrosHandler crosBiCrosHandle,
        IControlsExtendedFactory controlsExtendedFactory)
        : base(stringServiceManager, cyvezoDialogService)
    {
        // Kept false until construction completes, and set false again in Dispose.
        IsInitialized = false;
        _EventAggregator = eventAggregator;
        _InSituProgramHandler = inSituProgramHandler;
        _Logger = logger;
        _RegionManager = regionManager;
        _SessionPropertiesHandler = sessionHandler;
        _ConnectionHandler = connectionHandler;
        _ProgramHandler = ifapHandler;
        _PreferenceService = preferenceService;
        _FittingAPISatisfyHandler = fittingAPISatisfyHandler;
        _FittingRuleHandler = fittingRuleHandler;
        _ConnectionValidator = connectionValidator;
        _SystemStateService = systemStateService;
        _UndoRedoService = undoRedoService;
        _ComponentFactory = componentFactory;
        _SyneNia = syneNia;
        _PhysicalPropertiesHandler = physicalPropertiesHandler;
        _CrosBiCrosHandler = crosBiCrosHandle;
        _ControlsExtendedFactory = controlsExtendedFactory;

        _Logger.Log("InSituAudiometryViewModel constructor start", Category.Info);
        // The phonemes checkbox shows by default when no preference service is supplied.
        _IsPhonemesCheckboxVisible = _PreferenceService?.GetValue<bool>("ShowAudiogramPhonemes") ?? true;

        AddStrings(typeof(StringIDs));

        AddCommands();
        // When any connected device is a flex device, the AutoFit tooltip says AutoFit is
        // unavailable, matching CanAutoFit's refusal in that case.
        AutoFitToolTip = _ConnectionHandler.IsAnyConnectedFlexDevice()
            ? GetString(StringIDs.AutoFitNotAvailableTooltip)
            : GetString(StringIDs.ResetFittingData);

        var activeProduct = _SessionPropertiesHandler.RightActiveProduct ?? _SessionPropertiesHandler.LeftActiveProduct;
        IsExtendedBandWidthSupported = false;

        _Logger.Log("InSituAudiometryViewModel CreateInSituPrograms started", Category.Info);
        // The in-situ programs are created before the side view models that use them, with
        // extended bandwidth off.
        _InSituProgramHandler.CreateInSituPrograms(IsExtendedBandWidthSupported);
        _Logger.Log("InSituAudiometryViewModel InSituSideViewModel left started", Category.Info);
        // Both sides receive this instance as their parent, plus the same services and the
        // extended-bandwidth list. They differ only in EarSide.
        _LeftViewModel = new InSituSideViewModel(this, EarSide.Left,_PreferenceService, _FittingRuleHandler, _InSituProgramHandler, _SessionPropertiesHandler, _ConnectionHandler,
                                                 _ProgramHandler, _FittingAPISatisfyHandler, _CrosBiCrosHandler, _EventAggregator,
                                                _Logger, _RegionManager, stringServiceManager, base.CyveZoDialogService,
                                                IsExtendedBandWidthSupported, _ExtendedBandwidthFrequences);
        _Logger.Log("InSituAudiometryViewModel InSituSideViewModel right started", Category.Info);
        _RightViewModel = new InSituSideViewModel(this, EarSide.Right,_PreferenceService, _FittingRuleHandler, _InSituProgramHandler, _SessionPropertiesHandler, _ConnectionHandler,
                                                  _ProgramHandler,  _FittingAPISatisfyHandler, _CrosBiCrosHandler, _EventAggregator,
                                                  _Logger, _RegionManager, stringServiceManager, base.CyveZoDialogService,
                                                  IsExtendedBandWidthSupported, _ExtendedBandwidthFrequences);

        // Hardware completion events arrive off the UI thread; the handlers below marshal them to
        // the dispatcher. Dispose unhooks them.
        _InSituProgramHandler.TalkOverCompleted += InSituCommunicationHandler_TalkOverStopped;
        _InSituProgramHandler.ToneCompleted += InSituCommunicationHandler_ToneCompleted;

        // Tone type, mode and tone length are applied after both sides exist, because
        // InitializeModeProperty reads their connection state.
        InitializeInSituTones();
        InitializeModeProperty();
        SetToneLengthFromPreferences();

        // CanModify gates CanApplyToFitting and CanAutoFit.
        CanModify = _SessionPropertiesHandler.CanModifySession;
        UpdateToneTalkButtons();
        // Subscribed to shutdown requests so that a declined shutdown ends talk-over and gives
        // focus back to the screen. Dispose unsubscribes.
        _EventAggregator.GetEvent<ShuttingDownEvent>().Subscribe(OnContinueFittingShutdownDeclined);
        IsInitialized = true;
        _Logger.Log("InSituAudiometryViewModel constructor end", Category.Info);
    }

    /// <summary>
    /// Runs on the dispatcher. Only a Declined request acts: any talk-over is ended and Alt
    /// cleared, then focus goes to the right side, or to the left when the right view model is
    /// null.
    /// </summary>
    private void OnContinueFittingShutdownDeclined(ShutDownRequest shutdownRequest)
    {
        Application.Current.Dispatcher.Invoke(async () =>
        {
            if (shutdownRequest == ShutDownRequest.Declined)
            {
                _Logger.Log("Reclaiming Focus", Category.Info);

                if (IsTalkingOver)
                {
                    _Logger.Log("OnContinueFittingShutdownDeclined: end talk over", Category.Info);
                    await OnTalkOverEnded();
                    IsAltKeyDown = false;
                }
                if(RightViewModel != null)
                    RightViewModel.SetInSituFocus();
                else
                    LeftViewModel.SetInSituFocus();
            }
        }).Await();
    }
    /// <summary>
    /// Sets _InSituProgramRunning before starting the in-situ programs on both ears. The flag later
    /// tells ExecuteConfirmNavigationRequest to restart the current programs on exit.
    /// </summary>
    public async override Task InitializeAsync()
    {
        _Logger.Log("InSituAudiometryViewModel StartInsituProgramsAsync started", Category.Info);
        _InSituProgramRunning = true;
        await _InSituProgramHandler.StartInsituProgramsAsync(EarSide.Both);
    }

    /// <summary>
    /// Maps the stored preference text to a tone length. For example "2sec" gives Sec20 and
    /// "Manual" gives Hold; a missing preference, a missing service or any other text falls back to
    /// Sec10. Manual mode reapplies this whenever it is selected.
    /// </summary>
    private void SetToneLengthFromPreferences()
    {
        switch (_PreferenceService?.GetValue<string>("InSituToneLength"))
        {
            case "1.5sec":
                ManualToneLength = ManualToneLength.Sec15;
                break;
            case "2sec":
                ManualToneLength = ManualToneLength.Sec20;
                break;
            case "3sec":
                ManualToneLength = ManualToneLength.Sec30;
                break;
            case "Manual":
                ManualToneLength = ManualToneLength.Hold;
                break;
            default:
                ManualToneLength = ManualToneLength.Sec10;
                break;
        };
    }

    /// <summary>
    /// Builds the Manual and Guided segments and then picks an initial ear, preferring the right
    /// side when both are connected.
    /// </summary>
    private void InitializeModeProperty()
    {
        // The Guided segment starts selected only when a side is already selected when this runs;
        // otherwise Manual does.
        bool expressFit = SelectedEarSide != EarSide.None;

        // The Manual segment carries Content true and the Guided segment Content false.
        // ModeChanged and the Threshold setter tell them apart by that value.
        Mode = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
        Mode.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<bool>>(ModeChanged);

        var manualMode = _ControlsExtendedFactory.CreateSegmentedItemViewModel<bool>();
        manualMode.DisplayContent = GetString(StringIDs.Manual);
        manualMode.Content = true;
        manualMode.IsSelected = !expressFit;
        Mode.AddItem(manualMode);

        manualMode = _ControlsExtendedFactory.CreateSegmentedItemViewModel<bool>();
        manualMode.DisplayContent = GetString(StringIDs.Guided);
        manualMode.Content = false;
        manualMode.IsSelected = expressFit;
        Mode.AddItem(manualMode);

        // If no device is connected, assigning None does nothing and SelectedViewModel stays
        // unset.
        if (RightViewModel.IsDeviceConnected)
        {
            SelectedEarSide = EarSide.Right;
        }
        else if (LeftViewModel.IsDeviceConnected)
        {
            SelectedEarSide = EarSide.Left;
        }
        else
        {
            SelectedEarSide = EarSide.None;
        }
    }

    /// <summary>
    /// Only the exact preference value "WarbleTone" selects warble tones; anything else, including
    /// no preference, gives pure tones.
    /// </summary>
    private void InitializeInSituTones()
    {
        string inSituToneType = _PreferenceService?.GetValue<string>("InSituToneType");

        if(inSituToneType == "WarbleTone")
        {
            CurrentToneType = InSituToneMode.WarbleTone;
        }
        else
        {
            CurrentToneType = InSituToneMode.PureTone;
        }
    }
    #endregion Constructor

    #region InSituCommunicationHandler events

    /// <summary>
    /// Runs when the hardware reports a finished tone. It slides the sweep back to zero over
    /// ANIMATION_SPEED and then installs a fresh transform.
    /// </summary>
    private void InSituCommunicationHandler_ToneCompleted(object sender, EarSide e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            _Logger.Log("InSituAudiometryViewModel.ToneAnimation_Completed finished", Category.Debug);

            // Animates only when the sweep has moved; at X 0 there is nothing to return.
            if (TranslateTransform.X > 0)
            {
                var animation = new DoubleAnimation(TranslateTransform.X, 0, TimeSpan.FromMilliseconds(ANIMATION_SPEED));
                animation.Completed += delegate
                {
                    TranslateTransform = new TranslateTransform();
                };
                TranslateTransform.ApplyAnimationClock(TranslateTransform.XProperty, animation.CreateClock());
            }

            // In guided mode the controls stay disabled here. They are re-enabled by
            // StopGuidedModeCommandAsync once the operator answers.
            if (IsManualMode)
                AreControlsEnabled = true;

            // Clearing the flag also resets the mouse and space markers through the setter.
            IsTonePlaying = false;
            UpdateToneTalkButtons();
        });
    }
    /// <summary>
    /// Talk-over ended on the hardware side; clearing the flag on the UI thread restores the
    /// controls.
    /// </summary>
    private void InSituCommunicationHandler_TalkOverStopped(object sender, EarSide e)
    {
        Application.Current.Dispatcher.Invoke(() => IsTalkingOver = false);
    }
    #endregion InSituCommunicationHandler events

    #region Commands
    /// <summary>
    /// Wires every command. Most of them are disabled while IsBusy is set, and ObservesProperty
    /// re-queries CanExecute whenever the observed property changes.
    /// </summary>
    private void AddCommands()
    {
        try
        {
            ApplytoFittingCommand = new DelegateCommand(() => ApplytoFittingButton().Await(), CanApplyToFitting)
                .ObservesProperty(() => IsBusy);
            AutoFitCommand = new DelegateCommand(() => AutoFit().Await(), CanAutoFit)
                .ObservesProperty(() => IsBusy);
            // Close also re-queries when controls are enabled or disabled and when talk-over
            // starts or stops, because CanClose reads both.
            CloseCommand = new DelegateCommand(() => Close().Await(), CanClose)
                .ObservesProperty<bool>(() => AreControlsEnabled)
                .ObservesProperty<bool>(() => IsTalkingOver)
                .ObservesProperty(() => IsBusy);
            PlayTonesCommand = new DelegateCommand(OnPlayTonesStarted, () => !IsBusy)
                .ObservesProperty(() => IsBusy);
            // Start and end commands pair up for press-and-hold input: a mouse press on the tone
            // button or the talk button, then its release.
            PlayToneStartCommand = new DelegateCommand(OnPlayToneStarted);
            PlayToneEndCommand = new DelegateCommand(() => OnPlayToneEnded().Await());
            ToneDisplaySizeChangedCommand = new DelegateCommand<double?>(OnToneDisplaySizeChanged, (width) => !IsBusy)
                .ObservesProperty(() => IsBusy);
            TalkOverStartCommand = new DelegateCommand(OnTalkOverStarted);
            TalkOverEndCommand = new DelegateCommand(() => OnTalkOverEnded().Await());
            ToggleSelectedEarSideCommand = new DelegateCommand<EarSide?>(ToggleSelectedEarSide, (side) => !IsBusy)
                .ObservesProperty(() => IsBusy);
            // Continue is enabled only when every connected side has its required frequencies (see
            // DoSidesHaveRequiredFrequencies).
            ContinueCommand = new DelegateCommand(() => Continue().Await(), DoSidesHaveRequiredFrequencies)
                .ObservesProperty(() => IsBusy);
            BackCommand = new DelegateCommand(Back, () => !IsBusy)
                .ObservesProperty(() => IsBusy);
            CancelCommand = new DelegateCommand(Cancel, () => !IsBusy)
                .ObservesProperty(() => IsBusy);
        }
        catch (Exception ex)
        {
            // A failure while wiring commands is only logged, so any command not yet assigned
            // stays null.
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// Handles a segment change; a null selection is ignored.
    /// </summary>
    private void ModeChanged(ISegmentedItemViewModel<bool> dsi)
    {
        if (dsi != null)
        {
            // Any pending guided answer is dropped when the mode changes.
            IsGuidedModeResponseNeeded = false;

            if (dsi.Content == true)
            {
                NotificationText = GetString(StringIDs.ManualMode);
                IsManualMode = true;
                SetToneLengthFromPreferences();
            }
            else {
                // Guided mode restarts the selected side at 1000 Hz and 40 dB, forces conventional
                // thresholds and uses a timed Sec15 tone. It needs SelectedViewModel to be set.
                SelectedViewModel.Frequency = Hertz.F1000Hz;
                SelectedViewModel.Decibels = Decibels.Db40;
                NotificationText = GetString(StringIDs.GuidedMode);
                Threshold = ThresholdType.Conventional;
                ManualToneLength = ManualToneLength.Sec15;
                IsManualMode = false;
            }

            RaisePropertyChanged(nameof(Mode));
        }
    }

    #region Toggle 
    /// <summary>
    /// Only a single ear (Left or Right) is accepted; null, None and Both are ignored.
    /// </summary>
    private void ToggleSelectedEarSide(EarSide? es)
    {
        if(es != null && es.Value.IsMonaural())
        {
            SelectedEarSide = es.Value;
        }
    }
    #endregion Toggle

    /// <summary>
    /// Sets the sweep travel so the sweep graphic stops inside the display. For example, a width of
    /// 200 gives 200 - 8 - 3 = 189, and a width of 5 gives Math.Max(0, -6) = 0.
    /// </summary>
    private void OnToneDisplaySizeChanged(double? width)
    {
        if (width.HasValue)
        {
            AnimationRootWidth = Math.Max(0, width.Value - ToneGraphAnimationWidth - TONE_GRAPH_ANIMATION_MARGINS);
        }
    }

    /// <summary>
    /// Click-to-play for timed tones. In manual mode with Hold selected, the start and end commands
    /// below drive the tone instead.
    /// </summary>
    private void OnPlayTonesStarted()
    {
        if (IsManualMode && ManualToneLength == ManualToneLength.Hold)
            return;

        // A tone already playing, or a tone held by the space bar or the mouse, blocks a second
        // start.
        if (IsTonePlaying || IsSpaceKeyDown || _IsLeftMouseButtonPressed)
            return;

        IsTonePlaying = true;
    }

    /// <summary>
    /// Press-and-hold start, used only in manual mode with Hold selected.
    /// </summary>
    private void OnPlayToneStarted()
    {
        if (!IsManualMode || ManualToneLength != ManualToneLength.Hold)
            return;

        if (IsTonePlaying || IsSpaceKeyDown || _IsLeftMouseButtonPressed)
            return;

        // Marks the mouse as holding the tone so that Space and other starts are refused until
        // release.
        _IsLeftMouseButtonPressed = true;
        IsTonePlaying = true;
    }

    /// <summary>
    /// Release clears the mouse marker. Only a held tone is stopped here; timed tones finish on
    /// their own and arrive through ToneCompleted.
    /// </summary>
    private async Task OnPlayToneEnded()
    {
        _IsLeftMouseButtonPressed = false;

        if (IsManualMode && ManualToneLength == ManualToneLength.Hold && IsTonePlaying)
            await StopTonePlaying();
    }

    /// <summary>
    /// Mouse press on the talk button. It is refused while a tone plays, while Alt already holds
    /// talk-over, or while the mouse already holds something.
    /// </summary>
    private void OnTalkOverStarted()
    {
        if (IsTonePlaying || IsAltKeyDown || _IsLeftMouseButtonPressed)
            return;

        _IsLeftMouseButtonPressed = true;
        IsTalkingOver = true;
    }

    /// <summary>
    /// Ending talk-over goes through Dispatcher.BeginInvoke, so the stop runs on the dispatcher.
    /// </summary>
    private Task OnTalkOverEnded()
    {
        return Dispatcher.BeginInvoke(() => OnTalkOverEndedMisc().Await());
    }

    /// <summary>
    /// The hardware talk-over is stopped before the flag is cleared. The flag's setter then
    /// restores the controls and notification.
    /// </summary>
    private async Task OnTalkOverEndedMisc()
    {
        _IsLeftMouseButtonPressed = false;
        if (IsTalkingOver)
        {
            await StopTalkOver();
            IsTalkingOver = false;
        }
    }
    /// <summary>
    /// Close stays available during talk-over and while a guided answer is pending, even though
    /// those states disable the other controls.
    /// </summary>
    private bool CanClose()
    {
        if (IsBusy)
            return false;
        else
            return AreControlsEnabled || IsTalkingOver || IsGuidedModeResponseNeeded;
    }
    /// <summary>
    /// Lets the side view models refresh Apply to Fitting and Continue after they change points.
    /// </summary>
    public void UpdateCanHandlers()
    {
        ApplytoFittingCommand?.RaiseCanExecuteChanged();
        ContinueCommand?.RaiseCanExecuteChanged();
    }
    /// <summary>
    /// Apply to Fitting needs session modification rights and at least some audiogram data. Either
    /// side has in-situ points, or a session audiogram has assigned frequencies in its conventional
    /// or in-situ AC curve. For example, a right audiogram with conventional AC points and no
    /// in-situ points still enables it.
    /// </summary>
    private bool CanApplyToFitting()
    {
        if (!CanModify || IsBusy)
            return false;

        if (RightViewModel?.InSituPoints?.Any() == true || LeftViewModel?.InSituPoints?.Any() == true)
            return true;

        if (_SessionPropertiesHandler?.RightAudiogram != null)
        {
            if (_SessionPropertiesHandler?.RightAudiogram.GetConventionalACCurve().AssignedFrequencies.Count > 0)
                return true;
            if (_SessionPropertiesHandler?.RightAudiogram.GetInSituACCurve().AssignedFrequencies.Count > 0)
                return true;
        }

        if (_SessionPropertiesHandler?.LeftAudiogram != null)
        {
            if (_SessionPropertiesHandler?.LeftAudiogram.GetConventionalACCurve().AssignedFrequencies.Count > 0)
                return true;
            if (_SessionPropertiesHandler?.LeftAudiogram.GetInSituACCurve().AssignedFrequencies.Count > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Picks the next guided tone length at random from the non-Hold values.
    /// </summary>
    private ManualToneLength GetRandomManualToneLength()
    {
        // RandomNumberGenerator.GetInt32 returns a value from 0 up to, but not including, the
        // count.
        int value = RandomNumberGenerator.GetInt32(0, RandomToneSelection.Count);
        if (_SessionPropertiesHandler.IsTAInSession)
        {
            // With TA in the session, a draw of 0 gives Sec20 instead of the first list entry;
            // other draws index the list directly.
            return value <= 0 || value >= RandomToneSelection.Count ? ManualToneLength.Sec20 : RandomToneSelection[value];
        }
        else
        {
            return value < 0 || value >= RandomToneSelection.Count ? ManualToneLength.Sec10 : RandomToneSelection[value];
        }
    }

    /// <summary>
    /// Recomputes both button states from the selection, talk-over, guided and key flags. Each is
    /// disabled when no ear is selected.
    /// </summary>
    private void UpdateToneTalkButtons()
    {
        // The tone button turns off while talking, while a guided answer is pending, and while a
        // tone is held by Space. A mouse-held tone leaves it enabled so its release reaches the
        // end command.
        IsToneButtonEnabled = SelectedEarSide != EarSide.None && !IsTalkingOver && !IsGuidedModeResponseNeeded && (!IsTonePlaying || !IsSpaceKeyDown);
        // The talk button turns off while a tone plays and while Alt holds talk-over. Mouse-held
        // talk-over leaves it enabled so the release reaches TalkOverEndCommand.
        IsTalkButtonEnabled = SelectedEarSide != EarSide.None && !IsTonePlaying && (!IsTalkingOver || !IsAltKeyDown);
    }
    #endregion Commands

    #region StartTonePlaying

    /// <summary>
    /// Presents one tone: it locks the controls, starts the sweep animation and asks the handler
    /// for the tone on the selected ear. Exceptions are logged and not rethrown.
    /// </summary>
    private async Task StartTonePlaying()
    {
        try
        {
            // In guided mode every tone presentation requires an answer, which blocks ear
            // switching and the tone button until StopGuidedModeCommandAsync runs.
            IsGuidedModeResponseNeeded = !IsManualMode;
            AreControlsEnabled = false;

            // The sweep runs from 0 to AnimationRootWidth over the ManualToneLength value taken as
            // milliseconds, and the same value is passed to StartTone as the tone length.
            var animation = new DoubleAnimation()
            {
                From = 0,
                To = AnimationRootWidth,
                Duration = new Duration(TimeSpan.FromMilliseconds((short)ManualToneLength)),
            };
            TranslateTransform.ApplyAnimationClock(TranslateTransform.XProperty, animation.CreateClock());

            // Sets the tone button directly: it stays usable only for a Hold tone that is not held
            // by Space.
            IsToneButtonEnabled = ManualToneLength == ManualToneLength.Hold && !IsSpaceKeyDown;

            // Frequency and level are passed as their enum values cast to short, on the ear from
            // SelectedEarSide.
            await _InSituProgramHandler.StartTone(SelectedEarSide, CurrentToneType, (short)SelectedViewModel.Frequency,(short)SelectedViewModel.Decibels, (int)ManualToneLength);
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// Stops the tone and then removes the sweep animation, so X falls back to its base value
    /// without the return animation used by ToneCompleted.
    /// </summary>
    private async Task StopAnimationPlayingAsync()
    {
        await StopTonePlaying();
        TranslateTransform.BeginAnimation(TranslateTransform.XProperty, null);
    }

    private Task StopTonePlaying()
    {
        return _InSituProgramHandler.StopTone(SelectedEarSide);
    }

    /// <summary>
    /// A negative micGain means the gain comes from TalkOverVolume; for example, the default volume
    /// of 30 gives 0.3.
    /// </summary>
    private Task StartTalkOver(double micGain = -1)
    {
        if (micGain < 0)
            micGain = TalkOverVolume / 100.0;

        NotificationText = GetString(StringIDs.TalkOverModeEnabled);
        AreControlsEnabled = false;

        return _InSituProgramHandler.StartTalkOver(SelectedEarSide, micGain);
    }

    private Task StopTalkOver()
    {
        return _InSituProgramHandler.StopTalkOver(SelectedEarSide);
    }
    #endregion StartTonePlaying

    #region Frequency, Decible, and Balance Properties

    private int _PlayToneLength = 500;
    public int PlayToneLength
    {
        get { return _PlayToneLength; }
        set { SetProperty(ref _PlayToneLength, value); }
    }

    /// <summary>
    /// Talk-over volume in percent. A change applies at once if talk-over is active.
    /// </summary>
    private int _TalkOverVolume = 30;
    public int TalkOverVolume
    {
        get => _TalkOverVolume;
        set
        {
            if (SetProperty(ref _TalkOverVolume, value))
            {
                TalkOverGain().Await();
            }
        }
    }

    /// <summary>
    /// While talking, a volume of 0 stops the hardware talk-over and any other value restarts it
    /// with the new gain. IsTalkingOver itself is not changed here. When not talking, nothing
    /// happens and the next StartTalkOver picks up the volume.
    /// </summary>
    private async Task TalkOverGain()
    {
        try
        {
            if (IsTalkingOver)
            {
                if (TalkOverVolume == 0)
                {
                    await StopTalkOver();
                    return;
                }

                await StartTalkOver();
            }
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// Closes one guided presentation after the operator answers: it clears the pending state,
    /// stops the tone and sweep, draws the next random tone length and re-enables the controls.
    /// </summary>
    internal async Task StopGuidedModeCommandAsync(GuideModeCommands arg)
    {
        // The reset runs with the button refresh suppressed; AreControlsEnabled is restored only
        // after the tone is stopped.
        _SkipUpdateToneTalkButtons = true;
        IsGuidedModeResponseNeeded = false;
        _SkipUpdateToneTalkButtons = false;
        await StopAnimationPlayingAsync();
        ManualToneLength = GetRandomManualToneLength();
        AreControlsEnabled = true;
        // Only a skip shows a notification. Heard and missed make no further change here.
        switch (arg)
        {
            case GuideModeCommands.ToneSkipped:
                NotificationText = GetString(StringIDs.SkipToNextFrequency);
                break;
            case GuideModeCommands.ToneHeard:
                break;
            case GuideModeCommands.ToneMissed:
                break;
        }
    }

    #endregion Frequency, Decible, and Balance Properties

    #region ContinueCommand

    /// <summary>
    /// Express fit only; outside it Continue does nothing. When the required frequencies are
    /// present, it saves and, for each connected side, switches to in-situ curves, regenerates
    /// targets and applies recommended DFS values. It then always navigates out.
    /// </summary>
    private async Task Continue()
    {
        if (IsExpressFit)
        {

            if (DoSidesHaveRequiredFrequencies())
            {
                AreControlsEnabled = false;
                await SaveAudiograms();
                // Each side is processed in full before the next: in-situ selection, then target
                // regeneration, then DFS values per program.
                if (RightViewModel.IsDeviceConnected)
                {
                    SetIsUsingInSitu(_SessionPropertiesHandler, EarSide.Right);
                    await _FittingRuleHandler.RegenerateTargetsAsync(EarSide.Right, true);
                    await SetRecommendedDFSValue(EarSide.Right);
                }

                if (LeftViewModel.IsDeviceConnected)
                {
                    SetIsUsingInSitu(_SessionPropertiesHandler, EarSide.Left);
                    await _FittingRuleHandler.RegenerateTargetsAsync(EarSide.Left, true);
                    await SetRecommendedDFSValue(EarSide.Left);
                }
            }
            // NavigateOutOfInSitu in express fit checks the frequencies again and publishes
            // Continue or Back.
            await NavigateOutOfInSitu().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both and None are ignored. For a single ear, the recommended DFS value is set on every
    /// program of that side's active product.
    /// </summary>
    private async Task SetRecommendedDFSValue(EarSide side)
    {
        if (!side.IsMonaural())
            return;
        var product = _SessionPropertiesHandler.GetActiveProduct(side);
        if (product != null)
        {
            foreach (var program in product.AllPrograms)
            {
                await _ProgramHandler.SetRecommendedDFSValue(program);
            }
        }
    }

    /// <summary>
    /// Marks the session to use in-situ AC curves for each included side whose in-situ AC curve has
    /// assigned frequencies. An empty or missing curve selects conventional instead, and a side
    /// with no audiogram is left unchanged.
    /// </summary>
    private static void SetIsUsingInSitu(IFittingAPISessionPropertiesHandler sessionPropertiesHandler, EarSide side)
    {
        if (side.ContainsSide(EarSide.Right))
        {
            var rightAudiogram = sessionPropertiesHandler.RightAudiogram;

            if (rightAudiogram != null)
            {
                var inSituCurveRight = rightAudiogram.GetInSituACCurve();
                if (inSituCurveRight != null)
                {
                    // If Insitu Audiogram curve AC is empty show conventional Audiogram.
                    sessionPropertiesHandler.SetInSituAudiogramTypeToUse(EarSide.Right, inSituCurveRight.AssignedFrequencies.Count > 0, true);
                }
                else
                {
                    sessionPropertiesHandler.SetInSituAudiogramTypeToUse(EarSide.Right, false, true);
                }
            }
        }

        if (side.ContainsSide(EarSide.Left))
        {
            var leftAudiogram = sessionPropertiesHandler.LeftAudiogram;

            if (leftAudiogram != null)
            {
                var inSituCurveLeft = leftAudiogram.GetInSituACCurve();
                if (inSituCurveLeft != null)
                {
                    // If Insitu Audiogram curve AC is empty show conventional Audiogram.
                    sessionPropertiesHandler.SetInSituAudiogramTypeToUse(EarSide.Left, inSituCurveLeft.AssignedFrequencies.Count > 0, true);
                }
                else
                {
                    sessionPropertiesHandler.SetInSituAudiogramTypeToUse(EarSide.Left, false, true);
                }
            }
        }
    }
    #endregion ContinueCommand

    #region IfContinueIsTurnedOn

    /// <summary>
    /// Reports Cancel to whoever listens for InsituTransitionEvent; no navigation happens here.
    /// </summary>
    private void Cancel()
    {
        _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(CancelParameter);
    }

    /// <summary>
    /// Returns to the in-situ preparation views, chaining InSituPrepEnvView into PreparationRegion
    /// after the main view.
    /// </summary>
    private void Back()
    {
        // Default host region with IsExpressFit (false) as parameter. Express fit switches the
        // region; patient entry switches the region and sends IsInSituFromPatient instead.
        var content = "ShellContent";
        var navigationParameters = new NavigationParameters { { IsExpressFitParameter, IsExpressFit } };

        if (IsExpressFit)
        {
            content = ExpressFitContent;
        }

        else if (IsInSituFromPatient)
        {
            content = PatientMainContent;
            navigationParameters = new NavigationParameters { { IsInSituFromPatientParameter, IsInSituFromPatient } };
        }

        CyveZo.Fuse2.UICommon.RegionManagerExtension.NavigateTo(_RegionManager, "InSituMainPreparationView")
            .In(content, navigationParameters).ThenTo("InSituPrepEnvView").In("PreparationRegion", navigationParameters);
    }

    #endregion IfContinueIsTurnedOn

    /// <summary>
    /// Resets to the default state before assigning, so setting the same state twice in a row still
    /// raises notifications, unless the value itself is the default.
    /// </summary>
    public CyveZo.Fuse3.Theme.ProgressStates NotificationProgressState
    {
        get { return _NotificationProgressState; }
        set
        {
            SetProperty(ref _NotificationProgressState, default);
            SetProperty(ref _NotificationProgressState, value);
        }
    }

    private ProgressStates _NotificationProgressState;
    /// <summary>
    /// Resets to a new empty ObjectName before assigning, so bindings are notified again when the
    /// same text is set twice.
    /// </summary>
    public ObjectName NotificationText
    {
        get { return _NotificationText; }
        set
        {
            SetProperty(ref _NotificationText, new ObjectName());
            SetProperty(ref _NotificationText, value);
        }
    }

    private ObjectName _NotificationText = new ObjectName();

    /// <summary>
    /// Apply to Fitting button. With the required frequencies it applies directly; otherwise it
    /// opens the fitting-warning dialog, and only an imported audiogram leads on to saving.
    /// </summary>
    private async Task ApplytoFittingButton()
    {
        try
        {
            if (DoSidesHaveRequiredFrequencies())
            {
                await ApplyToFitting();
                return;
            }

            // Show error dialog if required frequencies are not in audiograms
            var result = await ShowFittingWarningDialog();
            // True only if an audiogram was imported in the dialog. The editors are synced and the
            // audiograms saved, but ApplyToFitting is not called on this path.
            if (result)
            {
                SyncBothInSituAudioGramWithFrequencyEditors();
                await SaveAudiograms();
                var dialogParameters = new DialogParameters { { "Title", GetString(StringIDs.InSituAudiometryTitle) } };
                await (CyveZoDialogService?.ShowDialogAsync("DialogAudiometry", dialogParameters) ?? Task.CompletedTask);
            }
        }
        catch (Exception ex)
        {
            // Any failure is shown as an error snackbar with a close button and is also logged.
            var layoutViewModel = _ComponentFactory.CreateLayoutViewModel();
            layoutViewModel.Title.Text = GetString(StringIDs.ErrorApplyingToFitting);
            layoutViewModel.Thumbnail.Content = ProgressStates.Error;
            MaterialSnackbarItem = new MaterialSnackbarItem(layoutViewModel, SnackbarTypes.CloseButton, false,
                false, ProgressStates.Error);
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// When either connected side has Satisfy enabled, only an information message is shown and
    /// nothing is saved. Otherwise it saves, sets the default vent, shows the audiometry dialog and
    /// clears undo history.
    /// </summary>
    public async Task ApplyToFitting()
    {

        if ((RightViewModel.IsDeviceConnected && _FittingAPISatisfyHandler.IsSatisfyEnabled(EarSide.Right)) ||
            (LeftViewModel.IsDeviceConnected && _FittingAPISatisfyHandler.IsSatisfyEnabled(EarSide.Left)))
        {
            IMessageViewParameter messageViewParameter = new MessageViewParameter
            {
                Message = GetString(StringIDs.AutoFitAcceptanceManager),
                Thumbnail = ProgressStates.Information,
                PositiveLabel = GetString(StringIDs.OK)
            };

            var dialogParameters = new DialogParameters
            {
                {"Title", GetString(StringIDs.ApplyToFitting)},
                {"MessageViewParameter", messageViewParameter}
            };

            await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);
        }
        else
        {

            await SaveAudiograms();
            await SetDefaultVentConfiguration();
            var dialogParameters = new DialogParameters { { "Title", GetString(StringIDs.InSituAudiometryTitle) } };
            await (CyveZoDialogService?.ShowDialogAsync("DialogAudiometry", dialogParameters) ?? Task.CompletedTask);
            // Undo history is cleared only after the save and vent change, so those steps cannot
            // be undone.
            _UndoRedoService?.Clear();
        }

        // In express fit, IsNavigationVetoed is replaced with a check that always returns false.
        if(IsExpressFit)
        {
            IsNavigationVetoed = () => false;
        }
    }

    /// <summary>
    /// Builds a mask of connected sides whose view model reports missing required frequencies.
    /// DoSidesHaveRequiredFrequencies compares the result with None.
    /// </summary>
    internal EarSide InvalidSide()
    {
        EarSide iSide = EarSide.None;
        if (LeftViewModel.IsDeviceConnected && !LeftViewModel.DoesSideHasRequiredFreqs())
        {
            iSide.Include(EarSide.Left);
        }
        if (RightViewModel.IsDeviceConnected && !RightViewModel.DoesSideHasRequiredFreqs())
        {
            iSide.Include(EarSide.Right);
        }

        return iSide;
    }
    /// <summary>
    /// Returns false while busy, so Continue and the apply paths read as invalid then.
    /// ExecuteConfirmNavigationRequest reads it before setting IsBusy for this reason.
    /// </summary>
    private bool DoSidesHaveRequiredFrequencies()
    {
        if (IsBusy)
            return false;

        return InvalidSide() == EarSide.None;
    }

    /// <summary>
    /// AutoFit: with Satisfy enabled on a side that has an active product it only shows a warning.
    /// Otherwise it shows the cleaning and masking warnings once each, then continues if the
    /// frequencies are present or an audiogram was imported in the warning dialog.
    /// </summary>
    private async Task AutoFit()
    {
        try
        {
            if ((_SessionPropertiesHandler.RightActiveProduct != null && _FittingAPISatisfyHandler.IsSatisfyEnabled(EarSide.Right)) ||
                (_SessionPropertiesHandler.LeftActiveProduct != null && _FittingAPISatisfyHandler.IsSatisfyEnabled(EarSide.Left)))
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(StringIDs.AutoFitAcceptanceManager),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(StringIDs.OK)
                };

                var dialogParameters = new DialogParameters
                {
                    {"Title", GetString(StringIDs.AutoFit)},
                    {"MessageViewParameter", messageViewParameter}
                };

                await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);
                return;
            }

            // NeedsCleaningDisplayed and MaskingNeededDisplayed are set only when their warning is
            // shown and never cleared, so each warning appears at most once per view model.
            if (!NeedsCleaningDisplayed)
            {
                await CheckIfDevicesNeedCleaning();
            }
            if (!MaskingNeededDisplayed)
            {
                await CheckIfMaskingNeeded();
            }

            // Short-circuits: the fitting-warning dialog opens only when required frequencies are
            // missing.
            if (DoSidesHaveRequiredFrequencies() || await ShowFittingWarningDialog())
            {
                await SaveAudiograms();
                var parameters = new DialogParameters { { "Title", GetString(StringIDs.AutoFitWarningTitle) } };
                await (CyveZoDialogService?.ShowDialogAsync("DialogAutoFitWarning", parameters) ?? Task.CompletedTask);
            }
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// AutoFit needs modification rights, no TA session and no connected flex device.
    /// </summary>
    private bool CanAutoFit()
    {
        if (IsBusy)
            return false;

        return CanModify && !_SessionPropertiesHandler.IsTAInSession && !_ConnectionHandler.IsAnyConnectedFlexDevice();
    }

    /// <summary>
    /// Writes each connected side's AC and UCL in-situ curves into the session audiograms, creating
    /// missing audiograms, then announces the change. Failures are logged.
    /// </summary>
    private async Task SaveAudiograms()
    {
        try
        {
            EarSide earSide = EarSide.None;

            // The same one-time cleaning and masking warnings as AutoFit run before saving.
            if (!NeedsCleaningDisplayed)
            {
                await CheckIfDevicesNeedCleaning();
            }
            if (!MaskingNeededDisplayed)
            {
                await CheckIfMaskingNeeded();
            }
            UpdateCanHandlers();
            // One timestamp is shared, so both sides get the same CreationDate.
            var now = DateTime.Now;

            // The side view models are told to ignore audiogram events while their curves are
            // written back to the session.
            BlockAudiogramEvents(true);

            if (RightViewModel.IsDeviceConnected)
            {
                earSide.Include(EarSide.Right);
                EnsureAudiogramExists(EarSide.Right);

                // The session receives copies built by GetAudiogramCopy, not the side's own curve
                // objects.
                _SessionPropertiesHandler.RightAudiogram.SetInSituACCurve(GetAudiogramCopy(RightViewModel.Audiograms, AudiogramCurveType.AC_insitu));
                _SessionPropertiesHandler.RightAudiogram.SetInSituLDLCurve(GetAudiogramCopy(RightViewModel.Audiograms, AudiogramCurveType.UCL_insitu));

                // CreationDate changes only when there were unsaved edits; a save with no edits
                // keeps the previous date.
                if (_IsDirty)
                {
                    _SessionPropertiesHandler.RightAudiogram.CreationDate = now;
                }

            }
            if (LeftViewModel.IsDeviceConnected)
            {
                earSide.Include(EarSide.Left);
                EnsureAudiogramExists(EarSide.Left);

                _SessionPropertiesHandler.LeftAudiogram.SetInSituACCurve(GetAudiogramCopy(LeftViewModel.Audiograms, AudiogramCurveType.AC_insitu));
                _SessionPropertiesHandler.LeftAudiogram.SetInSituLDLCurve(GetAudiogramCopy(LeftViewModel.Audiograms, AudiogramCurveType.UCL_insitu));

                if (_IsDirty)
                {
                    _SessionPropertiesHandler.LeftAudiogram.CreationDate = now;
                }
            }

            BlockAudiogramEvents(false);

            // The dirty state is cleared directly on the field, so no IsDirty change notification
            // is raised.
            _IsDirty = false;


            NotificationProgressState = ProgressStates.Good;
            NotificationText = GetString(StringIDs.AudiogramChangesSaved);

            // The event payload names only the sides that were written, so for example a
            // right-only connection publishes Right.
            _EventAggregator?.GetEvent<SessionAudiogramChangedEvent>()
                    .Publish(new Fuse3.Shared.Common.EventArgs<EarSide>(earSide));
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
        finally
        {
            // Runs on every path, including when the body threw: it clears the adding flags set by
            // EnsureAudiogramExists and shows the saved notification.
            ResetAddingInSituAudiogramFlags();

            NotificationProgressState = ProgressStates.Good;
            NotificationText = GetString(StringIDs.AudiogramChangesSaved);
        }

        // Returns a new curve of the requested type holding the values of the single matching
        // curve. LINQ SingleOrDefault throws if the collection holds two curves of that type. The
        // initial untyped curve is returned only for other curve types.
        static IAudiogramCurve GetAudiogramCopy(ObservableCollection<ICurve> audiograms, AudiogramCurveType curveType)
        {
            IAudiogramCurve retVal = new AudiogramCurve();
            switch (curveType)
            {
                case AudiogramCurveType.AC_insitu:
                    retVal = new AudiogramCurve(AudiogramCurveType.AC_insitu);
                    retVal.CopyValues(audiograms.OfType<IAudiogramCurve>().SingleOrDefault(x => x is AudiogramCurve curve && curve.Type.Equals(AudiogramCurveType.AC_insitu)));
                    break;
                case AudiogramCurveType.UCL_insitu:
                    retVal = new AudiogramCurve(AudiogramCurveType.UCL_insitu);
                    retVal.CopyValues(audiograms.OfType<IAudiogramCurve>().SingleOrDefault(x => x is AudiogramCurve curve && curve.Type.Equals(AudiogramCurveType.UCL_insitu)));
                    break;
            }
            return retVal;
        }
    }

    /// <summary>
    /// Applies the default vent on the left product and then the right; a missing product is
    /// skipped.
    /// </summary>
    private async Task SetDefaultVentConfiguration()
    {
        await SetDefaultVentConfiguration(_SessionPropertiesHandler?.LeftActiveProduct);
        await SetDefaultVentConfiguration(_SessionPropertiesHandler?.RightActiveProduct);
    }
    /// <summary>
    /// Sets the recommended vent dome only when the VentConfiguration feature has no previous
    /// value, so an earlier vent choice is kept. Nothing changes when no recommendation exists or
    /// the recommended id matches no feature value.
    /// </summary>
    private async Task SetDefaultVentConfiguration(IActiveProduct activeProduct)
    {
        if (activeProduct != null)
        {
            var side = activeProduct.EarSide;
            var product = activeProduct.ProductStore;
            var config = activeProduct.CurrentConfig;

            // A missing physical-properties handler yields an empty feature list, so ventFeature
            // is null.
            var ventFeature = (_PhysicalPropertiesHandler?.GetPhysicalPropertyFeatures(side, product, config,
                VentTypes.Regular) ?? new List<Feature>()).FirstOrDefault(f => f.FeatureID == "VentConfiguration");

            if (ventFeature?.PreviousFeatureValue != null)
            { return; }
            var recommendedVentDomeId = _PhysicalPropertiesHandler?.GetRecommendedVentDomeId(side, product, ventFeature as VentFeature, config, true);

            if (!string.IsNullOrWhiteSpace(recommendedVentDomeId))
            {
                if (ventFeature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == recommendedVentDomeId)
                        is VentFeatureValue featureValueToSet)
                {
                    await _PhysicalPropertiesHandler?.SetVentFeatureValue(side, featureValueToSet, true);
                }
            }
        }
    }

    /// <summary>
    /// Clears the flags that EnsureAudiogramExists sets when it creates a session audiogram.
    /// </summary>
    private void ResetAddingInSituAudiogramFlags()
    {
        _SessionPropertiesHandler.AddingInSituForLeftSide = false;
        _SessionPropertiesHandler.AddingInSituForRightSide = false;
    }

    /// <summary>
    /// Sets IgnoreAudiogramEvents on whichever side view models exist.
    /// </summary>
    private void BlockAudiogramEvents(bool bBlock)
    {
        if (RightViewModel != null)
            RightViewModel.IgnoreAudiogramEvents = bBlock;

        if (LeftViewModel != null)
            LeftViewModel.IgnoreAudiogramEvents = bBlock;
    }

    /// <summary>
    /// Creates an empty audiogram for the side if the session has none, and raises the matching
    /// adding flag before assigning it.
    /// </summary>
    private void EnsureAudiogramExists(EarSide side)
    {
        switch(side)
        {
            case EarSide.Left:
                if (_SessionPropertiesHandler.LeftAudiogram == null)
                {
                    _SessionPropertiesHandler.AddingInSituForLeftSide = true;
                    _SessionPropertiesHandler.LeftAudiogram = new Audiogram(EarSide.Left);
                }
                break;
            case EarSide.Right:
                if (_SessionPropertiesHandler.RightAudiogram == null)
                {
                    _SessionPropertiesHandler.AddingInSituForRightSide = true;
                    _SessionPropertiesHandler.RightAudiogram = new Audiogram(EarSide.Right);
                }
                break;
        }
    }

    /// <summary>
    /// Close: unsaved edits in a modifiable session open the save or discard dialog, whose actions
    /// handle navigation. Otherwise it leaves only when the session has a valid fitted product.
    /// </summary>
    private async Task Close()
    {
        try
        {
            if (AreControlsEnabled && _IsDirty && _SessionPropertiesHandler.CanModifySession)
            {
                await UnsavedChangesDialog();
                return;
            }

            if (_SessionPropertiesHandler.HasValidFittedProduct())
            {
                await NavigateOutOfInSitu().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// In express fit it reports Continue or Back through the transition event. Otherwise it
    /// removes fittings for a side lacking the minimum points and returns to the fitting session or
    /// the launch pad.
    /// </summary>
    private async Task NavigateOutOfInSitu(bool requestInstrumentSelection = false)
    {
        // When doing Express Fit, don't change tabs, simply report back what the UI should do. 
        if (IsExpressFit)
        {
            // Continue is reported only when every connected side has its required frequencies; it
            // first selects in-situ curves and regenerates targets on each side the connection
            // handler reports connected.
            string parameter = DoSidesHaveRequiredFrequencies() ? ContinueParameter : BackParameter;

            if (parameter == ContinueParameter)
            {
                if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left))
                {
                    await SetIsUsingInSituAndRegenTargets(EarSide.Left, _SessionPropertiesHandler?.LeftAudiogram);
                }

                if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right))
                {
                    await SetIsUsingInSituAndRegenTargets(EarSide.Right, _SessionPropertiesHandler?.RightAudiogram);
                }
            }

            _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(parameter);
        }
        else 
        {
            // Asks the validator which side has fewer than MinimumAudiogramPoints, and removes
            // that side's fitting before leaving.
            var side = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(MinimumAudiogramPoints);
            if (side != EarSide.None)
            {
                await _SessionPropertiesHandler.RemoveFittingForSideAsync(side, true, true, true).ConfigureAwait(false);
            }
            // The fitting session is resumed and its current programs started only inside a
            // fitting session with a valid fitted product. An instruction to select an instrument
            // sends the user to the launch pad instead.
            if (_SystemStateService.IsInFittingSession && _SessionPropertiesHandler.HasValidFittedProduct() && !requestInstrumentSelection)
            {
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                await _ProgramHandler.StartCurrentPrograms();
            }
            else
            {
                await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Runs after navigating away. When not entered from the patient view, and both the Patient and
    /// InSitu navigation items are selected with InSitu enabled, it runs the InSitu navigation
    /// command again.
    /// </summary>
    private void RefreshInSituTab()
    {
        if (!IsInSituFromPatient)
        {
            var patientMenu = _SyneNia?.GetNavigationItem("Patient");
            var insituMenu = _SyneNia?.GetNavigationItem("InSitu");
            if (patientMenu?.IsSelected == true && insituMenu?.IsSelected == true && insituMenu?.IsEnabled == true)
                insituMenu.NavigateCommand?.Execute(null);
        }
    }

    /// <summary>
    /// Chooses in-situ or conventional AC for the side by whether its in-situ AC curve has
    /// frequencies, then regenerates targets. DFS values are set to the recommendation unless
    /// AutoFit is running. A null audiogram skips everything.
    /// </summary>
    private async Task SetIsUsingInSituAndRegenTargets(EarSide es, IAudiogram audiogram)
    {
        if(audiogram != null)
        {
            var insituCurve = audiogram.GetInSituACCurve();
            if (insituCurve != null)
            {
                // If Insitu Audiogram curve AC is empty show conventional Audiogram.
                _SessionPropertiesHandler.SetInSituAudiogramTypeToUse(es, insituCurve.AssignedFrequencies.Count > 0, true);
            }
            else
            {
                _SessionPropertiesHandler.SetInSituAudiogramTypeToUse(es, false, true);
            }

            await _FittingRuleHandler.RegenerateTargetsAsync(es, true).ConfigureAwait(false);

            if (!_SessionPropertiesHandler.IsInAutoFit)
            {
                await _SessionPropertiesHandler.SetDFSValueToRecommendedOnSide(es, true).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Yes saves through UnsavedChangesSave and No discards through UnsavedChangesDiscard; both
    /// actions navigate out themselves.
    /// </summary>
    private Task UnsavedChangesDialog()
    {
        IMessageViewParameter messageViewParameter = new MessageViewParameter
        {
            Message = GetString(StringIDs.UnsavedChanges),
            Thumbnail = ProgressStates.Question,
            PositiveLabel = GetString(StringIDs.Yes),
            PositiveAction = UnsavedChangesSave,
            NegativeLabel = GetString(StringIDs.No),
            NegativeAction = UnsavedChangesDiscard
        };

        var dialogParameters = new DialogParameters
        {
            {"Title", GetString(StringIDs.UnsavedChangesTitle)},
            {"MessageViewParameter", messageViewParameter}
        };

        return CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask;
    }

    /// <summary>
    /// Reinitializes both sides' audiograms, dropping unsaved edits before leaving.
    /// </summary>
    private async Task UnsavedChangesDiscard()
    {
        try
        {
            RightViewModel.InitializeAudiograms();
            LeftViewModel.InitializeAudiograms();
            await NavigateOutOfInSitu().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// Leaves only if validation passes. A failed validation has already navigated to instrument
    /// selection itself.
    /// </summary>
    private async Task UnsavedChangesSave()
    {
        try
        {
            await SaveAudiograms();

            if (! await ValidateSideAudiogram())
                return;

            await NavigateOutOfInSitu();
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// Checks that the audiogram in use on a connected side has at least MinimumAudiogramPoints
    /// points. It falls back to conventional curves when possible, and otherwise removes the
    /// fittings and requests instrument selection.
    /// </summary>
    private async Task<bool> ValidateSideAudiogram(EarSide side = EarSide.Both)
    {
        // Right is checked before left, and && stops after a failing right side, so the left side
        // is then not examined.
        if(side == EarSide.Both)
        {
            if (await ValidateSideAudiogram(EarSide.Right) &&
                await ValidateSideAudiogram(EarSide.Left))
                return true;
            return false;
        }

        var sideVM = (side == EarSide.Right) ? RightViewModel : LeftViewModel;

        // A side without a view model or a connected device does not block the check.
        if(sideVM == null || !sideVM.IsDeviceConnected)
            return true;

        var invalidSide = InvalidSide();
        var missingSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(MinimumAudiogramPoints);

        var audiogram = (side == EarSide.Right) ? _SessionPropertiesHandler?.RightAudiogram : _SessionPropertiesHandler.LeftAudiogram;
        if (audiogram != null)
        {
            bool inSituAudiogramUsed = (side == EarSide.Right) ? _SessionPropertiesHandler.InSituAudiogramUsedRight : _SessionPropertiesHandler.InSituAudiogramUsedLeft;
            // Validates whichever curve the session currently uses for this side: the in-situ AC
            // curve or the conventional AC curve.
            var curve = inSituAudiogramUsed ? audiogram.GetInSituACCurve() : audiogram.GetConventionalACCurve();
            // With too few points, if the validator does not report this side as missing the
            // minimum, the side switches back to conventional curves and passes. For example, one
            // in-situ point while the validator is satisfied for this side returns true.
            if (curve == null || curve.AssignedFrequencies is null || curve.AssignedFrequencies.Count < MinimumAudiogramPoints)
            {
                if (!missingSide.ContainsSide(side))
                {
                    if (side == EarSide.Right)
                    {
                        _SessionPropertiesHandler.InSituAudiogramUsedRight = false;
                        _SessionPropertiesHandler.RightAudiogram.UsingInSituCurves = false;
                    }
                    else 
                    {
                        _SessionPropertiesHandler.InSituAudiogramUsedLeft = false;
                        _SessionPropertiesHandler.LeftAudiogram.UsingInSituCurves = false;
                    }
                    return true;
                }

                // Otherwise the fittings on both sides are removed and the user is sent to
                // instrument selection, and false stops the caller.
                await _SessionPropertiesHandler.RemoveFittingForSideAsync(EarSide.Both, true, true, true).ConfigureAwait(false);
                await NavigateOutOfInSitu(requestInstrumentSelection: true).ConfigureAwait(false);
                return false;
            }
            return true;
        }
        // A connected side with no session audiogram fails validation.
        return false;
    }

    #region CheckIfMaskingNeeded
    /// <summary>
    /// Shows the masking warning when the connected sides' AC in-situ curves differ by more than
    /// TOLERANCE.
    /// </summary>
    internal async Task CheckIfMaskingNeeded()
    {

        AudiogramCurve rightCurve = null;
        AudiogramCurve leftCurve = null;

        // A side whose device is not connected contributes no curve, and IsMaskingNeeded then
        // returns false.
        if (RightViewModel.IsDeviceConnected)
        {
            rightCurve = (AudiogramCurve)RightViewModel.Audiograms?.OfType<IAudiogramCurve>().SingleOrDefault(x => x is AudiogramCurve curve && curve.Type.Equals(AudiogramCurveType.AC_insitu));
        }
        if (LeftViewModel.IsDeviceConnected)
        {
            leftCurve = (AudiogramCurve)LeftViewModel.Audiograms?.OfType<IAudiogramCurve>().SingleOrDefault(x => x is AudiogramCurve curve && curve.Type.Equals(AudiogramCurveType.AC_insitu));
        }

        if (IsMaskingNeeded(rightCurve, leftCurve))
        {
            MaskingNeededDisplayed = true;
            IMessageViewParameter messageViewParameter = new MessageViewParameter
            {
                Message = GetString(GetString(StringIDs.MaskingIndicated), "\n", GetString(StringIDs.MaskingTestingRecommended)),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = GetString(StringIDs.Yes), // "Yes"
            };

            var dialogParameters = new DialogParameters
            {
                {"Title", GetString(StringIDs.MaskingRecommended)},
                {"MessageViewParameter", messageViewParameter}
            };
            await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);
        }
    }

    /// <summary>
    /// Masking can be indicated only when both curves exist; with one ear there is nothing to
    /// compare.
    /// </summary>
    private bool IsMaskingNeeded(AudiogramCurve rightCurve, AudiogramCurve leftCurve)
    {
        bool maskingNeeded = false;
        if (rightCurve != null && leftCurve != null)
        {
            maskingNeeded = !InSituSideViewModel.IsCurveWithinTolerance(rightCurve, leftCurve, TOLERANCE, true);
        }
        return maskingNeeded;
    }
    #endregion CheckIfMaskingNeeded

    #region CheckIfDevicesNeedCleaning
    /// <summary>
    /// Shows the instrument warning if either connected side reports that its devices need
    /// cleaning.
    /// </summary>
    internal async Task CheckIfDevicesNeedCleaning()
    {
        bool bcheckIfDonNeedCleaning = (LeftViewModel.IsDeviceConnected &&
                                        LeftViewModel.DevicesNeedCleaning()) ||

                                       (RightViewModel.IsDeviceConnected &&
                                        RightViewModel.DevicesNeedCleaning()) ;

        if (bcheckIfDonNeedCleaning)
        {
            NeedsCleaningDisplayed = true;
            IMessageViewParameter messageViewParameter = new MessageViewParameter
            {
                Message = GetString(GetString(StringIDs.InstWarning), "\n", GetString(StringIDs.InstCleanWarning)),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = GetString(StringIDs.OK)
            };

            var dialogParameters = new DialogParameters
            {
                {"Title", GetString(StringIDs.InstrumentWarningTitle)},
                {"MessageViewParameter", messageViewParameter}
            };

            await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);
        }
    }
    #endregion CheckIfDevicesNeedCleaning

    #region ShowFittingWarningDialog
    /// <summary>
    /// Opens the fitting-warning dialog that lets the user import audiogram points, and then copies
    /// imported points back into the sides. Returns true if either side was imported.
    /// </summary>
    public async Task<bool> ShowFittingWarningDialog()
    {
        // Frequency limits come from the left side when connected, otherwise the right. With no
        // connected side it returns false without showing anything.
        InSituSideViewModel selectedSide = LeftViewModel.IsDeviceConnected ?
            LeftViewModel : (RightViewModel.IsDeviceConnected ? RightViewModel : null);
        if (selectedSide == null)
            return false;

        // A new context is built on every call, with empty collections and the import flags false
        // until the dialog changes them.
        _DialogContext = new ModalDialogContext
        {
            RightCollection = new ObservableCollection<IPoint>(),
            LeftCollection = new ObservableCollection<IPoint>(),
            WasLeftAudiogramImported = false,
            WasRightAudiogramImported = false,
            AllowedFrequences = [.. selectedSide.FrequencyEditor.Select(f => f.FrequencyKey)],
            MinFrequency = selectedSide.AllowedFrequencies.Min(),
            MaxFrequency = selectedSide.AllowedFrequencies.Max()
        };

        // The dialog starts from copies of each side's current in-situ points.
        if (RightViewModel?.InSituPoints?.Any() == true)
        {
            _DialogContext.RightCollection.AddRange(RightViewModel.InSituPoints);
        }

        if (LeftViewModel?.InSituPoints?.Any() == true)
        {
            _DialogContext.LeftCollection.AddRange(LeftViewModel.InSituPoints);
        }

        try
        {
            _DialogContext.Context = this;
            var dialogParameters = new DialogParameters
            {
                { "Title", GetString(StringIDs.FittingWarningTitle) },
                {"DialogContext", _DialogContext}
            };

            await (CyveZoDialogService?.ShowDialogAsync("DialogFittingWarning", dialogParameters) ?? Task.CompletedTask);
        }
        catch(Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }

        // Computed after the dialog closes, so it reflects what the user imported.
        DisplayExtendedRangeDialogOnceForBothSides = false;
        BothSidesHaveExtendedRangeIntensity = CheckIfBothSidesHaveExtendedRangeThreshold();

        // An imported side's points are replaced by the dialog's collection; a side not imported
        // keeps its points.
        if (_DialogContext.WasRightAudiogramImported && RightViewModel.InSituPoints != null)
        {
            RightViewModel.InSituPoints.Clear();
            RightViewModel.InSituPoints.AddRange(_DialogContext.RightCollection);
        }

        if (_DialogContext.WasLeftAudiogramImported && LeftViewModel.InSituPoints != null)
        {
            LeftViewModel.InSituPoints.Clear();
            LeftViewModel.InSituPoints.AddRange(_DialogContext.LeftCollection);
        }

        // Callers treat true as permission to save, even when required frequencies are still
        // missing.
        return _DialogContext.WasRightAudiogramImported || _DialogContext.WasLeftAudiogramImported;
    }
    #endregion ShowFittingWarningDialog

    /// <summary>
    /// True only when both sides were imported and each has a point at or above
    /// EXTENDED_RANGE_THRESHOLD. For example, right 105 dB with left at most 95 dB gives false.
    /// </summary>
    private bool CheckIfBothSidesHaveExtendedRangeThreshold()
    {
        if (_DialogContext.WasRightAudiogramImported && _DialogContext.WasLeftAudiogramImported)
        {
            return _DialogContext.RightCollection.Any(p => p.Intensity >= EXTENDED_RANGE_THRESHOLD) &&
                    _DialogContext.LeftCollection.Any(  p => p.Intensity >= EXTENDED_RANGE_THRESHOLD);
        }

        return false;
    }

    /// <summary>
    /// Sets both sides' intensities to SAFE_INTENSITY_LEVEL.
    /// </summary>
    public void ResetBothSidesIntensities()
    {
        RightViewModel.ResetIntensities(SAFE_INTENSITY_LEVEL);
        LeftViewModel.ResetIntensities(SAFE_INTENSITY_LEVEL);
    }

    /// <summary>
    /// Pushes each side's frequency-editor values into its in-situ audiogram before
    /// ApplytoFittingButton saves after an import.
    /// </summary>
    private void SyncBothInSituAudioGramWithFrequencyEditors()
    {
        RightViewModel.SyncInSituAudioGramWithFrequencyEditors();
        LeftViewModel.SyncInSituAudioGramWithFrequencyEditors();
    }

    #region Preview key down
    /// <summary>
    /// Keyboard front end, checked in order and usually returning after the first match. Alt holds
    /// talk-over, Shift answers missed, Alt+F4 exits, arrows move frequency or level, Enter marks
    /// or answers heard, and Space plays a tone. async void, so every exception is caught and
    /// logged here.
    /// </summary>
    public async void PreviewKeyDown(KeyEventArgs e)
    {
        _Logger.Log("Preview Down: " + e.Key, Category.Info);

        try
        {
            // Any key pressed with Ctrl alone as the modifier is ignored.
            if (Keyboard.Modifiers == ModifierKeys.Control)
                return;

            // Alt arrives as a system key. It starts talk-over only when no tone plays, Alt is not
            // already held and controls are enabled; otherwise handling falls through to the keys
            // below.
            if (e.SystemKey == System.Windows.Input.Key.LeftAlt || e.SystemKey == System.Windows.Input.Key.RightAlt)
            {
                _Logger.Log("Preview Down: In Alt", Category.Info);

                if (!IsTonePlaying && !IsAltKeyDown && AreControlsEnabled)
                {
                    _Logger.Log("Preview Down: In Alt, TalkOverStarted", Category.Info);

                    OnTalkOverStarted();
                    IsAltKeyDown = true;

                    return;
                }
            }

            // Shift+Tab with controls enabled is left alone so focus navigation still works.
            if (Keyboard.Modifiers == ModifierKeys.Shift
                && AreControlsEnabled
                && Keyboard.IsKeyDown(System.Windows.Input.Key.Tab))
                return;

            // Shift alone answers missed during a pending guided tone. Shift is consumed in every
            // case.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (IsTalkingOver == false && IsGuidedModeResponseNeeded)
                {
                    await (SelectedViewModel?.OnGuidedModeCommand(GuideModeCommands.ToneMissed) ?? Task.CompletedTask);
                }

                return;
            }

            // Alt+F4 first ends talk-over held by Alt, then runs the application's Exit menu item.
            // F4 without Alt held is only consumed.
            if (e.SystemKey == System.Windows.Input.Key.F4)
            {
                _Logger.Log("Preview Down: In F4", Category.Info);

                if (IsAltKeyDown)
                {
                    _Logger.Log("Preview Down: In F4, TalkOverEnded", Category.Info);

                    await OnTalkOverEnded();

                    // The menu service is resolved from the container here, not injected.
                    var menuService = ContainerLocator.Container.Resolve<IMenuService>();
                    var exitMenuItem = menuService?.GetMenuItemById("Exit", menuService?.MenuItems);
                    exitMenuItem?.Command?.Execute(exitMenuItem?.CommandParameter);
                }

                return;
            }

            // The arrow checks are separate ifs, so only the matching key acts. All four fall
            // through to the focus call at the end.
            if (e.Key == System.Windows.Input.Key.Left)
            {
                if (AreControlsEnabled)
                {
                    SelectedViewModel?.PrevFrequency();
                }
            }

            if (e.Key == System.Windows.Input.Key.Right)
            {
                // During a pending guided answer, Right skips to the next frequency instead of
                // moving the selection.
                if (IsGuidedModeResponseNeeded)
                {
                    await (SelectedViewModel?.OnGuidedModeCommand(GuideModeCommands.ToneSkipped) ?? Task.CompletedTask);
                }
                else if (AreControlsEnabled)
                {
                    SelectedViewModel?.NextFrequency();
                }
            }

            if (e.Key == System.Windows.Input.Key.Up)
            {
                if (AreControlsEnabled)
                {
                    SelectedViewModel?.PrevDecible();
                }
            }

            if (e.Key == System.Windows.Input.Key.Down)
            {
                if (AreControlsEnabled)
                {
                    await (SelectedViewModel?.NextDecible() ?? Task.CompletedTask);
                }
            }

            // Enter marks a point in manual mode and answers heard in guided mode. It returns
            // early, so focus is not moved.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                if (IsManualMode)
                {
                    SelectedViewModel?.MarkPoint();
                }
                else if (IsGuidedModeResponseNeeded)
                {
                    await (SelectedViewModel?.OnGuidedModeCommand(GuideModeCommands.ToneHeard) ?? Task.CompletedTask);
                }

                return;
            }

            // Space starts a tone unless a guided answer is pending, a tone is already playing or
            // held, or talk-over runs.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                if (IsGuidedModeResponseNeeded)
                    return;

                if (IsTonePlaying || IsSpaceKeyDown || _IsLeftMouseButtonPressed)
                    return;

                if (IsTalkingOver)
                    return;

                // The space marker is set before the tone starts, so the button state computed
                // during the start already accounts for it.
                IsSpaceKeyDown = true;
                IsTonePlaying = true;
                _Logger.Log("InSituAudiometryViewModel - Key.Space", Category.Debug);
            }


            // After an arrow key, focus returns to the selected side; SelectedViewModel must be
            // set here.
            if (e.Key == System.Windows.Input.Key.Right ||
                e.Key == System.Windows.Input.Key.Up ||
                e.Key == System.Windows.Input.Key.Left ||
                e.Key == System.Windows.Input.Key.Down)
                SelectedViewModel.SetInSituFocus();
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }

    /// <summary>
    /// Key release handler. Any key release while the space marker is set clears it and stops a
    /// Hold tone. Otherwise, releasing during Alt-held talk-over ends talk-over.
    /// </summary>
    public async void PreviewKeyUp(KeyEventArgs e)
    {
        _Logger.Log("Preview Up", Category.Info);

        try
        {
            if (IsSpaceKeyDown)
            {
                IsSpaceKeyDown = false;

                // Timed tones keep playing after Space is released and end through ToneCompleted.
                if (ManualToneLength == ManualToneLength.Hold && IsTonePlaying)
                {
                    StopTonePlaying().Await();
                }
            }
            else if (IsTalkingOver && IsAltKeyDown)
            {
                // Talk-over ends before Alt is cleared, matching the Alt+F4 and shutdown paths.
                _Logger.Log("Preview Up:In Alt", Category.Info);
                _Logger.Log("Preview Up:Talk Over Ended", Category.Info);

                await OnTalkOverEnded();
                IsAltKeyDown = false;
            }
        }
        catch (Exception ex)
        {
            _Logger.Log(ex.Message, Category.Exception);
        }
    }
    #endregion Preview key down
    #region INavigationService
    /// <summary>
    /// Marks the region context as being in in-situ and reads how the screen was entered; a missing
    /// parameter counts as false.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        if (RegionContext != null)
            RegionContext.IsInSitu = true;
        if (navigationContext != null)
        {
            IsExpressFit = navigationContext.Parameters[IsExpressFitParameter] as bool? ?? false;
            IsInSituFromPatient = navigationContext.Parameters[IsInSituFromPatientParameter] as bool? ?? false;
            // The header is hidden for both express fit and entry from the patient view.
            ShouldHideHeader = IsExpressFit || IsInSituFromPatient;
        }
    }

    /// <summary>
    /// Always true, so Prism reuses this instance whenever the view is navigated to again.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    /// <summary>
    /// Re-runs the InSitu tab navigation when it is still selected; see RefreshInSituTab.
    /// </summary>
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        RefreshInSituTab();
    }

    /// <summary>
    /// True from InitializeAsync until the current programs have been restarted on leaving, so that
    /// restart happens only once.
    /// </summary>
    private bool _InSituProgramRunning;
    /// <summary>
    /// Prism entry point; the async work and the continuation call happen in
    /// ExecuteConfirmNavigationRequest.
    /// </summary>
    public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        ExecuteConfirmNavigationRequest(navigationContext, continuationCallback).Await();
    }


    /// <summary>
    /// Decides whether navigation may leave. Unsaved edits with valid sides open a discard or save
    /// dialog; unsaved edits with missing frequencies show the fitting warning and veto. No edits
    /// restarts the current programs and allows.
    /// </summary>
    public async Task ExecuteConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        // Read before IsBusy is set, because DoSidesHaveRequiredFrequencies returns false while
        // busy.
        var validSides = DoSidesHaveRequiredFrequencies();
        // Busy disables the commands that observe IsBusy for the whole confirmation.
        IsBusy = true;
        // While the dialog from an earlier request is still open, _SkipDisplayDialogBox sends a
        // new request to the no-edits branch.
        if (IsDirty && !_SkipDisplayDialogBox)
        {
            if (validSides)
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(StringIDs.UnsavedChangesDescription),
                    Thumbnail = ProgressStates.Information,
                    PositiveLabel = GetString(StringIDs.DiscardChangesOption),
                    NegativeLabel = GetString(StringIDs.SaveChangesOption),
                    NegativeAction = async () =>
                    {
                        // Save restarts the current programs after writing the audiograms and
                        // clears dirty so navigation proceeds. Discard does the same without
                        // saving.
                        await SaveAudiograms();
                        if (_InSituProgramRunning == true)
                        {
                            await _ProgramHandler.StartCurrentPrograms();
                            _InSituProgramRunning = false;
                        }
                        _SkipDisplayDialogBox = false;
                        IsDirty = false;
                    },
                    PositiveAction = async () =>
                    {
                        if (_InSituProgramRunning == true)
                        {
                            await _ProgramHandler.StartCurrentPrograms();
                            _InSituProgramRunning = false;
                        }
                        _SkipDisplayDialogBox = false;
                        IsDirty = false;
                    },
                    CloseAction =  async () =>
                    {
                        // Closing the dialog restarts programs and clears dirty only if a device
                        // has disconnected; otherwise dirty stays set and the request is vetoed.
                        if (_InSituProgramRunning == true && IsAnyDeviceDisconnected())
                        {
                            await _ProgramHandler.StartCurrentPrograms();
                            _InSituProgramRunning = false;
                            IsDirty = false;
                        }
                        _SkipDisplayDialogBox = false;
                    },
                };

                var dialogParameters = new DialogParameters
                {
                    { "Title", GetString(StringIDs.UnsavedChangesTitle) },
                    { "MessageViewParameter", messageViewParameter }
                };
                // Set just before the dialog opens; each dialog action clears it again.
                _SkipDisplayDialogBox = true;

                await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);

                // The decision follows IsDirty after the dialog: still dirty vetoes, cleared
                // allows.
                if (IsDirty)
                {
                    continuationCallback?.Invoke(false);
                }
                else
                {
                    continuationCallback?.Invoke(true);
                }
            }
            else
            {
                // Missing frequencies always veto, whatever the user does in the dialog.
                await ShowFittingWarningDialog();
                continuationCallback?.Invoke(false);
            }
        }
        else
        {
           // With nothing unsaved, the current programs are restarted if the in-situ programs were
           // running, then navigation is allowed.
           if (_InSituProgramRunning == true)
            {
                await _ProgramHandler.StartCurrentPrograms();
                _InSituProgramRunning = false;
            }
           continuationCallback?.Invoke(true);
        }
        // Reached on every branch once the dialog or restart work is done.
        IsBusy = false;
    }

    /// <summary>
    /// Builds the mask of sides whose view model says connected and reports true when the
    /// connection handler's ConnectedSide does not contain all of them. For example, both views
    /// connected but the handler reporting only Right gives true.
    /// </summary>
    private bool IsAnyDeviceDisconnected()
    {
        bool isDisconnected = false;
        EarSide connectedSides = _ConnectionHandler.ConnectedSide;
        EarSide iSide = EarSide.None;

        iSide.IncludeIf(() => LeftViewModel.IsDeviceConnected, EarSide.Left);
        iSide.IncludeIf(() => RightViewModel.IsDeviceConnected, EarSide.Right);

        if (!connectedSides.ContainsSide(iSide))
        {
            isDisconnected = true;
        }
        return isDisconnected;
    }

    #endregion INavigationService

    #region Dispose
    /// <summary>
    /// Stops talk-over and then any tone before disposing the sides, clearing the in-situ programs,
    /// unhooking the handler events and calling the base Dispose.
    /// </summary>
    public override void Dispose()
    {
        // Unsubscribed first, so a shutdown reply during teardown cannot reach a half-disposed
        // instance.
        _EventAggregator.GetEvent<ShuttingDownEvent>().Unsubscribe(OnContinueFittingShutdownDeclined);
            Action action = () =>
                    {
                        // Final teardown. The sides are disposed before the in-situ programs are
                        // cleared and before the completion events are unhooked.
                        Action internalDisposeAction = () =>
                        {
                            _RightViewModel?.Dispose();
                            _LeftViewModel?.Dispose();
                            StopPrograms();

                            _InSituProgramHandler.TalkOverCompleted -= InSituCommunicationHandler_TalkOverStopped;
                            _InSituProgramHandler.ToneCompleted -= InSituCommunicationHandler_ToneCompleted;
                            IsInitialized = false;

                            base.Dispose();
                        };

                        // When a tone is playing, the teardown is passed to Await as the
                        // continuation that follows StopTonePlaying.
                        if(IsTonePlaying)
                        {
                            StopTonePlaying().Await(()=> { internalDisposeAction(); });
                        }
                        else
                        {
                         internalDisposeAction();
                        }
                    };

        // Talk-over is stopped first, and the rest of the disposal follows through the Await
        // continuation.
        if (IsTalkingOver)
        {
            StopTalkOver().Await(() => { action(); });
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Clears the in-situ programs. A failure is logged so the rest of Dispose still runs.
    /// </summary>
    private void StopPrograms()
    {
        try
        {
            _Logger.Log("InSituAudiometryViewModel - Stopping InSitu Program(s)...", Category.Debug);
            _InSituProgramHandler.ClearInsituPrograms();
        }
        catch (Exception ex)
        {
            _Logger.Log("InSituAudiometryViewModel.StopPrograms Exception: " + ex.Message, Category.Exception);
        }
    }
    #endregion Dispose

}
