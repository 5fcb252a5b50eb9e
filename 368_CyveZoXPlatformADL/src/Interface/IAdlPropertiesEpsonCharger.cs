/*
 * Error counters reported by a charger, one integer per error kind. SerializationReader reads each
 * one from an unsigned 16-bit word, and SerializationWriter writes each one back as an unsigned
 * 16-bit word.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesEpsonCharger
    {
        int EpsonChargerHalfHourError { get; set; }
        int EpsonChargerVoltageCommonCollectorLowError { get; set; }
        int EpsonChargerTempLowError { get; set; }
        int EpsonChargerFlashCycleError { get; set; }
        int EpsonChargerOverVoltageError { get; set; }
        int EpsonChargerFlashSystemError { get; set; }
        int EpsonChargerBatteryError { get; set; }
        int EpsonChargerAdError { get; set; }
        int EpsonChargerTempHighError { get; set; }
    }
}
