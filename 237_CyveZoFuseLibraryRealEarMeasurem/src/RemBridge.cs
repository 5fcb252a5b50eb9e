/*
 * Runs real-ear measurements (tube calibration, unaided REUG, aided REIG and an iterative auto-REM
 * loop) through a device service and a host module, and feeds the results back into per-ear
 * hearing-instrument programs. Each public Perform* call records the starting ear side, clears the
 * working curves, sets _RemState through an Execute* helper, and StartSweep asks the service to
 * measure and starts a 64 ms DispatcherTimer. Each tick polls measurement data, merges it into
 * per-ear working curves and raises data-ready events. When a measurement finishes, the tick
 * either completes the operation or, for auto-REM, applies the curve to the instrument and sweeps
 * again, for up to three sweeps. Without binaural support, a both-ears request measures the left
 * ear and then repeats the same operation on the right. Finished curves go into per-ear save
 * collections that SaveToNoah and GetCurves read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using CyveZo.Fuse.RealEarMeasurement;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Library.RealEarMeasurement
{
    public class RemBridge : IRemBridge
    {
        /// <summary>
        /// Milliseconds that KillExistingOtoProcess waits after Kill; if the process has not exited
        /// by then, construction carries on anyway.
        /// </summary>
        private const int OTO_PROCESS_TIMEOUT_PERIOD = 5000;

        public delegate void RemOperationEventHandler(object sender, RemOperationEventArgs e);

        /// <summary>
        /// The operation in progress, Idle between operations. It selects the measurement mode, the
        /// curve type, the save slot and which events are raised.
        /// </summary>
        public enum RemState
        {
            Idle = 0,
            Calibrating = 1,
            Reuring = 2,
            Reiring = 3,
            AutoRemReiring = 4
        }

        public event RemOperationEventHandler ReigDataReady;
        public event RemOperationEventHandler ReugDataReady;
        public event RemOperationEventHandler CalibrationDataReady;
        public event RemOperationEventHandler AutoRemReigDataReady;
        public event RemOperationEventHandler ReugMeasurementStarted;
        public event RemOperationEventHandler ReugMeasurementEnded;
        public event RemOperationEventHandler ReigMeasurementStarted;
        public event RemOperationEventHandler ReigMeasurementEnded;
        public event RemOperationEventHandler AutoRemReigStarted;
        public event RemOperationEventHandler AutoRemReigEnded;
        public event RemOperationEventHandler CalibrationStarted;
        public event RemOperationEventHandler CalibrationEnded;
        public event RemOperationEventHandler AutoRemCompleted;
        public event RemOperationEventHandler RemError;

        /// <summary>
        /// Either program may be null, because the constructor only rejects both being null. Each
        /// use here checks for null, and BOTH_EARS work needs both programs.
        /// </summary>
        private readonly IRemProgram _LeftRemProgram;
        /// <summary>
        /// Polls the service while a measurement runs. The constructor sets its interval;
        /// TrackMeasurements starts it only after the service accepts a measurement; finishing,
        /// cancelling and error handling stop it.
        /// </summary>
        private readonly DispatcherTimer _DispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Frequencies in Hz whose values ConvertToSysCurve keeps. Every other frequency in a
        /// measurement becomes NaN in the converted curve.
        /// </summary>
        private readonly List<int> _DisplayFrequencies = new List<int>
        {
            250,
            300,
            375,
            450,
            500,
            560,
            600,
            670,
            750,
            875,
            1000,
            1250,
            1500,
            1750,
            2000,
            2500,
            3000,
            3450,
            4000,
            4500,
            5000,
            6000
        };

        /// <summary>
        /// Finished curves per ear, indexed by slot: SaveCurves puts unaided curves in slot 2 and
        /// REIR curves in the slot equal to their input level. UpdateMeasurement subtracts slot 2,
        /// and GetCurves and SaveToNoah read these collections.
        /// </summary>
        private readonly AutoRemCurveCollection _LeftSaveCurves = new AutoRemCurveCollection();
        private readonly IRemProgram _RightRemProgram;
        private readonly AutoRemCurveCollection _RightSaveCurves = new AutoRemCurveCollection();

        /// <summary>
        /// Passed unchanged as the uncomfortable level in every PerformMeasurement call.
        /// </summary>
        private readonly int _UncomfortableLevel = 1100;
        /// <summary>
        /// Set at the start of ExecuteBinauralSimulation's right-ear run. When that run completes,
        /// CompleteCurrentRemOperation restores _EarSide from _OrigEarSide and clears this flag.
        /// </summary>
        private bool _BinauralSimulationCompleted;
        /// <summary>
        /// Ear side captured by each Perform* call. Cancelling and the end of a simulated both-ears
        /// run restore _EarSide to this value, and DetermineEarSide checks it for BOTH_EARS.
        /// </summary>
        private EarSide _OrigEarSide;
        /// <summary>
        /// True while the left half of a simulated both-ears run is active, and until the call that
        /// starts the right half returns.
        /// </summary>
        private bool _SimulatingBinaural;
        private bool _IsDeviceInitialized;
        private EarSide _EarSide;
        /// <summary>
        /// Compared with Process.ProcessName, which carries no file extension.
        /// </summary>
        private string OTO_PROCESS_NAME = "OTO4OMS4";
        private readonly IRemDeviceService _RemService;
        private readonly IRemHostNoah _RemHostNoah;
        private RemDevice _RemDevice;
        /// <summary>
        /// Latest result of the current operation for each ear. UpdateMeasurement replaces these
        /// objects on each tick, and in REIR modes it subtracts the unaided slot-2 curve first.
        /// </summary>
        private SysCurve _LeftWorkingCurve = new SysCurve();
        private SysCurve _RightWorkingCurve = new SysCurve();
        /// <summary>
        /// Accumulate the raw points of one sweep across ticks. ClearRawCurves empties them between
        /// auto-REM sweeps, while the working curves keep the last result.
        /// </summary>
        private SysCurve _RawLeftCurve = new SysCurve();
        private SysCurve _RawRightCurve = new SysCurve();
        private RemState _RemState;
        /// <summary>
        /// Scale factor of 10. AssignCurveAttributes divides TestInputLevel by it, and
        /// ConvertToSysCurve divides point values by it.
        /// </summary>
        private const int CENT_MULT = 10;
        /// <summary>
        /// Auto-REM sweep counter. ExecuteAutoRem sets it to 1 and each re-sweep adds 1. Cancelling
        /// sets it to MAX_REIR_SWEEPS + 1, so the completion check in NotifyRemFinished also passes
        /// after a cancel.
        /// </summary>
        private int _ReirSweepPass;
        private const int MAX_REIR_SWEEPS = 3;
        private const int DEFAULT_UCL = 110;
        /// <summary>
        /// Captured before CompleteCurrentRemOperation resets _RemState to Idle, so
        /// ExecuteBinauralSimulation knows which operation to repeat on the right ear.
        /// </summary>
        private RemState _LastRemOperation;
        /// <summary>
        /// True only after the host's StartRemModule succeeded. The EarSide setter restarts the
        /// module only when this is set.
        /// </summary>
        private bool _IsRemModuleStarted;
        /// <summary>
        /// 64 ms gives about 15.6 polls per second.
        /// </summary>
        private const int REM_QUERY_PERIOD_MS = 64;

        /// <summary>
        /// Each tick polls the service, merges new data into the working curves and raises
        /// data-ready events, then acts once the measurement reports finished. The catch cancels
        /// the operation, which also stops the timer, so no exception escapes onto the dispatcher.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                var measurementData = GetMeasurementData();
                if (!measurementData.IsNullObject) ProcessMeasurementData(_RemState, measurementData);

                // IsFinished is checked even when this tick brought no new data.
                if (measurementData.IsFinished())
                {
                    _DispatcherTimer.Stop();

                    // A failure here is only logged. CompleteCurrentRemOperation calls
                    // StopMeasuring again, and that second result decides whether the curve is
                    // finalized.
                    if (_RemService.StopMeasuring() != RemOperationResult.SuccessOrReady)
                        Logger.LogData("RemService StopMeasuring failed");

                    // The auto-REM decision after each finished sweep runs in this order: accept
                    // an in-range curve, stop after MAX_REIR_SWEEPS, cancel when neither ear has
                    // data, otherwise adjust and sweep again. Example: sweep 1 is out of range, so
                    // the pass becomes 2; sweep 2 is out of range, so the pass becomes 3; sweep 3
                    // completes because 3 >= 3.
                    if (_RemState == RemState.AutoRemReiring)
                        if (CheckAcceptableReirCurve())
                        {
                            // CheckAcceptableReirCurve also set IsAcceptableREIRCurve, which
                            // NotifyRemFinished reads to raise AutoRemCompleted.
                            CompleteCurrentRemOperation(measurementData.Smooth, measurementData.Status);
                        }
                        else if (_ReirSweepPass >= MAX_REIR_SWEEPS)
                        {
                            CompleteCurrentRemOperation(measurementData.Smooth, measurementData.Status);
                        }
                        else if (_LeftWorkingCurve.Pairs.Count == 0 && _RightWorkingCurve.Pairs.Count == 0)
                        {
                            // The cancel resets gains and reports the end with StopMeasuring's
                            // result. The next line reports the end again with UnspecifiedError,
                            // and the counter is then set back to 0.
                            CancelCurrentRemOperation();
                            NotifyRemFinished(RemState.AutoRemReiring, RemOperationResult.UnspecifiedError);
                            _ReirSweepPass = 0;
                        }
                        else
                        {
                            // Applies the working curve to the program or programs before the next
                            // sweep, so that sweep measures the adjusted instrument. Clearing the
                            // raw curves keeps points from different sweeps apart.
                            ApplyCurvetoHI();
                            _ReirSweepPass++;
                            ClearRawCurves();
                            StartSweep();
                        }

                    else
                        CompleteCurrentRemOperation(measurementData.Smooth, measurementData.Status);
                }
                else
                {
                    // A calibration the device stopped at the uncomfortable level never reports
                    // finished, so it is cancelled here to stop polling.
                    if (_RemState == RemState.Calibrating && measurementData.Status == MeasurementStatus.StoppedUncomfortable)
                        CancelCurrentRemOperation();
                }
            }
            catch (Exception ex)
            {
                CancelCurrentRemOperation();
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Written only by CheckAcceptableReirCurve. Its value persists between runs until the next
        /// check.
        /// </summary>
        public Boolean IsAcceptableREIRCurve { get; private set; }

        /// <summary>
        /// When false, a both-ears request is run as a left run followed by a right run. When true,
        /// one run covers both ears and the service reports which side the current data belongs to.
        /// </summary>
        public bool IsBinauralSupported { get; set; }

        /// <summary>
        /// Calibration also counts as idle here; every other active state does not.
        /// </summary>
        public bool IsIdle
        {
            get => _RemState == RemState.Idle || _RemState == RemState.Calibrating;
            private set { }
        }

        public bool IsMeasurementValid { get; private set; }

        public SysCurve LeftWorkingCurve => _LeftWorkingCurve.Clone();

        public SysCurve RightWorkingCurve => _RightWorkingCurve.Clone();

        public int TestInputLevel { get; set; }

        /// <summary>
        /// Rejects a null service or host, and only rejects the programs when both are null. It
        /// then kills any existing OTO process, starts the module and device for the side, and
        /// wires the poll timer.
        /// </summary>
        public RemBridge(IRemDeviceService remService, IRemHostNoah remHostNoah, EarSide side,
            IRemProgram leftRemProgram, IRemProgram rightRemProgram)
        {
            if (remService == null) throw new ArgumentNullException("remService", "remService cannot be null");

            if (remHostNoah == null) throw new ArgumentNullException("remHostNoah", "remHostNoah cannot be null");

            if (leftRemProgram == null && rightRemProgram == null)
                throw new ArgumentNullException("LeftRemProgram and rightRemProgram",
                    "LeftRemProgram and rightRemProgram cannot both be null");

            _RemService = remService;
            _RemHostNoah = remHostNoah;
            // Goes through the property; the module is not started yet, so the setter only stores
            // the value.
            EarSide = side;

            KillExistingOtoProcess();

            // Runs before the programs are assigned; InitializeDevice does not use them.
            InitializeDevice();

            _LeftRemProgram = leftRemProgram;
            _RightRemProgram = rightRemProgram;

            // Removing the handler before adding it keeps exactly one subscription.
            _DispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
            _DispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            _DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, REM_QUERY_PERIOD_MS);
        }

        /// <summary>
        /// Changing the side while the module runs stops the module and reinitializes the device
        /// for the new side, but only if the stop succeeded. The setter does not touch
        /// _OrigEarSide.
        /// </summary>
        public EarSide EarSide
        {
            get => _EarSide;
            set
            {
                if (_EarSide != value && _IsRemModuleStarted)
                {
                    var result = StopRemModule();

                    _EarSide = value;
                    if (result) InitializeDevice();
                }

                _EarSide = value;
            }
        }

        /// <summary>
        /// Builds one collection. For each ear that passes DoCurvesExist(19, 20) and has a program,
        /// it adds that program's display target (retyped as Target with the program's input level)
        /// followed by clones of all that ear's saved curves. The whole collection goes to the
        /// host, and the result reflects only whether the module then stopped.
        /// </summary>
        public RemOperationResult SaveToNoah()
        {
            var result = RemOperationResult.UnspecifiedError;
            var fullCurveCollection = new CurveCollection();

            if (_LeftSaveCurves.DoCurvesExist(19, 20) && _LeftRemProgram != null)
            {
                var rear = _LeftRemProgram.DisplayTarget.Clone();
                rear.Type = CurveTypes.Target;
                rear.SoundInputLevel = _LeftRemProgram.TestInputLevel;

                fullCurveCollection.Add(rear);

                foreach (var itrCurve in _LeftSaveCurves.Curves) fullCurveCollection.Add(itrCurve.Clone());
            }

            if (_RightSaveCurves.DoCurvesExist(19, 20) && _RightRemProgram != null)
            {
                var rear = _RightRemProgram.DisplayTarget.Clone();
                rear.Type = CurveTypes.Target;
                rear.SoundInputLevel = _RightRemProgram.TestInputLevel;

                fullCurveCollection.Add(rear);

                foreach (var itrCurve in _RightSaveCurves.Curves) fullCurveCollection.Add(itrCurve.Clone());
            }

            // The ear argument comes from whether each save collection has any curve, independent
            // of the DoCurvesExist check. The same combined collection is passed in each case.
            if (_LeftSaveCurves.Curves.Any() && _RightSaveCurves.Curves.Any())
            {
                _RemHostNoah.Save(fullCurveCollection, EarSide.BOTH_EARS);
            }
            else
            {
                if (_LeftSaveCurves.Curves.Any()) _RemHostNoah.Save(fullCurveCollection, EarSide.LEFT_EAR);

                if (_RightSaveCurves.Curves.Any()) _RemHostNoah.Save(fullCurveCollection, EarSide.RIGHT_EAR);
            }

            // The module is stopped after saving. The result starts as UnspecifiedError and is
            // set to SuccessOrReady only when the module stops.
            if (_RemHostNoah.StopRemModule()) result = RemOperationResult.SuccessOrReady;
            return result;
        }

        /// <summary>
        /// Acts as a toggle: a call while calibrating cancels and returns UnspecifiedError, because
        /// the cancel result is not kept. Otherwise it starts calibration. Without an initialized
        /// device it does nothing.
        /// </summary>
        public RemOperationResult PerformTubeCalibration()
        {
            var remOperationResult = RemOperationResult.UnspecifiedError;

            if (_IsDeviceInitialized)
            {
                _OrigEarSide = _EarSide;
                ClearWorkingCurves();

                if (_RemState == RemState.Calibrating)
                {
                    CancelCurrentRemOperation();
                }
                else
                {
                    // A simulated both-ears run starts on the left ear. After that run completes,
                    // CompleteCurrentRemOperation calls ExecuteBinauralSimulation for the right
                    // ear.
                    if (_EarSide == EarSide.BOTH_EARS && IsBinauralSupported == false)
                    {
                        _SimulatingBinaural = true;
                        _EarSide = EarSide.LEFT_EAR;
                        _BinauralSimulationCompleted = false;
                    }

                    remOperationResult = ExecuteCalibration();
                }
            }

            return remOperationResult;
        }

        /// <summary>
        /// Toggle for the unaided (REUG) measurement, with the same cancel, simulation and
        /// initialization rules as calibration.
        /// </summary>
        public RemOperationResult PerformUnaidedMeasurement()
        {
            var remOperationResult = RemOperationResult.UnspecifiedError;

            if (_IsDeviceInitialized)
            {
                _OrigEarSide = _EarSide;
                ClearWorkingCurves();

                if (_RemState == RemState.Reuring)
                {
                    CancelCurrentRemOperation();
                }
                else
                {
                    if (_EarSide == EarSide.BOTH_EARS && IsBinauralSupported == false)
                    {
                        _SimulatingBinaural = true;
                        _EarSide = EarSide.LEFT_EAR;
                    }

                    remOperationResult = ExecuteREUG();
                }
            }

            return remOperationResult;
        }

        /// <summary>
        /// Toggle for auto-REM. It returns UnspecifiedError without sweeping when resetting the
        /// initial gains fails, for example when the side's program is null.
        /// </summary>
        public RemOperationResult PerformAutoRem()
        {
            var remOperationResult = RemOperationResult.UnspecifiedError;

            if (_IsDeviceInitialized)
            {
                ClearWorkingCurves();

                _OrigEarSide = _EarSide;

                if (_RemState == RemState.AutoRemReiring)
                {
                    CancelCurrentRemOperation();
                }
                else
                {
                    if (_EarSide == EarSide.BOTH_EARS && IsBinauralSupported == false)
                    {
                        _SimulatingBinaural = true;
                        _EarSide = EarSide.LEFT_EAR;
                    }

                    remOperationResult = ExecuteAutoRem();
                }
            }

            return remOperationResult;
        }

        /// <summary>
        /// Toggle for a single REIG measurement, using the same pattern as the other Perform*
        /// methods.
        /// </summary>
        public RemOperationResult PerformREIG()
        {
            var remOperationResult = RemOperationResult.UnspecifiedError;

            if (_IsDeviceInitialized)
            {
                _OrigEarSide = _EarSide;
                ClearWorkingCurves();

                if (_RemState == RemState.Reiring)
                {
                    CancelCurrentRemOperation();
                }
                else
                {
                    if (_EarSide == EarSide.BOTH_EARS && IsBinauralSupported == false)
                    {
                        _SimulatingBinaural = true;
                        _EarSide = EarSide.LEFT_EAR;
                    }

                    remOperationResult = ExecuteREIG();
                }
            }

            return remOperationResult;
        }

        /// <summary>
        /// Returns null for BOTH_EARS, NO_EARS, or an ear whose collection fails DoCurvesExist(2,
        /// 3). Otherwise it returns clones of slot 3 and then slot 2 (the unaided curve), skipping
        /// null entries.
        /// </summary>
        public CurveCollection GetCurves(EarSide side)
        {
            CurveCollection theCurves = null;

            switch (side)
            {
                case EarSide.BOTH_EARS:
                    break;
                case EarSide.NO_EARS:
                    break;
                default:
                    var targetCurveCollection = side == EarSide.LEFT_EAR ? _LeftSaveCurves : _RightSaveCurves;

                    if (targetCurveCollection != null && targetCurveCollection.DoCurvesExist(2, 3))
                    {
                        theCurves = new CurveCollection();

                        var rear = targetCurveCollection[3];
                        var threeQuarterTubeCurve = targetCurveCollection[2];

                        if (rear != null) theCurves.Add(rear.Clone());

                        if (threeQuarterTubeCurve != null) theCurves.Add(threeQuarterTubeCurve.Clone());
                    }

                    break;
            }

            return theCurves;
        }

        

        /// <summary>
        /// Does nothing and returns false when the device was never initialized. On a successful
        /// host stop, the state goes to Idle and the module counts as stopped.
        /// </summary>
        public bool StopRemModule()
        {
            var result = false;

            if (_IsDeviceInitialized)
            {
                result = _RemHostNoah.StopRemModule();

                if (result)
                {
                    _RemState = RemState.Idle;
                    _IsRemModuleStarted = false;
                }
            }

            return result;
        }
        /// <summary>
        /// Restores the starting ear side and pushes the sweep counter past the limit so the
        /// auto-REM loop ends. It stops the service and timer, resets gains for REIR modes, and
        /// reports the end. It returns StopMeasuring's result, or UnspecifiedError without an
        /// initialized device.
        /// </summary>
        public RemOperationResult CancelCurrentRemOperation()
        {
            var resultCancelCurrentRemOperation = RemOperationResult.UnspecifiedError;

            if (_IsDeviceInitialized)
            {
                if (_SimulatingBinaural)
                {
                    _SimulatingBinaural = false;
                    _BinauralSimulationCompleted = false;
                }
                _EarSide = _OrigEarSide;
                _ReirSweepPass = MAX_REIR_SWEEPS + 1;
                resultCancelCurrentRemOperation = _RemService.StopMeasuring();
                _DispatcherTimer.Stop();

                if (resultCancelCurrentRemOperation != RemOperationResult.SuccessOrReady)
                    Logger.LogData("Rem service failed to stop measuring");

                // Both REIR modes run against the instrument's programs, so a cancel puts the
                // programs back to their initial gains.
                if (_RemState == RemState.Reiring || _RemState == RemState.AutoRemReiring) ResetInstrumentToInitialGains();
                

                // Notifies before the switch to Idle, so the event names the cancelled operation;
                // NotifyRemFinished raises nothing for Idle.
                NotifyRemFinished(_RemState, resultCancelCurrentRemOperation);

                _RemState = RemState.Idle;
            }

            return resultCancelCurrentRemOperation;
        }

        public MeasurementData GetSavedData()
        {
            return _RemService.GetSavedData();
        }

        /// <summary>
        /// Kills only the first process whose name matches, then waits up to
        /// OTO_PROCESS_TIMEOUT_PERIOD for it to exit.
        /// </summary>
        public void KillExistingOtoProcess()
        {
            var otoProcess = Process.GetProcesses().ToList().FirstOrDefault(x => x.ProcessName == OTO_PROCESS_NAME);

            if (otoProcess != null)
            {
                otoProcess.Kill();
                otoProcess.WaitForExit(OTO_PROCESS_TIMEOUT_PERIOD);
            }
        }
        /// <summary>
        /// Applies an explicit curve to the program for the given side. A null curve returns false
        /// without touching the programs; NO_EARS throws. It returns true only when the needed
        /// program or programs exist.
        /// </summary>
        private bool ApplyCurvetoHI(EarSide side, SysCurve curve)
        {
            var result = false;

            if (curve != null)
                switch (side)
                {
                    case EarSide.LEFT_EAR:
                        if (_LeftRemProgram != null)
                        {
                            _LeftRemProgram.ApplyResponse(curve);
                            result = true;
                        }

                        break;
                    case EarSide.RIGHT_EAR:
                        if (_RightRemProgram != null)
                        {
                            _RightRemProgram.ApplyResponse(curve);
                            result = true;
                        }

                        break;
                    case EarSide.BOTH_EARS:
                        if (_LeftRemProgram != null && _RightRemProgram != null)
                        {
                            _LeftRemProgram.ApplyResponse(curve);
                            _RightRemProgram.ApplyResponse(curve);
                            result = true;
                        }

                        break;
                    default:
                        throw new Exception("Ear side must be left, right or both.");
                }

            return result;
        }

        /// <summary>
        /// Merges new points into the raw curve of the ear the data belongs to, then copies that
        /// raw curve into the working curve. In REIR modes it subtracts the ear's slot-2 curve
        /// first. A BOTH_EARS determination writes into the right raw curve, but only LEFT_EAR or
        /// RIGHT_EAR results replace a working curve.
        /// </summary>
        private void UpdateMeasurement(Measurement measurement)
        {
            if (_EarSide != EarSide.NO_EARS && measurement != null)
            {
                var determination = DetermineEarSide();

                var curveToUpdate = determination == EarSide.LEFT_EAR ? _RawLeftCurve : _RawRightCurve;

                PopulateCurveFromMeasurement(measurement, curveToUpdate);

                var curveArmedForSubtraction = curveToUpdate.Clone();

                // The subtraction is skipped until the raw curve has assigned frequencies.
                if ((_RemState == RemState.AutoRemReiring || _RemState == RemState.Reiring) && curveToUpdate.AssignedFrequencies.Count > 0)
                    switch (determination)
                    {
                        case EarSide.LEFT_EAR:
                            curveArmedForSubtraction.Subtract(_LeftSaveCurves[2]);
                            break;
                        case EarSide.RIGHT_EAR:
                            curveArmedForSubtraction.Subtract(_RightSaveCurves[2]);
                            break;
                    }

                if (determination == EarSide.LEFT_EAR)
                {
                    _LeftWorkingCurve = curveArmedForSubtraction;
                }
                else if (determination == EarSide.RIGHT_EAR)
                {
                    _RightWorkingCurve = curveArmedForSubtraction;
                }
            }
        }

        /// <summary>
        /// Each value is divided by 10 and rounded with Math.Round's default round-half-to-even
        /// rule. Examples: 653 becomes 65.3 and rounds to 65; 645 becomes 64.5 and rounds to 64;
        /// 655 becomes 65.5 and rounds to 66.
        /// </summary>
        private void PopulateCurveFromMeasurement(Measurement measurement, SysCurve curve)
        {
            foreach (MeasurementPoint singleMeasurement in measurement)
            {
                var value = (double) Math.Round((double) singleMeasurement.Value / 10);
                UpdateCurveValue(curve, singleMeasurement.Frequency, value);
            }

            measurement.Reset();
        }

        /// <summary>
        /// Overwrites an existing frequency or adds a new one, so each frequency stays unique as
        /// ticks accumulate. It returns false only for a null curve.
        /// </summary>
        private bool UpdateCurveValue(SysCurve curve, double frequency, double value)
        {
            var result = false;

            if (curve != null)
            {
                if (curve.Pairs.ContainsKey(frequency))
                    curve[frequency] = value;
                else
                {
                    curve.Pairs.Add(frequency, new SysCurvePoint(frequency, value));
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sets the curve's input level and type from the current state. Both REIR states produce
        /// REIR, and Idle produces Undefined.
        /// </summary>
        private void AssignCurveAttributes(SysCurve newCurve)
        {
            // Integer division, so a TestInputLevel of 655 gives InputLevels value 65. SaveCurves
            // then uses that value as the REIR save slot.
            newCurve.SoundInputLevel = (InputLevels) (TestInputLevel / CENT_MULT);

            if (newCurve != null)
                switch (_RemState)
                {
                    case RemState.Calibrating:
                        newCurve.Type = CurveTypes.TubeCalibration;
                        break;
                    case RemState.Reuring:
                        newCurve.Type = CurveTypes.REUG;
                        break;
                    case RemState.Reiring:
                        newCurve.Type = CurveTypes.REIR;
                        break;
                    case RemState.AutoRemReiring:
                        newCurve.Type = CurveTypes.REIR;
                        break;

                    default:
                        newCurve.Type = CurveTypes.Undefined;
                        break;
                }
        }

        /// <summary>
        /// Builds a fresh curve from the whole measurement. Frequencies in _DisplayFrequencies get
        /// their value divided by CENT_MULT, and all others get NaN. The only caller is
        /// CheckMeasurementValid.
        /// </summary>
        private SysCurve ConvertToSysCurve(Measurement measurement)
        {
            SysCurve newCurve = null;

            if (measurement != null)
            {
                newCurve = new SysCurve();

                measurement.Reset();

                foreach (MeasurementPoint itrMeas in measurement)
                    if (_DisplayFrequencies.Contains(itrMeas.Frequency))
                        newCurve.Pairs.Add(itrMeas.Frequency,
                            new SysCurvePoint(itrMeas.Frequency, itrMeas.Value / CENT_MULT));
                    else
                        newCurve.Pairs.Add(itrMeas.Frequency,
                            new SysCurvePoint(itrMeas.Frequency, double.NaN));

                newCurve.Prepare();
            }

            return newCurve;
        }

        /// <summary>
        /// A null measurement changes nothing. Otherwise it stops the timer and service. A failed
        /// stop is reported and the curve is not finalized; on success it finalizes, reports, ends
        /// a finished simulation and computes validity. It then goes Idle and, during the left half
        /// of a simulation, starts the right half.
        /// </summary>
        private void CompleteCurrentRemOperation(Measurement measurement, MeasurementStatus measurementStatus)
        {
            if (measurement != null)
            {
                _LastRemOperation = _RemState;
                _DispatcherTimer.Stop();
                var resultFinishCurrentREM = _RemService.StopMeasuring();

                if (resultFinishCurrentREM != RemOperationResult.SuccessOrReady)
                {
                    NotifyRemFinished(_RemState, resultFinishCurrentREM);
                }
                else
                {
                    FinalizeMeasurement(measurement);
                    NotifyRemFinished(_RemState, resultFinishCurrentREM);

                    // On the left half this flag is still false. ExecuteBinauralSimulation sets
                    // it, so the flag is only seen here when the right half completes.
                    if (_BinauralSimulationCompleted)
                    {
                        _BinauralSimulationCompleted = false;
                        _EarSide = _OrigEarSide;
                    }

                    IsMeasurementValid = CheckMeasurementValid(measurement);
                }

                _RemState = RemState.Idle;

                // Runs after the switch to Idle, so the Execute* helper can set the new state. The
                // operation to repeat comes from _LastRemOperation.
                if (_SimulatingBinaural) ExecuteBinauralSimulation();
            }
        }

        /// <summary>
        /// Repeats the last operation on the right ear. The flags change after the start call
        /// returns, whatever that call's result, so ExecuteMeasurement still passes the ear side
        /// for the right-ear start.
        /// </summary>
        private void ExecuteBinauralSimulation()
        {
            _EarSide = EarSide.RIGHT_EAR;

            switch (_LastRemOperation)
            {
                case RemState.Calibrating:
                    ExecuteCalibration();
                    break;
                case RemState.Reuring:
                    ExecuteREUG();
                    break;
                case RemState.Reiring:
                    ExecuteREIG();
                    break;
                case RemState.AutoRemReiring:
                    ExecuteAutoRem();
                    break;
            }

            _SimulatingBinaural = false;
            _BinauralSimulationCompleted = true;
        }

        /// <summary>
        /// Calibration is saved by the service and never enters the save collections. REUG and REIG
        /// save the working curves. Auto-REM applies the curve once more and saves only on the last
        /// allowed sweep or when the curve is in range.
        /// </summary>
        private void FinalizeMeasurement(Measurement measurement)
        {
            if (measurement != null)
                switch (_RemState)
                {
                    case RemState.Calibrating:
                        _RemService.SaveCalibration();
                        break;
                    case RemState.Reuring:
                        SaveCurves();
                        break;
                    case RemState.Reiring:
                        SaveCurves();
                        break;
                    case RemState.AutoRemReiring:
                        ApplyCurvetoHI();
                        if (_ReirSweepPass == MAX_REIR_SWEEPS || CheckAcceptableReirCurve()) SaveCurves();
                        break;

                    default:
                        Logger.LogDebugData("Invalid call to CompleteCurrentRemOperation");
                        break;
                }
        }

        /// <summary>
        /// Ends a simulated both-ears run and restores the starting side. In auto-REM it stops the
        /// service and timer and resets gains; in REIG it only resets gains.
        /// </summary>
        private void ResetMeasurement()
        {
            if (_SimulatingBinaural)
            {
                _SimulatingBinaural = false;
                _EarSide = _OrigEarSide;
            }

            if (_RemState == RemState.AutoRemReiring)
            {
                _ReirSweepPass = 0;
                _ReirSweepPass = MAX_REIR_SWEEPS + 1;
                _RemService.StopMeasuring();
                _DispatcherTimer.Stop();
                ResetInstrumentToInitialGains();
            }
            else if (_RemState == RemState.Reiring)
            {
                ResetInstrumentToInitialGains();
            }
        }

        /// <summary>
        /// Saves each ear that has working points, stamping its type and input level first. Unaided
        /// curves go to slot 2; REIR curves go to the slot matching their input level, so runs at
        /// different levels are kept side by side.
        /// </summary>
        private void SaveCurves()
        {
            if (_LeftWorkingCurve.Pairs.Count > 0)
            {
                AssignCurveAttributes(_LeftWorkingCurve);

                switch (_RemState)
                {
                    case RemState.Calibrating:
                        _LeftSaveCurves[1] = _LeftWorkingCurve.Clone();
                        break;

                    case RemState.Reuring:
                        _LeftSaveCurves[2] = _LeftWorkingCurve.Clone();
                        break;
                    case RemState.Reiring:
                    case RemState.AutoRemReiring:
                        _LeftSaveCurves[(int) _LeftWorkingCurve.SoundInputLevel] = _LeftWorkingCurve.Clone();
                        break;
                }
            }

            if (_RightWorkingCurve.Pairs.Count > 0)
            {
                AssignCurveAttributes(_RightWorkingCurve);

                switch (_RemState)
                {
                    case RemState.Calibrating:
                        _RightSaveCurves[1] = _RightWorkingCurve.Clone();
                        break;

                    case RemState.Reuring:
                        _RightSaveCurves[2] = _RightWorkingCurve.Clone();
                        break;
                    case RemState.Reiring:
                    case RemState.AutoRemReiring:
                        _RightSaveCurves[(int) _RightWorkingCurve.SoundInputLevel] = _RightWorkingCurve.Clone();
                        break;
                }
            }
        }

        /// <summary>
        /// A measurement counts as valid when conversion yields at least one point, even if every
        /// value is NaN.
        /// </summary>
        private bool CheckMeasurementValid(Measurement measurement)
        {
            var result = false;

            if (measurement != null)
            {
                var curve = ConvertToSysCurve(measurement);

                result = curve != null && curve.Pairs != null && curve.Pairs.Count > 0;
            }

            return result;
        }

        /// <summary>
        /// The mode depends on _RemState, so the state must be set before this call. Exceptions are
        /// handled and the result is returned as it stood at that moment.
        /// </summary>
        private RemOperationResult StartSweep()
        {
            var result = RemOperationResult.UnspecifiedError;

            try
            {
                // Determine measurement type
                var measurementMode = CalculateMeasurementMode();

                // Execute measurement
                result = ExecuteMeasurement(measurementMode);

                HandleRemOperationResult(result);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Success starts polling and raises the started event. Login or device-info failures
        /// cancel, which raises the finished event. Any other result queries the last error,
        /// discarding it, then cancels and raises RemError. Because the cancel has already set
        /// Idle, RemError carries Idle.
        /// </summary>
        private void HandleRemOperationResult(RemOperationResult remResult)
        {
            switch (remResult)
            {
                case RemOperationResult.SuccessOrReady:
                    TrackMeasurements();
                    NotifyRemStarted(_RemState, remResult);
                    break;

                case RemOperationResult.LoginFailed:
                    CancelCurrentRemOperation();
                    break;

                case RemOperationResult.ObtainingDeviceInfoFailed:
                    CancelCurrentRemOperation();
                    break;

                case RemOperationResult.UnspecifiedError:
                default:
                    _RemService.GetLastError();
                    CancelCurrentRemOperation();
                    NotifyRemError(_RemState, remResult);
                    break;
            }
        }

        /// <summary>
        /// The ear side is passed only while _SimulatingBinaural is set. That includes the call
        /// that starts the right half, because the flag is cleared only after that call returns.
        /// </summary>
        private RemOperationResult ExecuteMeasurement(MeasurementMode mmode)
        {
            var result = RemOperationResult.UnspecifiedError;

            if (_SimulatingBinaural)
                result = _RemService.PerformMeasurement(mmode, TestInputLevel, _UncomfortableLevel, _EarSide);
            else
                result = _RemService.PerformMeasurement(mmode, TestInputLevel, _UncomfortableLevel);

            return result;
        }

        /// <summary>
        /// Calibration uses Sweep, unaided uses Fourier, and both REIR states use Insertion. Idle
        /// logs and returns MeasurementMode.None. A repeated REIG first stops the timer and the
        /// service.
        /// </summary>
        private MeasurementMode CalculateMeasurementMode()
        {
            var measurementMode = MeasurementMode.None;

            switch (_RemState)
            {
                case RemState.Calibrating:
                    Logger.LogDebugData("Starting Calibration...");
                    _RemState = RemState.Calibrating;
                    measurementMode = MeasurementMode.Sweep;
                    break;

                case RemState.Reuring:
                    Logger.LogDebugData("Starting REUR...");
                    _RemState = RemState.Reuring;
                    measurementMode = MeasurementMode.Fourier;
                    break;

                case RemState.Reiring:
                    _DispatcherTimer.Stop();
                    _RemService.StopMeasuring();
                    Logger.LogDebugData("Starting another REIR...");
                    measurementMode = MeasurementMode.Insertion;
                    break;

                case RemState.AutoRemReiring:
                    _DispatcherTimer.Stop();
                    _RemState = RemState.AutoRemReiring;
                    measurementMode = MeasurementMode.Insertion;
                    break;

                default:
                    Logger.LogData("Invalid call to StartSweep");
                    break;
            }

            return measurementMode;
        }

        private void TrackMeasurements()
        {
            _DispatcherTimer.Start();
        }

        /// <summary>
        /// Both flags are cleared first. A host start failure is only logged, and the device is
        /// initialized anyway. _IsDeviceInitialized becomes true only for a non-null, valid device,
        /// and every Perform* method and CancelCurrentRemOperation require it.
        /// </summary>
        private void InitializeDevice()
        {
            _IsDeviceInitialized = false;

            _IsRemModuleStarted = false;

            if (_RemHostNoah.StartRemModule(EarSide))
            {
                _IsRemModuleStarted = true;
            }
            else
            {
                Logger.LogData("Failed to Start RemModule...");
            }
             
            _RemDevice = _RemService.Initialize(EarSide);

            if (_RemDevice != null)
            {
                if (_RemDevice.IsValid)
                    _IsDeviceInitialized = true;
                else
                    Logger.LogData("Failed to Initialize device...");
            }
        }

        /// <summary>
        /// The REIR events take the side from _EarSide when binaural is supported, and from the
        /// service's side flag otherwise. Calibration uses the reverse choice. REUG keeps
        /// DetermineEarSide's result.
        /// </summary>
        private void NotifyRemDataReady(RemState remState, RemOperationResult result)
        {
            var side = DetermineEarSide();

            var eventArgs = new RemOperationEventArgs(remState, result, side);

            switch (remState)
            {
                case RemState.Reuring:
                    if (ReugDataReady != null) ReugDataReady(this, eventArgs);

                    break;
                case RemState.Reiring:
                    if (ReigDataReady != null)
                    {
                        if (IsBinauralSupported == true)
                            eventArgs.EarSide = _EarSide;
                        else
                            eventArgs.EarSide = _RemService.IsLeftSideMeasurement ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;

                        ReigDataReady(this, eventArgs);
                    }

                    break;
                case RemState.AutoRemReiring:
                    if (AutoRemReigDataReady != null)
                    {
                        if (IsBinauralSupported == true)
                            eventArgs.EarSide = _EarSide;
                        else
                            eventArgs.EarSide = _RemService.IsLeftSideMeasurement ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;

                        AutoRemReigDataReady(this, eventArgs);
                    }

                    break;
                case RemState.Calibrating:
                    if (CalibrationDataReady != null)
                    {
                        if (IsBinauralSupported == true)
                            eventArgs.EarSide = _RemService.IsLeftSideMeasurement ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                        else
                            eventArgs.EarSide = _EarSide;

                        CalibrationDataReady(this, eventArgs);
                    }

                    break;
            }
        }

        /// <summary>
        /// Auto-REM also raises AutoRemCompleted once the sweep limit is reached or the last range
        /// check passed, which includes a cancel because of the raised counter.
        /// </summary>
        private void NotifyRemFinished(RemState remState, RemOperationResult result)
        {
            var side = DetermineEarSide();

            var eventArgs = new RemOperationEventArgs(remState, result, side);

            if (IsBinauralSupported == true)
                eventArgs.EarSide = _EarSide;
            else
                eventArgs.EarSide = DetermineEarSide();

            switch (remState)
            {
                case RemState.Reuring:
                    if (ReugMeasurementEnded != null) ReugMeasurementEnded(this, eventArgs);

                    break;
                case RemState.Reiring:
                    if (ReigMeasurementEnded != null) ReigMeasurementEnded(this, eventArgs);

                    break;
                case RemState.AutoRemReiring:
                    if (AutoRemReigEnded != null) AutoRemReigEnded(this, eventArgs);

                    if (_ReirSweepPass >= MAX_REIR_SWEEPS || IsAcceptableREIRCurve)
                        if (AutoRemCompleted != null)
                            AutoRemCompleted(this, eventArgs);

                    break;
                case RemState.Calibrating:
                    if (CalibrationEnded != null)
                    {
                        // CalibrationEnded always reports SuccessOrReady, whatever result was
                        // passed in, cancels included.
                        eventArgs.RemResult = RemOperationResult.SuccessOrReady;
                        CalibrationEnded(this, eventArgs);
                    }

                    break;
            }
        }

        /// <summary>
        /// Raises the started event for the given state; Idle raises nothing.
        /// </summary>
        private void NotifyRemStarted(RemState remState, RemOperationResult remResult)
        {
            var side = DetermineEarSide();

            var eventArgs = new RemOperationEventArgs(remState, remResult, side);

            switch (remState)
            {
                case RemState.Reuring:
                    if (ReugMeasurementStarted != null) ReugMeasurementStarted(this, eventArgs);

                    break;
                case RemState.Reiring:
                    if (ReigMeasurementStarted != null) ReigMeasurementStarted(this, eventArgs);

                    break;
                case RemState.AutoRemReiring:
                    if (AutoRemReigStarted != null) AutoRemReigStarted(this, eventArgs);

                    break;
                case RemState.Calibrating:
                    if (CalibrationStarted != null) CalibrationStarted(this, eventArgs);

                    break;
            }
        }

        /// <summary>
        /// The error event carries NO_EARS rather than a measured side.
        /// </summary>
        private void NotifyRemError(RemState remState, RemOperationResult remResult)
        {
            if (RemError != null) RemError(this, new RemOperationEventArgs(remState, remResult, EarSide.NO_EARS));
        }

        #region Helpers

        /// <summary>
        /// Each helper sets _RemState before StartSweep, because CalculateMeasurementMode and the
        /// tick handler read it.
        /// </summary>
        private RemOperationResult ExecuteCalibration()
        {
            _RemState = RemState.Calibrating;
            return StartSweep();
        }

        private RemOperationResult ExecuteREUG()
        {
            _RemState = RemState.Reuring;
            return StartSweep();
        }

        /// <summary>
        /// Every auto-REM run starts from the initial gains and sweep pass 1. No sweep starts when
        /// the reset fails.
        /// </summary>
        private RemOperationResult ExecuteAutoRem()
        {
            var result = RemOperationResult.UnspecifiedError;

            if (ResetInstrumentToInitialGains() == true)
            {
                _ReirSweepPass = 1;
                _RemState = RemState.AutoRemReiring;
                result = StartSweep();
            }

            return result;
        }

        private RemOperationResult ExecuteREIG()
        {
            _RemState = RemState.Reiring;
            return StartSweep();
        }

        /// <summary>
        /// Applies the current working curves to the programs for _EarSide. NO_EARS throws; inside
        /// a tick, that exception is caught and the operation is cancelled.
        /// </summary>
        private bool ApplyCurvetoHI()
        {
            var result = false;

            switch (_EarSide)
            {
                case EarSide.LEFT_EAR:
                    if (_LeftRemProgram != null)
                    {
                        _LeftRemProgram.ApplyResponse(LeftWorkingCurve);
                        result = true;
                    }

                    break;
                case EarSide.RIGHT_EAR:
                    if (_RightRemProgram != null)
                    {
                        _RightRemProgram.ApplyResponse(RightWorkingCurve);
                        result = true;
                    }

                    break;
                case EarSide.BOTH_EARS:
                    if (_LeftRemProgram != null && _RightRemProgram != null)
                    {
                        _LeftRemProgram.ApplyResponse(LeftWorkingCurve);
                        _RightRemProgram.ApplyResponse(RightWorkingCurve);
                        result = true;
                    }

                    break;
                default:
                    throw new Exception("Ear side must be left, right or both.");
            }

            return result;
        }

        /// <summary>
        /// BOTH_EARS uses the non-short-circuit &amp;, so both programs are evaluated. A missing
        /// program leaves the result false, and NO_EARS throws.
        /// </summary>
        private bool CheckAcceptableReirCurve()
        {
            IsAcceptableREIRCurve = false;

            switch (_EarSide)
            {
                case EarSide.LEFT_EAR:
                    if (_LeftRemProgram != null)
                        IsAcceptableREIRCurve = _LeftRemProgram.IsResponseInRange(LeftWorkingCurve);

                    break;
                case EarSide.RIGHT_EAR:
                    if (_RightRemProgram != null)
                        IsAcceptableREIRCurve = _RightRemProgram.IsResponseInRange(RightWorkingCurve);

                    break;
                case EarSide.BOTH_EARS:
                    if (_LeftRemProgram != null && _RightRemProgram != null)
                        IsAcceptableREIRCurve = _LeftRemProgram.IsResponseInRange(LeftWorkingCurve) &
                                                _RightRemProgram.IsResponseInRange(RightWorkingCurve);

                    break;
                default:
                    throw new Exception("Ear side must be left, right or both.");
            }

            return IsAcceptableREIRCurve;
        }

        /// <summary>
        /// Resets the programs for _EarSide. It returns false when the needed program is missing,
        /// for NO_EARS (no case matches), or when the reset throws, in which case the exception is
        /// handled here.
        /// </summary>
        private bool ResetInstrumentToInitialGains()
        {
            bool result = false;

            try
            {
                switch (_EarSide)
                {
                    case EarSide.LEFT_EAR:
                        if (_LeftRemProgram != null)
                        {
                            _LeftRemProgram.ResetToInitialGains();

                            result = true;
                        }

                        break;
                    case EarSide.RIGHT_EAR:
                        if (_RightRemProgram != null)
                        {
                            _RightRemProgram.ResetToInitialGains();
                            result = true;
                        }

                        break;
                    case EarSide.BOTH_EARS:
                        if (_LeftRemProgram != null && _RightRemProgram != null)
                        {
                            _LeftRemProgram.ResetToInitialGains();
                            _RightRemProgram.ResetToInitialGains();
                            result = true;
                        }

                        break;
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
         
            return result;
            }

        /// <summary>
        /// With binaural support and a both-ears start, the service's side flag tells which ear the
        /// current data belongs to. Otherwise _EarSide is used, which is LEFT_EAR and then
        /// RIGHT_EAR during a simulated run.
        /// </summary>
        private EarSide DetermineEarSide()
        {
            var determinedEarSide = EarSide.NO_EARS;

            if (IsBinauralSupported == true && _OrigEarSide == EarSide.BOTH_EARS)
                determinedEarSide = _RemService.IsLeftSideMeasurement ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
            else
                determinedEarSide = _EarSide;
            return determinedEarSide;
        }

        /// <summary>
        /// Reads false when there is no left program; setting it then does nothing.
        /// </summary>
        public bool IsLeftMuted
        {
            get => _LeftRemProgram?.Mute == true;
            set { if (_LeftRemProgram != null) _LeftRemProgram.Mute = value; }
        }

        public bool IsRightMuted
        {
            get => _RightRemProgram?.Mute == true;
            set { if (_RightRemProgram != null) _RightRemProgram.Mute = value; }
        }

        /// <summary>
        /// Empties the current curve objects in place. UpdateMeasurement later replaces the working
        /// curve objects entirely.
        /// </summary>
        private void ClearWorkingCurves()
        {
            _LeftWorkingCurve.Pairs.Clear();
            _RightWorkingCurve.Pairs.Clear();

            _RawLeftCurve.Pairs.Clear();
            _RawRightCurve.Pairs.Clear();
        }

        private void ClearRawCurves()
        {
            _RawLeftCurve.Pairs.Clear();
            _RawRightCurve.Pairs.Clear();
        }

        /// <summary>
        /// Casts an integer chosen by _RemState to MeasurementMode. Calibration and single-ear runs
        /// use the combined call; a both-ears run fetches the channel the service reports as
        /// current.
        /// </summary>
        private MeasurementData GetMeasurementData()
        {
            MeasurementData measurementData = null;
            var mmode = (MeasurementMode) (_RemState == RemState.Calibrating
                ? 1
                : _RemState == RemState.Reuring
                    ? 2
                    : 3);

            if (_RemState == RemState.Calibrating || _EarSide == EarSide.LEFT_EAR || _EarSide == EarSide.RIGHT_EAR)
                measurementData = _RemService.GetMeasurementData(mmode);
            else if (_RemService.IsLeftSideMeasurement)
                measurementData = _RemService.GetLeftMeasurementData(mmode);
            else
                measurementData = _RemService.GetRightMeasurementData(mmode);
            return measurementData;
        }

        /// <summary>
        /// Raises data-ready for the state the caller passes in, which is _RemState on each tick.
        /// </summary>
        private void ProcessMeasurementData(RemState remState, MeasurementData measurementData)
        {
            if (!measurementData.IsNullObject)
            {
                UpdateMeasurement(measurementData.Smooth);
                NotifyRemDataReady(remState, RemOperationResult.SuccessOrReady);
            }
        }

        private void WriteSysCurve(string curveName, SysCurve curve)
        {
            foreach (var itrPair in curve.Pairs) { }
        }

        #endregion
    }
}
