/*
 * Runs a calibration screen and keeps its banner, progress bar, per-side status rows and footer
 * buttons in step with the results. OnCalibrate calibrates the right side first and then the left,
 * each through the calibration handler. It also starts UpdateProgress without awaiting it; that
 * loop animates the bar from a stopwatch, which the DFS progress event starts when it reports 0.
 * CalibrateDFSForSide turns each handler result into a side thumbnail and a banner text chosen by
 * GetDFSInfoText. _CalibratingSide, _NumberOfSides, IsCalibrationStopped and _IsRunning are shared
 * between OnCalibrate, the progress loop, OnStopCalibration and the event handlers. Footer items
 * and event subscriptions exist only after InitializeAsync, and Dispose removes the subscriptions
 * and stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.OpenTok.Signals;
using IProgressViewModel = CyveZo.Fuse3.Component.Interfaces.IProgressViewModel;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Abstract base for calibration screens. Subclasses can override ShouldChangeMuteState,
    /// IsCalibrationRecommended, SetupFooterItems and AddInteractionContentsForConcernedSide to
    /// change muting, banner text and layout.
    /// </summary>
    public abstract class BaseCalibrationViewModel : StateMachineBaseViewModel
    {
        /// <summary>
        /// Keys passed to GetString. The DFSInfoText key is also compared with the StringID of a
        /// resolved ObjectName to decide whether the banner shows the generic text, which selects
        /// the Attention icon.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FullScreenTitle = "7816";
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string SatisfyWarning = "8025";
            public const string DFSInfoText = "8893";
            public const string DFSCalibrationError = "10573";
            public const string DFSStoppedMessage = "8890";
            public const string Continue = "7575";
            public const string Close = "7567";
            public const string Stop = "7566";
            public const string MuteMessage = "2919";
            public const string LoggingEnabled = "6658";
            public const string Calibrate = "7565";
            public const string UpdateDomes = "10452";
            public const string DFSCalibrationRequiredForMaRIEMessage = "10486";
            public const string DFSRecalibrationRecommendedMessage = "10558";
            public const string RecalibrationRecommendedMessage = "10474";
            public const string MaRIEBenefitMessageLeftSide = "10623";
            public const string MaRIEBenefitMessageRightSide = "10624";
            public const string MaRIEBenefitMessageBothSides = "10596";
            public const string CalibrationFailedAndRequiredMessage = "10626";
        }

        /// <summary>
        /// Keys used to look footer items up again in ToggleCalibrateAndStopFooterItemsVisibility,
        /// so they must match the keys given in SetupFooterItems.
        /// </summary>
        private const string CalibrateFooterItem = "CalibrateFooterItem";
        private const string StopCalibrationFooterItem = "StopCalibrationFooterItem";
        private const string UpdateDomesFooterItem = "UpdateDomesFooterItem";

        /// <summary>
        /// Expected seconds for one side; UpdateProgress multiplies it by the number of sides, so a
        /// two-side run outside a TA session is paced over 30 seconds.
        /// </summary>
        private const double CALIBRATION_PROGRESS_MAX_VALUE = 15; //seconds
        /// <summary>
        /// Per-side duration used instead when SessionHandler.IsTAInSession is true, giving 70
        /// seconds for a two-side run.
        /// </summary>
        private const double CALIBRATION_PROGRESS_LA_MAX_VALUE = 35; //seconds

        /// <summary>
        /// Upper bounds for the Update Domes dialog size; OnUpdateDomes takes the smaller of these
        /// and 90% of the work area, so a 1000 by 700 work area yields 900 by 630.
        /// </summary>
        private const double DIALOG_PARAMETER_HEIGHT = 630;
        private const double DIALOG_PARAMETER_WIDTH = 1200;

        /// <summary>
        /// Failed-calibration count per side, passed to DfsCalibrateAsync and incremented on each
        /// non-stopped failure. Only Left and Right keys exist, so it must be indexed with a single
        /// side.
        /// </summary>
        private readonly IDictionary<EarSide, int> _CalibrationFailureCount;

        private readonly IEventAggregator _EventAggregator;
        private readonly IMSGChartSideContentProvider _ChartContentProvider;
        private readonly IDFSControlsViewModel _DFSControlsViewModel;
        private IBindableContentControlViewModel<IProgressViewModel> _ProgressViewModel;
        private IBindableContentControlViewModel<ILayoutViewModel> _RightCalibrationState;
        private IBindableContentControlViewModel<ILayoutViewModel> _LeftCalibrationState;
        private IBindableContentControlViewModel<ILayoutViewModel> _CalibrationStatusInfo;
        private readonly IDFSUpdateDomesViewModel _DFSUpdateDomesViewModel;
        /// <summary>
        /// Handler task of the side now calibrating; OnStopCalibration waits on it after requesting
        /// the abort, so its UI updates come after the handler has finished.
        /// </summary>
        private Task<DFSStatusCodes> _CurrentCalibrationTask;
        /// <summary>
        /// Right or Left while a side is calibrating, None otherwise. UpdateProgress uses it to
        /// split the bar into halves, and OnStopCalibration uses it to choose which side to abort.
        /// </summary>
        private EarSide _CalibratingSide;
        /// <summary>
        /// Set by OnCalibrate to 2 for a binaural calibration side and to 1 otherwise; it scales
        /// the progress duration and the 50% split.
        /// </summary>
        private int _NumberOfSides;
        /// <summary>
        /// Created by UpdateProgress, started by the progress event at 0, reset after each side and
        /// nulled by DisposeProgress. Every access outside the loop is null-conditional, because
        /// events can arrive when no loop exists.
        /// </summary>
        private Stopwatch _Stopwatch;
        /// <summary>
        /// True while OnCalibrate runs. Clearing it ends the progress loop on its next tick, and
        /// OnDFSCalibrationCompleted ignores completion events while it is set.
        /// </summary>
        private bool _IsRunning;
        /// <summary>
        /// Progress as a fraction from 0 to 1 (for example 0.5), sent in remote action messages.
        /// </summary>
        private double _CurrentCalibrationValue;
        private double _CalibrationMaxValue;
        private bool _IsStopCalibrationEnabled;
        private bool _IsCalibrationStopped;
        /// <summary>
        /// True until the first Update Domes dialog has closed; its value goes into each
        /// UpdateDomesDialogContext.
        /// </summary>
        private bool _InitializeOriginalPhysicalProperies = true;
        /// <summary>
        /// Per-side flags, set after a successful calibration when a MaRIE receiver reports a
        /// warning and cleared before that side calibrates again. GetMaRIEBenefitMessage picks the
        /// banner text from both flags together.
        /// </summary>
        private bool DisplayMaRIEBenefitMessageLeft { get; set; }

        private bool DisplayMaRIEBenefitMessageRight { get; set; }

        /// <summary>
        /// Taken from the Update Domes dialog unless it was canceled, and cleared by any successful
        /// calibration; while true, GetDFSInfoText shows the recalibration-recommended text after a
        /// success.
        /// </summary>
        private bool IsDomeChanged { get; set; }

        protected IFittingAPIDfsCalibrationHandler CalibrationHandler { get; }

        protected IFittingAPISessionPropertiesHandler SessionHandler { get; }

        protected IFittingAPIFeaturesHandler FeaturesHandler { get; }

        protected IFittingAPIProgramsHandler ProgramsHandler { get; }

        protected Dictionary<EarSide, ReceiverData> PreviousReceiverPerSide { get; }

        protected ICyveZoLogger Logger { get; private set; }


        /// <summary>
        /// Enabled at the start of each side and disabled once the progress event reaches 99; the
        /// Stop command observes it.
        /// </summary>
        public bool IsStopCalibrationEnabled
        {
            get => _IsStopCalibrationEnabled;
            set => SetProperty(ref _IsStopCalibrationEnabled, value);
        }

        /// <summary>
        /// Reset at the start of OnCalibrate and set by OnStopCalibration. It stops the left side
        /// from starting, suppresses status updates and success messages, and makes the progress
        /// loop exit.
        /// </summary>
        public bool IsCalibrationStopped
        {
            get => _IsCalibrationStopped;
            set => SetProperty(ref _IsCalibrationStopped, value);
        }

        #region Constructors

        /// <summary>
        /// Only five dependencies go through ArgumentValidator.VerifyParamsNonNull;
        /// featuresHandler, programsHandler, updateDomesViewModel and logger are stored without
        /// that check.
        /// </summary>
        protected BaseCalibrationViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout fullscreenLayout, IMSGChartSideContentProvider sideContentProvider,
        IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIFeaturesHandler featuresHandler,
        IStatemachinePresentationFactory presentationFactory, IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
        IFittingAPIProgramsHandler programsHandler, IEventAggregator eventAggregator,
        IDFSControlsViewModel controlsViewModel, IDFSUpdateDomesViewModel updateDomesViewModel, ICyveZoLogger logger)
        : base(stringService,
        cyvezoDialogService,
        fullscreenLayout, sideContentProvider, presentationFactory
        )
            {
                ArgumentValidator.VerifyParamsNonNull(sessionHandler, dfsCalibrationHandler, eventAggregator, controlsViewModel,
                    sideContentProvider);

                CalibrationHandler = dfsCalibrationHandler;
                _EventAggregator = eventAggregator;
                _ChartContentProvider = sideContentProvider;
                SessionHandler = sessionHandler;
                FeaturesHandler = featuresHandler;
                ProgramsHandler = programsHandler;
                _DFSControlsViewModel = controlsViewModel;
                _DFSUpdateDomesViewModel = updateDomesViewModel;
                Logger = logger;
                PreviousReceiverPerSide = new Dictionary<EarSide, ReceiverData>();
                if (_DFSControlsViewModel != null)
                {
                    _DFSControlsViewModel.SetSideContentProvider(sideContentProvider);
                }

                // Both sides start with zero failures for this screen's lifetime.
                _CalibrationFailureCount = new Dictionary<EarSide, int> {{EarSide.Left, 0}, {EarSide.Right, 0}};

                // Places the DFS controls view model into the side content provider's items as
                // soon as the view model is built.
                AddCalibrationControls();
            }
        #endregion

        #region V3 specific
        /// <summary>
        /// The concerned side is the set of currently connected sides.
        /// </summary>
        protected override void SetConcernedSide() => ConcernedSide = SessionHandler.GetConnectedSide();

        /// <summary>
        /// Starts from the connected sides. In a CROS fitting, when the transmitter side is
        /// monaural and among them, Exclude is called with that side. CanCalibrate treats a None
        /// result as nothing to calibrate.
        /// </summary>
        private EarSide GetSideForCalibration()
        {
            var side = SessionHandler.GetConnectedSide();

            if (SessionHandler.FittingType == FittingTypes.CROS)
            {
                var crosTxSide = SessionHandler.GetCrosTxSide();
                if (crosTxSide.IsMonaural() && side.ContainsSide(crosTxSide))
                {
                    side.Exclude(crosTxSide);
                }
            }

            return side;
        }

        /// <summary>
        /// Order matters here: the base initializes first, events are subscribed, and the controls
        /// receive the required side and per-side DFS flags before Initialize. The concerned side
        /// is muted only when ShouldChangeMuteState allows; its third argument is true only when
        /// the context parameters contain "ReceiverChangedSide", and false when Context is null.
        /// Footer items are built before the controls finish their async initialization.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            SubscribeToEvents();
            _DFSControlsViewModel.SetCalibrationRequiredSide(GetSideForCalibration());
            _DFSControlsViewModel.SetHasCalibrationData(CalibrationHandler.DoesSessionHaveDFS(EarSide.Left), CalibrationHandler.DoesSessionHaveDFS(EarSide.Right));
            _DFSControlsViewModel.Initialize();
            if (ShouldChangeMuteState())
            {
                await SessionHandler.SetIsMuted(ConcernedSide, true, Context?.Parameters.Has("ReceiverChangedSide") ?? false);
            }

            SetupFooterItems();
            await _DFSControlsViewModel.InitializeAsync();
        }

        /// <summary>
        /// Refreshes the calibration side and DFS flags on the controls and returns their
        /// Reinitialize task. It does not resubscribe events or rebuild the footer.
        /// </summary>
        public Task ReinitializeDFSControlsViewModel()
        {
            _DFSControlsViewModel.SetCalibrationRequiredSide(GetSideForCalibration());
            _DFSControlsViewModel.SetHasCalibrationData(CalibrationHandler.DoesSessionHaveDFS(EarSide.Left), CalibrationHandler.DoesSessionHaveDFS(EarSide.Right));
            return _DFSControlsViewModel.Reinitialize();
        }

        /// <summary>
        /// Hook for subclasses; returning false skips both the muting in InitializeAsync and all
        /// unmuting in UnMute.
        /// </summary>
        protected virtual bool ShouldChangeMuteState() => true;

        /// <summary>
        /// Stops the progress loop first, so a running UpdateProgress exits on its next tick. Then
        /// it removes the subscriptions and disposes both child view models before the base;
        /// afterwards IsInitialized reads false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DisposeProgress();
            UnsubscribeFromEvents();
            _DFSControlsViewModel.Dispose();
            _DFSUpdateDomesViewModel.Dispose();
            base.Dispose(disposing);
            IsInitialized = false;
        }

        /// <summary>
        /// Builds two entries synchronously and wraps them in a completed task. The first holds the
        /// per-side progress rows keyed Right and Left; the second holds the concerned-side content
        /// from AddInteractionContentsForConcernedSide.
        /// </summary>
        protected override Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userInteractionContents = new List<IInteractionContentPerSide>();
            var leftSideContent = PresentationFactory.CreateInteractionContentsPerSide();

            leftSideContent.Add(EarSide.Right, CreateProgressContentForSide(EarSide.Right));
            leftSideContent.Add(EarSide.Left, CreateProgressContentForSide(EarSide.Left));

            userInteractionContents.Add(leftSideContent);
            var rightSideContent = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContentsForConcernedSide(rightSideContent);

            userInteractionContents.Add(rightSideContent);

            return Task.FromResult(userInteractionContents);
        }

        /// <summary>
        /// The default stacks the information banner above the progress bar under the Both key.
        /// This is where _ProgressViewModel is created, and OnCalibrate and UpdateProgress both
        /// dereference it.
        /// </summary>
        protected virtual void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            AddCalibrationInformation(itemsViewModel);
            AddCalibrationProgress(itemsViewModel);
            interactionContentsPerSide?.Add(EarSide.Both, itemsViewModel);
        }

        private void AddCalibrationProgress(IObjectItemsViewModel itemsViewModel)
        {
            // The progress view model starts with no title; OnCalibrate clears its title again
            // when a run finishes.
            var progressViewModel = PresentationFactory.CreateProgressViewModel(null, false, automationId: DFSCalibrationAutomationIds.CalibrateProgress);
            _ProgressViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
            _ProgressViewModel.Content = progressViewModel;
            itemsViewModel.AddContent(_ProgressViewModel);
        }

        /// <summary>
        /// Stores the banner in _CalibrationStatusInfo, which later status updates rewrite. The
        /// thumbnail shows Attention only when the initial text is the generic DFSInfoText string;
        /// a required or recommended text gets Information.
        /// </summary>
        private void AddCalibrationInformation(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var model = PresentationFactory.CreateLayoutViewModel(LayoutTypes.ImportantInformation);

                var dfsInfoText = GetInitialDFSInfoText();

                model.Title.Text = dfsInfoText;
                model.Title.AutomationId = DFSCalibrationAutomationIds.InitialDFSInfoMsg;
                model.Thumbnail.Content = dfsInfoText.StringID.ToString(CultureInfo.InvariantCulture) == RuntimeStrings.DFSInfoText
                    ? ProgressStates.Attention
                    : ProgressStates.Information;
                _CalibrationStatusInfo = PresentationFactory.CreateBindableContentControlViewModel(model, true);
                itemsViewModel.AddContent(_CalibrationStatusInfo);
            }
        }

        /// <summary>
        /// Priority is required, then recommended, then the generic text. The base
        /// IsCalibrationRecommended returns false, so only subclasses can reach the recommended
        /// branch.
        /// </summary>
        private ObjectName GetInitialDFSInfoText()
        {
            var dfsInfoText = GetString(RuntimeStrings.DFSInfoText);

            if (IsCalibrationRequired())
            {
                dfsInfoText = GetString(RuntimeStrings.DFSCalibrationRequiredForMaRIEMessage);
            }
            else if (IsCalibrationRecommended())
            {
                dfsInfoText = GetString(RuntimeStrings.DFSRecalibrationRecommendedMessage);
            }

            return dfsInfoText;
        }

        /// <summary>
        /// The Update Domes footer item is created only when this returns true.
        /// </summary>
        private bool DoesAnyConcernedSideHaveDetectableReceiverAttached()
        {
            return IsConcernedSideAndReceiverAttached(EarSide.Left) || IsConcernedSideAndReceiverAttached(EarSide.Right);
        }

        /// <summary>
        /// A side counts only if it is part of ConcernedSide and its receiver data reports a valid
        /// receiver; missing receiver data counts as not attached.
        /// </summary>
        private bool IsConcernedSideAndReceiverAttached(EarSide side)
        {
            if (!ConcernedSide.ContainsSide(side))
            {
                return false;
            }

            var data = SessionHandler.GetReceiverData(side);
            return data?.IsValidReceiverAttached() ?? false;
        }

        /// <summary>
        /// Keeps the created row in _RightCalibrationState or _LeftCalibrationState so
        /// SetSideProgressStatus can change its thumbnail; Both or None adds nothing.
        /// </summary>
        private void AddSideProgress(IObjectItemsViewModel itemsViewModel, EarSide side)
        {
            IBindableContentControlViewModel<ILayoutViewModel> progressState = null;
            if (side == EarSide.Right)
            {
                progressState = _RightCalibrationState = GetSideCalibrationState(EarSide.Right, GetString(RuntimeStrings.RightInstrument));
            }
            else if (side == EarSide.Left)
            {
                progressState = _LeftCalibrationState = GetSideCalibrationState(EarSide.Left, GetString(RuntimeStrings.LeftInstrument));
            }
            if (progressState != null)
            {
                itemsViewModel.AddContent(progressState);
            }
        }

        protected override IList<IBindableUIElementViewModel> GeSecondaryItems() => new List<IBindableUIElementViewModel>();

        /// <summary>
        /// Each item is inserted at index 0, so the final order is Update Domes (when present),
        /// Stop, Calibrate. Stop starts hidden until a run toggles it. The Stop command
        /// re-evaluates when either stop flag changes, and Update Domes re-evaluates when IsBusy
        /// changes.
        /// </summary>
        protected virtual void SetupFooterItems()
        {
            var calibrateSensors = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnCalibrate().Await(), CanCalibrate)
                ,GetString(RuntimeStrings.Calibrate),null,CalibrateFooterItem, DFSCalibrationAutomationIds.CalibrateAction);

            var stopCalibrateSensors = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnStopCalibration().Await(), CanStopCalibration)
                    .ObservesProperty(() => IsCalibrationStopped)
                    .ObservesProperty(() => IsStopCalibrationEnabled)
                , GetString(RuntimeStrings.Stop), null, StopCalibrationFooterItem, DFSCalibrationAutomationIds.StopCalibrateAction);
            
            stopCalibrateSensors.IsVisible = false;

            ScreenLayout.FooterViewModel.InsertFooterItem(calibrateSensors, 0);
            ScreenLayout.FooterViewModel.InsertFooterItem(stopCalibrateSensors, 0);

            // Update Domes is offered only when a concerned side has a valid receiver attached;
            // OnConnectionStatusChangedEvent rebuilds the footer and re-checks this.
            if (DoesAnyConcernedSideHaveDetectableReceiverAttached())
            {
                var updateDomes = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnUpdateDomes().Await(), CanUpdateDomes)
                    .ObservesProperty(() => IsBusy), GetString(RuntimeStrings.UpdateDomes), null, UpdateDomesFooterItem);
                ScreenLayout.FooterViewModel.InsertFooterItem(updateDomes, 0);
            }
        }
        /// <summary>
        /// A binaural side is unmuted one ear at a time. A single side is unmuted, without change
        /// notification, only if it has DFS data in the session, is not the CROS transmitter side,
        /// or has the "AfxdfsInitFree" feature enabled with a true value; otherwise it stays muted.
        /// </summary>
        protected async Task UnMute(EarSide side)
        {
            if (ShouldChangeMuteState())
            {
                if (side.IsBinaural())
                {
                    await UnMute(EarSide.Left);
                    await UnMute(EarSide.Right);
                }
                else
                {
                    var initFreeFeature = FeaturesHandler.GetProgramFeatureById(side, "AfxdfsInitFree") as Feature;
                    if (!CalibrationHandler.DoesSessionHaveDFS(side) && side != SessionHandler.GetCrosTxSide() && !((initFreeFeature?.Enabled ?? false) && (initFreeFeature?.FeatureValue as bool? ?? false)))
                    {
                        return;
                    }
                    await SessionHandler.SetIsMuted(side, false, notifyChange: false);
                }
            }
        }
        /// <summary>
        /// Calibration needs a modifiable session and at least one side left by
        /// GetSideForCalibration.
        /// </summary>
        private bool CanCalibrate() => SessionHandler.CanModifySession && GetSideForCalibration() != EarSide.None;

        /// <summary>
        /// Stop is usable only while a side is running below 99 progress and no stop has been
        /// requested yet.
        /// </summary>
        private bool CanStopCalibration() => IsStopCalibrationEnabled && !IsCalibrationStopped;

        /// <summary>
        /// Domes cannot be updated while a calibration keeps the screen busy.
        /// </summary>
        private bool CanUpdateDomes() => SessionHandler.CanModifySession && !IsBusy;

        /// <summary>
        /// Opens the Update Domes dialog and waits for it to close; without a dialog service it
        /// continues as if the result were None. Once any dialog has closed, later dialogs are
        /// created with the initialize flag false. The dome flag is taken only when the dialog was
        /// not canceled, but the banner text is refreshed either way. A dome change is also
        /// broadcast for both sides through VentDomeChangedEvent.
        /// </summary>
        private async Task OnUpdateDomes()
        {
            bool applied = false;
            var dialogContext = new UpdateDomesDialogContext(LeftProductInformation, RightProductInformation, _InitializeOriginalPhysicalProperies);
            double finalWidth = Math.Min(DIALOG_PARAMETER_WIDTH, SystemParameters.WorkArea.Width * 0.9);
            double finalHeight = Math.Min(DIALOG_PARAMETER_HEIGHT, SystemParameters.WorkArea.Height * 0.9);
            var dialogParameters = new DialogParameters
            {
                {"Title", GetString(RuntimeStrings.UpdateDomes)},
                {"DialogContext", dialogContext},
                {"Width", finalWidth },
                {"Height", finalHeight }
            };
            await (CyveZoDialogService?.ShowDialogAsync("DFSUpdateDomesDialogView", dialogParameters, true) ??
                   Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
            applied = true;
            _InitializeOriginalPhysicalProperies = false;

            if (!dialogContext.Canceled && applied)
            {
                IsDomeChanged = dialogContext.DomesChanged;
            }

            SetCalibrationRecommendedInfo();

            if (dialogContext.DomesChanged)
            {
                _EventAggregator.GetEvent<VentDomeChangedEvent>().Publish(new EventArgs<string, EarSide>(null, EarSide.Both));
            }
        }
        #endregion

        /// <summary>
        /// Creates one title row per side, whose automation id is the progress id with the side
        /// appended, such as "&lt;id&gt;.Left". It starts with a None thumbnail.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> GetSideCalibrationState(EarSide side, ObjectName title)
        {
            var model = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            model.Title.Text = title;
            model.Title.AutomationId = $"{DFSCalibrationAutomationIds.CalibrateProgress}.{side}";
            model.Thumbnail.Content = ProgressStates.None;
            return PresentationFactory.CreateBindableContentControlViewModel(model, false);
        }

        /// <summary>
        /// Locks the controls, resets the banner to the success state, sets the side count from the
        /// controls' CurrentCalibrationSide and chooses the per-side duration. Right is calibrated
        /// before Left, and Left runs only if Right succeeded or was not requested and no stop came
        /// in. Afterwards the controls are unlocked, the bar and its title are cleared, and the DFS
        /// flags are reloaded.
        /// </summary>
        private async Task OnCalibrate()
        {
            HandleControlsAccess(false);
            SetCalibrationInfoStatus(isCalibrationSuccessful: true);
            _NumberOfSides = _DFSControlsViewModel.CurrentCalibrationSide.IsBinaural() ? 2 : 1;
            IsCalibrationStopped = false;
            bool isFirstSideSucceeded = true, isSecondSideSucceeded = true;
            _CurrentCalibrationValue = 0;
            _CalibrationMaxValue = SessionHandler.IsTAInSession ? CALIBRATION_PROGRESS_LA_MAX_VALUE : CALIBRATION_PROGRESS_MAX_VALUE;

            _IsRunning = true;
            //spawn
            UpdateProgress().ConfigureAwait(true);

            if (_DFSControlsViewModel.CurrentCalibrationSide.ContainsSide(EarSide.Right))
            {
                CheckAndSendTACalibrationStarted(EarSide.Right);
                DisplayMaRIEBenefitMessageRight = false;
                isFirstSideSucceeded = await CalibrateDFSForSide(EarSide.Right).ConfigureAwait(true);

                CheckAndSendTACalibrationProgress(EarSide.Right, isFirstSideSucceeded);
                if (!isFirstSideSucceeded)
                {
                    await CheckAndSendTACalibrationFailed(EarSide.Right).ConfigureAwait(true);
                }
            }

            // When both sides are requested, a TA session pauses 3 seconds before the left side,
            // and no second Started message is sent for it; a left-only run sends its own Started
            // message.
            if (!IsCalibrationStopped && isFirstSideSucceeded && _DFSControlsViewModel.CurrentCalibrationSide.ContainsSide(EarSide.Left))
            {
                if (_DFSControlsViewModel.CurrentCalibrationSide.ContainsSide(EarSide.Right))
                {
                    await CheckAndSendTADelay(3000).ConfigureAwait(true);
                }
                else
                {
                    CheckAndSendTACalibrationStarted(EarSide.Left);
                }
                DisplayMaRIEBenefitMessageLeft = false;
                isSecondSideSucceeded = await CalibrateDFSForSide(EarSide.Left).ConfigureAwait(true);

                CheckAndSendTACalibrationProgress(EarSide.Left, isSecondSideSucceeded);
                if (!isSecondSideSucceeded)
                {
                    await CheckAndSendTACalibrationFailed(EarSide.Left).ConfigureAwait(true);
                }
            }

            // The success message names Both for a two-side run, otherwise the single side that
            // was requested.
            if (!IsCalibrationStopped && isFirstSideSucceeded && isSecondSideSucceeded)
            {
                EarSide side = EarSide.None;
                if (_NumberOfSides == 2)
                {
                    side = EarSide.Both;
                }
                else
                {
                    if (_DFSControlsViewModel.CurrentCalibrationSide.ContainsSide(EarSide.Right))
                    {
                        side = EarSide.Right;
                    }
                    else if (_DFSControlsViewModel.CurrentCalibrationSide.ContainsSide(EarSide.Left))
                    {
                        side = EarSide.Left;
                    }
                }
                await CheckAndSendTACalibrationSucceeded(side).ConfigureAwait(true);
            }

            // Clearing _IsRunning lets the progress loop exit on its next tick and lets
            // OnDFSCalibrationCompleted handle completion events again.
            _IsRunning = false;
            HandleControlsAccess(true);
            _CurrentCalibrationValue = 0;
            _ProgressViewModel.Content.ProgressBar.Value = 0;
            _ProgressViewModel.Content.Title.Text = null;
            _CalibratingSide = EarSide.None;
            _DFSControlsViewModel.SetHasCalibrationData(CalibrationHandler.DoesSessionHaveDFS(EarSide.Left), CalibrationHandler.DoesSessionHaveDFS(EarSide.Right));
        }

        /// <summary>
        /// Delays only in a TA session; otherwise the returned task completes at once.
        /// </summary>
        private async Task CheckAndSendTADelay(int milliseconds)
        {
            if (SessionHandler.IsTAInSession)
            {
                await Task.Delay(milliseconds).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// A TA session receives a Started message followed by an InProgress message at progress 0.
        /// </summary>
        private void CheckAndSendTACalibrationStarted(EarSide side)
        {
            if (SessionHandler.IsTAInSession)
            {
                SendActionInfoMessageAsRemoteData(new ActionInfoMessage("jallerix", ActionInfoType.CalibrationStarted) { EarSide = side, Progress = 0 });
                SendActionInfoMessageAsRemoteData(new ActionInfoMessage("jallerix", ActionInfoType.CalibrationInProgress) { EarSide = side, Progress = 0 });
            }
        }

        /// <summary>
        /// Waits one second, then reports the failed side with progress 1.
        /// </summary>
        private async Task CheckAndSendTACalibrationFailed(EarSide side)
        {
            if (SessionHandler.IsTAInSession)
            {
                await CheckAndSendTADelay(1000).ConfigureAwait(true);
                SendActionInfoMessageAsRemoteData(new ActionInfoMessage("jallerix", ActionInfoType.CalibrationFailed) { EarSide = side, Progress = 1 });
            }
        }

        /// <summary>
        /// Waits one second, then reports success with progress 1 for the side chosen by
        /// OnCalibrate.
        /// </summary>
        private async Task CheckAndSendTACalibrationSucceeded(EarSide side)
        {
            if (SessionHandler.IsTAInSession)
            {
                await CheckAndSendTADelay(1000).ConfigureAwait(true);
                SendActionInfoMessageAsRemoteData(new ActionInfoMessage("jallerix", ActionInfoType.CalibrationSucceeded) { EarSide = side, Progress = 1 });
            }
        }

        /// <summary>
        /// After a side finishes, the TA progress is 0.5 only when Right succeeded in a two-side
        /// run that was not stopped; any other outcome reports 1. Example: a Both run reports 0.5
        /// after Right and 1 after Left.
        /// </summary>
        private void CheckAndSendTACalibrationProgress(EarSide side, bool isCalibrationSucceeded)
        {
            if (SessionHandler.IsTAInSession)
            {
                if (isCalibrationSucceeded && !IsCalibrationStopped && _NumberOfSides == 2 && side == EarSide.Right)
                {
                    _CurrentCalibrationValue = 0.5;
                }
                else
                {
                    _CurrentCalibrationValue = 1;
                }
                SendActionInfoMessageAsRemoteData(new ActionInfoMessage("jallerix", ActionInfoType.CalibrationInProgress) { EarSide = side, Progress = _CurrentCalibrationValue });
            }
        }

        /// <summary>
        /// Sends the message on the ActionInfoMessage channel of TeleAudiologySendRemoteDataEvent.
        /// </summary>
        private void SendActionInfoMessageAsRemoteData(ActionInfoMessage actionInfoMessage)
        {
            _EventAggregator.GetEvent<TeleAudiologySendRemoteDataEvent>().Publish(new EventArgs<DataChannel, object>(DataChannel.ActionInfoMessage, actionInfoMessage));
        }

        /// <summary>
        /// Passing false marks the screen busy, shows Stop instead of Calibrate, locks the DFS
        /// controls and publishes false on NavigationAndControlsAccessChangedEvent; true reverses
        /// each step.
        /// </summary>
        private void HandleControlsAccess(bool allowInteraction)
        {
            IsBusy = !allowInteraction;
            ToggleCalibrateAndStopFooterItemsVisibility(!allowInteraction);
            _DFSControlsViewModel.HandleControlsAccess(allowInteraction);
            _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Publish(allowInteraction);
        }

        /// <summary>
        /// Only the first request acts. Setting IsCalibrationStopped before the abort makes the
        /// progress loop, the progress events, HandleCalibrationStatusForSide and OnCalibrate's
        /// remaining steps stand down. After the handler's task has finished, curves are redrawn,
        /// Calibrate is shown again, the side is marked Error and the banner shows the stopped
        /// message with an Attention icon. IsBusy stays set until OnCalibrate finishes.
        /// </summary>
        private async Task OnStopCalibration()
        {

            if (!IsCalibrationStopped)
            {
                IsCalibrationStopped = true;
                await CalibrationHandler.AbortDfsCalibration(_CalibratingSide);

                if (_CurrentCalibrationTask != null)
                {
                    if (!_CurrentCalibrationTask.IsCompleted)
                    {
                        await _CurrentCalibrationTask.ConfigureAwait(true);
                    }

                    UpdateCurves(_CalibratingSide);
                    ToggleCalibrateAndStopFooterItemsVisibility(false);
                    SetSideProgressStatus(_CalibratingSide, ProgressStates.Error);
                    _CalibrationStatusInfo.Content.Title.Text = GetString(RuntimeStrings.DFSStoppedMessage);
                    _CalibrationStatusInfo.Content.Title.AutomationId = DFSCalibrationAutomationIds.DFSStoppedMsg;
                    _CalibrationStatusInfo.Content.Thumbnail.Content = ProgressStates.Attention;
                    _CalibratingSide = EarSide.None;
                }
            }
        }

        /// <summary>
        /// Calibrate and Stop are always shown in opposition; they are found through the footer
        /// item keys.
        /// </summary>
        private void ToggleCalibrateAndStopFooterItemsVisibility(bool isCalibrating)
        {
            var calibrateItem = ScreenLayout.FooterViewModel.GetFooterItem(CalibrateFooterItem, false);
            var cancelItem = ScreenLayout.FooterViewModel.GetFooterItem(StopCalibrationFooterItem, false);

            calibrateItem.IsVisible = !isCalibrating;
            cancelItem.IsVisible = isCalibrating;
        }

        /// <summary>
        /// Marks the side in progress, enables Stop and awaits DfsCalibrateAsync. It passes the
        /// side's muted subset and its failure count. Only DFSInitSuccess counts as success. Then
        /// it sets the MaRIE flag for this side and updates the status row and banner.
        /// </summary>
        private async Task<bool> CalibrateDFSForSide(EarSide side)
        {
            var isCalibrationSucceeded = false;
            _CalibratingSide = side;
            IsStopCalibrationEnabled = true;
            SetSideProgressStatus(side, ProgressStates.Progress);
            // Only sides contained in side that are currently muted are passed on as the
            // mute-after-calibration side.
            var muteAfterCalibration = GetMuteAfterCalibrationSide(side);
            _CurrentCalibrationTask = CalibrationHandler.DfsCalibrateAsync(side, muteAfterCalibration, _CalibrationFailureCount[side]);

            var result = await _CurrentCalibrationTask.ConfigureAwait(true);
            // Resetting the stopwatch zeroes and stops it, so the next side's timing starts from 0
            // when its progress event reports 0.
            _Stopwatch?.Reset();

            isCalibrationSucceeded = result == DFSStatusCodes.DFSInitSuccess;
            // The bar jumps to 50 after Right in a two-side run and to 100 otherwise, whether the
            // side succeeded or not.
            _ProgressViewModel.Content.ProgressBar.Value = (_NumberOfSides == 2 && _CalibratingSide == EarSide.Right) ? 50 : 100;

            if (isCalibrationSucceeded)
            {
                IsDomeChanged = false;
            }

            // The MaRIE warning is queried only after a success with a MaRIE receiver; the
            // short-circuit skips the call otherwise.
            var maRIEWarning = isCalibrationSucceeded && IsMaRIEReceiverConnected(side) && await CalibrationHandler.HasMaRIEWarning(side).ConfigureAwait(true);

            if (side == EarSide.Left)
            {
                DisplayMaRIEBenefitMessageLeft = maRIEWarning;
            }
            else if (side == EarSide.Right)
            {
                DisplayMaRIEBenefitMessageRight = maRIEWarning;
            }

            // The two flags are combined, so a clean left-side result still keeps a benefit
            // message earned by the right side.
            bool displayMaRIEBenefitMessage = DisplayMaRIEBenefitMessageLeft || DisplayMaRIEBenefitMessageRight;

            HandleCalibrationStatusForSide(side, isCalibrationSucceeded, displayMaRIEBenefitMessage);

            return isCalibrationSucceeded;
        }

        /// <summary>
        /// False when receiver data or its current receiver data is missing.
        /// </summary>
        private bool IsMaRIEReceiverConnected(EarSide side)
        {
            var receiverData = SessionHandler.GetReceiverData(side);
            return receiverData?.CurrentReceiverData?.ReceiverType == ReceiverType.MaRIE;
        }

        /// <summary>
        /// Does nothing once a stop was requested, so an aborted side neither changes its row here
        /// nor adds to the failure count. A success marks the row Good and redraws its MSG curve; a
        /// failure marks it Error and raises the count passed to the next attempt on that side.
        /// </summary>
        private void HandleCalibrationStatusForSide(EarSide side, bool isCalibrationSucceeded = true, bool displayMaRIEBenefitMessage = false)
        {
            if (!IsCalibrationStopped)
            {
                if (isCalibrationSucceeded)
                {
                    SetSideProgressStatus(side, ProgressStates.Good);
                    UpdateMsgCurve(side);
                    SetCalibrationInfoStatus(isCalibrationSucceeded, displayMaRIEBenefitMessage);
                }
                else
                {
                    SetSideProgressStatus(side, ProgressStates.Error);
                    SetCalibrationInfoStatus(isCalibrationSuccessful: false);
                    _CalibrationFailureCount[side]++;
                }
            }
        }

        /// <summary>
        /// Starts from None and calls Include for each side in side that GetIsMuted reports muted.
        /// </summary>
        private EarSide GetMuteAfterCalibrationSide(EarSide side)
        {
            EarSide muteAfterCalibrationSide = EarSide.None;
            if (side.ContainsSide(EarSide.Left) && SessionHandler.GetIsMuted(EarSide.Left))
            {
                muteAfterCalibrationSide.Include(EarSide.Left);
            }
            if (side.ContainsSide(EarSide.Right) && SessionHandler.GetIsMuted(EarSide.Right))
            {
                muteAfterCalibrationSide.Include(EarSide.Right);
            }
            return muteAfterCalibrationSide;
        }

        /// <summary>
        /// Changes only the banner text; the thumbnail set earlier is kept.
        /// </summary>
        private void SetCalibrationRecommendedInfo()
        {
            var infoText = GetDFSInfoText();
            _CalibrationStatusInfo.Content.Title.Text = infoText;
        }

        /// <summary>
        /// Calibration is required when either side reports it.
        /// </summary>
        private bool IsCalibrationRequired() => IsCalibrationRequiredForSide(EarSide.Left) || IsCalibrationRequiredForSide(EarSide.Right);

        private bool IsCalibrationRequiredForSide(EarSide side) => CalibrationHandler.IsCalibrationRequiredForSide(side);

        /// <summary>
        /// Hook for subclasses; the base never recommends recalibration.
        /// </summary>
        protected virtual bool IsCalibrationRecommended() => false;
        #region indicators
        /// <summary>
        /// Clears the banner thumbnail and text before writing new values. The icon is Attention
        /// for the generic text and Information otherwise. A success showing a MaRIE benefit text
        /// uses the notification circle, and any failure forces Attention. Example: a failure while
        /// calibration is required shows the failed-and-required text with Attention.
        /// </summary>
        private void SetCalibrationInfoStatus(bool isCalibrationSuccessful = true, bool displayMaRIEBenefitMessage = false)
        {
            _CalibrationStatusInfo.Content.Thumbnail.Content = null;
            _CalibrationStatusInfo.Content.Title.Text = null;
            var infoText = GetDFSInfoText(isCalibrationSuccessful, displayMaRIEBenefitMessage);
            object calibrationStatusContent = infoText.StringID.ToString(CultureInfo.InvariantCulture) == RuntimeStrings.DFSInfoText ? ProgressStates.Attention : ProgressStates.Information;

            if (isCalibrationSuccessful && IsMaRIEBenefitMessage(infoText))
            {
                calibrationStatusContent = IconTypes.InformationNotificationCircle;
            }
            else if (!isCalibrationSuccessful)
            {
                calibrationStatusContent = ProgressStates.Attention;
            }

            _CalibrationStatusInfo.Content.Thumbnail.Content = calibrationStatusContent;
            _CalibrationStatusInfo.Content.Title.Text = infoText;
        }
        #endregion
        private void UpdateMsgCurve(EarSide side) => _ChartContentProvider.UpdateMsgCurves(side);

        /// <summary>
        /// Target curves use the controls' current TargetCurvesOptions.
        /// </summary>
        private void UpdateTargetCurves(EarSide side) => _ChartContentProvider.UpdateTargetCurves(side, _DFSControlsViewModel.TargetCurvesOptions);

        /// <summary>
        /// Ignored after a stop. From 99 on, Stop is disabled, and a report of 0 starts the
        /// stopwatch, which is what lets UpdateProgress begin moving the bar.
        /// </summary>
        private void OnDfsCalibrationProgressChanged(int progress)
        {
            if (!IsCalibrationStopped)
            {
                if (progress >= 99)
                {
                    IsStopCalibrationEnabled = false;
                }

                if (progress == 0)
                {
                    _Stopwatch?.Start();
                }
            }
        }

        /// <summary>
        /// The bar grows by delta percent per elapsed second, where delta is 100 divided by the
        /// total seconds. Example: a two-side run outside a TA session gives 30 seconds and about
        /// 3.33% per second. At 9 s on Right it shows 30, held at 50 at most. Because the stopwatch
        /// restarts for Left, 6 s on Left shows 20 + 50 = 70, held at 99. A single side of 15 s
        /// shows 50 at 7.5 s.
        /// </summary>
        private async Task UpdateProgress()
        {
            _Stopwatch = new Stopwatch();
            _ProgressViewModel.Content.ProgressBar.Value = 0;
            var maximum = _CalibrationMaxValue * _NumberOfSides;
            var delta = 100 / maximum;
            double cachedValue = 0;
            // The limit is checked against the current stopwatch, which restarts for each side, so
            // it bounds each side's time rather than the whole run.
            while (_Stopwatch.ElapsedMilliseconds / 1000d < maximum)
            {
                if (_Stopwatch.IsRunning)
                {
                    var calibrationValue = delta * (_Stopwatch.ElapsedMilliseconds / 1000d);
                    if (_NumberOfSides == 2 && _CalibratingSide == EarSide.Right && calibrationValue >= 50)
                    {
                        calibrationValue = 50;
                    }
                    if (_NumberOfSides == 2 && _CalibratingSide == EarSide.Left)
                    {
                        calibrationValue += 50;
                        if (calibrationValue >= 99)
                        {
                            calibrationValue = 99;
                        }
                    }

                    if (calibrationValue > 100)
                    {
                        calibrationValue = 100;
                    }

                    _ProgressViewModel.Content.ProgressBar.Value = calibrationValue;
                    // The fraction is rounded to two decimals, for example 33.333 percent becomes
                    // 0.33.
                    _CurrentCalibrationValue = Math.Round(_ProgressViewModel.Content.ProgressBar.Value / 100, 2);

                    // Remote progress is sent only when the rounded value differs from the last
                    // tick's, so an unchanged value sends no message.
                    if (SessionHandler.IsTAInSession && _CurrentCalibrationValue != cachedValue)
                    {
                        SendActionInfoMessageAsRemoteData(new ActionInfoMessage("jallerix", ActionInfoType.CalibrationInProgress) { EarSide = _CalibratingSide, Progress = _CurrentCalibrationValue });
                    }

                    cachedValue = _CurrentCalibrationValue;
                }

                // Ticks every 100 ms, resuming on the captured context so bar values are set from
                // the same context as the rest of the view model.
                await Task.Delay(100).ConfigureAwait(true);
                if (IsCalibrationStopped || !_IsRunning)
                {
                    break;
                }
            }

            // Also clears _IsRunning, which happens as well when the loop ends by reaching its
            // time limit.
            DisposeProgress();
        }

        /// <summary>
        /// Safe to call repeatedly; Dispose calls it too.
        /// </summary>
        private void DisposeProgress()
        {
            _IsRunning = false;
            _Stopwatch?.Stop();
            _Stopwatch = null;
        }

        #region DFS Calibration only
        private void AddCalibrationControls() => SideContentProvider.ItemsViewModel.AddContent(_DFSControlsViewModel);

        /// <summary>
        /// A Both side updates both rows; None updates neither.
        /// </summary>
        private void SetSideProgressStatus(EarSide side, ProgressStates state)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                _RightCalibrationState.Content.Thumbnail.Content = state;
            }
            if (side.ContainsSide(EarSide.Left))
            {
                _LeftCalibrationState.Content.Thumbnail.Content = state;
            }
        }
        #endregion

        /// <summary>
        /// Wraps a single side's status row in its own vertical stack.
        /// </summary>
        private IObjectItemsViewModel CreateProgressContentForSide(EarSide side)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            AddSideProgress(itemsViewModel, side);
            return itemsViewModel;
        }

        #region Event Handling and subscription
        /// <summary>
        /// Three curve-change events share HandleDFSCurveUpdate. UnsubscribeFromEvents removes the
        /// same delegates, so each pair must stay in step.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<DFSProgessChangedEvent>().Subscribe(OnDfsCalibrationProgressChanged);
            _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Subscribe(HandleDFSCurveUpdate);
            _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Subscribe(HandleDFSCurveUpdate);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleDFSCurveUpdate);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HostLoadCompleted);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(InstrumentReadCompleted);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChangedEvent);
            _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(OnDFSCalibrationCompleted);
        }

        private void UnsubscribeFromEvents()
        {
            _EventAggregator.GetEvent<DFSProgessChangedEvent>().Unsubscribe(OnDfsCalibrationProgressChanged);
            _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Unsubscribe(HandleDFSCurveUpdate);
            _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Unsubscribe(HandleDFSCurveUpdate);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleDFSCurveUpdate);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HostLoadCompleted);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(InstrumentReadCompleted);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChangedEvent);
            _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(OnDFSCalibrationCompleted);
        }
        /// <summary>
        /// Rebuilds the whole footer: RemoveAll also drops the calibration items, so the primary
        /// items are re-added and SetupFooterItems adds the calibration ones again, re-checking the
        /// receiver condition for Update Domes.
        /// </summary>
        private void OnConnectionStatusChangedEvent(EarSide side)
        {
            ScreenLayout.FooterViewModel.RemoveAll();
            ScreenLayout.InitializePrimaryFooter(GetFooterItems());
            SetupFooterItems();
        }
        private void HandleDFSCurveUpdate(EventArgs<EarSide> e) => UpdateCurves(e.Value);

        /// <summary>
        /// Pushes instrument DFS data into the active product before loading the MSG curve, so the
        /// redraw uses the loaded data; DFS features are processed last.
        /// </summary>
        private async void HostLoadCompleted(EventArgs obj)
        {
            var sessionSide = SessionHandler.GetActiveProductSide();
            await CalibrationHandler.PushDFSDataFromInstrumentToActiveProductAsync(sessionSide);
            await CalibrationHandler.LoadMSGCurve(sessionSide);
            UpdateCurves(sessionSide);
            await ProgramsHandler.ProcessDFSFeatures(sessionSide, true);
        }

        private void InstrumentReadCompleted(EventArgs obj) => UpdateCurves(EarSide.Both);

        /// <summary>
        /// None does nothing, and Both recurses once per side, redrawing MSG and target curves.
        /// </summary>
        private void UpdateCurves(EarSide side)
        {
            if (side == EarSide.None) return;

            if (side == EarSide.Both)
            {
                UpdateCurves(EarSide.Left);
                UpdateCurves(EarSide.Right);
            }
            else
            {
                UpdateMsgCurve(side);
                UpdateTargetCurves(side);
            }
        }

        /// <summary>
        /// Applies completions only outside a local run, because OnCalibrate sets statuses itself.
        /// The side shows Good when the session now has DFS data and None otherwise, and the
        /// controls' flags are refreshed.
        /// </summary>
        private void OnDFSCalibrationCompleted(EventArgs<EarSide> args)
        {
            if (!_IsRunning)
            {
                UpdateCurves(args.Value);

                if (CalibrationHandler.DoesSessionHaveDFS(args.Value))
                {
                    SetSideProgressStatus(args.Value, ProgressStates.Good);
                }
                else
                {
                    SetSideProgressStatus(args.Value, ProgressStates.None);
                }

                _DFSControlsViewModel.SetHasCalibrationData(CalibrationHandler.DoesSessionHaveDFS(EarSide.Left), CalibrationHandler.DoesSessionHaveDFS(EarSide.Right));
            }
        }

        /// <summary>
        /// Required calibration wins: it shows the required text after success and the
        /// failed-and-required text after failure. Otherwise a success shows the MaRIE benefit text
        /// when flagged, else the recalibration-recommended text when domes changed, else the
        /// generic text; a failure shows the calibration error text.
        /// </summary>
        private ObjectName GetDFSInfoText(bool isCalibrationSucceeded = true, bool displayMaRIEBenefitMessage = false)
        {
            var dfsInfoText = GetString(RuntimeStrings.DFSInfoText);
            if (IsCalibrationRequired())
            {
                dfsInfoText = isCalibrationSucceeded ? GetString(RuntimeStrings.DFSCalibrationRequiredForMaRIEMessage) : GetString(RuntimeStrings.CalibrationFailedAndRequiredMessage);
            }
            else if (isCalibrationSucceeded)
            {
                if (displayMaRIEBenefitMessage)
                {
                    dfsInfoText = GetMaRIEBenefitMessage();
                }
                else if (IsDomeChanged || (!isCalibrationSucceeded && IsCalibrationRecommended()))
                {
                    dfsInfoText = GetString(RuntimeStrings.DFSRecalibrationRecommendedMessage);
                }
            }
            else if (!isCalibrationSucceeded)
            {
                dfsInfoText = GetString(RuntimeStrings.DFSCalibrationError);
            }

            return dfsInfoText;
        }

        /// <summary>
        /// Checks both sides first, then left, then right, and falls back to the generic
        /// DFSInfoText.
        /// </summary>
        private ObjectName GetMaRIEBenefitMessage()
        {
            if (DisplayMaRIEBenefitMessageLeft && DisplayMaRIEBenefitMessageRight)
            {
                return GetString(RuntimeStrings.MaRIEBenefitMessageBothSides);
            }

            if (DisplayMaRIEBenefitMessageLeft)
            {
                return GetString(RuntimeStrings.MaRIEBenefitMessageLeftSide);
            }

            if (DisplayMaRIEBenefitMessageRight)
            {
                return GetString(RuntimeStrings.MaRIEBenefitMessageRightSide);
            }

            return GetString(RuntimeStrings.DFSInfoText);
        }

        /// <summary>
        /// True only when a MaRIE flag is set and the text is one of the three benefit messages;
        /// SetCalibrationInfoStatus uses it to pick the notification icon.
        /// </summary>
        private bool IsMaRIEBenefitMessage(ObjectName objectName)
        {
            return
                (DisplayMaRIEBenefitMessageLeft || DisplayMaRIEBenefitMessageRight) &&
                (objectName == GetString(RuntimeStrings.MaRIEBenefitMessageLeftSide) ||
                 objectName == GetString(RuntimeStrings.MaRIEBenefitMessageRightSide) ||
                 objectName == GetString(RuntimeStrings.MaRIEBenefitMessageBothSides));
        }
        #endregion
    }
}
