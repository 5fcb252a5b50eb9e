/*
 * Drives the audiogram panel of the patient profile. It builds the left and right curve
 * collections from the session audiograms and decides whether the change-audiogram dialog may
 * open. The dialog flow shows the change dialog, then a confirm-recalculate dialog, then writes
 * the chosen audiograms into the session, recalculates programs and synchronizes with the device.
 * Setup runs in two steps: Initialize prepares the shared _AudiogramContext, and InitializeAsync
 * validates the fitting, builds curves, recomputes the gate and subscribes to session events. A
 * pause event drops those subscriptions, and a resume or connection-terminated event reruns both
 * initialization steps on the UI thread.
 */
using Microsoft.Win32;
using Prism.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.Patient.Views;
using CyveZo.Fuse2.Patient.Views.Profile;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Patient;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;
using DialogParameters = Prism.Services.Dialogs.DialogParameters;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    /// <summary>
    /// Reads session state only through the injected session-properties handler, so every curve and
    /// gate value reflects that handler at the moment it is recomputed.
    /// </summary>
    public class ProfileAudiogramsViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Minimum point count passed to the connection validator when HasValidAudiogram asks which
        /// side lacks enough audiogram points.
        /// </summary>
        private readonly int _MinimumPoints = 2; 
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPIEarToEarHandler _EarToEarHandler;
        /// <summary>
        /// One context instance for the lifetime of the view model, cleared and refilled by
        /// InitializeAudiogramContext. It is passed as "DialogContext" to both dialogs, so
        /// selections made in the change dialog are what the confirm dialog, Recalculate and
        /// SetSessionAudiogramsAsync read afterwards.
        /// </summary>
        private AudiogramChangeContext _AudiogramContext;
        /// <summary>
        /// Set by OnPauseUpdates and cleared by OnResumeUpdates; OnResumeUpdates does nothing while
        /// it is false.
        /// </summary>
        private bool _UpdatesPaused;
        /// <summary>
        /// True only around the GetDeviceInfoSpaceAudiogram call in SetAudiogramContextSide; while
        /// set, SessionAudiogramChangedAsync returns after closing the dialog.
        /// </summary>
        private bool _IgnoreSessionAudiogramChangedEvent;
        private bool _CanOpenAudiogramChangeDialog;
        private DateTime _LatestAudiogramDate;
        private ObservableCollection<ICurve> _RightCurves;
        private ObservableCollection<ICurve> _LeftCurves;
        private bool _IsSatisfyEnabled;

        #endregion

        #region Properties
        public ICommand OpenAudiogramCommand { get; private set; }
        /// <summary>
        /// CanExecute follows CanOpenAudiogramChangeDialog through ObservesProperty, so the button
        /// re-enables or disables whenever UpdateCanOpenAudiogramDialog changes that property.
        /// </summary>
        public ICommand OpenChangeAudiogramDialog { get; private set; }

        /// <summary>
        /// Written only by UpdateCanOpenAudiogramDialog; each change raises CanExecuteChanged on
        /// OpenChangeAudiogramDialog.
        /// </summary>
        public bool CanOpenAudiogramChangeDialog
        {
            get => _CanOpenAudiogramChangeDialog;
            set => SetProperty(ref _CanOpenAudiogramChangeDialog, value);
        }

        public DateTime LatestAudiogramDate
        {
            get => _LatestAudiogramDate;
            set => SetProperty(ref _LatestAudiogramDate, value);
        }
        /// <summary>
        /// Replaced with a new collection by BuildCurves instead of being edited in place, so the
        /// binding sees a property change each time curves are rebuilt.
        /// </summary>
        public ObservableCollection<ICurve> RightCurves
        {
            get => _RightCurves;
            set => SetProperty(ref _RightCurves, value);
        }

        public ObservableCollection<ICurve> LeftCurves
        {
            get => _LeftCurves;
            set => SetProperty(ref _LeftCurves, value);
        }

        /// <summary>
        /// True when either active product reports satisfy enabled; while true the change-audiogram
        /// dialog is blocked.
        /// </summary>
        public bool IsSatisfyEnabled
        {
            get => _IsSatisfyEnabled;
            set => SetProperty(ref _IsSatisfyEnabled, value);
        }

        #endregion

        #region C'tors
        /// <summary>
        /// Passes null for every dependency. The event aggregator, dialog service and region
        /// manager are reached through null checks, but InitializeAsync, the dialog flow and the
        /// gate read _SessionProperties directly and need a real handler.
        /// </summary>
        public ProfileAudiogramsViewModel()
             : this(null, null, null, null, null, null, null, null, null)
        {

        }

        public ProfileAudiogramsViewModel(
            IStringServiceManager? stringService,
            IRegionManager regionManager,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIConnectionValidation connectionValidator,
            ICyveZoLogger logger,
            IEventAggregator eventAggregator,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPIEarToEarHandler earToEarHandler)
            : base(stringService, cyvezoDialogService)
        {
            // Design mode registers the literal fallback texts; at run time the string-service IDs
            // are registered instead.
            if (IsInDesignMode)
                AddStrings(typeof(DesignTimeStringIDs));
            else
                AddStrings(typeof(RunTimeStringIDs));
            _Logger = logger;
            _RegionManager = regionManager;
            _SessionProperties = sessionProperties;
            _ConnectionValidator = connectionValidator;
            _EventAggregator = eventAggregator;
            _ProgramsHandler = programsHandler;
            _EarToEarHandler = earToEarHandler;

            _AudiogramContext = new AudiogramChangeContext();
            // Wraps OpenAudiogramEx with the ProfileAutomationIds.OpenAudiogramAction identifier.
            OpenAudiogramCommand = new AnalyticsDelegateCommand(OpenAudiogramEx, ProfileAutomationIds.OpenAudiogramAction);
            // Execute starts the async dialog flow through the Await extension.
            OpenChangeAudiogramDialog = new DelegateCommand(() => OnOpenChangeAudiogramDialog().Await(), CanOpenAudiogramDialog).ObservesProperty(() =>CanOpenAudiogramChangeDialog);
            // These two subscriptions are made here rather than in SubscribeToEvents, so
            // UnsubscribeFromEvents during a pause leaves them in place and a later resume can
            // still arrive; only Dispose removes them.
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnPauseUpdates);
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnResumeUpdates);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Navigates the MainSystemContent region to AudiogramView with showNavigation=Profile;
        /// does nothing when no region manager was injected.
        /// </summary>
        private void OpenAudiogramEx()
        {
            var region = _RegionManager;
            if (region == null)
            {
                return;
            }
            region.NavigateTo("AudiogramView?showNavigation=Profile").In("MainSystemContent");
        }

        private bool CanOpenAudiogramDialog()
        {
            return CanOpenAudiogramChangeDialog;
        }

        /// <summary>
        /// Rebuilds the context from the current session first, so the dialog opens with fresh
        /// selections. On OK the confirm dialog follows. On any other result, including None when
        /// no dialog service exists, only the gate is recomputed.
        /// </summary>
        private async Task OnOpenChangeAudiogramDialog()
        {
            InitializeAudiogramContext();
            DialogParameters parameters = new DialogParameters();
            parameters.Add("Title", GetString(RunTimeStringIDs.ChangeAudiogram));
            parameters.Add("DialogContext", _AudiogramContext);
            IDialogResult result = await (CyveZoDialogService?.ShowDialogAsync(nameof(ChangeAudiogramDialogView), parameters) ?? Task.FromResult((IDialogResult)new DialogResult(ButtonResult.None)));
            if (result.Result == ButtonResult.OK)
            {
                await RequestOpenConfirmRecalculateDialog();
            }
            else
            {
                UpdateCanOpenAudiogramDialog();
            }
        }
        /// <summary>
        /// Synchronous first step, skipped once IsInitialized is set. It leaves IsLoading true, and
        /// InitializeAsync clears it, so Initialize must run before InitializeAsync.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialized)
                return;
            base.Initialize();
            IsLoading = true;
            InitializeAudiogramContext();
            IsInitialized = true;
        }
        /// <summary>
        /// Validation runs before BuildCurves because ValidateFitting may reset a side to its
        /// initial fit. Session events are subscribed last, so changes raised during validation are
        /// not handled here.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (IsInitializedAsync)
                return;
            await base.InitializeAsync();
            await ValidateFitting(EarSide.Both);
            BuildCurves();
            UpdateCanOpenAudiogramDialog();
            SubscribeToEvents();
            IsLoading = false;
            IsInitializedAsync = true;
        }
        /// <summary>
        /// Removes the per-session subscriptions and also the pause and connection-terminated ones
        /// from the constructor, then clears both initialization flags.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Unsubscribe(OnPauseUpdates);
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Unsubscribe(OnResumeUpdates);
            IsInitialized = false;
            IsInitializedAsync = false;
            base.Dispose();
        }
        /// <summary>
        /// Called at the end of InitializeAsync; after a resume it is reached again through the
        /// rerun of InitializeAsync.
        /// </summary>
        public void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<SessionAudiogramChangedEvent>()?.Subscribe(OnSessionAudiogramChanged);
                _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>()?.Subscribe(OnSatisfyEnabled);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompletedEvent);
            }
        }

        public void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<SessionAudiogramChangedEvent>()?.Unsubscribe(OnSessionAudiogramChanged);
                _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>()?.Unsubscribe(OnSatisfyEnabled);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompletedEvent);
            }
        }

        /// <summary>
        /// A completed save rebuilds the context from the saved session audiograms and recomputes
        /// whether the dialog may open.
        /// </summary>
        private void OnSaveCompletedEvent(EventArgs obj)
        {
            InitializeAudiogramContext();
            UpdateCanOpenAudiogramDialog();
        }

        /// <summary>
        /// Only a pause request made while not already paused marks the pause and drops the session
        /// subscriptions; every other call is handed to OnResumeUpdates, which acts only if updates
        /// are currently paused.
        /// </summary>
        private void OnPauseUpdates(bool shouldPauseUpdates)
        {
            if (shouldPauseUpdates && !_UpdatesPaused)
            {
                _UpdatesPaused = true;
                UnsubscribeFromEvents();
            }
            else
            {
                OnResumeUpdates();
            }
        }

        /// <summary>
        /// Also handles ConnectionTerminatedEvent. Clearing both flags stops the guards in
        /// Initialize and InitializeAsync from skipping, so the rerun rebuilds the context and
        /// curves and resubscribes to session events.
        /// </summary>
        private void OnResumeUpdates()
        {
            if (!_UpdatesPaused) return;
            _UpdatesPaused = false;
            IsInitialized = false;
            IsInitializedAsync = false;
            RunOnUIThread(() =>
            {
                Initialize();
                InitializeAsync().Await();
            });
        }

        /// <summary>
        /// Runs the action inline on the dispatcher thread. Otherwise it queues the action with
        /// BeginInvoke at the given priority (Send by default), so the caller returns before the
        /// action has run.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action == null) return;
            //Make sure that the command is executed on the main thread
            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// Asks the dialog service by view name and requests a close only when that dialog is open;
        /// the service is used without a null check here.
        /// </summary>
        private async Task CloseChangeAudiogramDialog()
        {
            bool isOpen = await CyveZoDialogService.IsDialogOpenAsync(nameof(ChangeAudiogramDialogView));
            if (isOpen)
            {
                await CyveZoDialogService.RaiseRequestCloseDialogAsync(nameof(ChangeAudiogramDialogView));
            }    
        }
        private void OnSessionAudiogramChanged(EventArgs<EarSide> obj)
        {
            SessionAudiogramChangedAsync(obj).Await();
        }

        /// <summary>
        /// Any open change dialog is closed before the ignore flag is checked, so it closes even
        /// for events raised during SetAudiogramContextSide. Null event args become EarSide.None
        /// and end the handler.
        /// </summary>
        private async Task SessionAudiogramChangedAsync(EventArgs<EarSide> obj)
        {
            await CloseChangeAudiogramDialog();
            if (_IgnoreSessionAudiogramChangedEvent)
            {
                return;
            }

            var side = obj?.Value ?? EarSide.None;
            IAudiogram? leftInsitu = null;
            IAudiogram? rightInsitu = null;
            if (side == EarSide.None)
            {
                return;
            }

            // For each side named by the event that has a session audiogram, a new Audiogram is
            // filled from it, keeping its in-situ flag and setting the host flag to the opposite
            // value.
            if (side.ContainsSide(EarSide.Left) && _SessionProperties.LeftAudiogram != null)
            {
                leftInsitu = new Audiogram(EarSide.Left, _SessionProperties.LeftAudiogram.CreationDate);
                leftInsitu.CopyAudiogramValues(_SessionProperties.LeftAudiogram as Audiogram);
                leftInsitu.UsingInSituCurves = _SessionProperties.LeftAudiogram.UsingInSituCurves;
                leftInsitu.UsingHostAudiogram = !(_SessionProperties.LeftAudiogram.UsingInSituCurves);
            }

            if (side.ContainsSide(EarSide.Right) && _SessionProperties.RightAudiogram != null)
            {
                rightInsitu = new Audiogram(EarSide.Right, _SessionProperties.RightAudiogram.CreationDate);
                rightInsitu.CopyAudiogramValues(_SessionProperties.RightAudiogram as Audiogram);
                rightInsitu.UsingInSituCurves = _SessionProperties.RightAudiogram.UsingInSituCurves;
                rightInsitu.UsingHostAudiogram = !(_SessionProperties.RightAudiogram.UsingInSituCurves);
            }

            // The context itself is not rebuilt here; only its change notification is raised
            // before the curves and the gate are refreshed.
            _AudiogramContext.RaiseNoahAudiogramChanged();
            BuildCurves();
            UpdateCanOpenAudiogramDialog();
        }

        /// <summary>
        /// A satisfy-state change only affects the gate, so nothing else is recomputed.
        /// </summary>
        private void OnSatisfyEnabled(EventArgs<EarSide> args) => UpdateCanOpenAudiogramDialog();

        /// <summary>
        /// Receives the same context the change dialog filled. Recalculation runs only on OK, but
        /// SynchronizeWithDevice runs whatever the result. ConfigureAwait(false) lets the code
        /// after each await continue off the UI thread.
        /// </summary>
        private async Task RequestOpenConfirmRecalculateDialog()
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("Title", GetString(RunTimeStringIDs.Recalculate));
            parameters.Add("DialogContext", _AudiogramContext);
            IDialogResult result = await (CyveZoDialogService?.ShowDialogAsync(nameof(AudiogramConfirmRecalculateView), parameters) ?? Task.FromResult((IDialogResult)new DialogResult(ButtonResult.None)));
            if (result != null && result.Result == ButtonResult.OK)
            {
                await Recalculate().ConfigureAwait(false);
            }
            await _SessionProperties.SynchronizeWithDevice().ConfigureAwait(false);
        }

        /// <summary>
        /// The selected audiograms are written into the session before any program is recalculated,
        /// so recalculation uses them. Binaural sessions do right then left. A monaural session
        /// uses right when a right product is active, otherwise left, and nothing when neither is
        /// active.
        /// </summary>
        private async Task Recalculate()
        {
            await SetSessionAudiogramsAsync(); 
            bool gainsMpoOnly = _AudiogramContext.RecalculateType == AudiogramRecalculateOption.GainsAndMPOOnly;
            if (_SessionProperties.IsBinaural)
            {
                await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Right, false, gainsMpoOnly);
                await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Left, true, gainsMpoOnly);
            }
            else if (_SessionProperties.RightActiveProduct != null)
            {
                await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Right, false, gainsMpoOnly);
            }
            else if (_SessionProperties.LeftActiveProduct != null)
            {
                await _ProgramsHandler.ReCalculateAllPrograms(EarSide.Left, true, gainsMpoOnly);
            }
            // Directionality and the MSG curves are redone only for a binaural session with a full
            // recalculation; GainsAndMPOOnly skips this step.
            if (_SessionProperties.IsBinaural && !gainsMpoOnly)
            {
                await _EarToEarHandler.InitializeDirectionalityOnPrograms(true, EarSide.Right);
                await _SessionProperties.ReloadMSGCurvesForInputMode();
            }
        }
        /// <summary>
        /// Left side first, then right. A side changes only when a selected audiogram exists. Host
        /// sets that audiogram as the session audiogram, and Instrument asks the session to choose
        /// the device audiogram for the side. Any other option changes nothing, but the log line is
        /// still written.
        /// </summary>
        private async Task SetSessionAudiogramsAsync()
        {
            if (_SessionProperties != null)
            {
                var leftAudiogramType = _AudiogramContext.GetSelectedOptionForSide(EarSide.Left);
                var selectedLeftAudiogram = _AudiogramContext.GetSelectedAudiogramForSide(EarSide.Left);
                if (selectedLeftAudiogram != null)
                {
                    if (leftAudiogramType == AudiogramOptionType.Host)
                    {
                        _SessionProperties.SetSessionAudiogram(selectedLeftAudiogram);
                    }
                    else if (leftAudiogramType == AudiogramOptionType.Instrument)
                    {
                        await _SessionProperties.ChooseDeviceAudiogramAsync(EarSide.Left, false);
                    }

                    _Logger.Log("Setting the Left Session Audiogram to the selected audiogram ", $"{selectedLeftAudiogram.CreationDate}", Category.Debug);
                }

                var rightAudiogramType = _AudiogramContext.GetSelectedOptionForSide(EarSide.Right);
                var selectedRightAudiogram = _AudiogramContext.GetSelectedAudiogramForSide(EarSide.Right);
                if (selectedRightAudiogram != null)
                {
                    if (rightAudiogramType == AudiogramOptionType.Host )
                    {
                        _SessionProperties.SetSessionAudiogram(selectedRightAudiogram);
                    }
                    else if (rightAudiogramType == AudiogramOptionType.Instrument)
                    {
                        await _SessionProperties.ChooseDeviceAudiogramAsync(EarSide.Right, false);
                    }

                    _Logger.Log("Setting the Right Session Audiogram to the selected audiogram ", $"{selectedRightAudiogram.CreationDate}", Category.Debug);
                }
            }
        }

        /// <summary>
        /// Binaural sessions count an instrument audiogram on either side; otherwise only the
        /// connected side's key is checked. For example, with only the right side connected and no
        /// right instrument audiogram stored, the value is false and the dialog stays disabled.
        /// </summary>
        private void UpdateCanOpenAudiogramDialog()
        {
            bool instrumentAudiogramIsAvailable = (_SessionProperties.IsBinaural) 
                ? (_AudiogramContext.InstrumentAudiogram.ContainsKey(EarSide.Left) 
                    || _AudiogramContext.InstrumentAudiogram.ContainsKey(EarSide.Right)) 
                : _AudiogramContext.InstrumentAudiogram.ContainsKey(_SessionProperties.GetConnectedSide());

            // A missing product on either side counts as not satisfy-enabled.
            IsSatisfyEnabled = (_SessionProperties.RightActiveProduct?.IsSatisfyEnabled ?? false) || (_SessionProperties.LeftActiveProduct?.IsSatisfyEnabled ?? false);

            // In a binaural session the instrument check is short-circuited, so it only matters
            // for a single-side session.
            CanOpenAudiogramChangeDialog = !_SessionProperties.IsOneSideConnectedOneSideSimulated() && _SessionProperties.CanModifySession
                && (_SessionProperties.IsBinaural || instrumentAudiogramIsAvailable)
                && !IsSatisfyEnabled;
        }

        /// <summary>
        /// With Both, each side that has a session audiogram is validated, left first. A single
        /// side examines the targets of the active product's program with index 1 and resets the
        /// side to its initial fit when no target curve qualifies. For example, if every point of
        /// every target curve has intensity 0 and the audiogram is valid, the side is reset.
        /// </summary>
        private async Task ValidateFitting(EarSide side = EarSide.Both)
        {
            if (side == EarSide.Both)
            {
                if (_SessionProperties.LeftAudiogram != null)
                {
                    await ValidateFitting(EarSide.Left);
                }

                if (_SessionProperties.RightAudiogram != null)
                {
                    await ValidateFitting(EarSide.Right);
                }

                return;
            }

            var activeProduct = _SessionProperties.GetActiveProduct(side);
            // If no program has index 1, or it is not a Program, program is null and the side is
            // left unchanged.
            var program = activeProduct?.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == 1) as Program;
            var displayTargetsExist = false;

            if (program?.DisplayTargets != null)
            {
                // The value is the negated result of HasValidAudiogram, so it is true when the side
                // lacks enough points and no in-situ curves are being added.
                var missingAudiogram = !HasValidAudiogram(side);
                CurveCollection curvesForProgram = program.DisplayTargets;
                for (int i = 0; i < curvesForProgram.Count; i++)
                {
                    var curve = curvesForProgram[i];
                    // Curves with no points are skipped. If DisplayTargets is empty, or every
                    // curve has no points, the side is reset even when its audiogram is missing.
                    if (curve.CurvePoints != null && curve.CurvePoints.Count > 0)
                    {
                        // A curve counts as a real target if any point has an intensity above
                        // zero, or if the side's audiogram is missing; when no curve qualifies,
                        // the side is reset to its initial fit.
                        if (curve.CurvePoints.Any(p => p.Intensity > 0) || missingAudiogram)
                        {
                            displayTargetsExist = true;
                            break;
                        }
                    }
                }

                if (!displayTargetsExist)
                {
                    await _SessionProperties.ResetToInitialFitAsync(side);
                }
            }
        }

        /// <summary>
        /// Example: if the validator reports Left as missing, asking for Right gives true, and
        /// asking for Left gives true only while in-situ curves are being added for the left side.
        /// </summary>
        private bool HasValidAudiogram(EarSide side)
        {
            EarSide missingAudiogramSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(_MinimumPoints);

            return !missingAudiogramSide.ContainsSide(side) || AddingInSituForSide(side);
        }

        /// <summary>
        /// Both, None or any other value yields false.
        /// </summary>
        private bool AddingInSituForSide(EarSide side) => side switch
        {
            EarSide.Right => _SessionProperties.AddingInSituForRightSide,
            EarSide.Left => _SessionProperties.AddingInSituForLeftSide,
            _ => false
        };

        /// <summary>
        /// Clearing first drops entries from a side whose session audiogram has since been removed;
        /// each side is then refilled only if it still has a session audiogram.
        /// </summary>
        private void InitializeAudiogramContext()
        {
            _AudiogramContext.Clear();

            if(_SessionProperties.RightAudiogram != null) SetAudiogramContextSide(EarSide.Right);
            if(_SessionProperties.LeftAudiogram != null) SetAudiogramContextSide(EarSide.Left);
        }

        /// <summary>
        /// Callers pass only sides that have a session audiogram, since audiogram.CreationDate is
        /// read without a null check.
        /// </summary>
        private void SetAudiogramContextSide(EarSide side)
        {
            IAudiogram audiogram = side == EarSide.Right 
                ? _SessionProperties.RightAudiogram 
                : _SessionProperties.LeftAudiogram;

            IAudiogram host = new Audiogram(side, audiogram.CreationDate);
            host.CopyAudiogramValues(audiogram as Audiogram);
            host.UsingHostAudiogram = audiogram.UsingHostAudiogram;
            host.UsingInSituCurves = audiogram.UsingInSituCurves;
            _IgnoreSessionAudiogramChangedEvent = true; // hold event updates since GetDeviceInfoSpaceAudiogram may alter the session audiograms.
            IAudiogram? instrument = _SessionProperties.GetDeviceInfoSpaceAudiogram(side); 
            _IgnoreSessionAudiogramChangedEvent = false; // we have got what we need, turn on events again;
            IAudiogram? connectedSideInstrument = null;
            // An instrument audiogram is stored only when the device returned one with a real
            // creation date and the side is currently connected. The context receives a new
            // Audiogram filled by CopyAudiogramValues, not the returned object.
            if (instrument != null && instrument.CreationDate != DateTimeOffset.MinValue && _SessionProperties.GetConnectedSide().ContainsSide(side))
            {
                connectedSideInstrument = new Audiogram(side, instrument.CreationDate);
                connectedSideInstrument.CopyAudiogramValues(instrument as Audiogram);
                connectedSideInstrument.UsingInSituCurves = instrument.UsingInSituCurves;
                _AudiogramContext.SetInstrumentAudiogram(connectedSideInstrument);
            }

            // A non-null host history selects its first entry and the Host option. If the history
            // is non-null but empty, the selection is null with Host still chosen, and
            // SetSessionAudiogramsAsync then leaves that side alone. Only a null history falls
            // back to the instrument audiogram.
            _AudiogramContext.SetHostAudiograms(side, side.GetAudiogramHistory(_SessionProperties));
            if (_AudiogramContext.GetHostAudiogramsForSide(side) is not null)
            {
                _AudiogramContext.SetSelectedHostAudiogram(_AudiogramContext.GetHostAudiogramsForSide(side)
                                                                                 ?.FirstOrDefault());

                _AudiogramContext.SetSelectedAudiogram(_AudiogramContext.GetSelectedHostAudiogramForSide(side));
                _AudiogramContext.SetSelectedOptionForSide(side, AudiogramOptionType.Host);
            }
            else if (_AudiogramContext.GetInstrumentAudiogramForSide(side) != null)
            {
                _AudiogramContext.SetSelectedAudiogram(_AudiogramContext.GetInstrumentAudiogramForSide(side));
                _AudiogramContext.SetSelectedOptionForSide(side, AudiogramOptionType.Instrument);
            }
        }

        /// <summary>
        /// A side without a session audiogram keeps its previous collection rather than being
        /// emptied. For an in-situ audiogram, the in-situ AC curve is used when it has data,
        /// otherwise AirConduction, even without data. Otherwise AirConduction is added only when
        /// it has data.
        /// </summary>
        private void BuildCurves()
        {
            var rightAudiogram = _SessionProperties.RightAudiogram;
            if(rightAudiogram != null)
            {
                var rightCurves = new ObservableCollection<ICurve>();

                if (rightAudiogram.UsingInSituCurves)
                {
                    var rightInSituCurve = rightAudiogram.GetInSituACCurve()?.HasData() == true
                        ? rightAudiogram.GetInSituACCurve()
                        : rightAudiogram.AirConduction;
                    rightCurves.Add(rightInSituCurve);
                }
                else if (rightAudiogram.AirConduction?.HasData() == true)
                {
                    rightCurves.Add(rightAudiogram.AirConduction);
                }

                // Bone conduction and UCL curves are appended after the air-conduction curve only
                // when the session enables them, so they keep that order in the collection.
                if (_SessionProperties?.UseBoneConduction == true)
                {
                    rightCurves.Add(_SessionProperties.RightAudiogram.BoneConduction);
                }

                if(_SessionProperties?.UseUCL == true)
                {
                    rightCurves.Add(_SessionProperties.RightAudiogram.UnComfortableLevel);
                }

                RightCurves = rightCurves;
            }

            var leftAudiogram = _SessionProperties.LeftAudiogram;
            if(leftAudiogram != null)
            {
                var leftCurves = new ObservableCollection<ICurve>();
                
                if (leftAudiogram.UsingInSituCurves)
                {
                    var leftInSituCurve = leftAudiogram.GetInSituACCurve()?.HasData() == true
                        ? leftAudiogram.GetInSituACCurve()
                        : leftAudiogram.AirConduction;
                    leftCurves.Add(leftInSituCurve);
                }
                else if (leftAudiogram.AirConduction?.HasData() == true)
                {
                    leftCurves.Add(leftAudiogram.AirConduction);
                }

                if (_SessionProperties?.UseBoneConduction == true)
                {
                    leftCurves.Add(_SessionProperties.LeftAudiogram.BoneConduction);
                }

                if(_SessionProperties?.UseUCL == true)
                {
                    leftCurves.Add(_SessionProperties.LeftAudiogram.UnComfortableLevel);
                }
                LeftCurves = leftCurves;
            }
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Key and fallback-text pairs registered by the constructor in design mode, when no string
        /// service supplies texts.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> LatestAudiogram = new("LatestAudiogram",
                new ObjectName(-1, "Audiogram"));
            public static readonly Tuple<string, ObjectName> FrequencyTitle = new("FrequencyTitle",
                new ObjectName(-1, "Frequency (Hz)"));
            public static readonly Tuple<string, ObjectName> NoAudiogram = new("NoAudiogram",
                new ObjectName(-1, "No Audiogram"));

            public static readonly Tuple<string, ObjectName> DetailedAudiograms = new("DetailedAudiograms",
                new ObjectName(-1, "Detailed audiograms"));

            public static readonly Tuple<string, ObjectName> DecibleTitle = new("DecibleTitle",
                new ObjectName(-1, "HL (dB)"));
            public static readonly Tuple<string, ObjectName> ChangeAudiogram = new("ChangeAudiogram", new ObjectName(-1, "Change Audiogram"));
            public static readonly Tuple<string, ObjectName> AcceptanceManagerEnabled = new("AcceptanceManagerEnabled", new ObjectName(-1, "Not available while Acceptance Manager is in progress"));
        }

        /// <summary>
        /// String-service IDs registered at run time and looked up through GetString, as for the
        /// dialog titles.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string LatestAudiogram = "2148";
            public const string FrequencyTitle = "2836";
            public const string NoAudiogram = "7705";
            public const string DetailedAudiograms = "9448";
            public const string DecibleTitle = "9893";
	        public const string Recalculate = "10196";
            public const string ChangeAudiogram = "11398";
            public const string AcceptanceManagerEnabled = "11411";
        }
        #endregion
    }
}
