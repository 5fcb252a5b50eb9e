/*
 * Lists the ways a running measurement can be stopped, backed by int.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend.Common
{
    public enum StopMeasurementType : int
    {
        Wait,
        Immediately,
        StopTubeCalibration,
        StopInSituCalibration,
    }
}
