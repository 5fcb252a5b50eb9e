/*
 * Lists the input modes, starting with Omni as zero. Values follow declaration order, so inserting
 * a member shifts the number of every later member and breaks any value that has been stored.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public enum InputModeType
    {
        Omni = 0,
        AdaptiveDirectionality,
        AdaptiveDirectionalitySoftSwitching,
        Bass2Monitor,
        Bass2FocusHyperCardioid,
        Bass3Monitor,
        Bass3Focus,
        Bass4Monitor,
        Bass4Focus,
        Bass45Monitor,
        Bass45Focus,
        SpatialHearingLite,
        Telecoil,
        TelecoilUnequalized,
        TelecoilMic1,
        Mic2,
        Mic2Unequalized,
        DAI,
        DAIUnequalized,
        DAIMic1,
        PhoneEarToEarStreamingMic1,
        PhoneEarToEarStreamingTelecoil,
        PhoneEarToEarStreamingTelecoilMic1,
        ExternalStreaming,
        ExternalStreamingMic1,
        DAITelecoil,
        DAITelecoilMic1,
        // The modes the telecoil noise reduction names.
        Audio,
        /// <summary>
        /// Audio above is 27, so this member is 28, and Cros ends the list at 31.
        /// </summary>
        UplinkMemory1,
        UplinkMemory2,
        Datalog,
        Cros,
    }
}
