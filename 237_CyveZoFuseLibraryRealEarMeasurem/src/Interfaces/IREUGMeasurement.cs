/*
 * Starts and stops an REUG measurement at a level in tenths of a dB, e.g. 700 for 70 dB.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Interfaces
{
    public interface IREUGMeasurement
    {
        RemOperationResult MeasureREUG(int measurementLevelInTenthsdB);
        RemOperationResult StopMeasureREUG();
    }
}
