/*
 * Adds the LED category and command id to the feature contract, as implemented by
 * LedFeatureSerializable.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces
{
    public interface ILedFeatureSerializable : IFeatureSerializable
    {
        LedFeatureCategory Category { get; set; }
        string CommandId { get; set; }
    }
}
