/*
 * Each value is assigned explicitly, so reordering members keeps their numbers. The gaps 3–32, 36
 * and 40–47 hold no member.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum RemImcCommandCode
    {
        NoOp = 0,
        SetProtocolNumber = 1,
        ShowModule = 2,
        SetSignalLevel = 33,
        SetSignalType = 34,
        SetFrequencyRange = 35,
        SetMeasurement = 37,
        SetTargetCurve = 38,
        ClearCurve = 39,
        StartCalibration = 48,
        StartMeasurement = 49,
        StopMeasurement = 50,
        StoreData = 51
    }
}
