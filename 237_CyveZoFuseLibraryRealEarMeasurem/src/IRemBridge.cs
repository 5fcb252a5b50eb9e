/*
 * Describes a real ear measurement session. Its operations cover tube calibration, unaided
 * measurement, REIG, auto REM, cancelling and saving to Noah, and most of them return a
 * RemOperationResult. Events mark when each kind of measurement starts, ends and has data ready.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.RealEarMeasurement
{
    public interface IRemBridge
    {
        /// <summary>
        /// All events share the RemOperationEventHandler delegate declared on RemBridge, so a
        /// handler tells operations apart by the event it is subscribed to.
        /// </summary>
        event RemBridge.RemOperationEventHandler ReigDataReady;
        event RemBridge.RemOperationEventHandler ReugDataReady;
        event RemBridge.RemOperationEventHandler CalibrationDataReady;
        event RemBridge.RemOperationEventHandler AutoRemReigDataReady;

        event RemBridge.RemOperationEventHandler ReugMeasurementStarted;
        event RemBridge.RemOperationEventHandler ReugMeasurementEnded;
        event RemBridge.RemOperationEventHandler ReigMeasurementStarted;
        event RemBridge.RemOperationEventHandler ReigMeasurementEnded;
        event RemBridge.RemOperationEventHandler AutoRemReigStarted;
        event RemBridge.RemOperationEventHandler AutoRemReigEnded;
        event RemBridge.RemOperationEventHandler CalibrationStarted;
        event RemBridge.RemOperationEventHandler CalibrationEnded;
        event RemBridge.RemOperationEventHandler AutoRemCompleted;
        event RemBridge.RemOperationEventHandler RemError;

        bool IsAcceptableREIRCurve { get; }

        bool IsBinauralSupported { get; set; }

        SysCurve LeftWorkingCurve { get; }

        SysCurve RightWorkingCurve { get; }

        int TestInputLevel { get; set; }

        bool IsIdle { get; }

        EarSide EarSide { get; set; }
        bool IsLeftMuted { get; set; }
        bool IsRightMuted { get; set; }

        RemOperationResult SaveToNoah();

        RemOperationResult PerformTubeCalibration();

        RemOperationResult PerformUnaidedMeasurement();

        RemOperationResult PerformAutoRem();

        CurveCollection GetCurves(EarSide side);

        RemOperationResult CancelCurrentRemOperation();

        /// <summary>
        /// Unlike the Perform operations, stopping the module reports only success or failure as a
        /// bool.
        /// </summary>
        bool StopRemModule();


        RemOperationResult PerformREIG();

        MeasurementData GetSavedData();
    }
}
