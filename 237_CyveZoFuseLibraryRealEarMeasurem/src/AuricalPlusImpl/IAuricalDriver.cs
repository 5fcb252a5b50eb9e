/*
 * Abstracts the AuricalPlus hardware calls that AuricalServiceImpl makes, so the service can be
 * built with any implementation of this interface. The service compares most of these
 * RemOperationResult values with SuccessOrReady.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    public interface IAuricalDriver
    {
        PublicApi.DataTransfer.RemError GetLastError();
        /// <summary>
        /// The service reads the passed device after this call to choose a stimulus type, and it
        /// does so only when the result is SuccessOrReady.
        /// </summary>
        PublicApi.Enums.RemOperationResult PerformSetup(PublicApi.DataTransfer.RemDevice device, EarSide side);
        PublicApi.Enums.RemOperationResult StopMeasuring();
        PublicApi.Enums.RemOperationResult SetUncomfortableLevel(int uncomfortableLevel);
        PublicApi.Enums.RemOperationResult StartMeasurement(PublicApi.Enums.MeasurementMode mode, int level);
        PublicApi.Enums.RemOperationResult SetCalibration(MeasurementParameters parameters);
        void UpdateMeasurementData(MeasurementData data);
        PublicApi.Enums.RemOperationResult ReleaseResources();
        void SetProbe(int probe);
        void SetOutputType(PublicApi.Enums.OutputPort outputType);
    }
}
