/*
 * Chooses between OpenREM (0, the default) and ClosedREM (1).
 */
namespace Privevex.IMC2.DataDefinitions
{
    public enum TMeasurementCalibrationMode : int
    {
        OpenREM   = 0,
        ClosedREM = 1,
    }
}
