/*
 * Three calibration message states with explicit values; None is zero, the default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum CalibrationMessageState
    {
        None = 0,
        CalibrationRecommended = 1,
        MaRIECalibrationRequired = 2,
    }
}
