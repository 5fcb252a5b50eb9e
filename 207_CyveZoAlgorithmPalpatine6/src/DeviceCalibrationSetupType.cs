/*
 * Eight calibration setups in Open and Closed pairs, numbered from zero, so even values are Open
 * and odd values are Closed.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public enum DeviceCalibrationSetupType
    {
        NormalPowerOpen = 0,
        NormalPowerClosed,
        NormalPowerExtendedBandwidthOpen,
        NormalPowerExtendedBandwidthClosed,
        HighPowerOpen,
        HighPowerClosed,
        LowPowerLowNoiseOpen,
        LowPowerLowNoiseClosed
    }
}
