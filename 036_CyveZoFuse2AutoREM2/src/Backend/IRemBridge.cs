/*
 * Defines the per-ear bridge to a REM measurement module. Async methods start tube calibration,
 * unaided gain, insertion gain or AutoREM runs, and each returns an IMC2RetParam. Progress comes
 * back through events. Each operation has its own event group, covering start, data ready, end and
 * cancel, and RemError reports failures separately. GetCurves reads the collected curves for one
 * side.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using Privevex.IMC2.DataDefinitions;
using System;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using static CyveZo.Fuse2.AutoREM2.Backend.RemEventHandlers;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public interface IRemBridge
    {
        #region Events

        event EventHandler PrepareSystemEnded;
        event EventHandler HeartBeatReceived;

        event EventHandler CalibrationStarted;
        event RemOperationEventHandler CalibrationDataReady;
        event RemFinishedOperationEventHandler CalibrationEnded;
        event EventHandler CalibrationCancelled;

        event EventHandler ReugMeasurementStarted;
        event RemOperationEventHandler ReugDataReady;
        event RemFinishedOperationEventHandler ReugMeasurementEnded;
        event EventHandler ReugMeasurementCancelled;

        event EventHandler ReigMeasurementStarted;
        event RemOperationEventHandler ReigDataReady;
        event RemFinishedOperationEventHandler ReigMeasurementEnded;
        event EventHandler ReigMeasurementCancelled;

        event EventHandler AutoRemReigStarted;
        event RemOperationEventHandler AutoRemReigDataReady;
        event RemFinishedOperationEventHandler AutoRemReigEnded;
        /// <summary>
        /// AutoRemCompleted uses the finished-operation handler like the end events, but it has no
        /// matching started or cancelled event.
        /// </summary>
        event RemFinishedOperationEventHandler AutoRemCompleted;
        event EventHandler AutoRemReigCancelled;

        event RemErrorHandler RemError;

        #endregion


        #region Properties
        bool IsAcceptableREIRCurve { get; }

        bool IsIdle { get; }

        /// <summary>
        /// Apart from SelectedTargetType, this is the only settable property, so callers can mark
        /// preparation as cancelled.
        /// </summary>
        bool IsPreparationCancelled { get; set; }

        EarSide EarSide { get; }

        TargetTypes SelectedTargetType { get; set; }
        #endregion        

        #region Public Methods
        Task<IMC2RetParam> SaveToNoah();

        Task<IMC2RetParam> PerformTubeCalibration();

        Task<IMC2RetParam> PerformUnaidedGainMeasurement(TSignalType signalType, InputLevel inputLevel,
          int inputLevelInDb);

        /// <summary>
        /// Both ear programs are passed together, along with whether the fitting is open.
        /// </summary>
        Task<IMC2RetParam> PerformAutoRem(TSignalType signalType, InputLevel inputLevel, int inputLevelInDb,
          IRemProgram leftRemProgram, IRemProgram rightRemProgram, bool isOpenFitting);

        CurveCollection GetCurves(EarSide side);

        /// <summary>
        /// clearRemOffsets defaults to true when callers omit it.
        /// </summary>
        Task<IMC2RetParam> CancelCurrentRemOperation(bool clearRemOffsets = true);

        Task<IMC2RetParam> PerformInsertionGainMeasurement(TSignalType signalType, InputLevel inputLevel,
          int inputLevelInDb, IRemProgram leftRemProgram, IRemProgram rightRemProgram, bool isOpenFitting);

        #endregion
    }
}
