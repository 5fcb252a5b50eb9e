/*
 * Pairs one audiometric measurement value with a string identifier and a display name object.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceAudiometricMeasurement
    {
        AudiometricMeasurement AudiometricMeasurement { get; set; }
        string StringID { get; set; }
        ObjectName Name { get; set; }
    }
}
