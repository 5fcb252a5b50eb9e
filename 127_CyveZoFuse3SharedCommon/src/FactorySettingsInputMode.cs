/*
 * Input modes numbered implicitly 0 to 9 with Omni as the default; inserting a member renumbers
 * every later one.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum FactorySettingsInputMode
    {
        Omni,
        AdaptiveDirectionality,
        AdaptiveDirectionalitySoftSwitching,
        Bass2FocusHyperCardioid,
        ExternalStreamingMic1,
        DAIMic1,
        TelecoilMic1,
        FixedDirectional,
        RemoteStreamer,
        DynamicExternalMic
    }
}
