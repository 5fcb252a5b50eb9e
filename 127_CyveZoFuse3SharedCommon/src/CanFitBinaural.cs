/*
 * Result of a binaural check: OK is zero and the default, and every other member names one
 * mismatch kind.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum CanFitBinaural
    {
        OK,
        MisMatchWireless,
        MisMatchAlgo,
        MisMatchAccessories,
        MisMatchMFI,
        MisMatchCICWireless,
        MisMatchReceiverType,
        MisMatchFamilyGroup,
        MisMatchCROSTransmitters,
        MisMatchCROSFittingSupport,
        MisMatchDedicatedBimodal,
    }
}
