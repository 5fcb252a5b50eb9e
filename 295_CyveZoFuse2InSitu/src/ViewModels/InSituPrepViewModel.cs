/*
 * Runs a two-step in-situ preparation wizard and then leaves it, either into the audiometry views
 * or back out to a fitting session, the launch pad or the express-fit flow. Step 0 prepares the
 * instrument and physical properties, and step 1 runs an ambient-noise evaluation. Each step is
 * shown in "PreparationRegion", and CurrentViewIndex is the shared position in PrepViews. Prism
 * navigation callbacks read the IsExpressFit, IsFromConnection and IsInSituFromPatient flags from
 * the navigation parameters, sync the index from the view URI and prepare that step. Commands are
 * enabled according to IsBusy and IsEvaluationRunning, and an evaluation subscribes to the
 * handler's events only for the length of one run.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.InSitu.Views;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    public class InSituPrepViewModel : BaseViewModel, IRegionContextAware<IPatientContext>, IConfirmNavigationRequest
    {
        /// <summary>
        /// Identifiers for the string service; the constructor registers the whole class through
        /// AddStrings, and PrepareInstrumentStep resolves the build-up warnings among them with
        /// GetString.
        /// </summary>
        internal static class StringIDs
        {
            public const string InSituPreparation = "5768";
            public const string Previous = "5769";
            public const string Next = "5767";
            public const string StartInSitu = "5770";
            public const string Back = "7617";                                          //BACK
            public const string Instrument = "5746";                                    //INSTRUMENT
            public const string PhysicalProperties = "3052";                            //PHYS AUDIO
            public const string Environment = "5771";                                   //ENVIRONMENT
            public const string RightInstrument = "7560";                               //Right Ear Instrument
            public const string LeftInstrument = "7561";                                //Left Ear Instrument
            public const string SatisfyEnabledWarning = "8977";
            public const string Preparation = "10920";                                  //PREPARATION

            public const string PrepInstCaption = "5747";                               //PREPARATION OF INSTRUMENT
            public const string BinauralWarning = "5748";                               //For evaluation, use both sides at the same time.
            public const string MonoLeftWarning = "5749";
            public const string MonoRightWarning = "9841";
            public const string NoWarning = "0";

            public const string PrepPhyPropCaption = "10647";                           //PREPARATION OF PHYSICAL PROPERTIES        
            public const string PrepPhyPropDescription = "9360";                        //IF YOU KNOW THE PHYSICAL PROPERTIES OF THE METHOD OF ADMINISTRATION (E.G. SIZE OF RECEIVER TIP, L2L, INSERTION DEPTH) PLEASE ADJUST ACCORDINGLY 
            public const string PrepPhyPropNotConnected = "2181";                       //No instrument connected.
        
            public const string NotAudiometerWarning = "10577";                         //This instrument is not an audiometer.

            public const string EvaluationRecommended = "9439";                         //EVALUATION RECOMMENDED
            public const string StartEvaluation = "5781";                               //START EVALUATION

            public const string QuietEnvironment = "10952";                             //QUIET ENVIRONMENT
            public const string TheEnvironmentIsOK = "5775";                            //THE ENVIRONMENT IS OK
            public const string TheEnvironmentIsNotOK = "9222";                         //THE ENVIRONMENT IS NOT OK
            public const string TheEnvironmentIsNotOptimized = "9223";                  //THE ENVIRONMENT IS NOT OPTIMIZED
            public const string ExcessiveNoise = "5773";                                //EXCESSIVE NOISE
            public const string ModerateNoise = "5774";                                 //MODERATE NOISE
            public const string FailedMessage = "5777";                                 //EVALUATION FAILED. PLEASE TRY AGAIN.
            public const string OneDeviceRequiredException = "5784";
            public const string AmbientNoiseNotSupported = "5785";

            public const string Cancel = "2190";                                        //CANCEL
            public const string Skip = "7513";                                          //SKIP EVALUATION
            public const string Continue = "7567";                                      //CONTINUE
        }



        #region Private members
        /// <summary>
        /// Region name that StartInSitu uses as the target when the wizard was opened by express
        /// fit.
        /// </summary>
        private const string ExpressFitContent = "ExpressFitContent";
        /// <summary>
        /// These keys are used in three ways: as navigation parameter names, as the values read
        /// back in OnNavigatedTo, and as the property names passed to SetProperty, so each must
        /// stay equal to its property's name.
        /// </summary>
        private const string IsExpressFitParameter = "IsExpressFit";
        private const string IsFromConnectionParameter = "IsFromConnection";
        private const string IsInSituFromPatientParameter = "IsInSituFromPatient";
        /// <summary>
        /// Payloads published on InsituTransitionEvent to tell the express-fit or outer flow to
        /// continue, go back or cancel.
        /// </summary>
        private const string Continue = "Continue";
        private const string Back = "Back";
        private const string Cancel = "Cancel";
        private static List<string> _PrepViews = null;
		/// <summary>
		/// Built lazily on first use, and its order is load-bearing: PrepareCurrentView treats
		/// index 0 as the instrument view and 1 as the environment view, and ResetEvaluationStatus
		/// treats the last entry as the evaluation step.
		/// </summary>
		private static List<string> PrepViews
        {
            get
            {
                if (_PrepViews == null)
                {
                    _PrepViews = new List<string>()
                    {
                        typeof(InSituPrepInstrumentView).Name,
                        typeof(InSituPrepEnvView).Name
                    };
                }
                return _PrepViews;
            }
        }

        /// <summary>
        /// Passed to GetMissingAudiogramMinimumPointsSide in both DoNavigateOutOfInSitu and
        /// CanSkip, so the exit check and the skip check use the same threshold.
        /// </summary>
        private const int MinimumPoints = 2;

        private readonly ICyveZoLogger _Logger;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIInSituPreparationHandler _InSituPrepHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IFittingAPIConnectionValidation _Validator;
        private readonly ISystemStateService _SystemStateService;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Stops a second StartInSitu from navigating again; ResetEvaluationStatus clears it on
        /// every step move.
        /// </summary>
        private bool _WasStartInSituStarted = false;

        private IPatientContext _RegionContext;

        /// <summary>
        /// Contains Region informations and is passed between Insitu and the main Fitting
        /// </summary>
        public IPatientContext RegionContext
        {
            get { return _RegionContext; }
            set
            {
                SetProperty(ref _RegionContext, value);
                //Since at the moment the InSitu Is started from a CyveZo connection
                //the IsDataLogging property must be true.
                if (_RegionContext != null)
                {
                    RegionContext.IsDataLoggingOrTimeLine = true;
                }
            }
        }

        private bool _EnableSkip = true;
        public bool EnableSkip
        {
            get { return _EnableSkip; }
            set { SetProperty(ref _EnableSkip, value); }
        }

        #endregion Private members

        #region Constructor
        /// <summary>
        /// The constructor checks the connection state first. If that state is not valid, the view
        /// model exits in-situ at once and InitializeCommands never runs, so every command property
        /// stays null.
        /// </summary>
        public InSituPrepViewModel
            (
            IFittingAPIInSituPreparationHandler inSituPrepHandler,
            IStringServiceManager stringServiceManager,
            IRegionManager regionManager,
            IFittingFrameWorkAPI framework,
            ICyveZoLogger logger,
            IFittingAPISatisfyHandler satisfyHandler,
            ISystemStateService systemStateService,
            IEventAggregator eventAggregator
            ) : base(stringServiceManager, null) // optional parameter for Dialog Service
        {
            _InSituPrepHandler = inSituPrepHandler;
            _RegionManager = regionManager;
            // The session, connection and validation handlers are taken from the framework facade
            // with null-conditional access, so a null framework leaves all three null.
            _SessionProperties = framework?.SessionProperties;
            _ConnectionHandler = framework?.Connection;
            _Logger = logger;
            _SatisfyHandler = satisfyHandler;
            _Validator = framework?.ConnectionValidation;
            _SystemStateService = systemStateService;
            _EventAggregator = eventAggregator;

            // Registers every constant in StringIDs with the base class so that GetString can
            // resolve them later.
            AddStrings(typeof(StringIDs));

            if (!IsConnectionStateValidForInSitu)
            {
                // The exit task is completed through the Await extension because a constructor
                // cannot be async.
                DoNavigateOutOfInSitu().Await();
            }
            else
            {
                InitializeCommands();
            }

            // Keeps IsSatisfyEnabled current while the wizard is open; Dispose removes this
            // subscription.
            _EventAggregator?.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
        }
        #endregion Constructor

        #region Commands
        /// <summary>
        /// Opens the audiometry main view and its chart. The _WasStartInSituStarted guard makes
        /// repeated invocations no-ops until a step move resets it.
        /// </summary>
        private void StartInSitu()
        {
            if (_WasStartInSituStarted)
            {
                return;
            }

            _WasStartInSituStarted = true;

            string region = string.Empty;
            // By default both the express-fit and from-connection flags travel with the
            // navigation.
            NavigationParameters navigationParameter = new NavigationParameters() { { IsExpressFitParameter, IsExpressFit }, { IsFromConnectionParameter, IsFromConnection } };

            // The checks run in priority order. For example, IsExpressFit and IsFromConnection
            // both true goes to ExpressFitContent; only IsFromConnection goes to ShellContent; a
            // TA session or a patient start goes to PatientMainContent; anything else falls back
            // to ShellContent.
            if (IsExpressFit)
            {
                region = ExpressFitContent;
            }
            else if (IsFromConnection)
            {
                region = "ShellContent";
            }
            else if (_SessionProperties.IsTAInSession || IsInSituFromPatient)
            {
                region = "PatientMainContent";
                if (IsInSituFromPatient)
                {
                    // For a patient start the parameters are replaced rather than extended, so the
                    // express-fit and connection flags are not sent. ChangeView follows the same
                    // rule.
                    navigationParameter = new NavigationParameters() { { IsInSituFromPatientParameter, IsInSituFromPatient } };
                }
            }
            else
            {
                region = "ShellContent";
            }

            // Navigates twice in sequence: first the main audiometry view into the chosen region,
            // then the chart view into the main view's own region, both with the same parameters.
            _RegionManager.NavigateTo(nameof(InSituMainAudiometryView))
                .In(region, navigationParameter)
                .ThenTo(nameof(InSituAudiometryChartView))
                .In("InSituMainAudiometryViewRegion", navigationParameter);
        }

        /// <summary>
        /// Parameterless wrapper that the Close command uses.
        /// </summary>
        private Task NavigateOutOfInSitu()
        {
            return DoNavigateOutOfInSitu();
        }

        /// <summary>
        /// Decides how to leave in-situ. Any side without a usable audiogram has its fitting
        /// removed, and if anything was removed, or no valid fitted product is left, the whole
        /// session is torn down. Otherwise control returns to express fit or to the fitting
        /// session.
        /// </summary>
        private async Task DoNavigateOutOfInSitu()
        {
            try
            {
                // Setting IsBusy disables every command that observes it, so no second exit or
                // navigation can start during the awaits; the finally block restores it.
                IsBusy = true;
                bool calibrationWasRemoved = false;

                // A side is removed when it has an active product but no audiogram, or when the
                // validator lists it in missingAudiogramPointsSide. For example, a left product
                // with no audiogram and a right side short of MinimumPoints removes both sides and
                // sets calibrationWasRemoved.
                var missingAudiogramPointsSide = _Validator.GetMissingAudiogramMinimumPointsSide(MinimumPoints);

                //Remove the side to be removed due to missing Audiogram
                if ((_SessionProperties.LeftActiveProduct != null &&
                    !_SessionProperties.HasAudiogramForSide(EarSide.Left)) ||
                    missingAudiogramPointsSide.ContainsSide(EarSide.Left)
                   )
                {
                    await _SessionProperties.RemoveFittingForSideAsync(EarSide.Left, true).ConfigureAwait(true);
                    calibrationWasRemoved = true;
                }
                if ((_SessionProperties.RightActiveProduct != null &&
                    !_SessionProperties.HasAudiogramForSide(EarSide.Right)) ||
                    missingAudiogramPointsSide.ContainsSide(EarSide.Right)
                   )
                {
                    await _SessionProperties.RemoveFittingForSideAsync(EarSide.Right, true).ConfigureAwait(true);
                    calibrationWasRemoved = true;
                }

                // The teardown runs in this order: request the launch pad, disconnect both sides,
                // then enter the void state. It also runs when nothing was removed but
                // HasValidFittedProduct is false.
                if (calibrationWasRemoved || !_SessionProperties.HasValidFittedProduct())
                {
                    await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
                    await _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true).ConfigureAwait(false);
                    await _SystemStateService.ActivateVoidState();
                }
                else
                {
                    // Express fit gets control back through the Continue event, while every other
                    // entry path activates the fitting session directly.
                    if (IsExpressFit)
                    {
                        _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(Continue);
                    }
                    else
                    {
                        await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and not rethrown, so callers such as Close and
                // Skip get no error signal; IsBusy is still cleared by finally.
                _Logger.Log($"InSituPrepViewModel.NavigateOutOfInSitu Exception: {ex.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks the handler on each read, so the result reflects the connection at the time of the
        /// call.
        /// </summary>
        private bool IsConnectionStateValidForInSitu => _InSituPrepHandler.IsConnectionStateValidForInSitu();

        /// <summary>
        /// Recomputed in OnNavigatedTo and whenever an initial fit completes.
        /// </summary>
        private bool _IsSatisfyEnabled;
        public bool IsSatisfyEnabled
        {
            get
            {
                return _IsSatisfyEnabled;
            }
            set
            {
                SetProperty(ref _IsSatisfyEnabled, value);
            }
        }

        private bool _IsLeftEarEnabled = true;
        public bool IsLeftEarEnabled
        {
            get { return _IsLeftEarEnabled; }
            set { SetProperty(ref _IsLeftEarEnabled, value); }
        }

        private bool _IsRightEarEnabled = true;
        public bool IsRightEarEnabled
        {
            get { return _IsRightEarEnabled; }
            set { SetProperty(ref _IsRightEarEnabled, value); }
        }

        #region General Commands
        public DelegateCommand CloseCommand { get; set; }
        #endregion General Commands

        #region InSitu Main Commands
        public ICommand StartInSituCommand { get; set; }
        #endregion InSitu Main Commands

        #region InSitu Environment Step Commands
        public ICommand EvaluationCommand { get; set; }
        #endregion InSitu Environment Step Commands

        #region InSitu Prep Steps Commands
        public ICommand NavigateCommand { get; set; }
        #endregion InSitu Prep Steps Commands

        #region INSITU Express Fit Commands
        public ICommand CancelExpressFitCommand { get; set; }
        #endregion INSITU Express Fit Commands

        #region InSitu Prep Steps Commands
        public ICommand SkipCommand { get; set; }
        public ICommand BackCommand { get; set; }
        #endregion InSitu Prep Steps Commands

        /// <summary>
        /// ObservesProperty makes each command re-query its CanExecute whenever a listed property
        /// raises PropertyChanged, which is how IsBusy and IsEvaluationRunning enable and disable
        /// the buttons.
        /// </summary>
        private void InitializeCommands()
        {
            // Close is blocked while an evaluation runs, so the noise test cannot be abandoned
            // half-way.
            CloseCommand = new DelegateCommand(() => NavigateOutOfInSitu().Await(), CanClose)
                .ObservesProperty(() => IsEvaluationRunning)
                .ObservesProperty(() => IsBusy);

            EvaluationCommand = new DelegateCommand(Evaluate, CanEvaluate)
                .ObservesProperty(() => IsEvaluationRunning)
                .ObservesProperty(() => IsBusy);

            StartInSituCommand = new DelegateCommand(StartInSitu, () => !IsBusy)
                .ObservesProperty(() => IsBusy);

            NavigateCommand = new DelegateCommand<string>(Navigate, x => !IsBusy)
                .ObservesProperty(() => IsBusy);

            CancelExpressFitCommand = new DelegateCommand(OnCancelExpressFit, () => !IsBusy)
                .ObservesProperty(() => IsBusy);

            // CanSkip is re-queried only when IsBusy changes; its validator and session checks are
            // evaluated at those moments.
            SkipCommand = new DelegateCommand(() => OnSkip().Await(), CanSkip)
                .ObservesProperty(() => IsBusy);

            BackCommand = new DelegateCommand(OnBack, () => !IsBusy)
                .ObservesProperty(() => IsBusy);
        }

        /// <summary>
        /// Used only as Close's CanExecute.
        /// </summary>
        private bool CanClose() => !IsEvaluationRunning && !IsBusy;

        private bool _IsExpressfit = false;

        /// <summary>
        /// Determines if the InSitu has been started by the Express Fit Wizard.
        /// Express Fit wizard can only do one sided fittings.
        /// </summary>
        public bool IsExpressFit
        {
            get { return _IsExpressfit; }
            // Passing IsExpressFitParameter as the property name works because its value equals
            // this property's name.
            set { SetProperty(ref _IsExpressfit, value, IsExpressFitParameter); }
        }

        private bool _IsFromConnection = false;

        /// <summary>
        /// Determines if the InSitu has been started from the connect page.
        /// </summary>
        public bool IsFromConnection
        {
            get { return _IsFromConnection; }
            set { SetProperty(ref _IsFromConnection, value, IsFromConnectionParameter); }
        }

        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }

        private bool _IsInSituFromPatient;

        /// <summary>
        /// Determines if the InSitu has been started form the patient page
        /// </summary>
        public bool IsInSituFromPatient
        {
            get { return _IsInSituFromPatient; }
            set { SetProperty(ref _IsInSituFromPatient, value, IsInSituFromPatientParameter); }
        }

        private bool _ShouldHideHeader = false;
        /// <summary>
        /// Set in OnNavigatedTo to true for express-fit and patient starts.
        /// </summary>
        public bool ShouldHideHeader
        {
            get { return _ShouldHideHeader; }
            set { SetProperty(ref _ShouldHideHeader, value); }
        }

        /// <summary>
        /// IsBusy is set here and not cleared in this view model, so every command observing it
        /// stays disabled after the Cancel event is published.
        /// </summary>
        private void OnCancelExpressFit()
        {
            IsBusy = true;
            _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(Cancel);
        }

        /// <summary>
        /// Express fit continues through the event without touching the fittings. Other paths run
        /// the full exit logic, which may remove sides or tear the session down.
        /// </summary>
        private async Task OnSkip()
        {
            if (IsExpressFit)
            {
                _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(Continue);
            }
            else
            {
                await DoNavigateOutOfInSitu().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// On step 1 this moves back within the wizard. On step 0 it publishes Back for the outer
        /// flow. Unlike Navigate, it does not call ResetEvaluationStatus.
        /// </summary>
        private void OnBack()
        {
            if (CurrentViewIndex > 0)
            {
                MovePreviousStep();
            }
            else
            {
                _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(Back);
            }
        }

        /// <summary>
        /// Skip is allowed only while not busy and when the missing-audiogram sides, after
        /// ReturnExcluding is applied with the side opposite the connected one, come to
        /// EarSide.None.
        /// </summary>
        private bool CanSkip()
        {
            var missingAudiogramSides = _Validator.GetMissingAudiogramMinimumPointsSide(MinimumPoints);
            var connectedSide = _SessionProperties.GetConnectedSide();
            var oppositeMissingAudiogramSide = missingAudiogramSides.ReturnExcluding(connectedSide.ReturnOppositeSide());

            return oppositeMissingAudiogramSide == EarSide.None && !IsBusy;
        }
        private void Navigate(string direction)
        {
            try
            {
                // Only "NEXT", in any letter case, moves forward. Any other value, including null,
                // moves back: "next" gives +1 and "prev" gives -1.
                int upDown = string.Equals(direction, "NEXT", StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                if (upDown == +1) { MoveNextStep(); }
                if (upDown == -1) { MovePreviousStep(); }

                // Runs after every step move, whether or not the index actually changed.
                ResetEvaluationStatus();
            }
            catch
            {
                // Any exception from moving or resetting is replaced by this
                // ArgumentNullException, and the original exception is not attached as its inner
                // exception.
                throw new ArgumentNullException("direction", $"Invalid 'Direction' specified in InSituPrep.Navigate");
            }
        }

        private int _currentViewIndex;
        /// <summary>
        /// Position in PrepViews. It is changed by the step moves, synced from the view URI in
        /// OnNavigatedTo and reset to 0 in OnNavigatedFrom when the wizard is left.
        /// </summary>
        public int CurrentViewIndex
        {
            get
            {
                return _currentViewIndex;
            }
            set
            {
                SetProperty(ref _currentViewIndex, value);
            }
        }
        private void MoveNextStep()
        {
            if (PrepViews == null || PrepViews.Count < 1) { return; }

            // With two views, moving next from 0 gives 1 and navigates; from 1 it gives 2, which
            // is not below Count, so nothing happens.
            int number = CurrentViewIndex + 1;

            if (number < PrepViews.Count)
            {
                CurrentViewIndex = number;
                ChangeView();
            }
        }
        private void MovePreviousStep()
        {
            if (PrepViews == null || PrepViews.Count < 1) { return; }

            // Moving back from index 0 gives -1, so the index stays put and no navigation occurs.
            int number = CurrentViewIndex - 1;

            if (number >= 0)
            {
                CurrentViewIndex = number;
                ChangeView();
            }
        }
        /// <summary>
        /// Shows the view named at CurrentViewIndex in the preparation region, so the index must
        /// already hold the new value before this runs.
        /// </summary>
        private void ChangeView()
        {
            var navigationParameter = new NavigationParameters() { { IsExpressFitParameter, IsExpressFit }, { IsFromConnectionParameter, IsFromConnection } };

            if (IsInSituFromPatient)
            {
                navigationParameter = new NavigationParameters() { { IsInSituFromPatientParameter, IsInSituFromPatient } };
            }

            _RegionManager
                .NavigateTo(PrepViews[CurrentViewIndex])
                .In("PreparationRegion", navigationParameter);
        }
        /// <summary>
        /// Index 0 prepares the instrument warning and the physical properties together because
        /// both belong to the first view. Index 1 prepares the environment step. Any other index
        /// throws.
        /// </summary>
        private void PrepareCurrentView()
        {
            switch (CurrentViewIndex)
            {
                case 0:
                    PrepareInstrumentStep();
                    PreparePhysicalPropertiesStep();
                    break;
                case 1:
                    PrepareEnvironmentTestStep();
                    break;

                default: throw new ArgumentOutOfRangeException("CurrentViewIndex", "InSituPrepViewModel.PrepareCurrentView: Unknown Step");
            }
        }

        #region Preparation //Instrument and Phys Props

        private void PrepareInstrumentStep()
        {
            // States other than the three mapped ones produce a null string ID, which clears
            // BuildUpWarning and hides the warning.
            var warning = _InSituPrepHandler.GetBuildUpWarningStatus();
            string stringID = warning switch
            {
                BuildUpWarningStates.BinauralWarning => StringIDs.BinauralWarning,
                BuildUpWarningStates.MonoLeftWarning => StringIDs.MonoLeftWarning,
                BuildUpWarningStates.MonoRightWarning => StringIDs.MonoRightWarning,
                _ => null
            };
            BuildUpWarning = string.IsNullOrEmpty(stringID) ? null : GetString(stringID);
        }
        private ObjectName _BuildUpWarning;
        public ObjectName BuildUpWarning
        {
            get { return _BuildUpWarning; }
            set
            {
                // SetProperty returns true only when the value actually changed, so the dependent
                // IsBuildUpWarningDisplayed is announced only on a real change.
                if (SetProperty(ref _BuildUpWarning, value))
                {
                    RaisePropertyChanged(nameof(IsBuildUpWarningDisplayed));
                }
            }
        }
        public bool IsBuildUpWarningDisplayed => BuildUpWarning != null;



        private InSituPrepEarSideViewModel _EarSideRight;
        public InSituPrepEarSideViewModel EarSideRight
        {
            get { return _EarSideRight; }
            set { SetProperty(ref _EarSideRight, value); }
        }

        private InSituPrepEarSideViewModel _EarSideLeft;
        public InSituPrepEarSideViewModel EarSideLeft
        {
            get { return _EarSideLeft; }
            set { SetProperty(ref _EarSideLeft, value); }
        }

        private void PreparePhysicalPropertiesStep()
        {
            try
            {
                // New ear-side view models are created each time step 0 is prepared. If the left
                // constructor throws after the right one succeeds, EarSideLeft keeps its previous
                // instance and the exception is only logged.
                EarSideRight = new InSituPrepEarSideViewModel(EarSide.Right, StringService, _InSituPrepHandler, _SessionProperties, _Logger, _ConnectionHandler);
                EarSideLeft = new InSituPrepEarSideViewModel(EarSide.Left, StringService, _InSituPrepHandler, _SessionProperties, _Logger, _ConnectionHandler);
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            }
        }

        #endregion Preparation

        #region Environment

        /// <summary>
        /// Always clears the start guard, but clears the evaluation state only when the current
        /// step is before the last one. With two views lastPrepView is 1, so returning to index 0
        /// resets the result while arriving at index 1 keeps it.
        /// </summary>
        private void ResetEvaluationStatus()
        {
            var lastPrepView = PrepViews.Count - 1;
            _WasStartInSituStarted = false;
            if (CurrentViewIndex < lastPrepView)
            {
                AmbientNoiseTestResult = EnvironmentalNoiseLevels.Unknown;
                IsEvaluationRunning = false;
                EvaluationProgress = 0;
            }
        }

        /// <summary>
        /// Stays 0 while idle; Evaluate sets it to 1 so the start shows, and handler events then
        /// raise it.
        /// </summary>
        private int _EvaluationProgress = 0;
        public int EvaluationProgress
        {
            get { return _EvaluationProgress; }
            set { SetProperty(ref _EvaluationProgress, value); }
        }

        private bool _isEvaluationRunning = false;
        public bool IsEvaluationRunning
        {
            get { return _isEvaluationRunning; }
            set { SetProperty(ref _isEvaluationRunning, value); }
        }

        private EnvironmentalNoiseLevels _AmbientNoiseTestResult;
        public EnvironmentalNoiseLevels AmbientNoiseTestResult
        {
            get { return _AmbientNoiseTestResult; }
            set { SetProperty(ref _AmbientNoiseTestResult, value); }
        }

        private void PrepareEnvironmentTestStep()
        {
            //Nothing else to be done
        }

        /// <summary>
        /// Navigation is locked first, then the old result is cleared and the run is marked as
        /// started. The handlers are attached before RunAmbientNoiseLevelEvaluation so that a
        /// completion raised during that call is not missed.
        /// </summary>
        private void Evaluate()
        {
            _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Publish(false);
            AmbientNoiseTestResult = EnvironmentalNoiseLevels.Unknown;
            IsEvaluationRunning = true;
            EvaluationProgress = 1;

            _InSituPrepHandler.EvaluationProgressChanged += EvaluationProgressChanged;
            _InSituPrepHandler.EvaluationProgressCompleted += EvaluationProgressCompleted;

            _InSituPrepHandler.RunAmbientNoiseLevelEvaluation();

        }

        /// <summary>
        /// Prevents a second run from attaching the handlers twice while one is in progress.
        /// </summary>
        private bool CanEvaluate() => !IsEvaluationRunning && !IsBusy;

        /// <summary>
        /// Non-positive values are ignored so the bar never drops back below the 1 set by Evaluate.
        /// Updates are marshalled because the handler may raise this event off the UI thread.
        /// </summary>
        private void EvaluationProgressChanged(object sender, int progress)
        {
            if (progress > 0)
            {
                RunOnUIThread(() => EvaluationProgress = progress, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// The handlers are detached first so that the next Evaluate attaches exactly one pair
        /// again. The results are then stored and navigation is unlocked.
        /// </summary>
        private void EvaluationProgressCompleted(object sender, EnvironmentalNoiseLevels e)
        {
            _InSituPrepHandler.EvaluationProgressChanged -= EvaluationProgressChanged;
            _InSituPrepHandler.EvaluationProgressCompleted -= EvaluationProgressCompleted;

            IsEvaluationRunning = false;
            AmbientNoiseTestResult = e;

            _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Publish(true);
        }
        #endregion Environment

        #region Helper Methods
        /// <summary>
        /// Runs the action inline when already on the dispatcher thread; otherwise it queues the
        /// action asynchronously with BeginInvoke and returns before it runs. A null action is
        /// ignored.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
        #endregion Helper Methods
        #endregion Commands

        #region INavigationAwareManager
        /// <summary>
        /// Implements <see cref="INavigationAware"/>
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Marks the shared patient context as being in in-situ whenever any wizard view is
            // reached.
            if (RegionContext != null)
            {
                RegionContext.IsInSitu = true;
            }

            if (navigationContext != null)
            {
                // A missing parameter, or one that is not a bool, becomes false through the
                // as-cast and null-coalescing.
                IsExpressFit = navigationContext.Parameters[IsExpressFitParameter] as bool? ?? false;
                IsFromConnection = navigationContext.Parameters[IsFromConnectionParameter] as bool? ?? false;
                IsInSituFromPatient = navigationContext.Parameters[IsInSituFromPatientParameter] as bool? ?? false;

                ShouldHideHeader = IsExpressFit || IsInSituFromPatient;

                // Matches the target URI against the view names. For example, "InSituPrepEnvView"
                // yields 1, and an unknown URI yields -1, which leaves the current index
                // unchanged.
                int currentViewIndex = PrepViews.FindIndex(s => s == navigationContext.Uri.OriginalString);

                if (currentViewIndex >= 0 && currentViewIndex != CurrentViewIndex)
                {
                    CurrentViewIndex = currentViewIndex;
                }

                if (CurrentViewIndex >= 0)
                {
                    PrepareCurrentView();
                }

                // Satisfy is enabled when either side has an active product and the satisfy
                // handler reports it enabled for that side. OnInitialFitCompleted uses the same
                // rule.
                IsSatisfyEnabled = (_SessionProperties.LeftActiveProduct != null && _SatisfyHandler.IsSatisfyEnabled(EarSide.Left))
                    || (_SessionProperties.RightActiveProduct != null && _SatisfyHandler.IsSatisfyEnabled(EarSide.Right));

            }
        }

        /// <summary>
        /// Implements <see cref="INavigationAware"/>
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance for every navigation request
            // aimed at its view.
            return true;
        }

        /// <summary>
        /// Implements <see cref="INavigationAware"/>
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving for a view outside PrepViews, or a null context or URI, resets the wizard to
            // step 0; moves between the two prep views keep the index.
            var preparationContains = PrepViews.Any(s => s == navigationContext?.Uri?.OriginalString);
            if (!preparationContains)
            {
                CurrentViewIndex = 0;
            }
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Confirms every navigation request immediately.
            continuationCallback?.Invoke(true);
        }

        #endregion INavigationAwareManager        

        #region Events

        /// <summary>
        /// Recomputes the flag for both sides, whichever side the event reports.
        /// </summary>
        private void OnInitialFitCompleted(EventArgs<EarSide> side)
        {
            IsSatisfyEnabled = (_SessionProperties.LeftActiveProduct != null && _SatisfyHandler.IsSatisfyEnabled(EarSide.Left))
                    || (_SessionProperties.RightActiveProduct != null && _SatisfyHandler.IsSatisfyEnabled(EarSide.Right));
        }

        #endregion Events
        /// <summary>
        /// Removes the event subscription made in the constructor so the aggregator no longer calls
        /// back into this instance, then marks it uninitialized before base cleanup.
        /// </summary>
        public override void Dispose()
        {
            _EventAggregator?.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
            IsInitialized = false;
            base.Dispose();
        }
    }
}
