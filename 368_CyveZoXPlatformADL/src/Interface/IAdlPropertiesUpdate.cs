/*
 * Charger and battery statistics: use time in the charger, the number of power downs, and
 * histograms of charge level on entering and exiting the charger, charging time, idle time in the
 * charger and use time from full charge to low battery. Each get-only ...Intervals member sits
 * beside a settable histogram of the same name.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesUpdate
    {
        int[]? HistogramOnUseTimeFromFullChargeToLowBatIntervals { get; }
        int[]? HistogramOnUseTimeFromFullChargeToLowBat { get; set; }
        double TotalUseTimeInCharger { get; set; }
        int[]? HistogramOnChargeIntervals { get; }
        int[]? HistogramOnChargeWhenEnteringCharger { get; set; }
        int[]? HistogramOnChargeWhenExitingCharger { get; set; }
        int NumberOfPowerDowns { get; set; }
        double[]? HistogramOnChargingTimeIntervals { get;}
        int[]? HistogramOnChargingTime { get; set; }
        int[]? HistogramOnIdleTimeInChargerIntervals { get; }
        int[]? HistogramOnIdleTimeInCharger { get; set; }
    }
}
