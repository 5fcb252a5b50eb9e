/*
 * Runs an insertion-gain measurement screen. It fills selector lists for fitting type, measurement
 * type, signal type and program from the region context and the fitting handlers. It makes sure a
 * REM program exists for each measured ear, then starts measurements through the region context's
 * RemBridge as a queue of input levels and modes. Results come back as RemBridge events; their
 * handlers share one semaphore and clear and redraw chart curves, update the snackbar status and
 * publish busy state. Changing a selector while curve data exists asks the user first: Yes
 * rebuilds the programs and curves, any other answer restores the previous selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Prism.Commands;
using Prism.Events;

using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.AutoREM2.Common;

using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;

using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;

using CyveZo.Fuse3.Presentation;

using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Material;

using CyveZo.Fuse3.Shared.Common;

using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;

using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;

using CyveZo.Fuse3.Automation;

using IMC2 = Privevex.IMC2.DataDefinitions;
using EarSide = CyveZo.XPlatform.Common.EarSide;
using BaseViewModel = CyveZo.Fuse2.UICommon.BaseViewModel;
using AutoREM = CyveZo.Fuse3.Automation.AutoREM;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    /// <summary>
    /// The region context supplies nearly everything this view model works on: the RemBridge, the
    /// two chart view models, the cached UI values, the measured side and the snackbar.
    /// RegionContext must therefore be assigned before InitializeAsync runs.
    /// </summary>
    public class InsertionGainViewModel : BaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>
    {
      #region Constructors

        /// <summary>
        /// Chains to the full constructor with every dependency null. The methods below then fall
        /// back to their null checks wherever they have one.
        /// </summary>
        public InsertionGainViewModel() : this(null, null, null, null, null, null, null, null)
        {

        }

        public InsertionGainViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IFittingAPIREMHandler remHandler, IFittingAPIProgramsHandler programsHandler, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionProperties, IControlsExtendedFactory controlsExtendedFactory) : base(stringServiceManager, cyvezoDialogService)
          {
              // The backing field is written directly. Going through the MatchTargetMed setter
              // would run SetMeasurementsStatus, which dereferences _RegionContext, and
              // _RegionContext is still null during construction.
              _MatchTargetMed = true;

              _EventAggregator = eventAggregator;
              _REMHandler = remHandler;
              _ProgramsHandler = programsHandler;
              _FeaturesHandler = featuresHandler;
              _SessionPropertiesHandler = sessionProperties;
              _ControlsExtendedFactory = controlsExtendedFactory;
          }

          #endregion
        #region Constants

        /// <summary>
        /// Ids resolved through GetString and registered by Initialize through AddStrings. REIGdb
        /// and REIG carry the same id value, so both resolve to the same text.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public const string Ok = "7668";
            public const string Limiter = "10621";
            public const string LimiterTitle = "10622";
            public static readonly string Measure50 = "7746";
            public static readonly string Measure65 = "7747";
            public static readonly string Measure70 = "7836";
            public static readonly string Measure80 = "7748";
            public static readonly string Measure90 = "7837";
            public static readonly string Cancel = "2190";
            public static readonly string Optional = "7758";
            public static readonly string Information = "7749";
            public static readonly string SignalType = "9981";
            public static readonly string PureTone = "9982";
            public static readonly string RainbowPassage = "9983";
            public static readonly string ISTS = "9986";
            public static readonly string SpeechNoise = "9987";
            public static readonly string Ready = "7770";
            public static readonly string ChooseProgram = "9992";
            public static readonly string Measuring = "6103";
            public static readonly string TargetNotMatched = "6110";
            public static readonly string TargetMatched = "6111";
            public static readonly string Completed = "7839";
            public static readonly string Canceled = "6107";
            public static readonly string WarningTitle = "10015";
            public static readonly string WarningMessage = "10016";
            public static readonly string Yes = "840";
            public static readonly string No = "841";
            public static readonly string PleaseWait = "9957";
            public static readonly string FittingType = "9976";
            public static readonly string OpenFitting = "9979";
            public static readonly string ClosedFitting = "9980";

            public static readonly string SpeechWeightNoiseWarning = "10581";
            public static readonly string VentAccomodations = "10992";
            public static readonly string REIGdb = "10993";
            public static readonly string MatchTarget = "10994";
            public static readonly string QuickRun = "10995";

            public static readonly string QuickRunToolTip = "10997";
            public static readonly string MatchTargetToolTip = "10996";


            public static readonly string RunMeasurementTest = "10998";
            public static readonly string CancelTest = "10999";

            public static readonly string Fifty = "9244";
            public static readonly string SixtyFive = "9247";
            public static readonly string Eighty = "9250";
            public static readonly string VentAccomodationToolTip = "11030";
            public static readonly string MeasurementType = "11142";
            public static readonly string MeasurementTypeToolTip = "11123";
            public static readonly string REAG = "11143";
            public static readonly string REAR = "11383";
            public static readonly string REIG = "10993";

            public static readonly string On = "257";
            public static readonly string Off = "258";
        }

        /// <summary>
        /// Each entry pairs the member's own name with an ObjectName that has id -1 and a literal
        /// fallback text.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Measure50 = new Tuple<string, ObjectName>(nameof(Measure50), new ObjectName(-1, "Measure 50"));
            public static readonly Tuple<string, ObjectName> Measure65 = new Tuple<string, ObjectName>(nameof(Measure65), new ObjectName(-1, "Measure 65"));
            public static readonly Tuple<string, ObjectName> Measure70 = new Tuple<string, ObjectName>(nameof(Measure70), new ObjectName(-1, "Measure 70"));
            public static readonly Tuple<string, ObjectName> Measure80 = new Tuple<string, ObjectName>(nameof(Measure80), new ObjectName(-1, "Measure 80"));
            public static readonly Tuple<string, ObjectName> Measure90 = new Tuple<string, ObjectName>(nameof(Measure90), new ObjectName(-1, "Measure 90"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>(nameof(Cancel), new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> Optional = new Tuple<string, ObjectName>(nameof(Optional), new ObjectName(-1, "Optional"));
            public static readonly Tuple<string, ObjectName> Information = new Tuple<string, ObjectName>(nameof(Information), new ObjectName(-1, "Information"));
            public static readonly Tuple<string, ObjectName> SignalType = new Tuple<string, ObjectName>(nameof(SignalType), new ObjectName(-1, "Signal Type"));
            public static readonly Tuple<string, ObjectName> PureTone = new Tuple<string, ObjectName>(nameof(PureTone), new ObjectName(-1, "Pure Tone"));
            public static readonly Tuple<string, ObjectName> PinkNoise = new Tuple<string, ObjectName>(nameof(PinkNoise), new ObjectName(-1, "Pink Noise"));
            public static readonly Tuple<string, ObjectName> RainbowPassage = new Tuple<string, ObjectName>(nameof(RainbowPassage), new ObjectName(-1, "Rainbow Passage"));
            public static readonly Tuple<string, ObjectName> ISTS = new Tuple<string, ObjectName>(nameof(ISTS), new ObjectName(-1, "ISTS"));
            public static readonly Tuple<string, ObjectName> SpeechNoise = new Tuple<string, ObjectName>(nameof(SpeechNoise), new ObjectName(-1, "Speech Noise"));
            public static readonly Tuple<string, ObjectName> Ready = new Tuple<string, ObjectName>(nameof(Ready), new ObjectName(-1, "Ready"));
            public static readonly Tuple<string, ObjectName> ChooseProgram = new Tuple<string, ObjectName>(nameof(ChooseProgram), new ObjectName(-1, "Choose Program"));
            public static readonly Tuple<string, ObjectName> Measuring = new Tuple<string, ObjectName>(nameof(Measuring), new ObjectName(-1, "Measuring"));
            public static readonly Tuple<string, ObjectName> TargetNotMatched = new Tuple<string, ObjectName>(nameof(TargetNotMatched), new ObjectName(-1, "Target curves not matched"));
            public static readonly Tuple<string, ObjectName> TargetMatched = new Tuple<string, ObjectName>(nameof(TargetMatched), new ObjectName(-1, "Target curves matched"));
            public static readonly Tuple<string, ObjectName> Completed = new Tuple<string, ObjectName>(nameof(Completed), new ObjectName(-1, "Completed"));
            public static readonly Tuple<string, ObjectName> Canceled = new Tuple<string, ObjectName>(nameof(Canceled), new ObjectName(-1, "Canceled"));
            public static readonly Tuple<string, ObjectName> WarningTitle = new Tuple<string, ObjectName>(nameof(WarningTitle), new ObjectName(-1, "WarningTitle"));
            public static readonly Tuple<string, ObjectName> WarningMessage = new Tuple<string, ObjectName>(nameof(WarningMessage), new ObjectName(-1, "WarningMessage"));
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>(nameof(Yes), new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>(nameof(No), new ObjectName(-1, "No"));
            public static readonly Tuple<string, ObjectName> PleaseWait = new Tuple<string, ObjectName>(nameof(PleaseWait), new ObjectName(-1, "PleaseWait"));
            public static readonly Tuple<string, ObjectName> FittingType = new Tuple<string, ObjectName>(nameof(FittingType), new ObjectName(-1, "Fitting Type"));
            public static readonly Tuple<string, ObjectName> OpenFitting = new Tuple<string, ObjectName>(nameof(OpenFitting), new ObjectName(-1, "Open Fitting"));
            public static readonly Tuple<string, ObjectName> ClosedFitting = new Tuple<string, ObjectName>(nameof(ClosedFitting), new ObjectName(-1, "Closed Fitting"));
            public static readonly Tuple<string, ObjectName> SpeechWeightNoiseWarning = new Tuple<string, ObjectName>(nameof(SpeechWeightNoiseWarning), new ObjectName(-1, "Speech Weight Noise Warning"));

            public static readonly Tuple<string, ObjectName> VentAccomodations = new Tuple<string, ObjectName>(nameof(VentAccomodations), new ObjectName(-1, "Vent Accomodations"));
            public static readonly Tuple<string, ObjectName> REIGdb = new Tuple<string, ObjectName>(nameof(REIGdb), new ObjectName(-1, "REIG db"));
            public static readonly Tuple<string, ObjectName> MatchTarget = new Tuple<string, ObjectName>(nameof(MatchTarget), new ObjectName(-1, "Match Target"));
            public static readonly Tuple<string, ObjectName> QuickRun = new Tuple<string, ObjectName>(nameof(QuickRun), new ObjectName(-1, "Quick Run"));
            public static readonly Tuple<string, ObjectName> MatchTargetToolTip = new Tuple<string, ObjectName>(nameof(MatchTargetToolTip), new ObjectName(-1, "All input level adjusted based off of 65db measurement."));
            public static readonly Tuple<string, ObjectName> QuickRunToolTip = new Tuple<string, ObjectName>(nameof(QuickRunToolTip), new ObjectName(-1, "Traditional REM measurement where each input level is adjusted individually."));
            public static readonly Tuple<string, ObjectName> RunMeasurementTest = new Tuple<string, ObjectName>(nameof(RunMeasurementTest), new ObjectName(-1, "Run Measurement Test"));
            public static readonly Tuple<string, ObjectName> CancelTest = new Tuple<string, ObjectName>(nameof(CancelTest), new ObjectName(-1, "Cancel Test"));
            public static readonly Tuple<string, ObjectName> Fifty = new Tuple<string, ObjectName>(nameof(Fifty), new ObjectName(-1, "50"));
            public static readonly Tuple<string, ObjectName> SixtyFive = new Tuple<string, ObjectName>(nameof(SixtyFive), new ObjectName(-1, "65"));
            public static readonly Tuple<string, ObjectName> Eighty = new Tuple<string, ObjectName>(nameof(Eighty), new ObjectName(-1, "80"));

            public static readonly Tuple<string, ObjectName> MeasurementType = new Tuple<string, ObjectName>(nameof(MeasurementType), new ObjectName(-1, "MeasurementType"));
            public static readonly Tuple<string, ObjectName> MeasurementTypeToolTip = new Tuple<string, ObjectName>(nameof(MeasurementTypeToolTip), new ObjectName(-1, "MeasurementTypeToolTip"));

            public static readonly Tuple<string, ObjectName> REIG = new Tuple<string, ObjectName>(nameof(REIG), new ObjectName(-1, "REIG"));
            public static readonly Tuple<string, ObjectName> REAG = new Tuple<string, ObjectName>(nameof(REAG), new ObjectName(-1, "REAG"));
            public static readonly Tuple<string, ObjectName> REAR = new Tuple<string, ObjectName>(nameof(REAR), new ObjectName(-1, "REAR"));
            public static readonly Tuple<string, ObjectName> On = new Tuple<string, ObjectName>(nameof(On), new ObjectName(-1, "On"));
            public static readonly Tuple<string, ObjectName> Off = new Tuple<string, ObjectName>(nameof(Off), new ObjectName(-1, "Off"));

        }

        #endregion

        #region Private Members

        private readonly IFittingAPIREMHandler _REMHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        /// <summary>
        /// Created in InitializeAsync and disposed in Dispose. The started, ended, cancelled,
        /// limited and error handlers take this lock before touching shared state so their bodies
        /// do not interleave. While it is null (before InitializeAsync) those handlers run without
        /// locking.
        /// </summary>
        private SafeSingleSemaphoreSlim _SafeSingleSemaphoreSlim;

        /// <summary>
        /// Set by OnRemError. While it is true, the ended and cancelled handlers leave the snackbar
        /// alone. Every other RemBridge handler sets it back to false before releasing the lock.
        /// </summary>
        private bool _IsInError;
        /// <summary>
        /// Raised while a selection is being put back after the user declines the warning dialog,
        /// so the property setters and change handlers do not start another update.
        /// </summary>
        private bool _IsRevertingAction;
        /// <summary>
        /// Re-entrancy guard for the QuickRun/MatchTarget setters. While it is set, those setters
        /// only store their value instead of routing through SetLowBooleanState or
        /// SetHighBooleanState again.
        /// </summary>
        private bool _IsSettingCalibrationType;

        /// <summary>
        /// Only signal types listed here become selectable. InitializeSignalTypes skips any other
        /// type that the bridge's signal properties report.
        /// </summary>
        private readonly Dictionary<IMC2.TSignalType, string> _SignalTypeToStringIdMapping = new Dictionary<IMC2.TSignalType, string>
          {
              {IMC2.TSignalType.ISTS, RunTimeStringIDs.ISTS},
              {IMC2.TSignalType.Tone, RunTimeStringIDs.PureTone},
              {IMC2.TSignalType.RainbowPassage, RunTimeStringIDs.RainbowPassage},
              { IMC2.TSignalType.SpeechNoise,  RunTimeStringIDs.SpeechNoise}
          };

        #endregion

        #region Public Members

        private AutoREMRegionContextViewModel _RegionContext;

        /// <summary>
        /// Replacing the context on an initialized instance first runs Dispose, which detaches
        /// handlers from the old bridge and clears its charts while _RegionContext still points at
        /// it. The setter then calls Initialize, but Initialize only redoes the synchronous part.
        /// The event wiring comes back only when InitializeAsync runs again, because Dispose also
        /// cleared IsInitializedAsync.
        /// </summary>
        public AutoREMRegionContextViewModel RegionContext { get => _RegionContext; set {
              bool wasInitialized = IsInitialized;
              if (wasInitialized) { Dispose(); }
              SetProperty(ref _RegionContext, value);
              if (wasInitialized) { Initialize(); }
            }
        }

        /// <summary>
        /// Holds two boolean items, On (true) and Off (false), mirroring
        /// CachedUIValues.IsOpenFitting.
        /// </summary>
        public IObjectSegmentedControlViewModel RemFittingTypes { get => _RemFittingTypes; set => SetProperty(ref _RemFittingTypes, value); }

        private IObjectSegmentedControlViewModel _RemFittingTypes;

        /// <summary>
        /// Holds two TargetTypes items, REAG and REIG. Selection changes go to TargetTypeChanged.
        /// </summary>
        public IObjectSegmentedControlViewModel MeasurementTypes { get => _MeasurementTypes; set => SetProperty(ref _MeasurementTypes, value); }

        private IObjectSegmentedControlViewModel _MeasurementTypes;

        public ObservableCollection<SignalTypeItemViewModel> SignalTypeItemViewModels
        { get => _SignalTypeItemViewModels; private set => SetProperty(ref _SignalTypeItemViewModels, value); }

        private ObservableCollection<SignalTypeItemViewModel> _SignalTypeItemViewModels;

        public SignalTypeItemViewModel SignalTypeItemViewModel
        {
            get => _SignalTypeItemViewModel;
            set {
              // On the very first assignment the old value is null, so the new value is used as
              // the "old" one. If the user then declines, the revert re-selects that same value.
              var oldValue = _SignalTypeItemViewModel ?? value;
              SetProperty(ref _SignalTypeItemViewModel, value);
              if (!_IsRevertingAction) {
                // SignalTypeItemViewModelUpdated does nothing until both initialization flags are
                // set. Assignments made inside InitializeSignalTypes therefore never open the
                // warning dialog.
                SignalTypeItemViewModelUpdated(oldValue).Await();
              }
            }
        }

        private SignalTypeItemViewModel _SignalTypeItemViewModel;

        public ObservableCollection<IntDoubleItemViewModel> ProgramItemViewModels
        { get => _ProgramItemViewModels; private set => SetProperty(ref _ProgramItemViewModels, value); }

        private ObservableCollection<IntDoubleItemViewModel> _ProgramItemViewModels;

        public IntDoubleItemViewModel ProgramItemViewModel
        {
            get => _ProgramItemViewModel;
            set {
              // Same pattern as SignalTypeItemViewModel. The first assignment reverts to itself,
              // and assignments during InitializePrograms are ignored because IsInitializedAsync
              // is still false.
              var oldValue = _ProgramItemViewModel ?? value;
              SetProperty(ref _ProgramItemViewModel, value);
              if (!_IsRevertingAction) {
                ProgramItemViewModelUpdated(oldValue).Await();
              }
            }
        }

        private IntDoubleItemViewModel _ProgramItemViewModel;

        /// <summary>
        /// Set by ExecuteAutoRem and OnReigStarted. ResetInputLevelBeingMeasured(false) sets it
        /// back to Unknown. OnReigLimited reads it to decide which levels to clear.
        /// </summary>
        public InputLevel InputLevelBeingMeasured { get => _InputLevelBeingMeasured; private set => SetProperty(ref _InputLevelBeingMeasured, value); }

        private InputLevel _InputLevelBeingMeasured;

        /// <summary>
        /// Only changed through SetIsPreparing, so the IsBusyEvent publication always stays in step
        /// with this flag.
        /// </summary>
        public bool IsPreparing { get => _IsPreparing; private set => SetProperty(ref _IsPreparing, value); }

        private bool _IsPreparing;

        public bool DisplaySpeechWeightNoiseWarning { get => _DisplaySpeechWeightNoiseWarning; private set => SetProperty(ref _DisplaySpeechWeightNoiseWarning, value); }

        private bool _DisplaySpeechWeightNoiseWarning;

        /// <summary>
        /// Recomputed by SetMeasurementsStatus. It is true when either ear has a stored
        /// medium-level measurement curve for the bridge's currently selected target type.
        /// </summary>
        public bool MediumMeasurementRun {
            get => _MediumMeasurementRun; set => SetProperty(ref _MediumMeasurementRun, value);
        }

        /// <summary>
        /// Equals MediumMeasurementRun || MatchTargetMed, as computed in SetMeasurementsStatus.
        /// </summary>
        public bool CanRunSoftOrLoud {
            get => _CanRunSoftOrLoud; set => SetProperty(ref _CanRunSoftOrLoud, value);
        }

        /// <summary>
        /// Setting true from outside makes soft quick run and soft match target mutually exclusive.
        /// With the guard raised, SetLowBooleanState stores MatchTargetLow=false and then
        /// QuickRunLow=true, and both land in the else branch. Setting false just stores it, so
        /// both soft flags may end up false.
        /// </summary>
        public bool QuickRunLow {
            get => _QuickRunLow;
            set {
              if(!_IsSettingCalibrationType && value) {
                _IsSettingCalibrationType = true;
                SetLowBooleanState(quickRun: true, matchTarget: false);
                _IsSettingCalibrationType = false;
              }
              else {
                SetProperty(ref _QuickRunLow, value);
              }
            }
        }

        /// <summary>
        /// Same exclusive switch as QuickRunLow, applied to the loud-level pair through
        /// SetHighBooleanState.
        /// </summary>
        public bool QuickRunHigh {
            get => _QuickRunHigh;
            set {
              if(!_IsSettingCalibrationType && value) {
                _IsSettingCalibrationType = true;
                SetHighBooleanState(quickRun: true, matchTarget: false);
                _IsSettingCalibrationType = false;
              }
              else {
                SetProperty(ref _QuickRunHigh, value);
              }
            }
        }

        /// <summary>
        /// Mirror of QuickRunLow. Setting true stores QuickRunLow=false and MatchTargetLow=true
        /// under the guard.
        /// </summary>
        public bool MatchTargetLow {
            get => _MatchTargetLow;
          set {
              if(!_IsSettingCalibrationType && value) {
                _IsSettingCalibrationType = true;
                SetLowBooleanState(quickRun: false, matchTarget: true);
                _IsSettingCalibrationType = false;
              }
              else {
                SetProperty(ref _MatchTargetLow, value);
              }
            }
        }

        /// <summary>
        /// Medium has no quick-run counterpart, so there is no exclusivity guard here. Every
        /// assignment re-evaluates whether soft or loud may still be chosen.
        /// </summary>
        public bool MatchTargetMed {
            get => _MatchTargetMed; 
            // check set measurement status on this change.
            set {SetProperty(ref _MatchTargetMed, value); SetMeasurementsStatus();}
        }

        /// <summary>
        /// Mirror of QuickRunHigh. Setting true stores QuickRunHigh=false and MatchTargetHigh=true
        /// under the guard.
        /// </summary>
        public bool MatchTargetHigh {
            get => _MatchTargetHigh;
          set {
              if(!_IsSettingCalibrationType && value) {
                _IsSettingCalibrationType = true;
                SetHighBooleanState(quickRun: false, matchTarget: true);
                _IsSettingCalibrationType = false;
              }
              else {
                SetProperty(ref _MatchTargetHigh, value);
              }
            }
        }

        /// <summary>
        /// Both commands are created in InitializeCommands, so they are null until InitializeAsync
        /// runs.
        /// </summary>
        public ICommand RunMeasurementTestCommand { get => _RunMeasurementTestCommand; private set => SetProperty(ref _RunMeasurementTestCommand, value); }

        public ICommand CancelMeasurementTestCommand { get => _CancelMeasurementTestCommand; private set => SetProperty(ref _CancelMeasurementTestCommand, value); }

        private bool _MediumMeasurementRun;
        private bool _CanRunSoftOrLoud;
        private bool _QuickRunLow;
        private bool _QuickRunHigh;
        private ICommand _RunMeasurementTestCommand;
        private ICommand _CancelMeasurementTestCommand;
        private bool _MatchTargetLow;
        private bool _MatchTargetMed;
        private bool _MatchTargetHigh;

        #endregion

        #region Main Methods

        /// <summary>
        /// The IsInitialized check makes repeated calls harmless, including the call from the
        /// RegionContext setter.
        /// </summary>
        public override void Initialize() {
          if (!IsInitialized){
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));
            IsInitialized = true;
          }
        }

        /// <summary>
        /// The order matters. The semaphore and commands come first. The selector lists and
        /// programs are built while IsInitializedAsync is still false, so their property setters
        /// raise no dialogs. Programs are prepared next, then charts and status are drawn, and only
        /// then are the RemBridge handlers attached. InitializeFittingTypes and
        /// InitializeMeasurementTypes dereference _RegionContext and its RemBridge without checks.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                _SafeSingleSemaphoreSlim = new SafeSingleSemaphoreSlim();

                InitializeCommands();
                InitializeFittingTypes();
                InitializeMeasurementTypes();
                InitializeSignalTypes();
                await InitializePrograms();

                if (RegionContext != null) {
                  // Preparation is needed when a measured ear has no REM program yet. For example,
                  // with MeasuredSide containing both ears, RemProgramRight set and RemProgramLeft
                  // null, the expression is true. With a null _REMHandler it is always false.
                  SetIsPreparing(_REMHandler != null && ((_REMHandler.RemProgramRight == null && RegionContext.MeasuredSide.ContainsSide(EarSide.Right)) || (_REMHandler.RemProgramLeft == null && RegionContext.MeasuredSide.ContainsSide(EarSide.Left))));
                }
                
                if(IsPreparing) {
                  if(RegionContext != null) {
                    // Any existing REM program state is cleaned up before InitializeRemProgram
                    // recreates the missing ones.
                    await RegionContext.CleanupRemProgram();
                  }
                  await InitializeRemProgram();
                  SetIsPreparing(false);
                  // IsPreparing is false at this point, so this shows the Ready status. When no
                  // preparation was needed, no status is set here.
                  SetStatus(!IsPreparing);
                }

                // Draws whatever the bridge already has stored, plus the targets of the current
                // programs. This lets an earlier measurement reappear when the screen is
                // revisited.
                SetChartCurves();
                RegionContext?.SetTargetRuleDisplay(true);
                SetInformation();
                SetMeasurementsStatus();
                SetFittingRuleTargetType();

                // Handlers are attached only after charts, status and target type are set, so a
                // bridge event cannot find this view model half built.
                AttachEvents();
                _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();

                IsInitializedAsync = true;
            }
        }

        /// <summary>
        /// Clears what this view model put on the shared region context (snackbar, information,
        /// chart curves) and detaches from the bridge before the context can be replaced. Both
        /// flags are reset, so the next Initialize and InitializeAsync run in full.
        /// </summary>
        public override void Dispose()
          {
            if (IsInitialized)
            {
                if (RegionContext != null)
                {
                    RegionContext.MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
                    RegionContext.ClearInformation();
                }
                
                ClearCurves();
                DetachEvents();

                // The field is not set to null after disposal. Handlers are detached just before
                // this, so none of them should reach it afterwards.
                _SafeSingleSemaphoreSlim?.Dispose();
                
                IsInitialized = false;
                IsInitializedAsync = false;
                base.Dispose();
            }
          }

        /// <summary>
        /// Builds the measurement plan: medium first, then soft, then loud. At soft and loud, match
        /// target takes precedence over quick run. For example, MatchTargetMed, QuickRunLow and
        /// MatchTargetHigh true gives (Medium, MatchTarget), (Soft, QuickRun), (Loud, MatchTarget).
        /// With nothing set, an empty queue is still passed on.
        /// </summary>
        private Task RunMeasurementTest() {
          Queue<KeyValuePair<InputLevel, MeasurementModes>> measurementModes = new Queue<KeyValuePair<InputLevel, Backend.MeasurementModes>>();
          if(MatchTargetMed) {
            measurementModes.Enqueue(new KeyValuePair<InputLevel, MeasurementModes>(InputLevel.Medium, MeasurementModes.MatchTarget));
          }
          if(MatchTargetLow) {
            measurementModes.Enqueue(new KeyValuePair<InputLevel, MeasurementModes>(InputLevel.Soft, MeasurementModes.MatchTarget));
          }
          else if(QuickRunLow) {
            measurementModes.Enqueue(new KeyValuePair<InputLevel, MeasurementModes>(InputLevel.Soft, MeasurementModes.QuickRun));
          }
          if(MatchTargetHigh) {
            measurementModes.Enqueue(new KeyValuePair<InputLevel, MeasurementModes>(InputLevel.Loud, MeasurementModes.MatchTarget));
          }
          else if(QuickRunHigh) {
            measurementModes.Enqueue(new KeyValuePair<InputLevel, MeasurementModes>(InputLevel.Loud, MeasurementModes.QuickRun));
          }

          // Medium is only the level recorded in InputLevelBeingMeasured before the run. The
          // bridge receives the whole queue.
          return ExecuteAutoRem(InputLevel.Medium, measurementModes);
        }

        private async Task CancelMeasurementTest() {
          if (RegionContext != null && RegionContext.RemBridge != null) {
            // The bridge is only asked to cancel here. Chart clearing and status changes happen in
            // the cancelled or limited handlers if the bridge raises those events.
            await RegionContext.RemBridge.CancelCurrentRemOperation(true);
          }
        }

        /// <summary>
        /// Does nothing unless the bridge, the REM handler and a selected signal are all present.
        /// In silent mode the queue is ignored and a single fake result for inputLevel is produced
        /// instead.
        /// </summary>
        private async Task ExecuteAutoRem(InputLevel inputLevel,  Queue<KeyValuePair<InputLevel, MeasurementModes>> measurementModes) {
          if (RegionContext?.RemBridge != null && _REMHandler != null && SignalTypeItemViewModel != null) {
                InputLevelBeingMeasured = inputLevel;
                // done this way to show that we can control RIF without the device being attached.
                if (RegionContext.InSilentMode) {
                  PerformFakeReigMeasurement(inputLevel);
                }
                else {
                  // Passes both ears' REM programs and the cached open-fitting flag. Either
                  // program may be null when only one ear is measured.
                  await RegionContext.RemBridge.PerformAllMeasurements(SignalTypeItemViewModel.Value, _REMHandler.RemProgramLeft, _REMHandler.RemProgramRight, RegionContext.CachedUIValues.IsOpenFitting, measurementModes);
                }
            }
          
        }

        /// <summary>
        /// Publishes busy=true without resetting the level, then takes the level from the sender. A
        /// sender that is not a RemBridge yields Unknown, which clears no specific level below.
        /// </summary>
        private async void OnReigStarted(object sender, EventArgs e) {
          if(_SafeSingleSemaphoreSlim != null) {
            await _SafeSingleSemaphoreSlim.Lock();
          }
          ResetInputLevelBeingMeasured(true);
          // A sender that is not a RemBridge yields Unknown.
          InputLevelBeingMeasured = ((sender as RemBridge)?.InputLevel ?? InputLevel.Unknown);
          if (RegionContext != null) {
                // A medium start begins a new sequence. Soft and loud results from an earlier run
                // are wiped from the charts, the bridge and the cached UI values. Only targets
                // remain after the redraw.
                if (InputLevelBeingMeasured == InputLevel.Medium)
                {
                  ClearChartCurves(InputLevel.Soft);
                  ClearChartCurves(InputLevel.Loud);

                  // Reset to empty to prevent:
                  // 1. Mismatch in amount of values calculated from measurements and sent to the REM session.
                  // 2. Prevent the chart from being populated from things that are old.
                  RegionContext.RemBridge?.ClearCurveData(AutoRemCurveType.InsertionGain, AutoRemCurveType.AidedGain, AutoRemCurveType.AidedResponse);
                  SetChartCurves();

                  RegionContext.CachedUIValues.ResetAdjustGainValues();
                  RegionContext.CachedUIValues.ResetCurveValues(InputLevel.Unknown);
                  RegionContext.ResetChartValuesFromCache(InputLevel.Unknown, EarSide.None);
                }

                StatusViewModel statusViewModel = new StatusViewModel { Status = ProgressStates.Progress, Message = GetString(RunTimeStringIDs.Measuring) };
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, SnackbarTypes.KeepOpen, true, true);
            }

            // Clears the curves of the level now being measured. For a medium start, soft and loud
            // were already cleared above, so this removes the old medium curve.
            ClearChartCurves(InputLevelBeingMeasured);


            if (RegionContext != null) {
              // Mute states are set to (false, false) for the measurement. The ended, cancelled
              // and limited handlers call RevertMuteStates to undo this.
              await RegionContext.UpdateMuteStates(false, false);
            }

            _IsInError = false;

            _SafeSingleSemaphoreSlim?.Unlock();
        }

        /// <summary>
        /// Runs without the semaphore and only draws. A result tagged for both ears puts the same
        /// curve object on the right and the left chart.
        /// </summary>
        private void OnReigDataReady(object sender, RemOperationEventArgs e) {
          if (RegionContext?.RemBridge != null && e?.Curve != null)
          {
            var side = e.DataReady.Side.ToEarSide();
            if (side == EarSide.Both)
            {
              var rightViewModel = RegionContext.GetChartViewModel(EarSide.Right);
              this.SetChartCurve(rightViewModel, e.Curve);

              var leftViewModel = RegionContext.GetChartViewModel(EarSide.Left);
              this.SetChartCurve(leftViewModel, e.Curve);
}
            else
            {
              var viewModel = RegionContext.GetChartViewModel(side);
              this.SetChartCurve(viewModel, e.Curve);
            }
          }
        }

        /// <summary>
        /// Thin synchronous adapter, because the bridge events and PerformFakeReigMeasurement both
        /// call a void handler. The async work runs through Await.
        /// </summary>
        private void OnReigEnded(object sender, RemFinishedOperationEventsArgs e)
        {
          OnReigEndedAsync(e).Await();
        }

        /// <summary>
        /// The status depends on InsertionGainCurveMatched: true gives Good/TargetMatched, false
        /// gives Error/TargetNotMatched, and null gives Good/Completed. When an error was reported,
        /// both the snackbar and SetMeasurementsStatus are skipped, but the final curves are still
        /// drawn.
        /// </summary>
        private async Task OnReigEndedAsync(RemFinishedOperationEventsArgs e)
        {
            if (_SafeSingleSemaphoreSlim != null)
            {
                await _SafeSingleSemaphoreSlim.Lock();
            }
            ResetInputLevelBeingMeasured(false);
            if (RegionContext != null && !_IsInError)
            {
                var statusViewModel = new StatusViewModel();
                if (e?.InsertionGainCurveMatched.HasValue == true)
                {
                    if(e.InsertionGainCurveMatched.Value == true)
                    {
                      statusViewModel.Status = ProgressStates.Good;
                      statusViewModel.Message = GetString(RunTimeStringIDs.TargetMatched);
                    }
                    else
                    {
                      statusViewModel.Status = ProgressStates.Error;
                      statusViewModel.Message = GetString(RunTimeStringIDs.TargetNotMatched);
                    }
                  }
                else
                {
                    statusViewModel.Status = ProgressStates.Good;
                    statusViewModel.Message = GetString(RunTimeStringIDs.Completed);
                }
              SetMeasurementsStatus();
              RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, SnackbarTypes.KeepOpen, true, false);
            }

            // SetChartCurves only draws for measured sides and skips null curves, so a one-ear
            // result leaves the other chart untouched.
            SetChartCurves(e.RightCurve, e.LeftCurve);

            if(RegionContext != null) {
              await RegionContext.RevertMuteStates();
            }
              
            _IsInError = false;
            _SafeSingleSemaphoreSlim?.Unlock();
        }

        /// <summary>
        /// The level comes from the sender, as in OnReigStarted.
        /// </summary>
        private async void OnReigCancelled(object sender, EventArgs e) {
          if(_SafeSingleSemaphoreSlim != null) {
            await _SafeSingleSemaphoreSlim.Lock();
          }

          InputLevel inputLevel = (sender as RemBridge)?.InputLevel ?? InputLevel.Unknown;
          ResetInputLevelBeingMeasured(false);
          if (RegionContext != null && !_IsInError) {
                StatusViewModel statusViewModel = new StatusViewModel { Status = ProgressStates.Error, Message = GetString(RunTimeStringIDs.Canceled) };
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, SnackbarTypes.KeepOpen, true, false);
            }
            // A cancelled medium run clears every level, because soft and loud were queued after
            // it in the same run. Any other level clears only itself.
            if(inputLevel == InputLevel.Medium) {
              ClearChartCurves(InputLevel.Soft);
              ClearChartCurves(InputLevel.Medium);
              ClearChartCurves(InputLevel.Loud);
            }
            else {
              ClearChartCurves(inputLevel);
            }     
            // Recomputes whether soft and loud may still be chosen. If the cancelled run removed
            // the stored medium curve and MatchTargetMed is off, the four soft/loud flags are
            // cleared.
            SetMeasurementsStatus();     

          if(RegionContext != null) {
            await RegionContext.RevertMuteStates();
          }

            _IsInError = false;
            _SafeSingleSemaphoreSlim?.Unlock();
        }

        /// <summary>
        /// Handles a run stopped by the limiter. Clearing follows the level being measured: Medium
        /// clears all three levels, Unknown clears none. That level's insertion-gain data and
        /// cached values are reset, and a Canceled status is shown.
        /// </summary>
        private async void OnReigLimited(object sender, EventArgs e) {
          if(_SafeSingleSemaphoreSlim != null) {
            await _SafeSingleSemaphoreSlim.Lock();
          }

        switch (InputLevelBeingMeasured)
          {
            case InputLevel.Soft:
              ClearChartCurves(InputLevel.Soft);
              break;
            case InputLevel.Medium:
              ClearChartCurves(InputLevel.Soft);
              ClearChartCurves(InputLevel.Medium);
              ClearChartCurves(InputLevel.Loud);
              break;
            case InputLevel.Loud:
              ClearChartCurves(InputLevel.Loud);
              break;
          }

            // Only insertion-gain data for the current level is removed from the bridge. The other
            // curve types stay stored.
            RegionContext?.RemBridge?.ClearCurveData(InputLevelBeingMeasured, AutoRemCurveType.InsertionGain);
            
            SetChartCurves();


            if (RegionContext != null) {
                RegionContext.CachedUIValues.ResetAdjustGainValues();
                RegionContext.CachedUIValues.ResetCurveValues(InputLevelBeingMeasured);
                RegionContext.ResetChartValuesFromCache(InputLevelBeingMeasured, EarSide.None);

                StatusViewModel statusViewModel = new StatusViewModel { Status = ProgressStates.Error, Message = GetString(RunTimeStringIDs.Canceled) };
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, SnackbarTypes.KeepOpen, true, false);
            }

            if(RegionContext != null) {
              await RegionContext.RevertMuteStates();
            }

            _IsInError = false;

            // The lock is released before the dialog is shown, so an open limiter dialog does not
            // block the other handlers.
            _SafeSingleSemaphoreSlim?.Unlock();

            var messageViewParameter = new MessageViewParameter {
                Message = GetString(RunTimeStringIDs.Limiter),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = GetString(RunTimeStringIDs.Ok),
                PositiveAction = () => {
                    // The Ok button, and closing the dialog
                    // (IsPositiveActionTriggeredOnCloseAction), both clear the snackbar.
                    RegionContext.MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
                    return Task.CompletedTask;
                },
                IsPositiveActionTriggeredOnCloseAction = true
            };

            var parameters = new Prism.Services.Dialogs.DialogParameters {
                { "Title", GetString(RunTimeStringIDs.LimiterTitle) },
                { "MessageViewParameter", messageViewParameter }
            };

            // InputLevelBeingMeasured is not reset here. Only busy=false is published, so the rest
            // of the UI is released while the dialog is open.
            _EventAggregator?.GetEvent<IsBusyEvent>().Publish(new EventArgs<bool>(false));
            if (CyveZoDialogService != null) {
                await CyveZoDialogService.ShowDialogAsync("MessageView", parameters);
            }
        }

        /// <summary>
        /// Only records the error. The next ended or cancelled handler then leaves the snackbar
        /// alone, and the next started, ended, cancelled or limited handler clears the flag again.
        /// </summary>
        private async void OnRemError(object sender, RemErrorEventArgs e) {
          if(_SafeSingleSemaphoreSlim != null) {
            await _SafeSingleSemaphoreSlim.Lock();
          }
          _IsInError = true;
          _SafeSingleSemaphoreSlim?.Unlock();
        }

        private void InitializeCommands()
        {
            // DelegateCommand takes synchronous actions, so the async work is run through Await.
            RunMeasurementTestCommand = new DelegateCommand(() => RunMeasurementTest().Await());
            CancelMeasurementTestCommand = new DelegateCommand(() => CancelMeasurementTest().Await());
        }

        private void InitializeFittingTypes() {

          // Reads _RegionContext directly, so a region context must exist by the time
          // InitializeAsync reaches this call.
          bool isOpenFitting = _RegionContext.CachedUIValues.IsOpenFitting;

          RemFittingTypes = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
          // On.
          ISegmentedItemViewModel<bool> st = _ControlsExtendedFactory.CreateSegmentedItemViewModel<bool>();
          st.DisplayContent = GetString(RunTimeStringIDs.On);
          st.Content = true;
          // Exactly one of the two items starts selected: On when the cache says open fitting, Off
          // otherwise.
          st.IsSelected = isOpenFitting;
          RemFittingTypes.AddItem(st);

          // Off
          st = _ControlsExtendedFactory.CreateSegmentedItemViewModel<bool>();
          st.DisplayContent = GetString(RunTimeStringIDs.Off);
          st.Content = false;
          st.IsSelected = !isOpenFitting;
          RemFittingTypes.AddItem(st);

          // The handler ignores its argument and reads RemFittingTypes.SelectedItem instead.
          RemFittingTypes.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<bool>>(c => RemFittingTypeChanged(c).Await());
        }

        private void InitializeMeasurementTypes() {

          // The bridge's target type is seeded from the cache before the items are built. The
          // IsSelected checks below and later SetMeasurementsStatus calls depend on it.
          RegionContext.RemBridge.SelectedTargetType = _RegionContext.CachedUIValues.TargetType;

          MeasurementTypes = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();

          MeasurementTypes.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<TargetTypes>>(c => TargetTypeChanged(c).Await());

          // The measurement type can only be changed once the bridge has an unaided gain curve.
          MeasurementTypes.IsEnabled = _RegionContext.RemBridge.HasUnaidedGainCurve();

          ISegmentedItemViewModel<TargetTypes> tt = _ControlsExtendedFactory.CreateSegmentedItemViewModel<TargetTypes>();
          // The REAG item is labelled with the REAR string, while its Content stays
          // TargetTypes.REAG.
          tt.DisplayContent = GetString(RunTimeStringIDs.REAR);
          tt.Content = TargetTypes.REAG;
          tt.IsSelected = RegionContext.RemBridge.SelectedTargetType == TargetTypes.REAG;
          MeasurementTypes.AddItem(tt);

          tt = _ControlsExtendedFactory.CreateSegmentedItemViewModel<TargetTypes>();
          tt.DisplayContent = GetString(RunTimeStringIDs.REIG);
          tt.Content = TargetTypes.REIG;
          tt.IsSelected = RegionContext.RemBridge.SelectedTargetType == TargetTypes.REIG;
          MeasurementTypes.AddItem(tt);
        }

        /// <summary>
        /// Builds the list from the bridge's signal properties, keeping only mapped types. The
        /// cached signal type is selected first. Failing that, ISTS is selected, and failing that
        /// the first entry. With no bridge or no properties the list stays empty and the selection
        /// keeps its previous value.
        /// </summary>
        private void InitializeSignalTypes()
        {
            SignalTypeItemViewModels = new ObservableCollection<SignalTypeItemViewModel>();

            IMC2.SignalProperties signalProperties;
            if (RegionContext?.RemBridge?.SignalProperties is { Properties: { } })
            {
                var isValueSet = false;
                signalProperties = RegionContext.RemBridge.SignalProperties;

                foreach (var property in signalProperties.Properties)
                {
                  if (_SignalTypeToStringIdMapping.TryGetValue(property.SignalType, out string id) && id != null)
                  {
                      var signalTypeItemViewModel = new SignalTypeItemViewModel
                      {
                          Value = property.SignalType,
                          Title = GetString(id),
                          AutomationId = AutoREM.InsertionGainAutomationIds.GetSignalTypeItemsAutomationIds(property.SignalType.ToString()),
                      };
                      SignalTypeItemViewModels.Add(signalTypeItemViewModel);
                      if (!isValueSet && property.SignalType == RegionContext.CachedUIValues.MeasuredSignalType)
                      {
                        SignalTypeItemViewModel = signalTypeItemViewModel;
                        isValueSet = true;
                      }
                    }
                }
                // If cachedUI is unknown, default to ISTS.
                if(!isValueSet && SignalTypeItemViewModels.Count > 0)
                {
                  SignalTypeItemViewModel = SignalTypeItemViewModels.FirstOrDefault(signalType => signalType.Value == IMC2.TSignalType.ISTS);
                  if(SignalTypeItemViewModel == null)
                  {
                    SignalTypeItemViewModel = SignalTypeItemViewModels[0];
                  }
                }
            }
        }

        /// <summary>
        /// Builds one shared program list for the measured ears. For two ears, only the entries of
        /// the ear with fewer programs are shown (ties count as right). Programs that exist only on
        /// the other ear are dropped. When a program index has different names on the two ears,
        /// both branches below end with Title holding the right ear's name and TitleTwo the left
        /// ear's name.
        /// </summary>
        private async Task InitializePrograms()
        {
            ProgramItemViewModels = new ObservableCollection<IntDoubleItemViewModel>();
            if (RegionContext != null && _ProgramsHandler != null)
            {
                IList<IntDoubleItemViewModel> right = null;
                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
                {
                    right = await InitializeProgramsSide(EarSide.Right);
                }

                IList<IntDoubleItemViewModel> left = null;
                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
                {
                    left = await InitializeProgramsSide(EarSide.Left);
                }

                if (right != null && right.Count > 0 && left != null && left.Count > 0)
                {
                    EarSide primarySymmetricProgramSide = EarSide.None;
                    IList<IntDoubleItemViewModel> largerCollection;
                    IList<IntDoubleItemViewModel> smallerCollection;
                    if (right.Count >= left.Count)
                    {
                      primarySymmetricProgramSide = EarSide.Right;
                      largerCollection = right;
                      smallerCollection = left;
                    }
                    else
                    {
                      primarySymmetricProgramSide = EarSide.Left;
                      largerCollection = left;
                      smallerCollection = right;
                    }

                    foreach (var smallerProgram in smallerCollection)
                    {
                        if (smallerProgram != null)
                        {
                            // Programs are paired by index value, not by position. For example,
                            // right {1:"A", 2:"B", 3:"C"} and left {1:"A", 2:"X"} give the list
                            // 1:"A" and 2:"B", with TitleTwo "X" on index 2.
                            var largerProgram = largerCollection.FirstOrDefault(p => p != null && p.Value == smallerProgram.Value);
                            if(largerProgram != null && smallerProgram.Title!= null && largerProgram.Title != null && smallerProgram.Title.StringValue != largerProgram.Title.StringValue)
                            {
                              if (primarySymmetricProgramSide == EarSide.Right)
                              {
                                var tempProgramTitle = smallerProgram.Title;
                                smallerProgram.Title = largerProgram.Title;
                                smallerProgram.TitleTwo = tempProgramTitle;
                              }
                              else if(primarySymmetricProgramSide == EarSide.Left)
                              {
                                smallerProgram.TitleTwo = largerProgram.Title;
                              }
                            }
                        }
                    }

                    ProgramItemViewModels.AddRange(smallerCollection);
                }
                else if (right != null && right.Count > 0)
                {
                    ProgramItemViewModels.AddRange(right);
                }
                else if (left != null && left.Count > 0)
                {
                    ProgramItemViewModels.AddRange(left);
                }
                var found = false;
                // Automation ids follow list position. The cached program index selects the item.
                // If several items share that value, the last match wins.
                for (int i = 0; i < ProgramItemViewModels.Count; ++i){
                  IntDoubleItemViewModel programitem = ProgramItemViewModels[i];
                  if(programitem != null) {
                    programitem.AutomationId = AutoREM.InsertionGainAutomationIds.GetProgramItemsAutomationIds(i.ToString());
                    if (programitem.Value == RegionContext.CachedUIValues.MeasuredProgramIndex) {
                        ProgramItemViewModel = programitem;
                        found = true;
                    }
                  }
                }

                // When the cached index is not in the list, the first program is selected and
                // written back to the cache. InitializeRemProgram then reads that value.
                if (!found && ProgramItemViewModels.Count > 0)
                {
                  ProgramItemViewModel = ProgramItemViewModels[0];
                  RegionContext.CachedUIValues.MeasuredProgramIndex = ProgramItemViewModel.Value; // if program isn't found default back to that program.
                }
            }
        }

        /// <summary>
        /// Returns the regular, occupied slots of one ear as value/title items. The list is empty
        /// when there is no handler or no slots. The TSG check runs only when TSG.Enabled is on and
        /// an add-on title exists.
        /// </summary>
        private async Task<IList<IntDoubleItemViewModel>> InitializeProgramsSide(EarSide side)
        {
            IList<IntDoubleItemViewModel> items = new List<IntDoubleItemViewModel>();

            if (_ProgramsHandler != null)
            {
                IList<IUIProgramSlot> programSlots = await _ProgramsHandler.GetProgramsSlots(side);

                if (programSlots != null)
                {
                    foreach (var programSlot in programSlots)
                    {
                        if (programSlot != null && programSlot.HasProgramOnSlot)
                        {
                          if(programSlot.SlotType == UIProgramSlotType.Regular) {
                            ObjectName title = GetString(programSlot.GetDisplayNameIdFromEnvironment());
                            if(RegionContext?.TSGAddOnTitle != null && _FeaturesHandler != null && _FeaturesHandler.AreBoolFeaturesEnabled(
                                side,
                                programSlot.ProgramIndex,
                                false,
                                new Tuple<string, bool>("TSG.Enabled", true)))
                            {
                              //Only show the TSG add-on if the hardware doesn't have the TSG module mute capability
                              if(_FeaturesHandler.AreBoolFeaturesEnabled(
                                  side,
                                  programSlot.ProgramIndex,
                                  false,
                                  new Tuple<string, bool>("TSG.MicEnabled", true),
                                  new Tuple<string, bool>("TSG.TSGRemoteControlMute", false)))
                              {
                              // The combined title carries the negated string id (42 becomes -42)
                              // and the add-on title text followed by the program name.
                              title = new ObjectName(-title.StringID, RegionContext.TSGAddOnTitle.StringValue + title.StringValue);
                              } else {
                                  // When the mute condition fails, the program name is replaced by
                                  // the TSG string entirely.
                                  title = GetString(AutoREMRegionContextViewModel.RunTimeStringIDs.TSG);
                              }
                            }

                            var item = new IntDoubleItemViewModel
                            {
                                Value = programSlot.ProgramIndex,
                                Title = title
                            };

                            items.Add(item);
                          }
                        }
                    }
                }
            }

            return items;
        }

        private void SetInformation()
        {
            if (RegionContext?.InformationViewModel != null)
            {
                RegionContext.InformationViewModel.ImageType = ImageTypes.REIG;
                RegionContext.InformationViewModel.Message = GetString(RunTimeStringIDs.Information);
            }
        }

        /// <summary>
        /// Both states keep the snackbar open. Ready shows Good and PleaseWait shows Progress.
        /// RegionContext is dereferenced without a check.
        /// </summary>
        private void SetStatus(bool isReady)
        {
            SnackbarTypes snackbarTypes;
            ProgressStates progressStates;
            ObjectName message;
            if (isReady)
            {
                snackbarTypes = SnackbarTypes.KeepOpen;
                progressStates = ProgressStates.Good;
                message = GetString(RunTimeStringIDs.Ready);
            }
          else
            {
                snackbarTypes = SnackbarTypes.KeepOpen;
                progressStates = ProgressStates.Progress;
                message = GetString(RunTimeStringIDs.PleaseWait);
            }

            StatusViewModel statusViewModel = new StatusViewModel { Status = progressStates, Message = message };
            RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, snackbarTypes, true, true);
        }

        /// <summary>
        /// Manual measurement events and AutoREM events feed the same handlers, and
        /// AutoRemCompleted counts as an end. Only AutoREM raises the limited case. This list must
        /// stay identical to DetachEvents, or a handler stays subscribed after Dispose.
        /// </summary>
        private void AttachEvents()
        {
            if (RegionContext != null)
            {
                if (RegionContext.RemBridge != null)
                {
                  RegionContext.RemBridge.ReigMeasurementStarted += OnReigStarted;
                  RegionContext.RemBridge.ReigDataReady += OnReigDataReady;
                  RegionContext.RemBridge.ReigMeasurementEnded += OnReigEnded;
                  RegionContext.RemBridge.ReigMeasurementCancelled += OnReigCancelled;

                  RegionContext.RemBridge.AutoRemReigStarted += OnReigStarted;
                  RegionContext.RemBridge.AutoRemReigDataReady += OnReigDataReady;
                  RegionContext.RemBridge.AutoRemCompleted += OnReigEnded;
                  RegionContext.RemBridge.AutoRemReigCancelled += OnReigCancelled;
                  RegionContext.RemBridge.AutoRemLimited += OnReigLimited;

                }
              RegionContext.RemError += OnRemError;
            }
        }

        /// <summary>
        /// Detaches from whatever RegionContext is current. This is why the RegionContext setter
        /// disposes before it swaps the context.
        /// </summary>
        private void DetachEvents()
        {
            if (RegionContext != null)
            {
                if (RegionContext.RemBridge != null)
                {
                  RegionContext.RemBridge.ReigMeasurementStarted -= OnReigStarted;
                  RegionContext.RemBridge.ReigDataReady -= OnReigDataReady;
                  RegionContext.RemBridge.ReigMeasurementEnded -= OnReigEnded;
                  RegionContext.RemBridge.ReigMeasurementCancelled -= OnReigCancelled;

                  RegionContext.RemBridge.AutoRemReigStarted -= OnReigStarted;
                  RegionContext.RemBridge.AutoRemReigDataReady -= OnReigDataReady;
                  RegionContext.RemBridge.AutoRemCompleted -= OnReigEnded;
                  RegionContext.RemBridge.AutoRemReigCancelled -= OnReigCancelled;
                  RegionContext.RemBridge.AutoRemLimited -= OnReigLimited;
                }
              
              RegionContext.RemError -= OnRemError;
            }
        }

        /// <summary>
        /// true only announces busy and keeps the level. false also resets the level to Unknown.
        /// </summary>
        private void ResetInputLevelBeingMeasured(bool state) {
          _EventAggregator?.GetEvent<IsBusyEvent>().Publish(new EventArgs<bool>(state));
          if(!state) {
              InputLevelBeingMeasured = InputLevel.Unknown;
            }
        }

        /// <summary>
        /// Called with the re-entrancy guard raised, so both assignments just store their values.
        /// MatchTarget is written before QuickRun.
        /// </summary>
        private void SetLowBooleanState(bool quickRun, bool matchTarget) {
            MatchTargetLow = matchTarget;
            QuickRunLow = quickRun;
        }

        private void SetHighBooleanState(bool quickRun, bool matchTarget) {
            MatchTargetHigh = matchTarget;
            QuickRunHigh = quickRun;
        }

        /// <summary>
        /// Looks up a stored medium curve for the selected target type on each ear. Because
        /// CanRunSoftOrLoud already includes MediumMeasurementRun, the condition reduces to
        /// !CanRunSoftOrLoud. Example: no medium curve and MatchTargetMed false means all four
        /// soft/loud flags become false.
        /// </summary>
        private void SetMeasurementsStatus() {
            MediumMeasurementRun = _RegionContext.RemBridge?.RightStoredCurves?.GetMeasurementCurve(InputLevel.Medium, RegionContext.RemBridge.SelectedTargetType) != null || RegionContext.RemBridge?.LeftStoredCurves?.GetMeasurementCurve(InputLevel.Medium, RegionContext.RemBridge.SelectedTargetType) != null;
            CanRunSoftOrLoud = MediumMeasurementRun || MatchTargetMed;
            if(!CanRunSoftOrLoud && !MediumMeasurementRun){
              MatchTargetLow = false;
              MatchTargetHigh = false;
              QuickRunHigh = false;
              QuickRunLow = false;
            }
        }

        /// <summary>
        /// Keeps the global busy event and the local IsPreparing flag in step.
        /// </summary>
        private void SetIsPreparing(bool isPreparing) {
          _EventAggregator?.GetEvent<IsBusyEvent>().Publish(new EventArgs<bool>(isPreparing));
          IsPreparing = isPreparing;
        }

        #region change states

        /// <summary>
        /// Creates a REM program only for measured ears that have none. isMusic is true only when
        /// the Tone signal is selected. The target type comes from the selected segment, or from
        /// the cache before the segments exist. The result is always true.
        /// </summary>
        private async Task<bool> InitializeRemProgram() {
            if (RegionContext != null && _REMHandler != null)
            {
                var isMusic = SignalTypeItemViewModel?.Value == IMC2.TSignalType.Tone;

                var targetType = (MeasurementTypes?.SelectedItem as ISegmentedItemViewModel<TargetTypes>)?.Content ?? _RegionContext.CachedUIValues.TargetType;

                if (_REMHandler.RemProgramRight == null && RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
                {
                    await _REMHandler.CreateAndSetupRealEarMeasurementProgram(EarSide.Right, RegionContext.CachedUIValues.MeasuredProgramIndex, isMusic, targetType);
                }

                if (_REMHandler.RemProgramLeft == null && RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
                {
                    await _REMHandler.CreateAndSetupRealEarMeasurementProgram(EarSide.Left, RegionContext.CachedUIValues.MeasuredProgramIndex, isMusic, targetType);
                }
            }

            return true;
        }

        /// <summary>
        /// Acts only on a real change against the cache. Declining reselects the opposite of the
        /// new choice, which is the previous one. Accepting leads to
        /// SignalTypeOrProgramItemViewModelUpdated, which stores the new value in the cache.
        /// </summary>
        private async Task RemFittingTypeChanged(ISegmentedItemViewModel<bool> c) {
          if(IsInitialized && IsInitializedAsync && !_IsRevertingAction) {
            ISegmentedItemViewModel<bool> selectedRemFittingType = RemFittingTypes.SelectedItem as ISegmentedItemViewModel<bool>;
            if(selectedRemFittingType != null && selectedRemFittingType.Content != _RegionContext.CachedUIValues.IsOpenFitting) {
                await ClearMeasurementDialogOrProceed(() => RevertFittingTypeItemViewModel(!selectedRemFittingType.Content));
            }
          }
        }

        /// <summary>
        /// After the dialog, the cache holds the new type only if the rebuild ran, either because
        /// the user accepted or because there was no curve data. Declining leaves the cache
        /// unchanged and skips the block below. The revert already set the bridge back to the other
        /// type.
        /// </summary>
        private async Task TargetTypeChanged(ISegmentedItemViewModel<TargetTypes> c) {
          if(IsInitialized && IsInitializedAsync && !_IsRevertingAction) {
            TargetTypes targetType = c.Content;
            if(_RegionContext.CachedUIValues.TargetType != targetType) {
              await ClearMeasurementDialogOrProceed(() => RevertTargetTypeItemViewModel(targetType));
              if(_RegionContext.CachedUIValues.TargetType == targetType && targetType != _RegionContext.RemBridge.SelectedTargetType) {
                SetFittingRuleTargetType();
                await TargetTypeItemUpdated();
                // The bridge's target type is changed last, after the fitting rule and the REM
                // programs have received the new type.
                _RegionContext.RemBridge.SelectedTargetType = targetType;
              }
            }
          }
        }

        /// <summary>
        /// The change is ignored until both initialization flags are set, so selections made during
        /// setup never open the dialog.
        /// </summary>
        private async Task SignalTypeItemViewModelUpdated(SignalTypeItemViewModel oldValue)
        {
            if (IsInitialized && IsInitializedAsync)
            {
              await ClearMeasurementDialogOrProceed(() => RevertSignalTypeItemViewModel(oldValue));
            }
        }

        private async Task ProgramItemViewModelUpdated(IntDoubleItemViewModel oldValue)
        {
            if (IsInitialized && IsInitializedAsync)
            {
              await ClearMeasurementDialogOrProceed(() => RevertProgramItemViewModel(oldValue));
            }
        }
        /// <summary>
        /// The user is asked only when insertion-gain or aided-response data exists. Yes rebuilds.
        /// No, closing the dialog, or a missing dialog service (which yields ButtonResult.None)
        /// runs negativeAction to restore the old selection. Without such data the rebuild starts
        /// without asking.
        /// </summary>
        private async Task ClearMeasurementDialogOrProceed(Func<Task> negativeAction) {
            if(_RegionContext?.RemBridge != null && (_RegionContext.RemBridge.HasCurveData(AutoRemCurveType.InsertionGain) || _RegionContext.RemBridge.HasCurveData(AutoRemCurveType.AidedResponse))){
              var messageViewParameter = new MessageViewParameter
              {
                  Message = GetString(RunTimeStringIDs.WarningMessage),
                  Thumbnail = ProgressStates.Question,
                  PositiveLabel = GetString(RunTimeStringIDs.Yes),
                  NegativeLabel = GetString(RunTimeStringIDs.No),
                  IsNegativeActionTriggeredOnCloseAction = true,
              };

              var parameters = new Prism.Services.Dialogs.DialogParameters
              {
                  { "Title", GetString(RunTimeStringIDs.WarningTitle) },
                  { "MessageViewParameter", messageViewParameter }
              };
              Prism.Services.Dialogs.IDialogResult result = await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.FromResult<Prism.Services.Dialogs.IDialogResult>(new Prism.Services.Dialogs.DialogResult(Prism.Services.Dialogs.ButtonResult.None)));
              if(result.Result == Prism.Services.Dialogs.ButtonResult.Yes) {
                  await Task.Run(() => SignalTypeOrProgramItemViewModelUpdated());
              }
              else {
                await negativeAction();
              }
              SetMeasurementsStatus();
            }
            else {
                await Task.Run(() => SignalTypeOrProgramItemViewModelUpdated());
            }
        }

        /// <summary>
        /// The flag makes RemFittingTypeChanged ignore the selection change this causes.
        /// </summary>
        private Task RevertFittingTypeItemViewModel(bool value) {
          _IsRevertingAction = true;
          foreach (ISegmentedItemViewModel<bool> itemViewModel in RemFittingTypes.ItemsSource)
          {
              if (itemViewModel.Content == value)
              {
                  RemFittingTypes.SelectedItem = itemViewModel;
              }
          }

          _IsRevertingAction = false;
          return Task.CompletedTask;
        }

        /// <summary>
        /// value is the rejected type. Every item with different content is selected and pushed to
        /// the bridge. With the two items built above, declining REIG selects REAG and sets the
        /// bridge to REAG.
        /// </summary>
        private Task RevertTargetTypeItemViewModel(TargetTypes value) {
          _IsRevertingAction = true;
          foreach (ISegmentedItemViewModel<TargetTypes> itemViewModel in MeasurementTypes.ItemsSource)
          {
            if (itemViewModel.Content != value)
            {
              MeasurementTypes.SelectedItem = itemViewModel;
              _RegionContext.RemBridge.SelectedTargetType = itemViewModel.Content;
            }
          }
          _IsRevertingAction = false;
          return Task.CompletedTask;
        }

        /// <summary>
        /// The reassignment is queued on the dispatcher at Send priority. The flag inside keeps the
        /// setter from calling SignalTypeItemViewModelUpdated again.
        /// </summary>
        private Task RevertSignalTypeItemViewModel(SignalTypeItemViewModel oldValue)
        {
            return Dispatcher.BeginInvoke((Action)(() =>
            {
                _IsRevertingAction = true;
                SignalTypeItemViewModel = oldValue;
                _IsRevertingAction = false;
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// Same dispatcher-queued revert as for the signal type, applied to the program selection.
        /// </summary>
        private Task RevertProgramItemViewModel(IntDoubleItemViewModel oldValue)
        {
            return Dispatcher.BeginInvoke((Action)(() =>
            {
                _IsRevertingAction = true;
                ProgramItemViewModel = oldValue;
                _IsRevertingAction = false;
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// Full rebuild after a signal, program, fitting-type or target-type change. It shows busy,
        /// wipes every chart curve and all bridge curve data including targets, stores the new
        /// selections, and recreates the REM programs. It then re-evaluates the noise warning and
        /// redraws, so only the new targets appear.
        /// </summary>
        private async Task SignalTypeOrProgramItemViewModelUpdated()
        {
          SetIsPreparing(true);
          SetStatus(!IsPreparing);
          ClearCurves();

            // For now this requires a rebuild of the whole earside of the program and curves,
            // but ideally it would only require a single ear per measured (unless sym is set).

            if (RegionContext != null)
            {
                // RESET ALL CURVES
                RegionContext.RemBridge?.ClearCurveData(AutoRemCurveType.InsertionGain, AutoRemCurveType.AidedGain, AutoRemCurveType.AidedResponse, AutoRemCurveType.Target);
                _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();
                // The cache is written before CleanupRemProgram and InitializeRemProgram, because
                // program creation reads MeasuredProgramIndex from it. Defaults: program 1, signal
                // Undefined, target REAG.
                RegionContext.CachedUIValues.IsOpenFitting = ((RemFittingTypes.SelectedItem as ISegmentedItemViewModel<bool>)?.Content ?? RegionContext.CachedUIValues.IsOpenFitting);
                RegionContext.CachedUIValues.MeasuredProgramIndex = (ProgramItemViewModel != null ? ProgramItemViewModel.Value : 1);
                RegionContext.CachedUIValues.MeasuredSignalType = (SignalTypeItemViewModel != null ? SignalTypeItemViewModel.Value : IMC2.TSignalType.Undefined);
                RegionContext.CachedUIValues.TargetType = (MeasurementTypes.SelectedItem as ISegmentedItemViewModel<TargetTypes>)?.Content ?? TargetTypes.REAG;
                await RegionContext.CleanupRemProgram();
            }

            await InitializeRemProgram();

            // RegionContext is dereferenced here without the null check used above.
            DisplaySpeechWeightNoiseWarning = await SetDisplaySpeechWeightNoiseWarning(RegionContext.GetConnectedSide());

            SetChartCurves();
          SetIsPreparing(false);
          SetStatus(!IsPreparing);
        }

        /// <summary>
        /// Lighter path for a target type change. Measured curves stay and only target curves are
        /// cleared. The new type is set on the existing REM programs instead of recreating them.
        /// </summary>
        private async Task TargetTypeItemUpdated()
        {
          SetIsPreparing(true);
          SetStatus(!IsPreparing);
          ClearCurves(CurveType.Target);

            if (RegionContext != null)
            {
                RegionContext.RemBridge?.ClearCurveData(AutoRemCurveType.Target);
                _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();
            }

            DisplaySpeechWeightNoiseWarning = await SetDisplaySpeechWeightNoiseWarning(RegionContext.GetConnectedSide());

            // Direct cast, so a segment must be selected when this runs.
            TargetTypes targetType = (MeasurementTypes.SelectedItem as ISegmentedItemViewModel<TargetTypes>).Content;

            _REMHandler.RemProgramLeft?.SetTargetType(targetType);
            _REMHandler.RemProgramRight?.SetTargetType(targetType);


            SetChartCurves();
          SetIsPreparing(false);
          SetStatus(!IsPreparing);
        }
        #endregion
        /// <summary>
        /// A single ear warns only when SpeechNoise is selected and its program slot's
        /// EnvironmentId is not commanderOrCustomHearingControl. A null slot also warns. Two ears
        /// warn only if both would, and the left is not queried once the right returns false. No
        /// connected side, or no selected program, gives false.
        /// </summary>
        private async Task<bool> SetDisplaySpeechWeightNoiseWarning(CyveZo.XPlatform.Common.EarSide connectedSide)
        {
          if (connectedSide != CyveZo.XPlatform.Common.EarSide.None && ProgramItemViewModel != null)
          {
            const int commanderOrCustomHearingControl = 8;
            if (connectedSide.IsMonaural())
            {
              var slot = await _ProgramsHandler.GetProgramSlot(connectedSide, ProgramItemViewModel.Value);

              return (SignalTypeItemViewModel?.Value == IMC2.TSignalType.SpeechNoise && ((int?)slot?.EnvironmentId != commanderOrCustomHearingControl));
            }
            else
            {
              bool rightWithWarning = await SetDisplaySpeechWeightNoiseWarning(CyveZo.XPlatform.Common.EarSide.Right);
              bool leftWithWarning = rightWithWarning ? await SetDisplaySpeechWeightNoiseWarning(CyveZo.XPlatform.Common.EarSide.Left) : false;
              return rightWithWarning && leftWithWarning;
            }
            
          }
          return false;
        }

        /// <summary>
        /// Uses the selected segment, or the cache before the segments exist, and sets the type on
        /// each existing REM program's fitting rule.
        /// </summary>
        private void SetFittingRuleTargetType() {
          TargetTypes targetType = (MeasurementTypes.SelectedItem as ISegmentedItemViewModel<TargetTypes>)?.Content ?? RegionContext.CachedUIValues.TargetType;
          if(_REMHandler.RemProgramRight?.Program?.FittingRule != null) {
            _REMHandler.RemProgramRight.Program.FittingRule.TargetType = targetType;
          }

          if(_REMHandler.RemProgramLeft?.Program?.FittingRule != null) {
            _REMHandler.RemProgramLeft.Program.FittingRule.TargetType = targetType;
          }
        }

        #region charts
        /// <summary>
        /// Draws final result curves only for the measured sides. A null curve for one side is
        /// skipped by SetChartCurve.
        /// </summary>
        private void SetChartCurves(IDomainCurve rightCurve, IDomainCurve leftCurve) {
          if(RegionContext != null) {
            if(RegionContext.MeasuredSide.ContainsSide(EarSide.Right)) {
              this.SetChartCurve(RegionContext.GetChartViewModel(EarSide.Right), rightCurve);
            }
            if(RegionContext.MeasuredSide.ContainsSide(EarSide.Left)) {
              this.SetChartCurve(RegionContext.GetChartViewModel(EarSide.Left), leftCurve);
            }
          }
        }

        /// <summary>
        /// Redraws both charts from the bridge's stored curves and the REM programs' targets.
        /// Nothing is drawn until both the bridge and the REM handler exist.
        /// </summary>
        private void SetChartCurves()
        {
            if (RegionContext?.RemBridge != null && _REMHandler != null)
            {
                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
                {
                    this.SetChartCurve(RegionContext.GetChartViewModel(EarSide.Right), RegionContext.RemBridge.RightStoredCurves, _REMHandler.RemProgramRight);
                }

                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
                {
                    this.SetChartCurve(RegionContext.GetChartViewModel(EarSide.Left), RegionContext.RemBridge.LeftStoredCurves, _REMHandler.RemProgramLeft);
                }
            }
        }

        /// <summary>
        /// First draws each stored measurement curve for the region's input levels, relabelled for
        /// the selected target type. Then each program target is resampled into a fresh Target
        /// curve at the extended REM frequencies, saved into the collection as that level's target,
        /// and drawn.
        /// </summary>
        private void SetChartCurve(ChartViewModel viewModel, AutoRemCurveCollection autoRemCurveCollection, IRemProgram remProgram)
        {
            if (viewModel != null && autoRemCurveCollection != null)
            {
                if (RegionContext?.InputLevels != null) {
                  foreach (InputLevel inputLevel in RegionContext.InputLevels)
                  {
                    // Curves are looked up per level and per selected target type, so switching
                    // between REAG and REIG shows a different stored set.
                    var curve = autoRemCurveCollection.GetMeasurementCurve(inputLevel, RegionContext.RemBridge.SelectedTargetType);
                    if (curve != null)
                    {
                      curve.CurveType = RegionContext.RemBridge.SelectedTargetType == TargetTypes.REIG ? CurveType.InsertionGain : CurveType.REAG;
                      curve.SoundInputLevel = inputLevel;
                      viewModel.UpdateCurve(curve);
                    }
                  }
                }

              // If the cloned targets are not a CurveCollection, or there is no program, no target
              // curves are drawn or stored.
              var fittingRuleTarget = remProgram?.Targets?.Clone() as CurveCollection;

              // need to clone remove all the points and give a new ID.
              if (RegionContext != null && fittingRuleTarget != null)
              {
                foreach (IDomainCurve curve in fittingRuleTarget)
                {
                  if (curve != null)
                  {
                      IDomainCurve clone = new DomainCurve(curve.CurveType, curve.SoundInputLevel);
                      foreach (short frequency in FittingRuleConstants.ExtendedREMTargetFrequencies)
                      {
                          // Each point takes the source curve's value at that frequency, so the
                          // new curve has exactly the frequencies listed in
                          // ExtendedREMTargetFrequencies.
                          clone.CurvePoints.Add(new DomainPoint(frequency, curve[frequency]));
                      }
                  
                      clone.CurveType = CurveType.Target;
                      autoRemCurveCollection.SetTargetCurve(clone.SoundInputLevel, clone as DomainCurve);
                      viewModel.UpdateCurve(clone);
                  }
                }
              }
            }
        }

        /// <summary>
        /// Changes the type on the passed curve object itself, so the caller's curve is relabelled
        /// too.
        /// </summary>
        private void SetChartCurve(ChartViewModel viewModel, IDomainCurve curve) {
            if(viewModel != null && curve != null) {
                curve.CurveType = RegionContext.RemBridge.SelectedTargetType == TargetTypes.REIG ? CurveType.InsertionGain : CurveType.REAG;
                viewModel.UpdateCurve(curve);
            }
        }


        /// <summary>
        /// Removes insertion-gain and REAG curves of one level from both charts and leaves target
        /// curves in place. RegionContext is dereferenced without a check.
        /// </summary>
        private void ClearChartCurves(InputLevel inputLevel) {
          if(RegionContext.RightChartViewModel != null) {
            RegionContext.RightChartViewModel.ClearCurve(CurveType.InsertionGain, inputLevel);
            RegionContext.RightChartViewModel.ClearCurve(CurveType.REAG, inputLevel);
          }
          if(RegionContext.LeftChartViewModel != null) {
            RegionContext.LeftChartViewModel.ClearCurve(CurveType.InsertionGain, inputLevel);
            RegionContext.LeftChartViewModel.ClearCurve(CurveType.REAG, inputLevel);
          }
        }

        /// <summary>
        /// Removes every insertion-gain, REAG and target curve from both charts, whatever the
        /// level.
        /// </summary>
        private void ClearCurves() {
          if(RegionContext != null) {
            if(RegionContext.RightChartViewModel != null) {
              RegionContext.RightChartViewModel.ClearCurves(CurveType.InsertionGain);
              RegionContext.RightChartViewModel.ClearCurves(CurveType.REAG);
              RegionContext.RightChartViewModel.ClearCurves(CurveType.Target);
            }
            if(RegionContext.LeftChartViewModel != null) {
              RegionContext.LeftChartViewModel.ClearCurves(CurveType.InsertionGain);
              RegionContext.LeftChartViewModel.ClearCurves(CurveType.REAG);
              RegionContext.LeftChartViewModel.ClearCurves(CurveType.Target);
            }
          }
        }

        /// <summary>
        /// Removes one curve type at all levels. TargetTypeItemUpdated uses it to drop only the
        /// targets.
        /// </summary>
        private void ClearCurves(CurveType curveType) {
            if(RegionContext != null) {
            if(RegionContext.RightChartViewModel != null) {
              RegionContext.RightChartViewModel.ClearCurves(curveType);
            }
            if(RegionContext.LeftChartViewModel != null) {
              RegionContext.LeftChartViewModel.ClearCurves(curveType);
            }
          }
        }

        #endregion

        /// <summary>
        /// Feeds a zero-dB curve for the level through the normal end path, as separate clones for
        /// the right and the left ear. No started event precedes it, so nothing is cleared before
        /// the result is drawn.
        /// </summary>
        private void PerformFakeReigMeasurement(InputLevel inputLevel) {
          DomainCurve fakeReigZeroDbCurve = RegionContext.GenerateZeroDbCurve(inputLevel);
          OnReigEnded(this, new RemFinishedOperationEventsArgs(fakeReigZeroDbCurve.Clone() as IDomainCurve, fakeReigZeroDbCurve.Clone() as IDomainCurve, false));
        }


        #endregion
    }
}
