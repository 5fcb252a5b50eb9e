/*
 * Starts a calibration and returns a RemOperationResult; stopping a calibration returns nothing.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Interfaces
{
    public interface ICalibrate
    {
        CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums.RemOperationResult StartCalibration();
        void StopCalibration();
   }
}
