/*
 * Core usage statistics for a device: total and per-preset use time, on-time and boot counts,
 * preset switches, input power, environment and volume histograms, bass-state time and satisfy
 * progress. HistogramOnClassifiedEnvironmentPerPreset is two-dimensional, with one row per preset
 * and one column per environment.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesBasic
    {
        double TotalUseTime { get; set; }
        double[]? UseTimePerPreset { get; set; }
        int[]? HistogramOnTime { get; set; }
        int NumberOfDeviceBoots { get; set; }
        int NumberOfPresetSwitches { get; set; }
        double[]? HistogramOnInputPowerPreset1 { get; set; }
        double[,]? HistogramOnClassifiedEnvironmentPerPreset { get; set; }
        double[]? HistogramOnMeanVolumeControlLevelPreset1 { get; set; }
        double[]? MeanVolumeControlLevelPerPreset { get; set; }
        double[]? MeanVolumeControlLevelPerEnvironmentPreset1 { get; set; }
        double[]? Bass3StateHistogram { get; set; }
        double[]? SatisfyProgressPercentage { get; set; }
    }
}
