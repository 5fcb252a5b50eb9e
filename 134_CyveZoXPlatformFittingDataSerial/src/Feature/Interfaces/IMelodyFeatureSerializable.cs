/*
 * Adds the melody command, decibel bounds, default value and category to the feature contract, as
 * implemented by MelodyFeatureSerializable.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces
{
    public interface IMelodyFeatureSerializable : IFeatureSerializable
    {
        string Command { get; set; }
        int DBMax { get; set; }
        int DBMin { get; set; }
        string DefaultValue { get; set; }
        MelodyFeatureCategory MelodyCategory { get; set; }
    }
}
