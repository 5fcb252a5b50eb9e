/*
 * The public surface of a real-ear measurement device. It initializes for an ear, runs or stops a
 * measurement by mode, optionally for a given side, and fetches data overall or per side. It also
 * saves calibration, reports the last error and releases resources. A further group covers
 * device-specific settings: output port, probe and probe configuration, and measurement types,
 * while RemDevice tells which device is in use.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi
{
    public interface IRemDeviceService
    {
        RemDevice Initialize(EarSide side);
        RemOperationResult PerformMeasurement(MeasurementMode mode, int level, int uncomfortableLevel);
        RemOperationResult PerformMeasurement(MeasurementMode mode, int level, int uncomfortableLevel, EarSide side);
        RemOperationResult StopMeasuring();
        MeasurementData GetMeasurementData(MeasurementMode mode);
        MeasurementData GetLeftMeasurementData(MeasurementMode mode);
        MeasurementData GetRightMeasurementData(MeasurementMode mode);
        bool IsLeftSideMeasurement { get; }

        MeasurementData GetSavedData();
        void SaveCalibration();
        void SaveCalibration(MeasurementData data);
        
        RemError GetLastError();

        RemOperationResult ReleaseResources();

        /* AURICAL PLUS SPECIFIC STUFF */
        void SetOutputType(OutputPort outputType);

        void SetProbe(int probe);
        void SetProbeConfiguration(ProbeConfiguration probe);
        int GetMeasurementTypes();

        RemDeviceID RemDevice { get;}

    }

    /// <summary>
    /// Unknown is 0, so an unset RemDeviceID reads as Unknown.
    /// </summary>
    public enum RemDeviceID
    {
        Unknown,
        AuricalFreeFit,
        AuricalPlus
    }
}
