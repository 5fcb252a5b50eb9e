/*
 * Runs real-ear measurements for one or both ears by sending commands through _ImcApi and turning
 * the packets raised by _ImcDataListener into per-ear curves. The listener's handler queues
 * packets under _DataReadyLock. A background thread drains them every few milliseconds into
 * working, aided-gain, aided-response and insertion-gain curves and republishes each one. A
 * measurement-end event then stores the curves in the per-ear collections and raises the matching
 * ended or completed event. _CurrentRemState picks the curve slot, event and storage path for each
 * step, and a resettable timer cancels a started operation that gets no data in time. In
 * match-to-target mode each sweep is checked against the target, new gains are pushed to the
 * instrument and the sweep repeats up to a fixed pass limit; white noise on both ears is split
 * into a right sweep followed by a left sweep.
 */
using DRANOZA.Fitting.Preferences;
using Privevex.IMC2.DataDefinitions;
using Prism.Ioc;
using CyveZo.Fuse2.AutoREM2.Backend.Common;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using CyveZo.XPlatform.Logging.Interfaces;
using SharedLib;
using MeasurementConditions = Privevex.IMC2.DataDefinitions.MeasurementConditions;
using SharedLib.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    /// <summary>
    /// Derives from MarshalByRefObject so instances can be used by reference across
    /// application-domain boundaries. Dispose releases the listener subscriptions, the data thread
    /// and the timer that the constructor sets up.
    /// </summary>
    public class RemBridge : MarshalByRefObject, IRemBridge, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Pass limit for match-to-target sweeps. OnMeasurementEnded starts another sweep only
        /// while _ReirSweepPass is below 3. NotifyRemFinished raises AutoRemCompleted once the
        /// count reaches 3 or the curve is acceptable. A cancel sets the count to 4, so no further
        /// sweep can start.
        /// </summary>
        private const int MAX_REIR_SWEEPS = 3;

        /// <summary>
        /// Number of automatic probe-tube calibration retries allowed after a calibration-invalid
        /// error before the error is reported and the operation cancelled. With 10, the log shows
        /// attempts 1/10 through 10/10.
        /// </summary>
        private const int MAX_PROBETUBE_ATTEMPT = 10;

        private const int DEFAULT_UCL = 110;

        /// <summary>
        /// File name handed to ConfigMan for the dev-mode curve dump. SaveDebugCurvesToFile writes
        /// it and LoadDebugCurvesFromFile reads it.
        /// </summary>
        private const string REM_CURVES_FILENAME = "RemCurves.xml";

        /// <summary>Populate the measurement data</summary>
        private readonly List<TCurveTypeCode> _TCurveTypeCodes = new List<TCurveTypeCode> {
            TCurveTypeCode.REIG,
            TCurveTypeCode.REAR,
            TCurveTypeCode.REAR,
            TCurveTypeCode.REAG,
            TCurveTypeCode.REAG
        };

        /// <summary>
        /// Source of the dB and input-level conversions and of the speech-weighted noise output
        /// offsets per algorithm package. Its SetInstrumentGains call writes gains to the
        /// instrument, both for match-to-target corrections and for resets to initial gains.
        /// </summary>
        private readonly IFittingAPIREMHandler _RemProgramHandler;

        /// <summary>
        /// Host wrapper. The module name it returns selects device-specific branches in error
        /// handling, measurement mode, measurement conditions and signal filtering, and
        /// StopRemModule is forwarded to it.
        /// </summary>
        private readonly IRemHostNoah _RemHostNoah;

        private readonly IPreferenceService _PreferenceService;

        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Connection wrapper shared with the listener and the API objects. Its module name and id
        /// decide whether the compliance-tester shortcuts apply.
        /// </summary>
        private readonly IImcWrapper _ImcWrapper;

        /// <summary>
        /// Timeout in milliseconds for _CommandTimeoutTimer, 20000 from the constructor. The timer
        /// is armed when an operation starts and stopped by the first packet, so it only covers the
        /// gap before data begins to flow.
        /// </summary>
        private readonly double _CommandTimeoutInterval;

        /// <summary>
        /// Indented XML output for the debug curve file.
        /// </summary>
        private readonly XmlWriterSettings _XmlWriterSettings;

        /// <summary>
        /// Guards _RawDataReady, which the listener's handler appends to and DataReadyThread
        /// empties. volatile affects only the reference; the lock statements give the actual
        /// exclusion.
        /// </summary>
        private volatile object _DataReadyLock;

        /// <summary>
        /// Latest left-ear curve from calibration or unaided streaming, replaced by each packet. At
        /// finish it is stored without copying, so it must not be changed after storage.
        /// </summary>
        private DomainCurve _LeftWorkingCurve;

        /// <summary>
        /// Right-ear counterpart of _LeftWorkingCurve. Binaural packets write both.
        /// </summary>
        private DomainCurve _RightWorkingCurve;

        /// <summary>
        /// Left-ear store of finished curves, keyed by curve type, input level and target type. It
        /// is created once in the constructor and never replaced, so references handed out stay
        /// valid for the object's life.
        /// </summary>
        private readonly AutoRemCurveCollection _LeftStoredCurves;

        private readonly AutoRemCurveCollection _RightStoredCurves;

        /// <summary>
        /// Insertion gain per ear: a clone of the aided gain with the unaided curve subtracted,
        /// computed only for REIG targets. The public getters return clones, so callers never hold
        /// the instance that is rewritten during a sweep.
        /// </summary>
        private DomainCurve _LeftInsertionGain;

        private DomainCurve _RightInsertionGain;

        /// <summary>
        /// Aided gain per ear, replaced by every aided packet. It is also the base from which the
        /// aided response and insertion gain are cloned.
        /// </summary>
        private DomainCurve _LeftAidedGain;

        private DomainCurve _RightAidedGain;

        /// <summary>
        /// Aided response per ear: a clone of the aided gain with the input level in dB, plus the
        /// speech-weighted offset when present, added at each frequency.
        /// </summary>
        private DomainCurve _LeftAidedResponse;

        private DomainCurve _RightAidedResponse;

        /// <summary>
        /// In-memory copy of the dev-mode debug file. It is created lazily and written out whole on
        /// every save.
        /// </summary>
        private MeasurementsData _DebugMeasurements;

        /// <summary>
        /// Armed by NotifyRemStarted and stopped by the first packet, by the probe-tube end and by
        /// StopMeasurement. If it elapses, ExecuteResponseReceivedTimerElapsed reports
        /// MeasurementAborted and cancels.
        /// </summary>
        private ResettableTimer _CommandTimeoutTimer;

        /// <summary>
        /// Left program for targets, range checks, algorithm package and minimum gain limit.
        /// PerformAutoRem and PerformInsertionGainMeasurement set it, and it stays null until one
        /// of them runs.
        /// </summary>
        private IRemProgram _LeftRemProgram;

        private IRemProgram _RightRemProgram;

        /// <summary>
        /// Source of the data, end, error, prepare and heartbeat events this class reacts to.
        /// AttachEvents subscribes to them and DetachEvents removes them.
        /// </summary>
        private ImcDataListener _ImcDataListener;

        /// <summary>
        /// Command sender. Every call returns a server command whose Result is cast to
        /// IMC2RetParam.
        /// </summary>
        private ImcApi _ImcApi;

        /// <summary>
        /// Set only by OnPrepareSystemEnded after PrepareDevice succeeded. StopRemModule does not
        /// clear it, so once it is true PrepareDevice returns OcerOk without sending commands.
        /// </summary>
        private bool _IsDeviceInitialized;

        /// <summary>
        /// Current operation. It chooses the curve slot, event and storage path in every handler,
        /// and the finish and cancel paths return it to Idle.
        /// </summary>
        private RemState _CurrentRemState;

        /// <summary>
        /// Completed sweeps in the current match-to-target run. ExecuteAutoRemAsync resets it to 0,
        /// each aided end adds one, and a cancel pushes it past the limit.
        /// </summary>
        private int _ReirSweepPass = 0;

        /// <summary>
        /// Retry counter for calibration-invalid errors. PerformTubeCalibration resets it, and so
        /// do the give-up and invalid-data paths.
        /// </summary>
        private int _ProbeTubeAttempt = 0;

        /// <summary>
        /// Handshake with PerformAllMeasurements. That loop clears the flag before starting a step,
        /// and NotifyRemFinished sets it again when an insertion-gain run ends or a match-to-target
        /// run completes.
        /// </summary>
        private bool _IsQueueReady = false;

        /// <summary>
        /// Stimulus type of the current measurement. White noise with both ears splits the sweep
        /// (see NeedsMonauralSweep), and any other type sets the last flag passed to
        /// DomainCurveToImcTargetPoints in SetTargets.
        /// </summary>
        private TSignalType _SignalType;

        /// <summary>
        /// Passed to each program before its range check in OnMeasurementEnded.
        /// </summary>
        private bool _IsOpenFitting;

        /// <summary>
        /// True once PrepareDevice got OcerOk. OnPrepareSystemEnded ignores the event until this is
        /// set, and StopRemModule clears it.
        /// </summary>
        private bool _IsRemModuleStarted;

        /// <summary>
        /// The single drain thread. StartDataReadyThread replaces it and StopDataReadyThread joins
        /// it and sets it to null.
        /// </summary>
        private Thread _DataReadyThread;

        /// <summary>
        /// Loop flag for DataReadyThread; the loop exits after its current pass once the flag is
        /// false. The Execute methods also refuse to start while it is true.
        /// </summary>
        private bool _IsDataReadyThreadWorking;

        /// <summary>
        /// Packets appended by the listener's handler under _DataReadyLock and waiting for the
        /// drain thread.
        /// </summary>
        private IList<DataReady> _RawDataReady;

        /// <summary>
        /// Batch taken from _RawDataReady on each pass. Only the drain thread and the Execute
        /// methods' start-up clearing touch it.
        /// </summary>
        private IList<DataReady> _WorkingDataReady;

        /// <summary>
        /// Set by every packet and cleared on end, error and timeout. OnMeasurementEnded acts on an
        /// end event only if at least one packet arrived since the start.
        /// </summary>
        private bool _IsRecievingDataReady;

        /// <summary>
        /// Set by a successful cancel and cleared when the next operation starts. While it is set,
        /// data-ready and finished notifications are suppressed and end events are ignored.
        /// </summary>
        private bool _IsCancelled;

        /// <summary>
        /// True from PerformTubeCalibration until the probe-tube end event. SetMeasumentMode reads
        /// it to add a delay for one host module.
        /// </summary>
        private bool _IsTubeCalibrating;

        /// <summary>
        /// True while calibration-invalid retries are pending for one host module. It keeps
        /// CalibrationStarted from firing again on each retry, and ExecuteTubeCalibration reads it
        /// when deciding whether to raise the start event.
        /// </summary>
        private bool _IsWaitingProbeTube;

        /// <summary>
        /// Test level in dB. It is the signal level sent with each sweep, is passed with every
        /// packet to MeasurementPointsToDomainCurve, and is converted back to an InputLevel when
        /// finished curves are looked up.
        /// </summary>
        private int _TestInputLevelInDb;

        /// <summary>
        /// Test level enum stamped on every curve and used to pick target and offset curves.
        /// PerformTubeCalibration sets it to Unknown.
        /// </summary>
        private InputLevel _TestInputLevel;

        /// <summary>
        /// Signal list read from the device after prepare-system ends.
        /// </summary>
        private SignalProperties _SignalProperties;

        /// <summary>
        /// Ear for the next sweep of a split white-noise binaural run: Right for the first sweep,
        /// Left for the second, None when no split is active. SetMeasurementConditions sends it as
        /// the side.
        /// </summary>
        private EarSide _MonauralSweepEarSide;

        #endregion Private fields

        #region Public events

        /// <summary>Occurs when prepare system operation finished</summary>
        public event EventHandler PrepareSystemEnded;

        /// <summary>Occurs when heart beat event is received from IMC</summary>
        public event EventHandler HeartBeatReceived;

        // Probe Tube Calibration events

        /// <summary>Occurs when a probe tube calibration operation starts</summary>
        public event EventHandler CalibrationStarted;

        /// <summary>Occurs when a probe tube calibration operation generates data</summary>
        public event RemEventHandlers.RemOperationEventHandler CalibrationDataReady;

        /// <summary>Occurs when a probe tube calibration operation ends</summary>
        public event RemEventHandlers.RemFinishedOperationEventHandler CalibrationEnded;

        /// <summary>Occurs when a probe tube calibration operation is cancelled</summary>
        public event EventHandler CalibrationCancelled;

        // Unaided Gain Measurement events

        /// <summary>Occurs when REIG or unaided measurement starts</summary>
        public event EventHandler ReugMeasurementStarted;

        /// <summary>Occurs when REIG or unaided measurement generates data</summary>
        public event RemEventHandlers.RemOperationEventHandler ReugDataReady;

        /// <summary>Occurs when REIG or unaided measurement ends</summary>
        public event RemEventHandlers.RemFinishedOperationEventHandler ReugMeasurementEnded;

        /// <summary>Occurs when REIG or unaided measurement is cancelled</summary>
        public event EventHandler ReugMeasurementCancelled;

        // REIG Measurement events

        /// <summary>Occurs when REIG measurement starts</summary>
        public event EventHandler ReigMeasurementStarted;

        /// <summary>Occurs when REIG measurement generates data</summary>
        public event RemEventHandlers.RemOperationEventHandler ReigDataReady;

        /// <summary>Occurs when REIG measurement ends</summary>
        public event RemEventHandlers.RemFinishedOperationEventHandler ReigMeasurementEnded;

        /// <summary>Occurs when REIG measurement is cancelled</summary>
        public event EventHandler ReigMeasurementCancelled;

        // Aided Responsement events

        /// <summary>Occurs when AutoREM REIR measurement starts</summary>
        public event EventHandler AutoRemReigStarted;

        /// <summary>Occurs when AutoREM REIR measurement generates data</summary>
        public event RemEventHandlers.RemOperationEventHandler AutoRemReigDataReady;

        /// <summary>Occurs when AutoREM REIR measurement ends</summary>
        public event RemEventHandlers.RemFinishedOperationEventHandler AutoRemReigEnded;

        /// <summary>Occurs when AutoREM all measurements completes</summary>
        public event RemEventHandlers.RemFinishedOperationEventHandler AutoRemCompleted;

        /// <summary>Occurs when AutoREM REIR measurement is cancelled</summary>
        public event EventHandler AutoRemReigCancelled;

        /// <summary>Occurs each time REM operation receives an error</summary>
        public event RemEventHandlers.RemErrorHandler RemError;

        /// <summary>Occurs when AutoREM is exceeds the hearing aid limits. It will ask the user to apply settings once done
        /// it will call SetInstrumentGains to apply the settings and proceed with the second pass</summary>
        public event EventHandler AutoRemLimited;

        #endregion Public events

        #region Public properties

        /// <summary>Gets a value indicating whether the REM device is initialized.</summary>
        /// <value>
        /// <c>true</c> if the device is initialized; otherwise, <c>false</c>.</value>
        internal bool IsDeviceInitialized => _IsDeviceInitialized;

        /// <summary>Gets the left stored curves.</summary>
        /// <value>The left stored curves.</value>
        public AutoRemCurveCollection LeftStoredCurves => _LeftStoredCurves;

        /// <summary>Gets the right stored curves.</summary>
        /// <value>The right stored curves.</value>
        public AutoRemCurveCollection RightStoredCurves => _RightStoredCurves;

        /// <summary>Gets a insertion gain.</summary>
        /// <value>The insertion gain.</value>
        public DomainCurve LeftInsertionGain => (DomainCurve)_LeftInsertionGain?.Clone();

        /// <summary>Gets a insertion gain.</summary>
        /// <value>The insertion gain.</value>
        public DomainCurve RightInsertionGain => (DomainCurve)_RightInsertionGain?.Clone();

        /// <summary>Gets aided gain.</summary>
        /// <value>The aided gain.</value>
        public DomainCurve LeftAidedGain => (DomainCurve)_LeftAidedGain?.Clone();

        /// <summary>Gets aided gain.</summary>
        /// <value>The aided gain.</value>
        public DomainCurve RightAidedGain => (DomainCurve)_RightAidedGain?.Clone();

        /// <summary>Gets aided gain.</summary>
        /// <value>The aided gain.</value>
        public DomainCurve LeftAidedResponse => (DomainCurve)_LeftAidedResponse?.Clone();

        /// <summary>Gets aided gain.</summary>
        /// <value>The aided gain.</value>
        public DomainCurve RightAidedResponse => (DomainCurve)_RightAidedResponse?.Clone();

        /// <summary>Gets true when dev mode setting ['code=2'] is turned on in Noah / Settings / HearingAids settings.
        /// false when off.</summary>
        /// <value>in dev mode or not</value>
        public bool InDevMode { get; set; }

        /// <summary>Gets a value indicating whether [is aided response in range], the acceptable response is peak to peak 3db
        /// or RMS 2db.</summary>
        /// <value>
        /// <c>true</c> if [is aided response in range]; otherwise, <c>false</c>.</value>
        public bool IsAcceptableREIRCurve { get; private set; }

        /// <summary>Gets or sets the target type (intended for Ready to Match target or only Test Mode)</summary>
        /// <value>The selected target type.</value>
        public TargetTypes SelectedTargetType { get; set; }

        /// <summary>Gets a value indicating is Rem is idle or not.</summary>
        /// <value>
        /// <c>true</c> if this instance is idle; otherwise, <c>false</c>.</value>
        public bool IsIdle => _CurrentRemState == RemState.Idle || _CurrentRemState == RemState.Calibrating;

        /// <summary>Gets a value indicating whether this instance is preparation cancelled.</summary>
        /// <value>
        /// <c>true</c> if this instance is preparation cancelled; otherwise, <c>false</c>.</value>
        public bool IsPreparationCancelled { get; set; }

        /// <summary>Gets or sets the ear side.</summary>
        /// <value>The ear side.</value>
        public EarSide EarSide { get; set; }

        /// <summary>Gets the measurement calibration mode.</summary>
        public TMeasurementCalibrationMode MeasurementCalibrationMode { get; private set; }

        /// <summary>
        /// Null until the prepare-system event has arrived and GetSignalTypes succeeded. For some
        /// host modules chirp entries are removed from it.
        /// </summary>
        public SignalProperties SignalProperties => _SignalProperties;

        /// <summary>Gets the input level.</summary>
        /// <value>The input level.</value>
        public InputLevel InputLevel => _TestInputLevel;

        /// <summary>Gets or sets the type of the unaided gain.</summary>
        /// <value>The type of the unaided gain.</value>
        public UnaidedGainType UnaidedGainType { get; set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Wires the listener, the API and the timer around one wrapper. It allocates empty curves
        /// and collections so that getters, Clone and Subtract calls have instances before any
        /// measurement runs.
        /// </summary>
        public RemBridge(IImcWrapper imcWrapper, IRemHostNoah remHostNoah, EarSide side, IFittingAPIREMHandler remProgramHandler,
            IPreferenceService preferenceService, ICyveZoLogger logger)
        {
            _ImcWrapper = imcWrapper;
            // The listener and _ImcApi share the same wrapper, so commands and events belong to
            // one connection.
            _ImcDataListener = new ImcDataListener(imcWrapper);
            EarSide = side;
            _RemProgramHandler = remProgramHandler;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _RemHostNoah = remHostNoah;
            // 20000 ms, that is 20 s without a first packet before a started operation is treated
            // as aborted.
            _CommandTimeoutInterval = 20000;
            _XmlWriterSettings = new XmlWriterSettings();
            _XmlWriterSettings.Indent = true;
            _RawDataReady = new List<DataReady>();
            _WorkingDataReady = new List<DataReady>();
            _LeftWorkingCurve = new DomainCurve();
            _RightWorkingCurve = new DomainCurve();
            _LeftInsertionGain = new DomainCurve();
            _RightInsertionGain = new DomainCurve();
            _LeftAidedGain = new DomainCurve();
            _RightAidedGain = new DomainCurve();
            _LeftAidedResponse = new DomainCurve();
            _RightAidedResponse = new DomainCurve();
            _LeftStoredCurves = new AutoRemCurveCollection();
            _RightStoredCurves = new AutoRemCurveCollection();
            // Must exist before AttachEvents subscribes, because OnClientDataReady locks on it.
            _DataReadyLock = new object();
            _ImcApi = new ImcApi(imcWrapper, logger);
            // Built from _CommandTimeoutInterval, which must therefore be assigned first.
            _CommandTimeoutTimer = new ResettableTimer(_CommandTimeoutInterval);
            // Starts listening and subscribes through the Await extension, passing a callback that
            // sets InDevMode to false.
            AttachEvents().Await(() =>
            {
                InDevMode = false;
            });
            _Logger.Log($"RemBridge constructor finished.");
        }

        /// <summary>
        /// Starts the listener and only then subscribes each listener event and the timer's
        /// Elapsed. DetachEvents removes the same set, so the two lists must be kept in step; a
        /// handler left attached would keep this instance referenced by the listener.
        /// </summary>
        private async Task AttachEvents()
        {
            await _ImcDataListener.StartListening();
            _ImcDataListener.ClientDataReady += OnClientDataReady;
            _ImcDataListener.ImcError += OnImcError;
            _ImcDataListener.MeasurementEnded += OnMeasurementEnded;
            _ImcDataListener.PrepareSystemEnded += OnPrepareSystemEnded;
            _ImcDataListener.ProbeTubeCalibrationEnded += OnProbeTubeCalibrationEnded;
            _ImcDataListener.HeartBeatReceived += OnHeartBeatReceived;
            _CommandTimeoutTimer.Elapsed += OnResponseReceivedTimerElapsed;
        }

        /// <summary>
        /// Called only from DisposeAsync. It stops the listener, then removes exactly the handlers
        /// AttachEvents added.
        /// </summary>
        private async Task DetachEvents()
        {
            await _ImcDataListener.StopListening();
            _ImcDataListener.ClientDataReady -= OnClientDataReady;
            _ImcDataListener.ImcError -= OnImcError;
            _ImcDataListener.MeasurementEnded -= OnMeasurementEnded;
            _ImcDataListener.PrepareSystemEnded -= OnPrepareSystemEnded;
            _ImcDataListener.ProbeTubeCalibrationEnded -= OnProbeTubeCalibrationEnded;
            _ImcDataListener.HeartBeatReceived -= OnHeartBeatReceived;
            _CommandTimeoutTimer.Elapsed -= OnResponseReceivedTimerElapsed;
        }

        /// <summary>
        /// async void event handler. It marks the device initialized, loads the signal list and
        /// raises PrepareSystemEnded, but only when PrepareDevice succeeded, preparation was not
        /// cancelled and the packet status really is PrepareSystemEnded. Arguments of another
        /// EventArgs type are logged as a failure; a matching type with another status is dropped
        /// without a log entry.
        /// </summary>
        private async void OnPrepareSystemEnded(object sender, EventArgs e)
        {
            if (e is DataReadyEventArgs dataReadyEventArgs)
            {
                _Logger.Log($"Status Text: {dataReadyEventArgs.DataReady.StatusText}");
                if (_IsRemModuleStarted && !IsPreparationCancelled && dataReadyEventArgs.DataReady.Status == DataReadyType.PrepareSystemEnded)
                {
                    _IsDeviceInitialized = true;
                    // Awaited before the event is raised, so subscribers can already read
                    // SignalProperties in their handler.
                    _SignalProperties = await GetSignalTypes();
                    _Logger.Log("Invoking PrepareSystemEnded");
                    PrepareSystemEnded?.Invoke(this, e);
                    _Logger.Log("InvokedPrepareSystemEnded");
                }
            }
            else
            {
                _Logger.Log("PrepareSystemEnded ended with failure.", Category.Exception);
            }
        }

        /// <summary>
        /// The probe-tube end needs no side or packet data, because the Calibrating branch of
        /// NotifyRemFinished never reads its argument; that is why default is passed.
        /// </summary>
        private void OnProbeTubeCalibrationEnded(object sender, EventArgs e)
        {
            _CommandTimeoutTimer.Stop();
            _IsRecievingDataReady = false;
            // Cleared here so SetMeasumentMode no longer adds its calibration delay for later
            // operations.
            _IsTubeCalibrating = false;
            NotifyRemFinished(default);
        }

        /// <summary>
        /// Listener-side handler. It marks data as received and stops the timeout, which only
        /// guards the wait for the first packet. The packet is queued under the lock for
        /// DataReadyThread; null args are not queued but still stop the timer.
        /// </summary>
        private void OnClientDataReady(object sender, DataReadyEventArgs e)
        {
            _IsRecievingDataReady = true;
            _CommandTimeoutTimer.Stop();
            lock (_DataReadyLock)
            {
                if (e != null)
                {
                    _RawDataReady.Add(e.DataReady);
                }
            }
        }

        /// <summary>
        /// Decides what follows a finished sweep. With the compliance tester the curves are stored
        /// and the finish reported at once. Otherwise an end counts only if data arrived and
        /// nothing was cancelled. After the right half of a split binaural run, the left half is
        /// started without storing anything. Any other end stores and notifies; in match-to-target
        /// mode the result is also range-checked and may trigger new gains and another sweep.
        /// </summary>
        private async void OnMeasurementEnded(object sender, DataReadyEventArgs e)
        {
            if (IsIMC2ComplianceTester())
            {
                // Forced to true so the tester's run is reported as acceptable and, in
                // match-to-target mode, completes on its first sweep.
                IsAcceptableREIRCurve = true;
                StopDataReadyThread();
                SaveCurves(e.DataReady.Side.ToEarSide());
                NotifyRemFinished(e.DataReady);
            }
            else if (_IsRecievingDataReady && !_IsCancelled)
            {
                // Read before the branches, because the else branch uses it again to re-arm the
                // split for the next run.
                var needsMonauralSweep = NeedsMonauralSweep();
                if (needsMonauralSweep && _MonauralSweepEarSide == EarSide.Right)
                {
                    // _MonauralSweepEarSide is Right only between the start and the right-ear end.
                    // Switching it to Left makes SetMeasurementConditions address the left ear on
                    // the restart.
                    _MonauralSweepEarSide = EarSide.Left;
                    // Must come before the restart, because both Execute methods return OcerError
                    // while _IsDataReadyThreadWorking is true.
                    StopDataReadyThread();
                    if (_CurrentRemState == RemState.Reuring)
                    {
                        await ExecuteUnaidedResponseMeasurement();
                    }
                    if (_CurrentRemState == RemState.Reiring
                        || _CurrentRemState == RemState.AutoRemReiring)
                    {
                        await ExecuteAidedResponseMeasurement();
                    }
                }
                else
                {
                    // This was the last sweep: Right re-arms the split for a later run with the
                    // same settings, None clears it.
                    _MonauralSweepEarSide = needsMonauralSweep ? EarSide.Right : EarSide.None;

                    if (_CurrentRemState == RemState.AutoRemReiring)
                    {
                        // Stopping first ensures the queued packets of this sweep have been
                        // processed before the result is checked.
                        StopDataReadyThread();
                        // Counted before the check, so the first end gives pass 1. With the limit
                        // 3, an unacceptable curve leads to sweeps two and three, and the third
                        // end completes the run whatever the check says.
                        _ReirSweepPass++;
                        // Starts true and is ANDed with the range check of each selected ear that
                        // has a program. An ear without a program does not affect the result; no
                        // selected ear at all counts as not acceptable.
                        IsAcceptableREIRCurve = true;
                        if (EarSide != EarSide.None)
                        {
                            if (EarSide.ContainsSide(EarSide.Right) && _RightRemProgram != null)
                            {
                                _RightRemProgram.IsOpenFitting = _IsOpenFitting;
                                // The curve checked is the one matching SelectedTargetType, at the
                                // test level.
                                IsAcceptableREIRCurve &= _RightRemProgram.IsResponseInRange(GetCurve(EarSide.Right, SelectedTargetType), _TestInputLevel);
                            }
                            if (EarSide.ContainsSide(EarSide.Left) && _LeftRemProgram != null)
                            {
                                _LeftRemProgram.IsOpenFitting = _IsOpenFitting;
                                IsAcceptableREIRCurve &= _LeftRemProgram.IsResponseInRange(GetCurve(EarSide.Left, SelectedTargetType), _TestInputLevel);
                            }
                        }
                        else
                        {
                            IsAcceptableREIRCurve = false;
                        }

                        if (IsAcceptableREIRCurve)
                        {
                            NotifyRemFinished(e.DataReady);
                        }
                        else
                        {
                            // Reads a boolean preference; a missing preference service gives false
                            // through Convert.ToBoolean(null). When it is true the gains are not
                            // pushed, and the sweep continues as if they had been applied.
                            var limitsRemoved = Convert.ToBoolean(_PreferenceService?.GetValue<bool>("AutoremNolimiterJallerix"));
                            // ApplyCurvetoHI sends the measured curve to the instrument. It is
                            // skipped entirely when limitsRemoved is true.
                            var applyGainsSuccessfully = limitsRemoved || await ApplyCurvetoHI().ConfigureAwait(false);
                            if (!applyGainsSuccessfully)
                            {
                                // The instrument did not take the gains. AutoRemLimited is raised
                                // and the state drops to Idle without a finished notification, so
                                // no ended or completed event follows for this sweep.
                                AutoRemLimited?.Invoke(this, EventArgs.Empty);
                                _CurrentRemState = RemState.Idle;
                            }
                            else
                            {
                                // Reports the sweep first: AutoRemReigEnded while passes remain,
                                // AutoRemCompleted at the limit. The next sweep then starts only
                                // while the pass count is below the limit.
                                NotifyRemFinished(e.DataReady);
                                if (_ReirSweepPass < MAX_REIR_SWEEPS)
                                {
                                    await ExecuteAidedResponseMeasurement();
                                }
                            }
                        }
                        // Runs after NotifyRemFinished, so it stores anything only while the state
                        // is still AutoRemReiring, which is when another sweep has been started.
                        SaveCurves(e.DataReady.Side.ToEarSide());
                    }
                    else if (_CurrentRemState != RemState.Calibrating)
                    {
                        SaveCurves(e.DataReady.Side.ToEarSide());
                        NotifyRemFinished(e.DataReady);
                    }

                    // Cleared last, so a second end event without fresh packets is ignored.
                    _IsRecievingDataReady = false;

                }
            }
        }

        private void OnHeartBeatReceived(object sender, EventArgs e)
        {
            // Re-raised with this instance as sender so subscribers do not need the listener.
            HeartBeatReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Routes device errors by host module name: one module's errors go to a dedicated handler,
        /// all others raise RemError and, except for hardware issues and calibration warnings,
        /// cancel the operation. Errors that arrive after a cancel are only logged.
        /// </summary>
        private async void OnImcError(object sender, IMCErrorEventArgs e)
        {
            // Only adds a warning log. The error still goes through the branch below.
            if (e.ErrorInfo.ErrorType == IMCErrorType.CalibrationWarning
                && _RemHostNoah.GetModuleName() == "Maestro" && !_IsDeviceInitialized)
            {
                _Logger.Log($"Maestro calibration warning.", Category.Warning);
            }
            if (_RemHostNoah.GetModuleName() == "MedRx Studio")
            {
                HandleMedRxError(e);
            }
            else
            {
                // Cleared so a later end event for this operation is ignored.
                _IsRecievingDataReady = false;
                if (!_IsCancelled)
                {
                    RemError?.Invoke(this, new RemErrorEventArgs(EarSide, e.ErrorInfo));
                    if (e.ErrorInfo.ErrorType != IMCErrorType.HardwareIssue
                        && e.ErrorInfo.ErrorType != IMCErrorType.HardwareIssue
                        && e.ErrorInfo.ErrorType != IMCErrorType.CalibrationWarning)
                    {
                        await CancelCurrentRemOperation(true);
                    }
                }
                _Logger.Log($"ImcError: {e.ErrorInfo.ErrorType}: {e.ErrorInfo.StatusText}", Category.Exception);
            }
        }

        /// <summary>
        /// Handles two error types for one host module. An invalid calibration retries the
        /// probe-tube calibration after 2 s, up to MAX_PROBETUBE_ATTEMPT times, and then reports
        /// and cancels. Invalid data resets the retry state, reports and cancels. Other error types
        /// are not handled or logged here.
        /// </summary>
        private async void HandleMedRxError(IMCErrorEventArgs error)
        {
            if (error.ErrorInfo.ErrorType == IMCErrorType.CalibrationInvalid)
            {
                _IsWaitingProbeTube = true;
                _IsRecievingDataReady = false;
                // Forcing Calibrating makes the retry, the later finish and any cancel follow the
                // calibration branches.
                _CurrentRemState = RemState.Calibrating;
                if (_ProbeTubeAttempt < MAX_PROBETUBE_ATTEMPT)
                {
                    _Logger.Log($"{error.ErrorInfo.StatusText}{Environment.NewLine}Attempt number {_ProbeTubeAttempt + 1}/{MAX_PROBETUBE_ATTEMPT}", Category.Warning);
                    // Counted before the wait. The log shows attempt 1/10 for the first retry, and
                    // the eleventh error goes to the give-up branch.
                    _ProbeTubeAttempt++;

                    // A cancel during this 2000 ms wait sets _IsCancelled, and the retry is then
                    // skipped.
                    await Task.Delay(2000);
                    if (!_IsCancelled)
                    {
                        await ExecuteTubeCalibration();
                    }
                }
                else
                {
                    _Logger.Log($"ImcError: {error.ErrorInfo.ErrorType}: {error.ErrorInfo.StatusText}", Category.Exception);
                    // Reset before reporting, so a new calibration starts with the full retry
                    // budget.
                    _ProbeTubeAttempt = 0;
                    _IsWaitingProbeTube = false;
                    RemError?.Invoke(this, new RemErrorEventArgs(EarSide, error.ErrorInfo));
                    await CancelCurrentRemOperation(true);
                }
            }
            // Checked independently of the branch above, so one call can handle both checks in
            // order.
            if (error.ErrorInfo.ErrorType == IMCErrorType.InvalidData)
            {
                _ProbeTubeAttempt = 0;
                _IsWaitingProbeTube = false;
                _IsRecievingDataReady = false;
                RemError?.Invoke(this, new RemErrorEventArgs(EarSide, error.ErrorInfo));
                await CancelCurrentRemOperation(true);
            }
        }

        /// <summary>
        /// async void bridge from the timer's Elapsed event to the shared timeout path.
        /// </summary>
        private async void OnResponseReceivedTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            await ExecuteResponseReceivedTimerElapsed();
        }

        /// <summary>
        /// Background drain loop. Each pass takes the queued packets out under the lock and
        /// processes them outside it, so curve building never blocks the listener's handler.
        /// Heartbeat packets are skipped; every other packet updates the curves and raises a
        /// data-ready event in arrival order. The loop exits at the next check once the flag is
        /// cleared.
        /// </summary>
        private void DataReadyThread()
        {
            while (_IsDataReadyThreadWorking)
            {
                lock (_DataReadyLock)
                {
                    // Copying and clearing inside one lock means each packet lands in exactly one
                    // batch, never lost and never processed twice.
                    _WorkingDataReady = new List<DataReady>(ImcUtility.DeepCopyList(_RawDataReady));
                    _RawDataReady.Clear();
                }

                for (var index = 0; index < _WorkingDataReady.Count; index++)
                {
                    DataReady dataReady = _WorkingDataReady[index];
                    if (dataReady.Status != DataReadyType.HeartBeat)
                    {
                        // Raises the data-ready events on this thread, so subscribers run off the
                        // listener's thread.
                        PopulateCurveFromMeasurement(dataReady);
                    }
                }
                _WorkingDataReady.Clear();
                // Pauses between passes so the loop does not spin while the queue is empty.
                Thread.Sleep(5); // 0.005 S
            }
        }

        /// <summary>
        /// Stops and joins any earlier thread first, so at most one drain loop runs at a time.
        /// </summary>
        private void StartDataReadyThread()
        {
            StopDataReadyThread();
            // The flag must be set before Start, otherwise the new loop could see false and exit
            // at once.
            _IsDataReadyThreadWorking = true;
            _DataReadyThread = new Thread(DataReadyThread);
            _DataReadyThread.Start();
        }

        /// <summary>
        /// Clears the flag and then joins, so on return no packet is mid-processing. It must not be
        /// called from the drain thread itself (for example from a data-ready subscriber), because
        /// a thread joining itself never returns.
        /// </summary>
        private void StopDataReadyThread()
        {
            _IsDataReadyThreadWorking = false;
            if (_DataReadyThread != null)
            {
                if (_DataReadyThread.IsAlive)
                {
                    _DataReadyThread.Join();
                }
                _DataReadyThread = null;
            }
        }

        /// <summary>Stores the measurement curves.</summary>
        /// <returns>Task result</returns>
        public async Task<IMC2RetParam> SaveToNoah()
        {
            // StoreData is sent only when at least one ear has an aided gain curve and at least
            // one ear has a predicted or measured unaided curve; otherwise OcerOk is returned with
            // no command. The ears need not match, so a right aided curve with a left unaided
            // curve qualifies.
            IMC2RetParam result = IMC2RetParam.OcerOk;

            //Ensures that the storeData command is not called when performing tube calibrations and UREAG only
            if((_RightStoredCurves.DoesCurveExist(AutoRemCurveType.AidedGain)
                || _LeftStoredCurves.DoesCurveExist(AutoRemCurveType.AidedGain))
                && (_RightStoredCurves.DoesCurveExist(AutoRemCurveType.PredictedUnaidedGain)
                || _LeftStoredCurves.DoesCurveExist(AutoRemCurveType.PredictedUnaidedGain)
                || _RightStoredCurves.DoesCurveExist(AutoRemCurveType.UnaidedGain)
                || _LeftStoredCurves.DoesCurveExist(AutoRemCurveType.UnaidedGain)))//after ureag as run
            {
                SharedLib.Models.IMCServerCommand imcServerCommand = await _ImcApi.StoreData();
                result = (IMC2RetParam)imcServerCommand.Result;
                _Logger.Log($"ImcApi.StoreData returned {result}.");
            }


            // The tester always reports OcerOk, whatever StoreData returned.
            if (IsIMC2ComplianceTester()) { result = IMC2RetParam.OcerOk; }
            return result;
        }

        /// <summary>
        /// Maps the program's rule object by runtime type. Null and unlisted types give Other1, as
        /// does NAL_NL3. The checks run in order, so if a listed class derives from one listed
        /// earlier, the earlier mapping wins.
        /// </summary>
        private TFittingRule ConvertFittingRuleToTFittingRule(IFittingRule fittingRule)
        {
            TFittingRule calculationRule = TFittingRule.Other1;
            if (fittingRule != null)
            {
                if (fittingRule is DSL)
                {
                    calculationRule = TFittingRule.DSL;
                }
                else if (fittingRule is DSLv5)
                {
                    calculationRule = TFittingRule.DSLv5;
                }
                else if (fittingRule is NAL)
                {
                    calculationRule = TFittingRule.NAL_NL1;
                }
                else if (fittingRule is NAL_NL2)
                {
                    calculationRule = TFittingRule.NAL_NL2;
                }
                else if (fittingRule is NAL_NL3)
                {
                    calculationRule = TFittingRule.Other1;
                }
            }

            return calculationRule;
        }

        /// <summary>
        /// Sends target curves for each selected ear that has a program with aided-gain targets.
        /// One TargetCurve is built per ear and sent once per entry of _TCurveTypeCodes, changing
        /// only CurveTypeCode, then once more with the type matching SelectedTargetType. Only the
        /// last send's result per ear is kept. The two ear results merge into OcerOk, the single
        /// failing code, or OcerError when both ears failed.
        /// </summary>
        public async Task<IMC2RetParam> SetTargets(InputLevel inputLevel)
        {
            var result = IMC2RetParam.OcerOk;
            IMC2RetParam leftResult = IMC2RetParam.OcerOk;

            if (EarSide.ContainsSide(EarSide.Left)
                && _LeftRemProgram != null
                && _LeftRemProgram.AidedGainTargetCurves != null)
            {
                // Aided-response targets are read without a null check, so a program with
                // aided-gain targets must also have aided-response targets.
                var targetCurve = _LeftRemProgram.Targets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                var aidedGainTargetCurve = _LeftRemProgram.AidedGainTargetCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                var aidedResponseTargetCurve = _LeftRemProgram.AidedResponseTargetCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                // The offset table is indexed by the program's algorithm package, and a missing
                // package becomes the enum default through GetValueOrDefault. A null entry gives a
                // null offset curve.
                var speechWeightedNoiseOutputOffsetCurve = _RemProgramHandler.SpeechWeightedNoiseOutputOffsets[GetAlgoPackage(_LeftRemProgram).GetValueOrDefault()]?.GetCurveByInputLevel(inputLevel) as DomainCurve;

                if (aidedGainTargetCurve != null)
                {

                    var targetCurveParameters = new TargetCurve();
                    // Curve index from GetDecibelLevelCurveIndex: Medium 0, Soft 1, Loud 2. The
                    // same index is used later to start the measurement, so targets and sweep line
                    // up.
                    targetCurveParameters.TargetConditions.CurveIndex = GetDecibelLevelCurveIndex(inputLevel);
                    targetCurveParameters.TargetConditions.Side = EarSide.Left.ToTSide();
                    targetCurveParameters.TargetConditions.CouplerType = TCouplerType.RealEar;
                    targetCurveParameters.TargetConditions.CalculationRule = ConvertFittingRuleToTFittingRule(_LeftRemProgram.Program?.FittingRule);
                    // The last argument is true for every signal except white noise.
                    targetCurveParameters.TargetPoints = ImcUtility.DomainCurveToImcTargetPoints(targetCurve,
                                                                                                 aidedGainTargetCurve,
                                                                                                 aidedResponseTargetCurve,
                                                                                                 _RemProgramHandler.InputLevelToDecibels(inputLevel),
                                                                                                 speechWeightedNoiseOutputOffsetCurve,
                                                                                                 _SignalType != TSignalType.WhiteNoise);
                    // Reuses one parameter object and changes only the curve type between sends.
                    // The result is overwritten each time, so an earlier failure is lost if a
                    // later send succeeds.
                    for (int i = 0; i < _TCurveTypeCodes.Count; i++)
                    {
                        var curveTypeCode = _TCurveTypeCodes[i];
                        targetCurveParameters.TargetConditions.CurveTypeCode = curveTypeCode;
                        SharedLib.Models.IMCServerCommand imcServerCommand = await _ImcApi.SetTargetCurve(targetCurveParameters);
                        leftResult = (IMC2RetParam)imcServerCommand.Result;
                    }

                    // Final send with REAR for Normal targets and REAG for any other type. Its
                    // result is the one that counts for this ear.
                    targetCurveParameters.TargetConditions.CurveTypeCode = SelectedTargetType == TargetTypes.Normal ? TCurveTypeCode.REAR : TCurveTypeCode.REAG;
                    SharedLib.Models.IMCServerCommand imcServerCommand1 = await _ImcApi.SetTargetCurve(targetCurveParameters);
                    leftResult = (IMC2RetParam)imcServerCommand1.Result;
                }
            }

            IMC2RetParam rightResult = IMC2RetParam.OcerOk;
            if (EarSide.ContainsSide(EarSide.Right)
                && _RightRemProgram != null
                && _RightRemProgram.AidedGainTargetCurves != null)
            {
                var targetCurve = _RightRemProgram.Targets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                var aidedGainTargetCurve = _RightRemProgram.AidedGainTargetCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                var aidedResponseTargetCurve = _RightRemProgram.AidedResponseTargetCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                var speechWeightedNoiseOutputOffsetCurve = _RemProgramHandler.SpeechWeightedNoiseOutputOffsets[GetAlgoPackage(_RightRemProgram).GetValueOrDefault()]?.GetCurveByInputLevel(inputLevel) as DomainCurve;

                if (aidedGainTargetCurve != null)
                {

                    var targetCurveParameters = new TargetCurve();
                    targetCurveParameters.TargetConditions.CurveIndex = GetDecibelLevelCurveIndex(inputLevel);
                    targetCurveParameters.TargetConditions.Side = EarSide.Right.ToTSide();
                    targetCurveParameters.TargetConditions.CouplerType = TCouplerType.RealEar;
                    targetCurveParameters.TargetConditions.CalculationRule = ConvertFittingRuleToTFittingRule(_RightRemProgram.Program?.FittingRule);
                    targetCurveParameters.TargetPoints = ImcUtility.DomainCurveToImcTargetPoints(targetCurve,
                                                                                                 aidedGainTargetCurve,
                                                                                                 aidedResponseTargetCurve,
                                                                                                 _RemProgramHandler.InputLevelToDecibels(inputLevel),
                                                                                                 speechWeightedNoiseOutputOffsetCurve,
                                                                                                 _SignalType != TSignalType.WhiteNoise);
                    for (int i = 0; i < _TCurveTypeCodes.Count; i++)
                    {
                        var curveTypeCode = _TCurveTypeCodes[i];
                        targetCurveParameters.TargetConditions.CurveTypeCode = curveTypeCode;
                        SharedLib.Models.IMCServerCommand imcServerCommand = await _ImcApi.SetTargetCurve(targetCurveParameters);
                        rightResult = (IMC2RetParam)imcServerCommand.Result;
                    }

                    targetCurveParameters.TargetConditions.CurveTypeCode = SelectedTargetType == TargetTypes.Normal ? TCurveTypeCode.REAR : TCurveTypeCode.REAG;
                    SharedLib.Models.IMCServerCommand imcServerCommand1 = await _ImcApi.SetTargetCurve(targetCurveParameters);
                    rightResult = (IMC2RetParam)imcServerCommand1.Result;
                }
            }

            // Example: left OcerOk and right failing returns the right code; both failing returns
            // OcerError, not either ear's code.
            if (leftResult == IMC2RetParam.OcerOk && rightResult == IMC2RetParam.OcerOk)
            {
                result = IMC2RetParam.OcerOk;
            }
            else if (leftResult == IMC2RetParam.OcerOk && rightResult != IMC2RetParam.OcerOk)
            {
                result = rightResult;
            }
            else if (leftResult != IMC2RetParam.OcerOk && rightResult == IMC2RetParam.OcerOk)
            {
                result = leftResult;
            }
            else
            {
                result = IMC2RetParam.OcerError;
            }

            return result;
        }

        /// <summary>Performs the probe tube calibratoin.</summary>
        /// <returns>Execution result</returns>
        public async Task<IMC2RetParam> PerformTubeCalibration()
        {
            // Calibration curves carry no input level, so the test level is cleared to Unknown and
            // 0 dB before the curves are stamped.
            _TestInputLevel = InputLevel.Unknown;
            _TestInputLevelInDb = 0;
            _IsTubeCalibrating = true;
            // A new calibration gets the full MAX_PROBETUBE_ATTEMPT retry budget and starts with
            // no pending-retry state.
            _ProbeTubeAttempt = 0;
            _IsWaitingProbeTube = false;
            var result = await ExecuteTubeCalibration();
            // Any result other than OcerOk or OcerNotSupported takes the timeout path at once: a
            // MeasurementAborted error, then a cancel.
            if (result != IMC2RetParam.OcerOk && result != IMC2RetParam.OcerNotSupported)
            {
                await ExecuteResponseReceivedTimerElapsed();
            }
            else
            {
                // Clears the earlier calibration and every curve derived after it. The new
                // calibration curve is stored only when it finishes.
                ClearCurveData(AutoRemCurveType.TubeCalibration,
                    AutoRemCurveType.UnaidedGain, AutoRemCurveType.PredictedUnaidedGain, AutoRemCurveType.InsertionGain, AutoRemCurveType.AidedGain,AutoRemCurveType.Target);
            }
            return result;
        }

        /// <summary>Performs the UREAG then the Insertion Gain then the Aided Gain</summary>
        /// <param name="signalType">signal type desired</param>
        /// <param name="leftRemProgram">left program</param>
        /// <param name="rightRemProgram">right program</param>
        /// <param name="isOpenFitting">is open fitting</param>
        /// <param name="measurementModes">list of input level and get measurement type</param>
        /// <returns>Execution result</returns>
        public async Task<IMC2RetParam> PerformAllMeasurements(TSignalType signalType, IRemProgram leftRemProgram, IRemProgram rightRemProgram, bool isOpenFitting, Queue<KeyValuePair<InputLevel, MeasurementModes>> measurementModes)
        {
            // Runs a queue of (level, mode) steps one after another. A step starts only while
            // _IsQueueReady is true; in between, the loop polls every 1000 ms while the state is
            // not Idle. If the state is Idle but the flag was never set again (a failed start, a
            // cancel or a limited run), the loop breaks and the remaining steps are dropped. The
            // body runs before the count is checked, so the queue must hold at least one step or
            // Dequeue throws.
            IMC2RetParam result = IMC2RetParam.OcerOk;
            _IsQueueReady = true;
            do
            {
                if (_IsQueueReady) // indicates the program is ready to process the next NotifyRemFinished
                {
                    // Cleared before starting, so the loop waits for NotifyRemFinished to set it
                    // again before taking the next step.
                    _IsQueueReady = false;
                    var measurement = measurementModes.Dequeue();
                    var db = _RemProgramHandler.InputLevelToDecibels(measurement.Key);
                    // Modes other than MatchTarget and QuickRun use up a step without starting
                    // anything. The flag then stays false, and the loop breaks at its next pass if
                    // the state is Idle.
                    if (measurement.Value == MeasurementModes.MatchTarget)
                    {
                        result = await PerformAutoRem(signalType, measurement.Key, db, leftRemProgram, rightRemProgram, isOpenFitting);
                    }
                    else if (measurement.Value == MeasurementModes.QuickRun)
                    {
                        result = await PerformInsertionGainMeasurement(signalType, measurement.Key, db, leftRemProgram, rightRemProgram, isOpenFitting);
                    }
                }
                else if (_CurrentRemState != RemState.Idle)
                {
                    //do nothing just wait for the next NotifyRemFinished ready
                    await Task.Delay(1000);
                }
                else
                {
                    //if array finishes and has no remaining items then shut down this process
                    break;
                }
            } while (measurementModes.Count > 0);
            return result;
        }

        /// <summary>Performs the UREAG Measument.</summary>
        /// <param name="signalType">signal type desired</param>
        /// <param name="inputLevel">input level</param>
        /// <param name="inputLevelInDb">input level db</param>
        /// <returns>Execution result</returns>
        public async Task<IMC2RetParam> PerformUnaidedGainMeasurement(TSignalType signalType, InputLevel inputLevel, int inputLevelInDb)
        {
            // Stored first, because NeedsMonauralSweep and SetMeasurementConditions read these
            // fields.
            _SignalType = signalType;
            _TestInputLevel = inputLevel;
            _TestInputLevelInDb = inputLevelInDb;
            // With white noise on both ears the first sweep targets the right ear, and
            // OnMeasurementEnded switches to the left one.
            if (NeedsMonauralSweep()) { _MonauralSweepEarSide = EarSide.Right; }
            var result = await ExecuteUnaidedResponseMeasurement();
            if (result != IMC2RetParam.OcerOk && result != IMC2RetParam.OcerNotSupported)
            {
                await ExecuteResponseReceivedTimerElapsed();
            }
            else
            {
                // On a successful start the earlier unaided curve and every curve derived from it
                // are cleared, while calibration is kept. New data is stored when the sweep ends.
                ClearCurveData(AutoRemCurveType.UnaidedGain, AutoRemCurveType.InsertionGain, AutoRemCurveType.AidedGain, AutoRemCurveType.Target);
            }
            return result;
        }

        /// <summary>Performs the match to target.</summary>
        /// <param name="signalType">Type of the signal.</param>
        /// <param name="inputLevel">The input level.</param>
        /// <param name="inputLevelInDb">The input level in database.</param>
        /// <returns>Execution result</returns>
        public async Task<IMC2RetParam> PerformAutoRem(TSignalType signalType, InputLevel inputLevel, int inputLevelInDb, IRemProgram leftRemProgram,
            IRemProgram rightRemProgram, bool isOpenFitting)
        {
            // Stores the run parameters for the handlers that react to later events. The programs
            // stay set after the run for range checks and gain limits.
            _SignalType = signalType;
            _TestInputLevel = inputLevel;
            _TestInputLevelInDb = inputLevelInDb;
            _LeftRemProgram = leftRemProgram;
            _RightRemProgram = rightRemProgram;
            _IsOpenFitting = isOpenFitting;
            if (NeedsMonauralSweep()) { _MonauralSweepEarSide = EarSide.Right; }
            // ExecuteAutoRemAsync resets the gains and starts the first aided sweep. Later sweeps
            // are started from OnMeasurementEnded, not from here.
            var result = await ExecuteAutoRemAsync().ConfigureAwait(false);
            if (result != IMC2RetParam.OcerOk && result != IMC2RetParam.OcerNotSupported)
            {
                await ExecuteResponseReceivedTimerElapsed();
            }
            return result;
        }

        /// <summary>Performs the insertion gain measurement.</summary>
        /// <param name="signalType">Type of the signal.</param>
        /// <param name="inputLevel">The input level.</param>
        /// <param name="inputLevelInDb">The input level in database.</param>
        /// <returns>Execution result</returns>
        public async Task<IMC2RetParam> PerformInsertionGainMeasurement(TSignalType signalType, InputLevel inputLevel, int inputLevelInDb, IRemProgram leftRemProgram,
            IRemProgram rightRemProgram, bool isOpenFitting)
        {
            _SignalType = signalType;
            _TestInputLevel = inputLevel;
            _TestInputLevelInDb = inputLevelInDb;
            _LeftRemProgram = leftRemProgram;
            _RightRemProgram = rightRemProgram;
            _IsOpenFitting = isOpenFitting;
            if (NeedsMonauralSweep()) { _MonauralSweepEarSide = EarSide.Right; }
            // Set before starting, because ExecuteAidedResponseMeasurement does not set the state.
            // NotifyRemStarted needs it to raise ReigMeasurementStarted, and packet routing needs
            // it to fill the aided curves.
            _CurrentRemState = RemState.Reiring;
            var result = await ExecuteAidedResponseMeasurement();
            if (result != IMC2RetParam.OcerOk && result != IMC2RetParam.OcerNotSupported)
            {
                await ExecuteResponseReceivedTimerElapsed();
            }
            return result;
        }

        /// <summary>Gets the curves.</summary>
        /// <param name="side">EarSide</param>
        /// <returns>the curves specified by side</returns>
        public CurveCollection GetCurves(EarSide side)
        {
            // Returns a new CurveCollection over all stored curves of one ear. Both, None and any
            // other side give null.
            CurveCollection curveCollection = null;
            switch (side)
            {
                case EarSide.Right:
                    {
                        var curves = RightStoredCurves?.GetAllCurves();
                        if (curves != null)
                        {
                            curveCollection = new CurveCollection(curves);
                        }
                        break;
                    }
                case EarSide.Left:
                    {
                        var curves = LeftStoredCurves?.GetAllCurves();
                        if (curves != null)
                        {
                            curveCollection = new CurveCollection(curves);
                        }
                        break;
                    }
            }
            return curveCollection;
        }

        /// <summary>Gets the unaided gain</summary>
        /// <returns>
        ///   <br /></returns>
        public DomainCurve GetUnaidedGainCurve(EarSide side, UnaidedGainType? unaidedGainType = null)
        {
            DomainCurve curve = null;
            // A type passed by the caller wins; otherwise the UnaidedGainType property is used.
            unaidedGainType ??= UnaidedGainType;

            if (side == EarSide.Right)
            {
                // Predicted picks the predicted curve; every other value, including Undefined,
                // picks the measured one. Sides other than Right and Left return null.
                curve = unaidedGainType == UnaidedGainType.Predicted ? RightStoredCurves.PredictedUnaidedGainCurve : RightStoredCurves.UnaidedGainCurve;
            }
            else if (side == EarSide.Left)
            {
                curve = unaidedGainType == UnaidedGainType.Predicted ? LeftStoredCurves.PredictedUnaidedGainCurve : LeftStoredCurves.UnaidedGainCurve;
            }
            return curve;
        }

        /// <summary>Determines whether this instance has unaided gain curve.</summary>
        /// <returns>true if the unaided gain curve exists</returns>
        public bool HasUnaidedGainCurve()
        {
            // True if either ear has an unaided curve of the configured type, whatever EarSide is.
            // Predicted tests the curve properties for null, Measured uses DoesCurveExist, and
            // Undefined or other values give false.
            var result = false;
            switch (UnaidedGainType)
            {
                case UnaidedGainType.Predicted:
                    result = RightStoredCurves.PredictedUnaidedGainCurve != null
                             || LeftStoredCurves.PredictedUnaidedGainCurve != null;
                    break;

                case UnaidedGainType.Measured:
                    result = (RightStoredCurves?.DoesCurveExist(AutoRemCurveType.UnaidedGain) ?? false)
                             || (LeftStoredCurves?.DoesCurveExist(AutoRemCurveType.UnaidedGain) ?? false);
                    break;
                case UnaidedGainType.Undefined:
                    result = false;
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>Stops the rem module.</summary>
        /// <returns>ExecuteResult</returns>
        public async Task<bool> StopRemModule()
        {
            // Returns false without sending anything before the device is initialized. On success
            // the state becomes Idle and the started flag is cleared, but _IsDeviceInitialized
            // stays true.
            var result = false;
            if (_IsDeviceInitialized)
            {
                _Logger.Log($"Stopping REM module.", Category.Info);
                result = await _RemHostNoah.StopRemModule();
                if (result)
                {
                    _CurrentRemState = RemState.Idle;
                    _IsRemModuleStarted = false;
                }
                _Logger.Log($"Rem Module stopped: Result={result}");
            }
            return result;
        }

        /// <summary>Cancels the current REM operation.</summary>
        /// <returns>ExecuteResult</returns>
        public async Task<IMC2RetParam> CancelCurrentRemOperation(bool clearRemOffsets = true)
        {
            // Returns OcerError and does nothing before initialization. Otherwise it marks the run
            // cancelled so late data and end events are ignored, blocks any follow-up sweep, stops
            // the device, resets the instrument gains after aided runs, then discards partial
            // curves and raises the matching cancelled event.
            IMC2RetParam result = IMC2RetParam.OcerError;
            if (_IsDeviceInitialized)
            {
                _IsCancelled = true;
                // 3 + 1 = 4, so the pass check in OnMeasurementEnded fails even if an end event
                // slips in after the cancel.
                _ReirSweepPass = MAX_REIR_SWEEPS + 1;
                // Cleared so a later run does not start on the left half of a split it never
                // began.
                _MonauralSweepEarSide = EarSide.None;
                // Calibration uses the tube-calibration stop type and every other state stops
                // immediately. StopMeasurement also stops the timer and joins the drain thread.
                result = await StopMeasurement(_CurrentRemState == RemState.Calibrating
                    ? StopMeasurementType.StopTubeCalibration //ProbeTube
                    : StopMeasurementType.Immediately); //AudioTestLab

                if (result != IMC2RetParam.OcerOk)
                {
                    _Logger.Log("Rem service failed to stop measuring");
                    // The device refused to stop, so the cancelled flag is cleared again and later
                    // data and end events are still handled. The cancelled event and the move to
                    // Idle below still happen.
                    _IsCancelled = false;
                }

                // Only aided runs change instrument gains, so only they are reset. clearRemOffsets
                // is passed through to SetInstrumentGains.
                if (_CurrentRemState == RemState.Reiring
                    || _CurrentRemState == RemState.AutoRemReiring)
                {
                    await ResetInstrumentToInitialGains(clearRemOffsets);
                }

                NotifyRemCancelled();
                _Logger.Log($"Rem Operation canceled.", Category.Info);
            }
            else
            {
                _Logger.Log("Trying to cancel REM Operation when REM device was not initialized:", Category.Warning);
            }

            return result;
        }

        /// <summary>Prepares the device.</summary>
        /// <returns>IMC2RetParam</returns>
        public async Task<IMC2RetParam> PrepareDevice()
        {
            // Acts only once per start. It selects protocol 2, then sends PrepareSystem with no
            // device UI, repeating while the device answers that a test is running.
            // _IsRemModuleStarted records whether the final answer was OcerOk. The device counts
            // as initialized only later, when OnPrepareSystemEnded sees the matching event.
            IMC2RetParam result = IMC2RetParam.OcerOk;
            if (!_IsRemModuleStarted && !_IsDeviceInitialized)
            {
                SharedLib.Models.IMCServerCommand imcServerCommand;
                SharedLib.Models.IMCServerCommand getProtocolNoResult = await _ImcApi.SetProtocolNumber(IMC2CmdParamProtocolNo.Protocol2);
                imcServerCommand = getProtocolNoResult;

                result = (IMC2RetParam)imcServerCommand.Result;
                if (result == IMC2RetParam.OcerOk)
                {
                    var ps = new PrepareSystem
                    {
                        SubSystem = SubSystemPrepareSystem.RealEar,
                        UIStatus = ShowModePrepareSystem.NoUI
                    };
                    var stopwatch = Stopwatch.StartNew();
                    do
                    {
                        SharedLib.Models.IMCServerCommand prepareSystemResult = await _ImcApi.PrepareSystem(ps);
                        imcServerCommand = prepareSystemResult;
                        result = (IMC2RetParam)imcServerCommand.Result;
                        if (result == IMC2RetParam.OcerRunning)
                        {
                            //since the test is failing due to a currently running test then we'll cancel all incase leftover tests got stuck
                            await _ImcApi.StopMeasurement(StopMeasurementType.Immediately);
                        }

                        // Checked after each attempt. After 10000 ms the loop gives up with the
                        // last result, except with the compliance tester, which keeps retrying as
                        // long as the device reports running.
                        if (stopwatch.ElapsedMilliseconds >= 10000 && !IsIMC2ComplianceTester())
                        {
                            _Logger.Log($"PrepareSystem takes more than {stopwatch.ElapsedMilliseconds} ms.", Category.Warning);
                            break;
                        }
                    }
                    while (result == IMC2RetParam.OcerRunning);
                    stopwatch.Stop();
                    _Logger.Log($"REM PrepareSystem result= {result}:", Category.Info);
                }
                else
                {
                    _Logger.Log($"SetProtocolNumber failed: SetProtocolNumber result= {result}:", Category.Warning);
                }

                // Any result other than OcerOk, including running after the timeout, leaves the
                // module not started, so a later call tries again.
                _IsRemModuleStarted = (result == IMC2RetParam.OcerOk);
            }

            return result;
        }

        /// <summary>
        /// Chooses the measurement calibration mode. The compliance tester gets OcerRunning, which
        /// callers accept because they only reject OcerError. One host module skips the command,
        /// with a 5 s pause during tube calibration. Other modules request ClosedREM and fall back
        /// to OpenREM when the device answers OcerOther or OcerCalibrationMissing.
        /// </summary>
        public async Task<IMC2RetParam> SetMeasumentMode()
        {
            IMC2RetParam result = IMC2RetParam.OcerError;
            if (IsIMC2ComplianceTester()) { result = IMC2RetParam.OcerRunning; }
            else
            {
                /* DOC!
                 * -Hearing Aid Preparation
                   One signals the start of Hearing Aid preparation
                   Disable the acoustic control
                   Disable the drivers in the hearing aid and in the ear simulator
                   Drive the manipulator to reed neutral position
                   The volume control is set to zero or the drivers are set to zero if volume control is not supported
                   The hearing aid is set to the to the same setting as during the unaided measurement
                   The hearing aid is set to the same setting as during the acoustic control

                -IEC 652 Occlusion effect
                   One signals the start of Hearing Aid occlusion measurement
                   Enable the acoustic control
                   Disable the drivers in the hearing aid and in the ear simulator
                   Drive the manipulator in pulsating fashion in order to produce pitches and  make the acoustic control fail. Previous recordings show a switch frequency  of 0.3 Hz

                   One the countstatus confirms that the measurement is ready (count = 0) the system is reset:
                   Enable the acoustic control
                   Disable the drivers in the hearing aid and in the ear simulator
                   Drive the manipulator to reed neutral position
                   The volume control is set to zero or the drivers are set to zero if volume control is not supported
                 * -Hearing Aid Control
                 - Enable
                   Disable the drivers in the hearing aid and in the ear simulator
                   Ensure that the hearing aid works in same mode as during the unaided measurement
                   Enable the acoustic control
                 - Disable
                   Reposition the drivers
                   Disable the drivers in the hearing aid and in the ear simulator
                   Drive the manipulator to reed neutral position
                   The volume control is set to zero or the drivers are set to zero if volume control is not supported
                 *
                 */
                if (_RemHostNoah.GetModuleName() == "Maestro")
                {
                    if (_IsTubeCalibrating)
                    {
                        //delay to enable the maestro calibration that failed twice due to incorrect tubing, give the new correct tubing 5 seconds
                        await Task.Delay(5000);
                    }
                    _Logger.Log("Maestro is running. Skipping SetMeasurementMode.", Category.Warning);
                    result = IMC2RetParam.OcerOk;
                }
                else
                {
                    // Stored in the public property, so callers can read which mode was requested
                    // last.
                    MeasurementCalibrationMode = TMeasurementCalibrationMode.ClosedREM;

                    SharedLib.Models.IMCServerCommand imcServerCommand;
                    do
                    {
                        SharedLib.Models.IMCServerCommand setMeasurementMode = await _ImcApi.SetMeasurementMode(MeasurementCalibrationMode);
                        imcServerCommand = setMeasurementMode;
                        // A running reply is answered with an immediate stop, and the stop's
                        // result becomes the value the loop condition tests.
                        result = (IMC2RetParam)imcServerCommand.Result;
                        // IMC2 Does not handle this error well, so we call for a cancel and bypass this error until it is improved.
                        if (result == IMC2RetParam.OcerRunning)
                        {
                            SharedLib.Models.IMCServerCommand stopMeasurementResult = await _ImcApi.StopMeasurement(StopMeasurementType.Immediately);
                            imcServerCommand = stopMeasurementResult;
                            result = (IMC2RetParam)imcServerCommand.Result;
                        }
                    } while (result == IMC2RetParam.OcerRunning);

                    //IMC2 changed their behaviour causing the TestWitPreparation to fail as a valid command, so we attempt to run without the prep.
                    if (result == IMC2RetParam.OcerOther || result == IMC2RetParam.OcerCalibrationMissing)
                    {
                        // Second attempt with OpenREM, using the same running-and-stop loop. Its
                        // result is what callers see.
                        MeasurementCalibrationMode = TMeasurementCalibrationMode.OpenREM;
                        do
                        {
                            SharedLib.Models.IMCServerCommand setMeasurementMode = await _ImcApi.SetMeasurementMode(MeasurementCalibrationMode);
                            imcServerCommand = setMeasurementMode;
                            result = (IMC2RetParam)imcServerCommand.Result;
                            // IMC2 Does not handle this error well, so we call for a cancel and bypass this error until it is improved.
                            if (result == IMC2RetParam.OcerRunning)
                            {
                                SharedLib.Models.IMCServerCommand stopMeasurementResult = await _ImcApi.StopMeasurement(StopMeasurementType.Immediately);
                                imcServerCommand = stopMeasurementResult;
                                result = (IMC2RetParam)imcServerCommand.Result;
                            }
                        } while (result == IMC2RetParam.OcerRunning);
                    }

                    if (IsIMC2ComplianceTester()) { result = IMC2RetParam.OcerRunning; }
                    _Logger.Log($"REM SetMeasurementMode result = {result}:", Category.Info);
                }
            }

            return result;
        }

        /// <summary>
        /// For a binaural selection, true if either ear holds the curve. Right checks only the
        /// right ear, and any other single side checks the left ear. None returns false before any
        /// collection is read.
        /// </summary>
        public bool HasCurveData(AutoRemCurveType curveType)
        {
            var result = false;
            if(EarSide == EarSide.None) { return false; }
            if (EarSide.IsBinaural())
            {
                result = RightStoredCurves != null && RightStoredCurves.DoesCurveExist(curveType);
                result |= LeftStoredCurves != null && LeftStoredCurves.DoesCurveExist(curveType);
            }
            else if (EarSide == EarSide.Right)
            {
                result = RightStoredCurves?.DoesCurveExist(curveType) ?? false;
            }
            else
            {
                result = LeftStoredCurves?.DoesCurveExist(curveType) ?? false;
            }
            return result;
        }

        /// <summary>
        /// Clears the given curve types only on the ears included in EarSide, so with EarSide None
        /// nothing is cleared.
        /// </summary>
        public void ClearCurveData(params AutoRemCurveType[] curveTypes)
        {
            if (EarSide.ContainsSide(EarSide.Right))
            {
                RightStoredCurves?.ClearCurves(curveTypes);
            }
            if (EarSide.ContainsSide(EarSide.Left))
            {
                LeftStoredCurves?.ClearCurves(curveTypes);
            }
        }

        /// <summary>
        /// Same as the overload above, but limited to curves stored for the given input level.
        /// </summary>
        public void ClearCurveData(InputLevel inputLevel, params AutoRemCurveType[] curveTypes)
        {
            if (EarSide.ContainsSide(EarSide.Right))
            {
                RightStoredCurves?.ClearCurves(inputLevel, curveTypes);
            }
            if (EarSide.ContainsSide(EarSide.Left))
            {
                LeftStoredCurves?.ClearCurves(inputLevel, curveTypes);
            }
        }

        /// <summary>
        /// Detects the compliance tester module by exact name or by module id. Either match turns
        /// on the shortcuts in this class: forced results, immediate storing on end, and the early
        /// start event in ExecuteTubeCalibration.
        /// </summary>
        public bool IsIMC2ComplianceTester()
        {
            return _ImcWrapper?.ImcModule?.Name == "IMC Client Compliance Tester Module" || _ImcWrapper?.ImcModule?.ModuleId == 65838;
        }

        /// <summary>
        /// Blocks through the Await extension on the asynchronous teardown.
        /// </summary>
        public void Dispose()
        {
            DisposeAsync().Await();
        }

        private async Task DisposeAsync()
        {
            // The direct cast requires the wrapper to implement IModuleApiWrapperBase. A null
            // wrapper awaits a completed task instead. The wrapper is disposed before the listener
            // is detached.
            await (((IModuleApiWrapperBase)_ImcWrapper)?.Dispose() ?? Task.CompletedTask);
            await DetachEvents();
            // Joined after detaching, so no new packets are queued while the last pass finishes.
            StopDataReadyThread();
            _CommandTimeoutTimer?.Dispose();
            _Logger.Log($"RemBridge DisposedAsync.");
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Shared failure path for timeouts and failed starts. It reports MeasurementAborted for
        /// the current side and returns the cancel task. Before initialization the cancel does
        /// nothing, so only the error and the log entry happen.
        /// </summary>
        private Task ExecuteResponseReceivedTimerElapsed()
        {
            _IsRecievingDataReady = false;
            RemError?.Invoke(this, new RemErrorEventArgs(EarSide, new ErrorInfo { ErrorType = IMCErrorType.MeasurementAborted }));
            _Logger.Log("Timeout error in REM.", Category.Warning);
            return CancelCurrentRemOperation(true);
        }

        /// <summary>Executes the probe tube calibration.</summary>
        /// <returns>IMC2RetParam</returns>
        private async Task<IMC2RetParam> ExecuteTubeCalibration()
        {
            // Returns OcerError without doing anything while the drain thread still runs.
            // Otherwise it clears the cancel flag and stale packets, sets the measurement mode and
            // sends the probe-tube calibration for the selected side with no device UI.
            var commandResult = IMC2RetParam.OcerError;
            if (!_IsDataReadyThreadWorking)
            {
                _IsCancelled = false;
                // Stale packets from an earlier run are dropped so they are not counted as
                // calibration data.
                lock (_DataReadyLock)
                {
                    _RawDataReady.Clear();
                }
                _WorkingDataReady.Clear();

                var setMeasurementMode = await SetMeasumentMode();
                commandResult = setMeasurementMode;
                // Calibration also proceeds with the tester's OcerRunning mode result, so the
                // tester is named explicitly here.
                if (commandResult != IMC2RetParam.OcerError || IsIMC2ComplianceTester())
                {
                    var probeCalibrationParameters = new ProbeCalibration
                    {
                        Side = EarSide.ToTSide(),
                        UIStatus = ShowMode.NoUI
                    };

                    if (IsIMC2ComplianceTester())
                    {
                        // With the tester, the state and start event are set before the command is
                        // sent.
                        _CurrentRemState = RemState.Calibrating;
                        NotifyRemStarted();
                    }

                    SharedLib.Models.IMCServerCommand performProbeTubeCalibrationResult = await _ImcApi.PerformProbeTubeCalibration(probeCalibrationParameters);
                    SharedLib.Models.IMCServerCommand imcServerCommand = performProbeTubeCalibrationResult;
                    commandResult = (IMC2RetParam)imcServerCommand.Result;
                    // The start event fires on success outside the tester, or during retries for
                    // one host module whatever the command returned.
                    if ((commandResult == IMC2RetParam.OcerOk && !IsIMC2ComplianceTester()) ||
                        (_IsWaitingProbeTube && (_RemHostNoah.GetModuleName() == "MedRx Studio")))
                    {
                        _CurrentRemState = RemState.Calibrating;
                        NotifyRemStarted();
                    }
                }
            }
            return commandResult;
        }

        private async Task<IMC2RetParam> ExecuteUnaidedResponseMeasurement()
        {
            // Same start guard and reset as the other Execute methods. It then resets the
            // instrument to initial gains without checking the result, sets unaided-response
            // conditions with signal duration 8, and starts at curve index 0. OcerOther from the
            // conditions command counts as success.
            var commandResult = IMC2RetParam.OcerError;
            if (!_IsDataReadyThreadWorking)
            {
                _IsCancelled = false;
                lock (_DataReadyLock)
                {
                    _RawDataReady.Clear();
                }
                _WorkingDataReady.Clear();

                var setMeasurementMode = await SetMeasumentMode();
                commandResult = setMeasurementMode;
                if (commandResult != IMC2RetParam.OcerError)
                {
                    await ResetInstrumentToInitialGains();
                    MeasurementConditions measurementConditions = SetMeasurementConditions(TMeasurementIdentification.UnaidedResponse, 8);
                    SharedLib.Models.IMCServerCommand setMeasurementConditionsResult = await _ImcApi.SetMeasurementConditions(measurementConditions);
                    SharedLib.Models.IMCServerCommand imcServerCommand = setMeasurementConditionsResult;
                    commandResult = (IMC2RetParam)imcServerCommand.Result;
                    if (commandResult == IMC2RetParam.OcerOk || commandResult == IMC2RetParam.OcerOther)
                    {
                        IMC2RetParam startMeasurementResult = await StartMeasurement(0);
                        commandResult = startMeasurementResult;
                        if (commandResult == IMC2RetParam.OcerOk)
                        {
                            // State is set only after a successful start, and before
                            // NotifyRemStarted, which raises ReugMeasurementStarted based on it.
                            _CurrentRemState = RemState.Reuring;
                            NotifyRemStarted();
                        }
                    }
                }
            }
            return commandResult;
        }

        private async Task<IMC2RetParam> ExecuteAidedResponseMeasurement()
        {
            // Sets aided-response conditions with signal duration 14, sends the targets for the
            // test level and starts at that level's curve index. It does not set _CurrentRemState,
            // so callers must set Reiring or AutoRemReiring first.
            var commandResult = IMC2RetParam.OcerError;
            if (!_IsDataReadyThreadWorking)
            {
                _IsCancelled = false;
                lock (_DataReadyLock)
                {
                    _RawDataReady.Clear();
                }
                _WorkingDataReady.Clear();

                var setMeasurementMode = await SetMeasumentMode();
                commandResult = setMeasurementMode;
                if (commandResult != IMC2RetParam.OcerError)
                {
                    MeasurementConditions measurementConditions = SetMeasurementConditions(TMeasurementIdentification.AidedResponse, 14);
                    SharedLib.Models.IMCServerCommand imcServerCommand = await _ImcApi.SetMeasurementConditions(measurementConditions);
                    SharedLib.Models.IMCServerCommand setMeasurementConditionsResult = imcServerCommand;
                    commandResult = (IMC2RetParam)setMeasurementConditionsResult.Result;
                    if (commandResult == IMC2RetParam.OcerOk || commandResult == IMC2RetParam.OcerOther)
                    {
                        var decibelLevelCurveIndex = GetDecibelLevelCurveIndex(_TestInputLevel);
                        // The result of SetTargets is not checked; the measurement starts even if
                        // the targets were rejected.
                        await SetTargets(_TestInputLevel);
                        IMC2RetParam startMeasurementResult = await StartMeasurement(decibelLevelCurveIndex);
                        commandResult = startMeasurementResult;
                        if (commandResult == IMC2RetParam.OcerOk)
                        {
                            NotifyRemStarted();
                        }
                    }
                }
            }

            return commandResult;
        }

        /// <summary>Executes the aided response measurement.</summary>
        /// <returns>IMC2RetParam</returns>
        private async Task<IMC2RetParam> ExecuteAutoRemAsync()
        {
            // Resets gains first, clearing REM offsets only for the Medium level. If the reset
            // returns false, nothing starts and OcerError is returned.
            var commandResult = IMC2RetParam.OcerError;
            var resetInstrumentToInitialGainsResult = await ResetInstrumentToInitialGains(_TestInputLevel == InputLevel.Medium).ConfigureAwait(false);
            if (resetInstrumentToInitialGainsResult)
            {
                // Restarting at 0 makes NotifyRemStarted raise AutoRemReigStarted for this first
                // sweep only, and gives the run the full pass budget.
                _ReirSweepPass = 0;
                _CurrentRemState = RemState.AutoRemReiring;
                commandResult = await ExecuteAidedResponseMeasurement();
            }

            return commandResult;
        }

        /// <summary>Starts the measurement.</summary>
        /// <param name="curveIndex">Index of the curve.0 UREAG, REIG.REIR 1-3 IEC SPLs</param>
        /// <returns>Return result of the start operation.</returns>
        private async Task<IMC2RetParam> StartMeasurement(int curveIndex)
        {
            // Starts the sweep for the given curve index.
            SharedLib.Models.IMCServerCommand imcServerCommand;
            SharedLib.Models.IMCServerCommand startMeasurementResult = await _ImcApi.StartMeasurement(curveIndex);
            imcServerCommand = startMeasurementResult;
            IMC2RetParam commandResult = (IMC2RetParam)imcServerCommand.Result;

            // If the IMC Attempts to do a Noah prep while an inproper call is made to Maestro, the Measurement config is set to test and retried
            // Accounts for issues with Rayo and IMC
            if (commandResult == IMC2RetParam.OcerNotSupported)
            {
                SharedLib.Models.IMCServerCommand setMeasurementModeResult = await _ImcApi.SetMeasurementMode(TMeasurementCalibrationMode.OpenREM);
                imcServerCommand = setMeasurementModeResult;
                commandResult = (IMC2RetParam)imcServerCommand.Result;
                SharedLib.Models.IMCServerCommand startMeasurementAgainResult = await _ImcApi.StartMeasurement(curveIndex);
                imcServerCommand = startMeasurementAgainResult;
                commandResult = (IMC2RetParam)imcServerCommand.Result;
            }

            return commandResult;
        }

        private async Task<IMC2RetParam> StopMeasurement(StopMeasurementType stopMeasurementType = StopMeasurementType.Immediately)
        {
            // Stops the timer and joins the drain thread before the stop command, so no packet is
            // processed while the device stops. Packets still queued stay in _RawDataReady until
            // the next Execute clears them.
            _CommandTimeoutTimer.Stop();
            StopDataReadyThread();
            SharedLib.Models.IMCServerCommand imcServerCommand;
            SharedLib.Models.IMCServerCommand stopMeasurementResult = await _ImcApi.StopMeasurement(stopMeasurementType);
            imcServerCommand = stopMeasurementResult;
            return (IMC2RetParam)imcServerCommand.Result;
        }

        /// <summary>
        /// Turns one packet into a curve at the test level and routes it by side and state;
        /// Binaural packets feed both ears. Calibration and unaided packets replace the working
        /// curve. Aided packets replace the aided gain, store it as REAG, and derive the aided
        /// response for Normal targets or the insertion gain otherwise. A null curve skips routing,
        /// but the data-ready event still fires.
        /// </summary>
        private void PopulateCurveFromMeasurement(DataReady dataReady)
        {
            var domainCurve = ImcUtility.MeasurementPointsToDomainCurve(dataReady.Data?.ToList(), _TestInputLevelInDb);

            if (domainCurve != null)
            {
                domainCurve.SoundInputLevel = _TestInputLevel;
                if ((dataReady.Side == TSide.Right) || (dataReady.Side == TSide.Binaural))
                {
                    switch (_CurrentRemState)
                    {
                        case RemState.Calibrating:
                            _RightWorkingCurve = domainCurve;
                            break;
                        case RemState.Reuring:
                            _RightWorkingCurve = domainCurve;
                            break;
                        case RemState.Reiring:
                        case RemState.AutoRemReiring:
                            _RightAidedGain = domainCurve;
                            // Stores the clone returned by the RightAidedGain getter, keyed by the
                            // curve's level.
                            _RightStoredCurves.SetMeasurementCurve(_RightAidedGain.SoundInputLevel, RightAidedGain, TargetTypes.REAG);
                            if (SelectedTargetType == TargetTypes.Normal)
                            {
                                // Called with the packet's side, so a Binaural packet computes
                                // both ears here and again in the left branch below.
                                CalculateAidedResponseCurve(dataReady.Side);
                            }
                            else
                            {
                                // For REAG targets this does nothing, because
                                // CalculateInsertionGainCurve acts only for REIG.
                                CalculateInsertionGainCurve(dataReady.Side);
                            }
                            break;
                    }
                }

                if ((dataReady.Side == TSide.Left) || (dataReady.Side == TSide.Binaural))
                {
                    switch (_CurrentRemState)
                    {
                        case RemState.Calibrating:
                            _LeftWorkingCurve = domainCurve;
                            break;
                        case RemState.Reuring:
                            _LeftWorkingCurve = domainCurve;
                            break;
                        case RemState.Reiring:
                        case RemState.AutoRemReiring:
                            _LeftAidedGain = domainCurve;
                            _LeftStoredCurves.SetMeasurementCurve(_LeftAidedGain.SoundInputLevel, LeftAidedGain, TargetTypes.REAG);
                            if (SelectedTargetType == TargetTypes.Normal)
                            {
                                CalculateAidedResponseCurve(dataReady.Side);
                            }
                            else
                            {
                                CalculateInsertionGainCurve(dataReady.Side);
                            }
                            break;
                    }
                }
            }

            NotifyRemDataReady(dataReady);
        }

        /// <summary>
        /// Builds the aided response by cloning the aided gain and adding, at each frequency, the
        /// input level in dB plus the speech-weighted noise offset when one exists. Example: if the
        /// level converts to 65 dB, a 20 dB gain point with a 3 dB offset becomes 88, and without
        /// an offset curve it becomes 85.
        /// </summary>
        private void CalculateAidedResponseCurve(TSide side)
        {
            //Changed to stop using offsets from the programs, instead using teh speech weighted noise output offsets as per ticket 2GF-11776
            if (side == TSide.Binaural || side == TSide.Right)
            {
                _RightAidedResponse = (DomainCurve)_RightAidedGain.Clone();
                // The offset is chosen by the right program's algorithm package and the current
                // test level. A null entry means only the input level is added.
                var speechWeightedNoiseOutputOffsetCurve = _RemProgramHandler.SpeechWeightedNoiseOutputOffsets[GetAlgoPackage(_RightRemProgram).GetValueOrDefault()]?.GetCurveByInputLevel(_TestInputLevel) as DomainCurve;

                // Convert target input level to target intensity.
                var abInputLevelDecibel = _RemProgramHandler.InputLevelToDecibels(_RightAidedResponse.SoundInputLevel);

                //Normalize Aided Response to the input level
                foreach (IPoint pointSet in _RightAidedResponse.CurvePoints)
                {
                    // The offset curve is indexed by each point's frequency.
                    pointSet.Intensity += speechWeightedNoiseOutputOffsetCurve != null ? abInputLevelDecibel + speechWeightedNoiseOutputOffsetCurve[pointSet.Frequency] : abInputLevelDecibel;
                }
                // Stored as the Normal target type, through the getter's clone.
                _RightStoredCurves.SetMeasurementCurve(_RightAidedResponse.SoundInputLevel, RightAidedResponse, TargetTypes.Normal);
            }

            if (side == TSide.Binaural || side == TSide.Left)
            {

                _LeftAidedResponse = (DomainCurve)_LeftAidedGain.Clone();
                var speechWeightedNoiseOutputOffsetCurve = _RemProgramHandler.SpeechWeightedNoiseOutputOffsets[GetAlgoPackage(_LeftRemProgram).GetValueOrDefault()]?.GetCurveByInputLevel(_TestInputLevel) as DomainCurve;

                // Convert target input level to target intensity.
                var abInputLevelDecibel = _RemProgramHandler.InputLevelToDecibels(_LeftAidedResponse.SoundInputLevel);

                //Normalize Aided Response to the input level
                foreach (IPoint pointSet in _LeftAidedResponse.CurvePoints)
                {
                    pointSet.Intensity += speechWeightedNoiseOutputOffsetCurve != null ? abInputLevelDecibel + speechWeightedNoiseOutputOffsetCurve[pointSet.Frequency] : abInputLevelDecibel;
                }
                _LeftStoredCurves.SetMeasurementCurve(_LeftAidedResponse.SoundInputLevel, LeftAidedResponse, TargetTypes.Normal);
            }
        }

        /// <summary>
        /// Acts only for REIG targets. The aided gain is cloned and the unaided curve of the type
        /// chosen by UnaidedGainType is subtracted, then the result is stored under REIG for the
        /// side or sides the packet covers.
        /// </summary>
        private void CalculateInsertionGainCurve(TSide side)
        {
            if (SelectedTargetType == TargetTypes.REIG)
            {
                if (side == TSide.Binaural || side == TSide.Right)
                {
                    _RightInsertionGain = (DomainCurve)_RightAidedGain.Clone();
                    _RightInsertionGain.Subtract(GetUnaidedGainCurve(EarSide.Right));
                    _RightStoredCurves.SetMeasurementCurve(_RightInsertionGain.SoundInputLevel, RightInsertionGain, TargetTypes.REIG);
                }

                if (side == TSide.Binaural || side == TSide.Left)
                {
                    _LeftInsertionGain = (DomainCurve)_LeftAidedGain.Clone();
                    _LeftInsertionGain.Subtract(GetUnaidedGainCurve(EarSide.Left));
                    _LeftStoredCurves.SetMeasurementCurve(_LeftInsertionGain.SoundInputLevel, LeftInsertionGain, TargetTypes.REIG);
                }
            }
        }

        /// <summary>
        /// Arms the timeout and restarts the drain thread on every start, including the second half
        /// of a split sweep. A started event is raised only for the first half or an unsplit run.
        /// Match-to-target raises its event only on pass 0, and calibration retries of one host
        /// module stay silent.
        /// </summary>
        private void NotifyRemStarted()
        {
            // Armed here and stopped by the first packet, so it only measures the wait for data to
            // begin.
            _CommandTimeoutTimer.Reset();
            StartDataReadyThread();
            var needsMonauralSweep = NeedsMonauralSweep();
            if (!needsMonauralSweep || (needsMonauralSweep && _MonauralSweepEarSide == EarSide.Right))
            {
                switch (_CurrentRemState)
                {
                    case RemState.Calibrating:
                        if ((_RemHostNoah.GetModuleName() != "MedRx Studio") || !_IsWaitingProbeTube)
                        {
                            CalibrationStarted?.Invoke(this, EventArgs.Empty);
                        }
                        break;
                    case RemState.Reuring:
                        ReugMeasurementStarted?.Invoke(this, EventArgs.Empty);
                        break;
                    case RemState.Reiring:
                        ReigMeasurementStarted?.Invoke(this, EventArgs.Empty);
                        break;
                    case RemState.AutoRemReiring:
                        if (_ReirSweepPass == 0)
                        {
                            AutoRemReigStarted?.Invoke(this, EventArgs.Empty);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Publishes a curve for each packet, chosen by state. Calibration and unaided send a clone
        /// of the working curve, aided runs send the curve for SelectedTargetType. Binaural packets
        /// report the right ear. Nothing is sent after a cancel.
        /// </summary>
        private void NotifyRemDataReady(DataReady dataReady)
        {
            if (!_IsCancelled)
            {
                DomainCurve curve = null;
                RemOperationEventArgs e = null;
                switch (_CurrentRemState)
                {
                    case RemState.Calibrating:
                        curve = ((dataReady.Side == TSide.Left) ? _LeftWorkingCurve?.Clone() : _RightWorkingCurve?.Clone()) as DomainCurve;
                        e = new RemOperationEventArgs(curve, dataReady);
                        CalibrationDataReady?.Invoke(this, e);
                        break;

                    case RemState.Reuring:
                        curve = ((dataReady.Side == TSide.Left) ? _LeftWorkingCurve?.Clone() : _RightWorkingCurve?.Clone()) as DomainCurve;
                        e = new RemOperationEventArgs(curve, dataReady);
                        ReugDataReady?.Invoke(this, e);
                        break;

                    case RemState.Reiring:
                        curve = GetCurve((dataReady.Side == TSide.Left) ? EarSide.Left : EarSide.Right, SelectedTargetType);
                        e = new RemOperationEventArgs(curve, dataReady);
                        ReigDataReady?.Invoke(this, e);
                        break;
                    case RemState.AutoRemReiring:
                        curve = GetCurve((dataReady.Side == TSide.Left) ? EarSide.Left : EarSide.Right, SelectedTargetType);
                        e = new RemOperationEventArgs(curve, dataReady);
                        AutoRemReigDataReady?.Invoke(this, e);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the finished curves for the current state and raises the ended or completed
        /// event, then moves to Idle. For insertion-gain runs and completed match runs it also sets
        /// _IsQueueReady for PerformAllMeasurements. After a cancel it does nothing. A match run
        /// that is neither acceptable nor at the pass limit raises AutoRemReigEnded and stays in
        /// AutoRemReiring for the next sweep.
        /// </summary>
        private void NotifyRemFinished(DataReady dataReady)
        {
            if (!_IsCancelled)
            {
                // Joins the drain thread first, so the stored curves include every packet already
                // taken from the queue.
                StopDataReadyThread();
                RemFinishedOperationEventsArgs args = null;
                InputLevel inputLevel = InputLevel.Unknown;
                // Debug dump type: aided response for Normal targets, aided gain for any other
                // type.
                var autoremCurveType = SelectedTargetType == TargetTypes.Normal ? AutoRemCurveType.AidedResponse : AutoRemCurveType.AidedGain;
                switch (_CurrentRemState)
                {
                    case RemState.Calibrating:
                        StoreCalibrationCurves();
                        args = new RemFinishedOperationEventsArgs(
                            RightStoredCurves?.TubeCalibrationCurve,
                            LeftStoredCurves?.TubeCalibrationCurve);
                        //check for missing probe tube in medrix and the dataready has invalid data thus it should not trigger completion
                        if (((_RemHostNoah.GetModuleName() != "MedRx Studio")
                            || (!_IsWaitingProbeTube && (_ProbeTubeAttempt != 0) && !IsIdle))
                            || RightStoredCurves.DoesCurveExist(AutoRemCurveType.TubeCalibration)
                            || LeftStoredCurves.DoesCurveExist(AutoRemCurveType.TubeCalibration)
                            || _IsCancelled)
                        {
                            CalibrationEnded?.Invoke(this, args);
                            _CurrentRemState = RemState.Idle;
                        }
                        break;
                    case RemState.Reuring:
                        StoreUnaidedGainCurves();
                        // -1 marks the absence of a sweep pass in the debug entry's key.
                        SaveDebugCurvesToFile(AutoRemCurveType.UnaidedGain, RightStoredCurves?.UnaidedGainCurve, LeftStoredCurves?.UnaidedGainCurve, -1, _TestInputLevelInDb);
                        args = new RemFinishedOperationEventsArgs(
                            RightStoredCurves?.UnaidedGainCurve,
                            LeftStoredCurves?.UnaidedGainCurve);
                        ReugMeasurementEnded?.Invoke(this, args);
                        _CurrentRemState = RemState.Idle;
                        break;
                    case RemState.Reiring:
                        StoreMeasurementCurves();
                        // The predicted unaided curve is dumped as well when it took part in the
                        // insertion gain.
                        if (SelectedTargetType == TargetTypes.REIG && UnaidedGainType == UnaidedGainType.Predicted)
                        {
                            SaveDebugCurvesToFile(AutoRemCurveType.PredictedUnaidedGain, RightStoredCurves?.PredictedUnaidedGainCurve, LeftStoredCurves?.PredictedUnaidedGainCurve);
                        }
                        SaveDebugCurvesToFile(autoremCurveType, GetCurve(EarSide.Right, SelectedTargetType), GetCurve(EarSide.Left, SelectedTargetType), -1, _TestInputLevelInDb);
                        // Finished curves are looked up by the level converted back from
                        // _TestInputLevelInDb.
                        inputLevel = _RemProgramHandler.DecibelsToInputLevel(_TestInputLevelInDb);
                        args = new RemFinishedOperationEventsArgs(
                            RightStoredCurves?.GetMeasurementCurve(inputLevel, SelectedTargetType),
                            LeftStoredCurves?.GetMeasurementCurve(inputLevel, SelectedTargetType));
                        ReigMeasurementEnded?.Invoke(this, args);
                        _CurrentRemState = RemState.Idle;
                        _IsQueueReady = true;
                        break;
                    case RemState.AutoRemReiring:
                        StoreMeasurementCurves();
                        SaveDebugCurvesToFile(autoremCurveType, GetCurve(EarSide.Right, SelectedTargetType), GetCurve(EarSide.Left, SelectedTargetType), _ReirSweepPass, _TestInputLevelInDb);
                        inputLevel = _RemProgramHandler.DecibelsToInputLevel(_TestInputLevelInDb);
                        args = new RemFinishedOperationEventsArgs(
                            RightStoredCurves?.GetMeasurementCurve(inputLevel, SelectedTargetType),
                            LeftStoredCurves?.GetMeasurementCurve(inputLevel, SelectedTargetType),
                            IsAcceptableREIRCurve);
                        // Completion rule. Example: unacceptable ends at passes 1 and 2 raise
                        // AutoRemReigEnded, and the end at pass 3 raises AutoRemCompleted with the
                        // acceptable flag false in its args.
                        if (_ReirSweepPass >= MAX_REIR_SWEEPS || IsAcceptableREIRCurve)
                        {
                            if (SelectedTargetType == TargetTypes.REIG && UnaidedGainType == UnaidedGainType.Predicted)
                            {
                                SaveDebugCurvesToFile(AutoRemCurveType.PredictedUnaidedGain, RightStoredCurves?.PredictedUnaidedGainCurve, LeftStoredCurves?.PredictedUnaidedGainCurve);
                            }
                            AutoRemCompleted?.Invoke(this, args);
                            _CurrentRemState = RemState.Idle;
                            _IsQueueReady = true;
                        }
                        else
                        {
                            AutoRemReigEnded?.Invoke(this, args);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Discards the partial result of the cancelled operation. Calibration and unaided clear
        /// their curve type on the selected ears. Aided runs null the curve at the test level for
        /// the selected target type in both collections. The state always ends Idle.
        /// </summary>
        private void NotifyRemCancelled()
        {
            var inputLevel = InputLevel.Unknown;
            switch (_CurrentRemState)
            {
                case RemState.Calibrating:
                    ClearCurveData(AutoRemCurveType.TubeCalibration);
                    CalibrationCancelled?.Invoke(this, EventArgs.Empty);
                    break;

                case RemState.Reuring:
                    ClearCurveData(AutoRemCurveType.UnaidedGain);
                    ReugMeasurementCancelled?.Invoke(this, EventArgs.Empty);
                    break;

                case RemState.Reiring:
                    inputLevel = _RemProgramHandler.DecibelsToInputLevel(_TestInputLevelInDb);
                    if (RightStoredCurves != null)
                    {
                        RightStoredCurves.SetMeasurementCurve(inputLevel, null, SelectedTargetType);
                    }
                    if (LeftStoredCurves != null)
                    {
                        LeftStoredCurves.SetMeasurementCurve(inputLevel, null, SelectedTargetType);
                    }
                    ReigMeasurementCancelled?.Invoke(this, EventArgs.Empty);
                    break;

                case RemState.AutoRemReiring:
                    inputLevel = _RemProgramHandler.DecibelsToInputLevel(_TestInputLevelInDb);
                    if (RightStoredCurves != null)
                    {
                        RightStoredCurves.SetMeasurementCurve(inputLevel, null, SelectedTargetType);
                    }
                    if (LeftStoredCurves != null)
                    {
                        LeftStoredCurves.SetMeasurementCurve(inputLevel, null, SelectedTargetType);
                    }
                    AutoRemReigCancelled?.Invoke(this, EventArgs.Empty);
                    break;
            }
            _CurrentRemState = RemState.Idle;
        }

        /// <summary>Assigns the type of the curve.</summary>
        /// <param name="curve">The curve.</param>
        private void AssignCurveAttributes(IDomainCurve curve)
        {
            // Stamps the test level and a curve type taken from the state, changing the given
            // curve in place. Both aided states map to REAG, and Idle or any other state maps to
            // Unknown.
            if (curve != null)
            {
                curve.SoundInputLevel = _TestInputLevel;
                switch (_CurrentRemState)
                {
                    case RemState.Calibrating:
                        {
                            curve.CurveType = CurveType.TubeCorrection;
                            break;
                        }
                    case RemState.Reuring:
                        {
                            curve.CurveType = CurveType.REUG;
                            break;
                        }
                    case RemState.Reiring:
                        {
                            curve.CurveType = CurveType.REAG;
                            break;
                        }
                    case RemState.AutoRemReiring:
                        {
                            curve.CurveType = CurveType.REAG;
                            break;
                        }
                    default:
                        {
                            curve.CurveType = CurveType.Unknown;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Stores each ear included in the side. OnMeasurementEnded passes the side of the final
        /// packet.
        /// </summary>
        private void SaveCurves(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                SaveCurves(EarSide.Left, _LeftWorkingCurve, LeftStoredCurves);
            }
            if (side.ContainsSide(EarSide.Right))
            {
                SaveCurves(EarSide.Right, _RightWorkingCurve, RightStoredCurves);
            }
        }

        /// <summary>Saves the curves.</summary>
        /// <param name="side">EarSide - determines which curves collection object everything is set.</param>
        /// <param name="workingCurve">The working curve.</param>
        /// <param name="storedCurves">The stored curves to be set.</param>
        private void SaveCurves(EarSide side, DomainCurve workingCurve, AutoRemCurveCollection storedCurves)
        {
            // Calibration and unaided states store the working curve itself, without a copy, in
            // the tube or unaided slot. Aided states store the current target-type curve at the
            // test level. Other states store nothing.
            switch (_CurrentRemState)
            {
                case RemState.Calibrating:
                    AssignCurveAttributes(workingCurve);
                    if (side == EarSide.Left)
                    {
                        LeftStoredCurves.TubeCalibrationCurve = workingCurve;
                    }
                    else
                    {
                        RightStoredCurves.TubeCalibrationCurve = workingCurve;
                    }
                    break;
                case RemState.Reuring:
                    AssignCurveAttributes(workingCurve);
                    if (side == EarSide.Left)
                    {
                        LeftStoredCurves.UnaidedGainCurve = workingCurve;
                    }
                    else
                    {
                        RightStoredCurves.UnaidedGainCurve = workingCurve;
                    }
                    break;
                case RemState.Reiring:
                case RemState.AutoRemReiring:
                    {
                        var aidedCurve = GetCurve(side, SelectedTargetType);
                        AssignCurveAttributes(aidedCurve);
                        storedCurves.SetMeasurementCurve(_TestInputLevel, aidedCurve, SelectedTargetType);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the getter's clone for one ear. A side that is not single or an unlisted target
        /// type gives null.
        /// </summary>
        private DomainCurve GetCurve(EarSide side, TargetTypes measurementType)
        {
            switch (measurementType)
            {
                case TargetTypes.REIG:
                    if (side.IsMonaural())
                    {
                        return side == EarSide.Right ? RightInsertionGain : LeftInsertionGain;
                    }
                    break;
                case TargetTypes.REAG:
                    if (side.IsMonaural())
                    {
                        return side == EarSide.Right ? RightAidedGain : LeftAidedGain;
                    }
                    break;
                case TargetTypes.Normal:
                    if (side.IsMonaural())
                    {
                        return side == EarSide.Right ? RightAidedResponse : LeftAidedResponse;
                    }
                    break;
            }
            return null;
        }

        private void StoreCalibrationCurves()
        {
            if (RightStoredCurves != null)
            {
                AssignCurveAttributes(_RightWorkingCurve);
                // A working curve without points is stored as null rather than as an empty curve.
                RightStoredCurves.TubeCalibrationCurve = _RightWorkingCurve?.CurvePoints != null && _RightWorkingCurve.CurvePoints.Count > 0 ? _RightWorkingCurve : null;
            }

            if (LeftStoredCurves != null)
            {
                AssignCurveAttributes(_LeftWorkingCurve);
                LeftStoredCurves.TubeCalibrationCurve = _LeftWorkingCurve?.CurvePoints != null && _LeftWorkingCurve.CurvePoints.Count > 0 ? _LeftWorkingCurve : null;
            }
        }

        private void StoreUnaidedGainCurves()
        {
            if (RightStoredCurves != null)
            {
                AssignCurveAttributes(_RightWorkingCurve);
                // Same empty-curve rule as the calibration store, applied to the unaided slot.
                RightStoredCurves.UnaidedGainCurve = _RightWorkingCurve?.CurvePoints != null && _RightWorkingCurve.CurvePoints.Count > 0 ? _RightWorkingCurve : null;
            }

            if (LeftStoredCurves != null)
            {
                AssignCurveAttributes(_LeftWorkingCurve);
                LeftStoredCurves.UnaidedGainCurve = _LeftWorkingCurve?.CurvePoints != null && _LeftWorkingCurve.CurvePoints.Count > 0 ? _LeftWorkingCurve : null;
            }
        }

        /// <summary>
        /// For each ear: recomputes the insertion gain (effective only for REIG), stores the REAG
        /// and Normal curves, and stores REIG only when an unaided curve of the configured type
        /// exists. The collections are created in the constructor, so both ears go through this
        /// even for a single-ear run.
        /// </summary>
        private void StoreMeasurementCurves()
        {
            if (RightStoredCurves != null)
            {
                CalculateInsertionGainCurve(TSide.Right);
                StoreMeasurementCurves(TSide.Right, TargetTypes.REAG);
                StoreMeasurementCurves(TSide.Right, TargetTypes.Normal);
                if (HasUnaidedGainCurve(EarSide.Right))
                {
                    StoreMeasurementCurves(TSide.Right, TargetTypes.REIG);
                }
            }
            if (LeftStoredCurves != null)
            {
                CalculateInsertionGainCurve(TSide.Left);
                StoreMeasurementCurves(TSide.Left, TargetTypes.REAG);
                StoreMeasurementCurves(TSide.Left, TargetTypes.Normal);
                if (HasUnaidedGainCurve(EarSide.Left))
                {
                    StoreMeasurementCurves(TSide.Left, TargetTypes.REIG);
                }
            }
        }

        /// <summary>
        /// Per-side check. Measured looks for UnaidedGain, and every other UnaidedGainType value
        /// looks for PredictedUnaidedGain; unlike the public overload, Undefined does not return
        /// false here. Both means either ear, and other sides give false.
        /// </summary>
        private bool HasUnaidedGainCurve(EarSide side)
        {
            var result = false;
            if (side == EarSide.Both)
            {
                var right = (UnaidedGainType == UnaidedGainType.Measured ? RightStoredCurves?.DoesCurveExist(AutoRemCurveType.UnaidedGain) : RightStoredCurves?.DoesCurveExist(AutoRemCurveType.PredictedUnaidedGain)) ?? false;
                var left = (UnaidedGainType == UnaidedGainType.Measured ? LeftStoredCurves?.DoesCurveExist(AutoRemCurveType.UnaidedGain) : LeftStoredCurves?.DoesCurveExist(AutoRemCurveType.PredictedUnaidedGain)) ?? false;
                result = right || left;
            }
            else if (side == EarSide.Right)
            {
                result = (UnaidedGainType == UnaidedGainType.Measured ? RightStoredCurves?.DoesCurveExist(AutoRemCurveType.UnaidedGain) : RightStoredCurves?.DoesCurveExist(AutoRemCurveType.PredictedUnaidedGain)) ?? false;
            }
            else if (side == EarSide.Left)
            {
                result = (UnaidedGainType == UnaidedGainType.Measured ? LeftStoredCurves?.DoesCurveExist(AutoRemCurveType.UnaidedGain) : LeftStoredCurves?.DoesCurveExist(AutoRemCurveType.PredictedUnaidedGain)) ?? false;
            }
            return result;
        }

        private void StoreMeasurementCurves(TSide earSide, TargetTypes targetTypes)
        {
            // Binaural and other sides map to None, which is not single, so nothing is stored.
            var side = earSide == TSide.Right ? EarSide.Right : earSide == TSide.Left ? EarSide.Left : EarSide.None;
            if (side.IsMonaural())
            {
                var storedCurves = side == EarSide.Right ? RightStoredCurves : LeftStoredCurves;
                var curve = GetCurve(side, targetTypes);
                if (curve != null)
                {
                    AssignCurveAttributes(curve);
                    // A curve without points is stored as null for that level and type.
                    storedCurves?.SetMeasurementCurve(_TestInputLevel, curve?.CurvePoints != null && curve.CurvePoints.Count > 0 ? curve : null, targetTypes);
                }
            }
        }
        private async Task<bool> ApplyCurvetoHI()
        {
            // Converts each selected ear's current target-type curve through SeriesPoints into a
            // system curve. Each curve is sent to SetInstrumentGains with that ear's minimum gain
            // limit. For both ears, left goes first and right only if left succeeded. EarSide None
            // or any other value throws.
            var codeResult = false;
            DomainCurve leftCurve = null;
            DomainCurve rightCurve = null;

            if (EarSide.ContainsSide(EarSide.Left))
            {
                var leftPoints = new SeriesPoints();
                leftPoints.SetPoints(GetCurve(EarSide.Left, SelectedTargetType));
                leftCurve = ChartUtility.SysCurveFromSeriesPoints(leftPoints, true);
            }

            if (EarSide.ContainsSide(EarSide.Right))
            {
                var rightPoints = new SeriesPoints();
                rightPoints.SetPoints(GetCurve(EarSide.Right, SelectedTargetType));
                rightCurve = ChartUtility.SysCurveFromSeriesPoints(rightPoints, true);
            }

            switch (EarSide)
            {
                case EarSide.Left:
                    codeResult = await _RemProgramHandler.SetInstrumentGains(EarSide, leftCurve, GetMinimumGainLimit(EarSide.Left), _TestInputLevel, false, true).ConfigureAwait(false);
                    break;

                case EarSide.Right:
                    codeResult = await _RemProgramHandler.SetInstrumentGains(EarSide, rightCurve, GetMinimumGainLimit(EarSide.Right), _TestInputLevel, false, true).ConfigureAwait(false);
                    break;

                case EarSide.Both:
                    codeResult = await _RemProgramHandler.SetInstrumentGains(EarSide.Left, leftCurve, GetMinimumGainLimit(EarSide.Left), _TestInputLevel, false, true).ConfigureAwait(false);

                    if (codeResult)
                    {
                        codeResult = await _RemProgramHandler.SetInstrumentGains(EarSide.Right, rightCurve, GetMinimumGainLimit(EarSide.Right), _TestInputLevel, false, true).ConfigureAwait(false);
                    }
                    break;

                default:
                    throw new InvalidOperationException("Ear side must be left, right or both.");
            }

            if (!codeResult)
            {
                // Any failure restores the initial gains with offsets cleared before false is
                // returned, so the instrument is not left half-adjusted.
                await ResetInstrumentToInitialGains(true);
            }
            return codeResult;
        }

        private async Task<bool> ResetInstrumentToInitialGains(bool clearRemOffsets = true)
        {
            // Sends a null curve with the reset flag set. For both ears, left goes first and right
            // only after left succeeds. Exceptions are logged and true is returned, as it is for
            // sides not listed in the switch.
            try
            {
                switch (EarSide)
                {
                    case EarSide.Right:
                        return await _RemProgramHandler.SetInstrumentGains(EarSide, null, GetMinimumGainLimit(EarSide.Right), _TestInputLevel, true, clearRemOffsets).ConfigureAwait(false);

                    case EarSide.Left:
                        return await _RemProgramHandler.SetInstrumentGains(EarSide, null, GetMinimumGainLimit(EarSide.Left), _TestInputLevel, true, clearRemOffsets).ConfigureAwait(false);

                    case EarSide.Both:
                        var result = await _RemProgramHandler.SetInstrumentGains(EarSide.Left, null, GetMinimumGainLimit(EarSide.Left), _TestInputLevel, true, clearRemOffsets).ConfigureAwait(false);
                        if (result)
                        {
                            result = await _RemProgramHandler.SetInstrumentGains(EarSide.Right, null, GetMinimumGainLimit(EarSide.Right), _TestInputLevel, true, clearRemOffsets).ConfigureAwait(false);
                        }
                        return result;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return true;
        }

        private void WriteSysCurve(string curveName, DomainCurve curve)
        {
            var dictionary = curve.CurvePoints.ToDictionary(p => p.Frequency, p => p);
            var sortedCurvePoints = new SortedList<short, IPoint>(dictionary);

            foreach (KeyValuePair<short, IPoint> point in sortedCurvePoints)
            {
            }
        }

        /// <summary>Sets the measurement conditions.</summary>
        /// <param name="measurementIdentification">The measurement identification.</param>
        /// <param name="signalDuration">Duration of the signal.</param>
        /// <returns>MeasurementConditions</returns>
        private MeasurementConditions SetMeasurementConditions(TMeasurementIdentification measurementIdentification, int signalDuration)
        {
            // Builds the request for one sweep: real-ear coupler, 3000 ms averaging, a
            // one-third-octave sweep, and the current signal type and dB level. The side is the
            // split-sweep ear when a split applies, otherwise the selected side.
            var imcConditions = new MeasurementConditions
            {
                Percentiles = Array.Empty<int>(),
                CouplerType = TCouplerType.RealEar,
                Date = DateTime.Now,
                AveragingTime = 3000,
                FreeFieldAngle = 0,
                MeasurementIdentification = measurementIdentification,
                MeasurementMode = TMeasurementMode.Sweep,
                MeasurementResolution = TMeasurementResolution.OneThirdOctave,
                SignalFrequencyRange = null,
                Side = NeedsMonauralSweep() ? _MonauralSweepEarSide.ToTSide() : EarSide.ToTSide(),
                SignalLevel = _TestInputLevelInDb,
                SignalType = _SignalType,
                SignalDuration = signalDuration,
                ReferenceMicrophonePostion = TReferenceMicrophonePosition.Head // IN - Inlet of hearing device, OUT - Probe tube end
            };

            if (_RemHostNoah.GetModuleName() == "Maestro")
            {
                // One host module gets null percentiles instead of the empty array.
                imcConditions.Percentiles = null;
            }
            return imcConditions;
        }

        private async Task<SignalProperties> GetSignalTypes()
        {
            // Queries the device's signals. On OcerOk the payload is taken as SignalProperties, or
            // null if it has another type. For host names containing either of two substrings,
            // chirp entries are removed.
            SignalProperties result = null;
            SharedLib.Models.IMCServerCommand imcServerCommand;
            SharedLib.Models.IMCServerCommand getSignalsResult = await _ImcApi.GetSignals();
            imcServerCommand = getSignalsResult;
            IMC2RetParam commandResult = (IMC2RetParam)imcServerCommand.Result;
            if (commandResult == IMC2RetParam.OcerOk)
            {
                result = imcServerCommand.Data as SignalProperties;

                if (result?.Properties != null && result.Properties.Any())
                {
                    // Remove Chirp signal from Pulsar series devices
                    if (!string.IsNullOrWhiteSpace(_RemHostNoah?.GetModuleName()))
                    {
                        if (_RemHostNoah.GetModuleName().Contains("Affinity")
                            || _RemHostNoah.GetModuleName().Contains("Callisto"))
                        {
                            var propertyList = result.Properties.ToList();
                            for (var i = 0; i < propertyList.Count; i++)
                            {
                                // Stepping the index back after a removal keeps adjacent chirps
                                // from being skipped. Example: for [Chirp, Chirp, Noise], index 0
                                // is removed, i goes to -1 and then 0, and the second chirp is
                                // removed too.
                                if (propertyList[i].SignalType == TSignalType.Chirp) { propertyList.Remove(propertyList[i]); i--; }
                            }
                            result.Properties = propertyList;
                        }
                    }
                }
            }
            return result;
        }

        private int GetDecibelLevelCurveIndex(InputLevel inputLevel)
        {
            // Medium maps to 0, the same index unaided sweeps use. Soft maps to 1, Loud to 2, and
            // any other level falls back to 0.
            var returnValue = 0;

            switch (inputLevel)
            {
                case InputLevel.Soft:
                    {
                        returnValue = 1;
                        break;
                    }
                case InputLevel.Medium:
                    {
                        returnValue = 0;
                        break;
                    }
                case InputLevel.Loud:
                    {
                        returnValue = 2;
                        break;
                    }
            }

            return returnValue;
        }

        private void LoadDebugCurvesFromFile()
        {
            // ConfigMan fills fileExist, but only a null result is acted on: it is replaced by an
            // empty container with an empty list.
            bool fileExist = false;
            _DebugMeasurements = ConfigMan.LoadFile<MeasurementsData>(REM_CURVES_FILENAME, out fileExist);
            if (_DebugMeasurements == null)
            {
                _DebugMeasurements = new MeasurementsData();
                if (_DebugMeasurements.Measurements == null)
                {
                    _DebugMeasurements.Measurements = new List<MeasurementData>();
                }
            }
        }

        private void SaveDebugCurvesToFile(AutoRemCurveType curveType, DomainCurve rightCurve, DomainCurve leftCurve, int sweepPass = -1, int inputLevel = -1)
        {
            // Acts only in dev mode. For each selected ear the curve is converted to points and
            // stored under the key of module name, curve type, sweep pass, level and ear: an
            // existing entry is updated, otherwise a new one is added. The whole file is then
            // rewritten.
            if (InDevMode)
            {
                if (_DebugMeasurements == null)
                {
                    _DebugMeasurements = new MeasurementsData();
                    if (_DebugMeasurements.Measurements == null)
                    {
                        _DebugMeasurements.Measurements = new List<MeasurementData>();
                    }
                }

                if (_RemHostNoah != null)
                {
                    var moduleName = _RemHostNoah.GetModuleName();
                    // With no module name nothing is added, but the file below is still written.
                    if (!string.IsNullOrWhiteSpace(moduleName))
                    {
                        if (EarSide.ContainsSide(EarSide.Right))
                        {
                            var measurementPoints = ImcUtility.DomainCurveToMeasurementPoints(rightCurve, 0);
                            if (measurementPoints != null)
                            {
                                var measurementData = _DebugMeasurements.Measurements.FirstOrDefault(x => x != null &&
                                    x.ModuleName == moduleName &&
                                    x.CurveType == curveType &&
                                    x.SweepPass == sweepPass &&
                                    x.InputLevel == inputLevel &&
                                    x.EarSide == TSide.Right);
                                if (measurementData == null)
                                {
                                    _DebugMeasurements.Measurements.Add(new MeasurementData
                                    {
                                        ModuleName = moduleName,
                                        MeasurementPoints = measurementPoints,
                                        CurveType = curveType,
                                        EarSide = TSide.Right
                                    });
                                }
                                else
                                {
                                    measurementData.MeasurementPoints = measurementPoints;
                                }
                            }
                        }
                        if (EarSide.ContainsSide(EarSide.Left))
                        {
                            var measurementPoints = ImcUtility.DomainCurveToMeasurementPoints(leftCurve, 0);
                            if (measurementPoints != null)
                            {
                                var measurementData = _DebugMeasurements.Measurements.FirstOrDefault(x => x != null &&
                                    x.ModuleName == moduleName &&
                                    x.CurveType == curveType &&
                                    x.SweepPass == sweepPass &&
                                    x.InputLevel == inputLevel &&
                                    x.EarSide == TSide.Left);
                                if (measurementData == null)
                                {
                                    _DebugMeasurements.Measurements.Add(new MeasurementData
                                    {
                                        ModuleName = moduleName,
                                        MeasurementPoints = measurementPoints,
                                        CurveType = curveType,
                                        EarSide = TSide.Left
                                    });
                                }
                                else
                                {
                                    measurementData.MeasurementPoints = measurementPoints;
                                }
                            }
                        }
                    }
                }

                // Written on every dev-mode call, even when nothing changed.
                ConfigMan.SaveFile(REM_CURVES_FILENAME, _DebugMeasurements, _XmlWriterSettings);
            }
        }

        /// <summary>
        /// White noise on both ears is measured as two single-ear sweeps, right then left. Every
        /// other combination sweeps the selected side in one go.
        /// </summary>
        private bool NeedsMonauralSweep()
        {
            return _SignalType == TSignalType.WhiteNoise && EarSide == EarSide.Both;
        }

        /// <summary>Generates generic REAG offsets curve.</summary>
        /// <returns>DomainCurve</returns>
        private DomainCurve GenerateReagOffsets(InputLevel inputLevel)
        {
            // Builds a target-type curve over a fixed set of ten frequencies, with one constant
            // value per frequency, and tags it with the given level.
            short[] frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
            var generatedOffsets = new DomainCurve(CurveType.Target, frequencies, InputLevel.Unknown, double.NaN);

            foreach (var frequency in generatedOffsets.AllFrequencies)
            {
                switch (frequency)
                {
                    case 250:
                        generatedOffsets[frequency] = 0.6;
                        break;

                    case 500:
                        generatedOffsets[frequency] = 0.4;
                        break;

                    case 750:
                        generatedOffsets[frequency] = 0.6;
                        break;

                    case 1000:
                        generatedOffsets[frequency] = 0.8;
                        break;

                    case 1500:
                        generatedOffsets[frequency] = 4.9;
                        break;

                    case 2000:
                        generatedOffsets[frequency] = 12.4;
                        break;

                    case 3000:
                        generatedOffsets[frequency] = 14.3;
                        break;

                    case 4000:
                        generatedOffsets[frequency] = 12.2;
                        break;

                    case 6000:
                        generatedOffsets[frequency] = 4.3;
                        break;

                    case 8000:
                        generatedOffsets[frequency] = 1.1;
                        break;
                }
            }

            generatedOffsets.SoundInputLevel = inputLevel;

            return generatedOffsets;
        }


        /// <summary>
        /// A null anywhere in the chain gives null, which callers turn into the enum default with
        /// GetValueOrDefault.
        /// </summary>
        private AlgoPackage? GetAlgoPackage(IRemProgram program)
        {
            return program?.Program?.GetActiveProduct()?.ProductStore?.AlgoPackage;
        }

        /// <summary>
        /// Reads the minimum gain limit from the ear's active product; a missing program or product
        /// limit gives 0. Any side other than Left or Right throws, so callers split Both into two
        /// calls.
        /// </summary>
        private double GetMinimumGainLimit(EarSide side)
        {
            double limit = 0;
            switch (side)
            {
                case EarSide.Left:
                    limit = _LeftRemProgram?.Program.GetActiveProduct()?.MinimumGainLimit ?? 0;
                    break;

                case EarSide.Right:
                    limit = _RightRemProgram?.Program.GetActiveProduct()?.MinimumGainLimit ?? 0;
                    break;

                default:
                    throw new InvalidOperationException("Ear side must be left, right.");
            }
            return limit;
        }

        private void DisableDevMode()
            => InDevMode = false;
        #endregion Private methods
    }
}
