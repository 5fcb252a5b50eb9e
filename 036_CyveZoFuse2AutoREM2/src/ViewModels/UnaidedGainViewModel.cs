/*
 * Runs the unaided-gain step of an automated real-ear measurement screen. It attaches to a region
 * context and its REM bridge, starts or cancels a soft-level ISTS measurement, and draws measured
 * and predicted curves for each ear on the chart view models. Initialize and Dispose bracket its
 * lifetime. In between, the bridge raises started, data-ready, ended and cancelled events and the
 * context raises errors; the started, ended, cancelled and error handlers take a single semaphore
 * so their state changes do not interleave. Status appears as snackbar items on the context, busy
 * state is published on the event aggregator, and the Measured/Predicted check boxes set the
 * bridge's UnaidedGainType.
 */
namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    using global::CyveZo.Fuse2.AutoREM2.Backend;
    using global::CyveZo.Fuse2.AutoREM2.Common;
    using global::CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using global::CyveZo.Fuse2.StringService.Interfaces;
    using global::CyveZo.Fuse2.UICommon;
    using global::CyveZo.Fuse3.Dialogs;
    using global::CyveZo.Fuse3.Dialogs.Interfaces;
    using global::CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using global::CyveZo.Fuse3.Material;
    using global::CyveZo.Fuse3.Shared.Common;
    using global::CyveZo.Fuse3.Theme;
    using global::CyveZo.XPlatform.Common;
    using global::CyveZo.XPlatform.Curves;
    using global::CyveZo.XPlatform.FittingRules.Interfaces;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Services.Dialogs;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using TSignalType = global::Privevex.IMC2.DataDefinitions.TSignalType;

    /// <summary>
    /// View model bound to an AutoREMRegionContextViewModel. IsInitialized gates both Initialize
    /// and Dispose, so each body runs once per cycle.
    /// </summary>
    public class UnaidedGainViewModel : BaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>
    {
        #region Fields

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIREMHandler _REMHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        /// <summary>
        /// Created anew in each Initialize because Dispose disposes it. Before the first Initialize
        /// it is null, and the handlers then skip locking.
        /// </summary>
        private SafeSingleSemaphoreSlim _SafeSingleSemaphoreSlim;
        /// <summary>
        /// Set by OnRemError and cleared when a measurement starts, ends or is cancelled. While it
        /// is set, the ended and cancelled handlers leave the snackbar as it is instead of showing
        /// Completed or Canceled.
        /// </summary>
        private bool _IsInError = false;

        private AutoREMRegionContextViewModel _RegionContext;
        private bool _IsMeasuring;
        private ICommand _MeasurementCommand;
        private ICommand _CancelMeasurementCommand;
        /// <summary>
        /// Whether the bridge holds measured unaided-gain data. It is refreshed in Initialize and
        /// after each finished measurement.
        /// </summary>
        private bool _HasREUGCurveData;
        private bool _IsMeasuredChecked;
        private bool _IsPredictedChecked;

        #endregion

        #region String Id's

        /// <summary>
        /// Ids resolved through GetString. Initialize registers this class with AddStrings before
        /// any lookup.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string Measure65 = "7745";
            public static readonly string Measure70 = "7869";
            public static readonly string Measure = "7745";
            public static readonly string CancelMeasurement = "2190";

            public static readonly string Information = "10869";
            public static readonly string ProbeTubeInformation = "10816";
            public static readonly string ProbeTubeTitle = "10864";

            public static readonly string Ready = "7770";
            public static readonly string Measuring = "6101";
            public static readonly string Completed = "7776";
            public static readonly string Canceled = "6106";

            public static readonly string ReMeasureTitle = "7827";
            public static readonly string ReMeasure = "7826";
            public static readonly string Yes = "840";
            public static readonly string No = "841";

            public static readonly string Apply = "6116";

            public static readonly string Measured = "10144";
            public static readonly string Predicted = "10143";
        }

        /// <summary>
        /// Each entry pairs the member name with an ObjectName that carries readable text.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Measure65 = new Tuple<string, ObjectName>($"{nameof(Measure65)}", new ObjectName(-1, "Measure 65"));
            public static readonly Tuple<string, ObjectName> Measure70 = new Tuple<string, ObjectName>($"{nameof(Measure70)}", new ObjectName(-1, "Measure 70"));
            public static readonly Tuple<string, ObjectName> Measure = new Tuple<string, ObjectName>($"{nameof(Measure)}", new ObjectName(-1, "Measure"));
            public static readonly Tuple<string, ObjectName> CancelMeasurement = new Tuple<string, ObjectName>($"{nameof(CancelMeasurement)}", new ObjectName(-1, "Cancel"));

            public static readonly Tuple<string, ObjectName> Information = new Tuple<string, ObjectName>($"{nameof(Information)}", new ObjectName(-1, "Information"));
            public static readonly Tuple<string, ObjectName> ProbeTubeInformation = new Tuple<string, ObjectName>($"{nameof(ProbeTubeInformation)}", new ObjectName(-1, "ProbeTubeInformation"));

            public static readonly Tuple<string, ObjectName> Ready = new Tuple<string, ObjectName>($"{nameof(Ready)}", new ObjectName(-1, "Ready"));
            public static readonly Tuple<string, ObjectName> Measuring = new Tuple<string, ObjectName>($"{nameof(Measuring)}", new ObjectName(-1, "Measuring"));
            public static readonly Tuple<string, ObjectName> Completed = new Tuple<string, ObjectName>($"{nameof(Completed)}", new ObjectName(-1, "Completed"));
            public static readonly Tuple<string, ObjectName> Canceled = new Tuple<string, ObjectName>($"{nameof(Canceled)}", new ObjectName(-1, "Canceled"));

            public static readonly Tuple<string, ObjectName> ReMeasureTitle = new Tuple<string, ObjectName>($"{nameof(ReMeasureTitle)}", new ObjectName(-1, "ReMeasureTitle"));
            public static readonly Tuple<string, ObjectName> ReMeasure = new Tuple<string, ObjectName>($"{nameof(ReMeasure)}", new ObjectName(-1, "ReMeasure"));
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>($"{nameof(Yes)}", new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>($"{nameof(No)}", new ObjectName(-1, "No"));

            public static readonly Tuple<string, ObjectName> Apply = new Tuple<string, ObjectName>($"{nameof(Apply)}", new ObjectName(-1, "Apply"));

            public static readonly Tuple<string, ObjectName> Measured = new Tuple<string, ObjectName>($"{nameof(Measured)}", new ObjectName(-1, "Measured"));
            public static readonly Tuple<string, ObjectName> Predicted = new Tuple<string, ObjectName>($"{nameof(Predicted)}", new ObjectName(-1, "Predicted"));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Passes null for every dependency. The aggregator, REM handler and session handler are
        /// only used behind null checks or null-conditional calls.
        /// </summary>
        public UnaidedGainViewModel() : this(null, null, null, null, null)
        {

        }

        public UnaidedGainViewModel(
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IFittingAPIREMHandler remHandler,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler) : base(stringServiceManager, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
            _REMHandler = remHandler;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _HasREUGCurveData = false;
        }

        #endregion

        #region Properties

        public AutoREMRegionContextViewModel RegionContext
        {
            get => _RegionContext;
            // When already initialized, Dispose runs before the field changes, so detaching
            // events, clearing curves and clearing the snackbar all act on the old context;
            // Initialize then attaches to the new one. Before initialization only the value is
            // stored.
            set
            {
                bool isInitialized = IsInitialized;
                if (isInitialized)
                {
                    Dispose();
                }

                SetProperty(ref _RegionContext, value);

                if (isInitialized)
                {
                    Initialize();
                }
            }
        }

        public bool IsMeasuring
        {
            get => _IsMeasuring;
            // Changed only through SetIsMeasuring. Both commands observe it to re-evaluate
            // CanExecute.
            private set => SetProperty(ref _IsMeasuring, value);
        }


        public ICommand MeasurementCommand
        {
            get => _MeasurementCommand;
            private set => SetProperty(ref _MeasurementCommand, value);
        }

        public ICommand CancelMeasurementCommand
        {
            get => _CancelMeasurementCommand;
            private set => SetProperty(ref _CancelMeasurementCommand, value);
        }

        public bool HasREUGCurveData
        {
            get => _HasREUGCurveData;
            set => SetProperty(ref _HasREUGCurveData, value);
        }

        public bool IsMeasuredChecked
        {
            get => _IsMeasuredChecked;
            set
            {
                // SetProperty returns true only when the value changed. SetUnaidedGainType
                // therefore runs on every change, unchecking included, and not when the same value
                // is set again.
                bool isChecked = SetProperty(ref _IsMeasuredChecked, value);
                if (isChecked)
                {
                    SetUnaidedGainType();
                }
            }
        }

        public bool IsPredictedChecked
        {
            get => _IsPredictedChecked;
            set
            {
                // Same pattern as IsMeasuredChecked. The bridge type is still derived from
                // _IsMeasuredChecked alone, so unchecking Measured is what selects Predicted.
                bool isChecked = SetProperty(ref _IsPredictedChecked, value);
                if (isChecked)
                {
                    SetUnaidedGainType();
                }
            }
        }
        #endregion

        #region Overrides

        public override void Initialize()
        {
            // Repeated calls do nothing until Dispose resets IsInitialized.
            if (!IsInitialized)
            {
                base.Initialize();

                // Must come before any GetString call below, such as the Ready message.
                AddStrings(typeof(RunTimeStringIDs));

                // Needed before AttachEvents, because the handlers lock it.
                _SafeSingleSemaphoreSlim = new SafeSingleSemaphoreSlim();

                InitializeCommands();

                SetInformation();

                if (RegionContext != null)
                {
                    // Hides the target rule display for this step and shows a Ready snackbar that
                    // stays open.
                    RegionContext.SetTargetRuleDisplay(false);

                    var status = new StatusViewModel
                    {
                        Status = ProgressStates.Good,
                        Message = GetString(RunTimeStringIDs.Ready)
                    };

                    RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(status, SnackbarTypes.KeepOpen, true, true, null);

                    // Predicted curves are drawn first so they can sit beside any stored measured
                    // curve.
                    if (RegionContext.IsPredictedREUGEnabled)
                    {
                        SetPredictedCurves();
                    }

                    // A null bridge counts as having no data.
                    HasREUGCurveData = RegionContext.RemBridge?.HasCurveData(AutoRemCurveType.UnaidedGain) ?? false;

                    if (RegionContext.RemBridge != null)
                    {
                        // Redraws stored measured curves for the measured sides only. A side with
                        // no stored curve passes null, which SetChartCurve ignores.
                        SetChartCurves(AutoRemCurveType.UnaidedGain, RegionContext.RemBridge.RightStoredCurves?.UnaidedGainCurve, RegionContext.RemBridge.LeftStoredCurves?.UnaidedGainCurve);
                    }

                    // Example: with stored data, Measured becomes true (bridge type Measured) and
                    // Predicted is false. With no data and prediction enabled, Measured stays
                    // false and Predicted turns true, so the bridge type is Predicted.
                    IsMeasuredChecked = HasREUGCurveData;
                    IsPredictedChecked = !IsMeasuredChecked && _RegionContext != null && _RegionContext.IsPredictedREUGEnabled;
                }

                // Events are attached only after the initial curves and check boxes are set.
                AttachEvents();
                _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();

                // Shows the probe-tube animations only if the context reports them available.
                DisplayProbeTubeAnimations(EarSide.Both, true);

                // Set last. Dispose and the RegionContext setter test this flag.
                IsInitialized = true;
            }
        }

        /// <summary>
        /// For each ear, takes the session's estimated curve, if any, marks it as EstimatedReug,
        /// draws it on that ear's chart and stores it on the bridge. An ear with no estimate is
        /// skipped.
        /// </summary>
        private void SetPredictedCurves()
        {
            var curve = _SessionPropertiesHandler?.GetRealEarMeasurementData(EarSide.Right);

            if (curve?.Estimated != null)
            {
                // Works on a clone rather than on curve.Estimated itself, because SetChartCurve
                // also rewrites the type and input level of the curve it gets.
                DomainCurve clone = curve.Estimated.Clone() as DomainCurve;
                clone.CurveType = CurveType.EstimatedReug;
                SetChartCurve(AutoRemCurveType.PredictedUnaidedGain, RegionContext?.RightChartViewModel, clone);
                // The same clone that is drawn is kept on the bridge as the predicted unaided-gain
                // curve.
                _RegionContext?.RemBridge?.RightStoredCurves?.SetPredictedUnaidedGainCurve(clone);
            }

            curve = _SessionPropertiesHandler?.GetRealEarMeasurementData(EarSide.Left);

            if (curve?.Estimated != null)
            {
                DomainCurve clone = curve.Estimated.Clone() as DomainCurve;
                clone.CurveType = CurveType.EstimatedReug;
                SetChartCurve(AutoRemCurveType.PredictedUnaidedGain, RegionContext?.LeftChartViewModel, clone);
                _RegionContext?.RemBridge?.LeftStoredCurves?.SetPredictedUnaidedGainCurve(clone);
            }

        }


        /// <summary>
        /// Undoes Initialize in a fixed order: snackbar and information first, then curves, events,
        /// semaphore and animations. Does nothing when not initialized.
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

                // Clears predicted curves too, unlike the measurement-start and cancel paths,
                // which keep them.
                ClearCurves(clearPredicted: true);

                // Runs before the semaphore is disposed, so no further bridge events reach
                // handlers that lock it.
                DetachEvents();

                _SafeSingleSemaphoreSlim?.Dispose();

                // Passing false forces both animation flags to false whatever the context reports.
                DisplayProbeTubeAnimations(EarSide.Both, false);

                IsInitialized = false;
                base.Dispose();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Measure is enabled only while idle and Cancel only while measuring, so at most one of
        /// them is enabled at a time.
        /// </summary>
        private bool CanMeasurement()
        {
            return !IsMeasuring;
        }

        /// <summary>
        /// Needs both a bridge and the REM handler, and does nothing otherwise. Results do not come
        /// back from this method; they arrive through the bridge events handled below.
        /// </summary>
        private async Task Measurement()
        {
            if (RegionContext?.RemBridge != null && _REMHandler != null)
            {
                // With REIG as the target and insertion-gain data already present, the user must
                // confirm in a Yes/No dialog before measuring again.
                if (RegionContext.RemBridge.SelectedTargetType == TargetTypes.REIG && RegionContext.RemBridge.HasCurveData(AutoRemCurveType.InsertionGain))
                {
                    var parameter = new MessageViewParameter()
                    {
                        Message = GetString(RunTimeStringIDs.ReMeasure),
                        Thumbnail = ProgressStates.Question,
                        PositiveLabel = GetString(RunTimeStringIDs.Yes),
                        NegativeLabel = GetString(RunTimeStringIDs.No),
                        PositiveAction = new Func<Task>(async () => { await RegionContext.RemBridge.PerformUnaidedGainMeasurement(TSignalType.ISTS, InputLevel.Soft, _REMHandler.InputLevelToDecibels(InputLevel.Soft)); })
                    };

                    var param = new DialogParameters();

                    param.Add("Title", GetString(RunTimeStringIDs.ReMeasureTitle));
                    param.Add("MessageViewParameter", parameter);

                    // A null dialog service awaits a completed task, so the method simply returns.
                    await (CyveZoDialogService?.ShowDialogAsync("MessageView", param) ?? Task.CompletedTask);
                }
                else
                {
                    // Silent mode does not run a measurement. A zero-dB soft curve is fed straight
                    // to the end handler, skipping OnReugStarted, so IsMeasuring is never set to
                    // true on this path.
                    if (RegionContext.InSilentMode)
                    {
                        var curve = RegionContext.GenerateZeroDbCurve(InputLevel.Soft);

                        // Each ear gets its own clone, so the type and level changes SetChartCurve
                        // makes to one curve do not touch the other.
                        OnReugEnded(this, new RemFinishedOperationEventsArgs(curve.Clone() as IDomainCurve, curve.Clone() as IDomainCurve));
                    }
                    else
                    {
                        // Soft input level, with the decibel value obtained from the REM handler
                        // for that level.
                        await RegionContext.RemBridge.PerformUnaidedGainMeasurement(TSignalType.ISTS, InputLevel.Soft, _REMHandler.InputLevelToDecibels(InputLevel.Soft));
                    }
                }
            }
        }

        private bool CanCancelMeasurement()
        {
            return IsMeasuring;
        }

        private async Task CancelMeasurement()
        {
            // The animations stop at once, before the bridge reports the cancellation.
            // OnReugCancelled stops them again.
            SetProbeTubeAnimation(EarSide.Both, animate: false);

            if (RegionContext?.RemBridge != null)
            {
                await RegionContext.RemBridge.CancelCurrentRemOperation(true);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Under the semaphore: marks the view as busy, cleans up the REM program, shows the
        /// Measuring snackbar, clears old measured curves, mutes, clears the error flag and starts
        /// the probe-tube animations.
        /// </summary>
        private async void OnReugStarted(object sender, EventArgs e)
        {
            if (_SafeSingleSemaphoreSlim != null)
            {
                await _SafeSingleSemaphoreSlim.Lock();
            }

            SetIsMeasuring(true);

            if (RegionContext != null)
            {
                // Awaited before the Measuring status is posted.
                await RegionContext.CleanupRemProgram();

                var status = new StatusViewModel
                {
                    Status = ProgressStates.Progress,
                    Message = GetString(RunTimeStringIDs.Measuring)
                };

                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(status, SnackbarTypes.KeepOpen, true, true);
            }

            // Predicted curves stay on the chart during a new measurement.
            ClearCurves(false);

            await RegionContext.UpdateMuteStates(true, true);
            _IsInError = false;

            SetProbeTubeAnimation(EarSide.Both, animate: true);

            if (_SafeSingleSemaphoreSlim != null)
            {
                _SafeSingleSemaphoreSlim.Unlock();
            }
        }

        /// <summary>
        /// Not locked. It draws each partial curve as it arrives, on both the chart and the
        /// animation of the reported side.
        /// </summary>
        private void OnReugDataReady(object sender, RemOperationEventArgs e)
        {
            if (RegionContext?.RemBridge != null && e?.Curve != null)
            {
                EarSide side = ImcUtility.ToEarSide(e.DataReady.Side);

                // If the data is for both ears, the same curve instance is drawn on the right side
                // and on the left side.
                if (side == EarSide.Both)
                {
                    SetUIForReugData(EarSide.Right, e.Curve);
                    SetUIForReugData(EarSide.Left, e.Curve);
                }
                else
                {
                    SetUIForReugData(side, e.Curve);
                }
            }
        }

        /// <summary>
        /// A synchronous entry point for the bridge event and for the silent-mode path. The work is
        /// in OnReugEndedAsync.
        /// </summary>
        private void OnReugEnded(object sender, RemFinishedOperationEventsArgs e)
        {
            OnReugEndedAsync(e).Await();
        }

        private async Task OnReugEndedAsync(RemFinishedOperationEventsArgs e)
        {
            if (_SafeSingleSemaphoreSlim != null)
            {
                await _SafeSingleSemaphoreSlim.Lock();
            }

            // Publishing busy=false also re-enables Measure through the observed property.
            SetIsMeasuring(false);

            if (RegionContext != null && !_IsInError)
            {
                var status = new StatusViewModel
                {
                    Status = ProgressStates.Good,
                    Message = GetString(RunTimeStringIDs.Completed)
                };

                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(status, SnackbarTypes.KeepOpen, true, false);
            }

            // Draws the final curves only for the sides in MeasuredSide. For example, with only
            // the left ear measured, e.RightCurve is ignored.
            SetChartCurves(AutoRemCurveType.UnaidedGain, e.RightCurve, e.LeftCurve);
            // Checking Measured switches the bridge to UnaidedGainType.Measured if it was not
            // already checked.
            IsMeasuredChecked = true;

            if (RegionContext != null)
            {
                await RegionContext.RevertMuteStates();
                // Read after the mute states are restored, so the flag reflects what the bridge
                // now stores.
                HasREUGCurveData = RegionContext.RemBridge?.HasCurveData(AutoRemCurveType.UnaidedGain) ?? false;
            }

            _IsInError = false;
            // The semaphore is released before the animations stop; showStatusMessage lets the
            // animation view models show their status.
            _SafeSingleSemaphoreSlim?.Unlock();

            SetProbeTubeAnimation(EarSide.Both, animate: false, showStatusMessage: true);
        }

        /// <summary>
        /// Under the semaphore: clears busy state, shows a Canceled warning unless an error was
        /// flagged, removes measured curves (keeping predicted ones), restores mute states and
        /// stops the animations.
        /// </summary>
        private async void OnReugCancelled(object sender, EventArgs e)
        {
            if (_SafeSingleSemaphoreSlim != null)
            {
                await _SafeSingleSemaphoreSlim.Lock();
            }

            SetIsMeasuring(false);

            if (RegionContext != null && !_IsInError)
            {
                var status = new StatusViewModel
                {
                    Status = ProgressStates.Warning,
                    Message = GetString(RunTimeStringIDs.Canceled)
                };

                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(status, SnackbarTypes.KeepOpen, true, false);
            }

            ClearCurves(clearPredicted: false);

            if (RegionContext != null)
            {
                await RegionContext.RevertMuteStates();
            }

            _IsInError = false;

            SetProbeTubeAnimation(EarSide.Both, animate: false);

            _SafeSingleSemaphoreSlim?.Unlock();
        }

        /// <summary>
        /// Only records the error and stops the animations. The next ended or cancelled handler
        /// reads the flag to decide whether to post its status.
        /// </summary>
        private async void OnRemError(object sender, RemErrorEventArgs e)
        {
            if (_SafeSingleSemaphoreSlim != null)
            {
                await _SafeSingleSemaphoreSlim.Lock();
            }

            _IsInError = true;
            _SafeSingleSemaphoreSlim?.Unlock();
            SetProbeTubeAnimation(EarSide.Both, animate: false);
        }

        /// <summary>
        /// Maps the Measured box to the bridge type: Measured when checked, otherwise Predicted. It
        /// does nothing without a bridge.
        /// </summary>
        private void SetUnaidedGainType()
        {
            if (_RegionContext?.RemBridge != null)
            {
                _RegionContext.RemBridge.UnaidedGainType = _IsMeasuredChecked ? UnaidedGainType.Measured : UnaidedGainType.Predicted;
            }
        }

        #endregion

        #region Helper methods

        private void InitializeCommands()
        {
            // Both commands wrap async methods through Await and observe IsMeasuring, so a busy
            // change re-evaluates CanExecute without manual raising.
            MeasurementCommand = new DelegateCommand(() => Measurement().Await(), CanMeasurement).ObservesProperty(() => IsMeasuring);
            CancelMeasurementCommand = new DelegateCommand(() => CancelMeasurement().Await(), CanCancelMeasurement).ObservesProperty(() => IsMeasuring);
        }

        /// <summary>
        /// With animations available, shows the probe-tube title and messages and no image.
        /// Otherwise it shows the REUG image, the general message and no probe-tube text.
        /// </summary>
        private void SetInformation()
        {
            if (RegionContext?.InformationViewModel != null)
            {
                if (RegionContext.IsProbTubeAnimationAvailable())
                {
                    RegionContext.InformationViewModel.ImageType = ImageTypes.Undefined;
                    RegionContext.InformationViewModel.Title = GetString(RunTimeStringIDs.ProbeTubeTitle);
                    RegionContext.InformationViewModel.Message = GetString(RunTimeStringIDs.Information);
                    RegionContext.InformationViewModel.ProbeTubeMessage = GetString(RunTimeStringIDs.ProbeTubeInformation);
                    // Always true here, because this branch is only taken when the animation is
                    // available.
                    RegionContext.InformationViewModel.IsProbeTubeMessageVisible = RegionContext.IsProbTubeAnimationAvailable();
                }
                else
                {
                    RegionContext.InformationViewModel.ImageType = ImageTypes.REUG;
                    RegionContext.InformationViewModel.Message = GetString(RunTimeStringIDs.Information);
                    RegionContext.InformationViewModel.IsProbeTubeMessageVisible = false;
                }
            }
        }

        /// <summary>
        /// Must stay symmetric with DetachEvents. Both read RegionContext at call time, which is
        /// why the RegionContext setter detaches before swapping the value.
        /// </summary>
        private void AttachEvents()
        {
            if (RegionContext != null)
            {
                if (RegionContext.RemBridge != null)
                {
                    RegionContext.RemBridge.ReugMeasurementStarted += OnReugStarted;
                    RegionContext.RemBridge.ReugDataReady += OnReugDataReady;
                    RegionContext.RemBridge.ReugMeasurementEnded += OnReugEnded;
                    RegionContext.RemBridge.ReugMeasurementCancelled += OnReugCancelled;
                }

                RegionContext.RemError += OnRemError;
            }
        }

        private void DetachEvents()
        {
            if (RegionContext != null)
            {
                if (RegionContext.RemBridge != null)
                {
                    RegionContext.RemBridge.ReugMeasurementStarted -= OnReugStarted;
                    RegionContext.RemBridge.ReugDataReady -= OnReugDataReady;
                    RegionContext.RemBridge.ReugMeasurementEnded -= OnReugEnded;
                    RegionContext.RemBridge.ReugMeasurementCancelled -= OnReugCancelled;
                }

                RegionContext.RemError -= OnRemError;
            }
        }

        private void SetIsMeasuring(bool isMeasuring)
        {
            // Busy state is published before the property changes and the commands re-evaluate.
            _EventAggregator?.GetEvent<IsBusyEvent>().Publish(new EventArgs<bool>(isMeasuring));

            IsMeasuring = isMeasuring;
        }

        /// <summary>
        /// Looks up that side's chart and animation view models and hands the same curve to both.
        /// </summary>
        private void SetUIForReugData(EarSide side, IDomainCurve curve)
        {
            ChartViewModel viewModel = RegionContext.GetChartViewModel(side);
            SetChartCurve(AutoRemCurveType.UnaidedGain, viewModel, curve);

            ProbeTubeAnimationViewModel animationViewModel = RegionContext.GetAnimationViewModel(side);
            SetAnimationCurve(animationViewModel, curve);
        }

        /// <summary>
        /// Both is split into Left then Right. A single side is animated only if the context
        /// reports it as connected.
        /// </summary>
        private void SetProbeTubeAnimation(EarSide side, bool animate, bool showStatusMessage = false)
        {
            if (side == EarSide.Both)
            {
                SetProbeTubeAnimation(EarSide.Left, animate, showStatusMessage);
                SetProbeTubeAnimation(EarSide.Right, animate, showStatusMessage);
            }
            else
            {
                if (RegionContext.GetConnectedSide().ContainsSide(side))
                {
                    ProbeTubeAnimationViewModel viewModel = RegionContext.GetAnimationViewModel(side);
                    viewModel?.StartAnimation(animate, showStatusMessage);
                }
            }
        }

        /// <summary>
        /// Sides that are not in MeasuredSide keep whatever curve they already show.
        /// </summary>
        private void SetChartCurves(AutoRemCurveType autoRemCurveType, IDomainCurve rightCurve, IDomainCurve leftCurve)
        {
            if (RegionContext != null)
            {
                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
                {
                    SetChartCurve(autoRemCurveType, RegionContext.GetChartViewModel(EarSide.Right), rightCurve);
                }

                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
                {
                    SetChartCurve(autoRemCurveType, RegionContext.GetChartViewModel(EarSide.Left), leftCurve);
                }
            }
        }

        /// <summary>
        /// Changes the passed curve in place before drawing it. UnaidedGain becomes REUG and any
        /// other type becomes EstimatedReug; the input level is always Soft. Null view models or
        /// curves are ignored.
        /// </summary>
        private void SetChartCurve(AutoRemCurveType autoRemCurveType, ChartViewModel viewModel, IDomainCurve curve)
        {
            if (viewModel != null && curve != null)
            {
                curve.CurveType = autoRemCurveType == AutoRemCurveType.UnaidedGain ? CurveType.REUG : CurveType.EstimatedReug;
                curve.SoundInputLevel = InputLevel.Soft;

                viewModel.UpdateCurve(curve);

                // Logs the curve's text under the Test category each time a curve is drawn.
                global::CyveZo.Fuse3.Logging.CyveZoLogger.Instance.Log(curve.ToString(), global::CyveZo.XPlatform.Logging.Interfaces.Category.Test);
            }
        }

        private void SetAnimationCurve(ProbeTubeAnimationViewModel viewModel, IDomainCurve curve)
        {
            if (viewModel != null && curve != null)
            {
                // Hands the curve to the animation view model for that side; null view models or
                // curves are skipped.
                viewModel?.SetAnimationCurve(curve);
            }
        }

        private void DisplayProbeTubeAnimations(EarSide side, bool isAvailable)
        {
            // Requested availability is combined with the context's report, and a null context
            // counts as unavailable. For example, true with no animation support gives false for
            // both ears.
            isAvailable &= (RegionContext?.IsProbTubeAnimationAvailable() ?? false);

            if (side == EarSide.Both)
            {
                DisplayProbeTubeAnimations(EarSide.Left, isAvailable);
                DisplayProbeTubeAnimations(EarSide.Right, isAvailable);
            }
            else
            {
                if (RegionContext?.InformationViewModel != null)
                {
                    if (side == EarSide.Right)
                    {
                        RegionContext.InformationViewModel.IsRightProbeTubeAnimationAvailable = isAvailable;
                    }

                    if (side == EarSide.Left)
                    {
                        RegionContext.InformationViewModel.IsLeftProbeTubeAnimationAvailable = isAvailable;
                    }
                }
            }
        }

        /// <summary>
        /// Measured REUG curves are always removed. EstimatedReug curves are removed only when
        /// clearPredicted is set, which only Dispose does.
        /// </summary>
        private void ClearCurves(bool clearPredicted)
        {
            if (RegionContext != null)
            {
                if (RegionContext.RightChartViewModel != null)
                {
                    RegionContext.RightChartViewModel.ClearCurves(CurveType.REUG);
                    if (clearPredicted)
                    {
                        RegionContext.RightChartViewModel.ClearCurves(CurveType.EstimatedReug);
                    }
                }

                if (RegionContext.LeftChartViewModel != null)
                {
                    RegionContext.LeftChartViewModel.ClearCurves(CurveType.REUG);
                    if (clearPredicted)
                    {
                        RegionContext.LeftChartViewModel.ClearCurves(CurveType.EstimatedReug);
                    }
                }
            }
        }

        #endregion
    }
}
