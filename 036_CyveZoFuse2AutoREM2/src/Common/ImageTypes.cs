/*
 * Lists image kinds for preparation, tube calibration and the two measurements.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public enum ImageTypes
    {
        Undefined,
        Preparation,
        TubeCalibration,
        REUG,
        REIG
    }
}
