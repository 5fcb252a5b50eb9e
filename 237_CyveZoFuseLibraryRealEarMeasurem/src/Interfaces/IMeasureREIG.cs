/*
 * Starts and stops an REIG measurement, with the level given in tenths of a dB, so 650 means 65
 * dB.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Interfaces
{
    public interface IMeasureREIG
    {
        RemOperationResult MeasureREIG(bool isAutoRem, int measurementLevelInTenthsdB);
        RemOperationResult StopMeasureREIG();
    }
}
