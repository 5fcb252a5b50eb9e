/*
 * Numbers the input modes with consecutive values from 0x00 to 0x20. InputModeTypeConverter parses
 * the member names in any letter case, and InputModeSetups keys its table on these values.
 */
namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines different input modes.
    /// </summary>
    public enum InputModeType
    {
        Bass3Monitor = 0x00,

        Bass3Focus = 0x01,

        TelecoilUnequalized = 0x02,

        Mic2 = 0x03,

        Mic2Unequalized = 0x04,

        DAIUnequalized = 0x05,

        DAIMic1 = 0x06,

        ExternalStreamingMic1 = 0x07,

        Omni = 0x08,

        TelecoilMic1 = 0x09,

        AdaptiveDirectionality = 0x0A,

        AdaptiveDirectionalitySoftSwitching = 0x0B,

        Bass2Monitor = 0x0C,

        Bass2FocusHyperCardioid = 0x0D,

        /// <summary>
        /// Bass4Monitor and Bass4Focus have no entry in the InputModeSetups table, so its enum
        /// lookups throw KeyNotFoundException for these two values.
        /// </summary>
        Bass4Monitor = 0x0E,

        Bass4Focus = 0x0F,

        SpatialHearingLite = 0x10,

        Bass45Monitor = 0x11,

        Bass45Focus = 0x12,

        DAITelecoilMic1 = 0x13,

        PinnaRestoration = 0x14,

        Bass5Focus = 0x15,

        Bass5Monitor = 0x16,

        Bass5MieFocus = 0x17,

        Bass5MieMonitor = 0x18,

        Bass5MieMonauralFocus = 0x19,

        Bass5MieMonauralMonitor = 0x1A,

        MiePinnaRestoration = 0x1B,

        BilateralBeamformer = 0x1C,

        MieSpatialHearingLite = 0x1D,

        Mic1Unequalized = 0x1E,

        Mic3 = 0x1F,

        Mic3Unequalized = 0x20,
    }
}
