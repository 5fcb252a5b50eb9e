/*
 * Two enums numbered implicitly in declaration order: button feature kinds run 0 to 5 and press
 * kinds run 0 to 7.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ButtonFeatureType
    {
        ConfigurableMultiButton,

        CoonfigurableButton,

        NonConfigurableButton,
        Wireless,
        HiFeature,
        Ratatosk
    }
    public enum ButtonPressTypes
    {
        ShortPush,
        LongPush,
        ShortPressUp,
        LongPressUp,
        ShortPressDown,
        LongPressDown,
        HIVC,
        BatteryLevel
    }
}
