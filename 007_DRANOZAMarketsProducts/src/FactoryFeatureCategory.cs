/*
 * Defines two enums with implicit values counting up from zero, so Instrument and Omni are each
 * type's default.
 */
namespace DRANOZA.Markets.Products;


public enum FactoryFeatureCategory
{
    Instrument,
    Program
}

public enum FactoryInputMode
{
    Omni,
    AdaptiveDirectionality,
    AdaptiveDirectionalitySoftSwitching,
    Bass2FocusHyperCardioid,
    ExternalStreamingMic1,
    DAIMic1,
    TelecoilMic1
}
