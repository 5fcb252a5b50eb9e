/*
 * LED states of the fitting dongle; GreenSolid is the default value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum FittingDongleStatus
    {
        GreenSolid,
        GreenSlowBlink,
        GreenFastBlink,
        RedBlink,
        LedOff
    }
}
