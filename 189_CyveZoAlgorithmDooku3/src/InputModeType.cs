/*
 * Lists every input mode. Values are implicit and follow declaration order from 0, so inserting or
 * reordering a member renumbers every member after it. Members with a Display attribute carry a
 * display name, an Order and the InputMode group for any code that reads this metadata; members
 * without one have none. InputModeTypeConverter.ConvertToInputMode parses member names into these
 * values, ignoring case.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.ComponentModel.DataAnnotations;

    public enum InputModeType
    {
        /// <summary>
        /// Bass3Monitor is 0 and each member counts up by one, so Omni is 8 and
        /// Bass7BilateralBeamformer, the last of 39 members, is 38.
        /// </summary>
        Bass3Monitor,
        Bass3Focus,
        TelecoilUnequalized,
        Mic2,
        Mic2Unequalized,
        DAIUnequalized,
        DAIMic1,
        ExternalStreamingMic1,
        /// <summary>
        /// Display Order starts at 7 here and rises by one for each decorated member up to 30,
        /// apart from the enum value: Omni has value 8 but Order 7.
        /// </summary>
        [Display(Name = "Omnidirectional", Order = 7, GroupName = "InputMode")]
        Omni,
        TelecoilMic1,
        [Display(Name = "AdaptiveDirectionality", Order = 8, GroupName = "InputMode")]
        AdaptiveDirectionality,
        [Display(Name = "AdaptiveDirectionality - Soft switching", Order = 9, GroupName = "InputMode")]
        AdaptiveDirectionalitySoftSwitching,
        Bass2Monitor,
        Bass2FocusHyperCardioid,
        [Display(Name = "Bass4 - Monitor", Order = 10, GroupName = "InputMode")]
        Bass4Monitor,
        [Display(Name = "Bass4 - Focus", Order = 11, GroupName = "InputMode")]
        Bass4Focus,
        [Display(Name = "Spatial Hearing Lite", Order = 12, GroupName = "InputMode")]
        SpatialHearingLite,
        [Display(Name = "Bass4+ - Monitor", Order = 13, GroupName = "InputMode")]
        Bass45Monitor,
        [Display(Name = "Bass4+ - Focus", Order = 14, GroupName = "InputMode")]
        Bass45Focus,
        /// <summary>
        /// DAITelecoilMic1 has no Display attribute, so the Order count goes straight from
        /// Bass45Focus at 14 to PinnaRestoration at 15.
        /// </summary>
        DAITelecoilMic1,
        [Display(Name = "Pinna Restoration", Order = 15, GroupName = "InputMode")]
        PinnaRestoration,
        [Display(Name = "Bass5 [C] - Focus", Order = 16, GroupName = "InputMode")]
        Bass5Focus,
        [Display(Name = "Bass5 [C] - Monitor", Order = 17, GroupName = "InputMode")]
        Bass5Monitor,
        [Display(Name = "Bass5 [C,M] - Focus", Order = 18, GroupName = "InputMode")]
        Bass5MieFocus,
        [Display(Name = "Bass5 [C,M] - Monitor", Order = 19, GroupName = "InputMode")]
        Bass5MieMonitor,
        [Display(Name = "Bass5 [C,M] Monaural - Focus", Order = 20, GroupName = "InputMode")]
        Bass5MieMonauralFocus,
        [Display(Name = "Bass5 [C,M] Monaural - Monitor", Order = 21, GroupName = "InputMode")]
        Bass5MieMonauralMonitor,
        [Display(Name = "Pinna Restoration (Mie)", Order = 22, GroupName = "InputMode")]
        MiePinnaRestoration,
        [Display(Name = "Bilateral Beamformer", Order = 23, GroupName = "InputMode")]
        BilateralBeamformer,
        [Display(Name = "Spatial Hearing Lite (Mie)", Order = 24, GroupName = "InputMode")]
        MieSpatialHearingLite,
        /// <summary>
        /// Mic1Unequalized, Mic3 and Mic3Unequalized have values 30 to 32 and no display name,
        /// though decorated modes come before and after them.
        /// </summary>
        Mic1Unequalized,
        Mic3,
        Mic3Unequalized,
        [Display(Name = "Bass6 - Focus", Order = 25, GroupName = "InputMode")]
        Bass6Focus,
        [Display(Name = "Bass6 - Monitor", Order = 26, GroupName = "InputMode")]
        Bass6Monitor,
        [Display(Name = "Bass6 (Mie) - Focus", Order = 27, GroupName = "InputMode")]
        Bass6MieFocus,
        [Display(Name = "Bass6 (Mie) - Monitor", Order = 28, GroupName = "InputMode")]
        Bass6MieMonitor,
        [Display(Name = "Bass6 Bilateral Beamformer", Order = 29, GroupName = "InputMode")]
        Bass6BilateralBeamformer,
        [Display(Name = "Bass7 Bilateral Beamformer", Order = 30, GroupName = "InputMode")]
        Bass7BilateralBeamformer
    }
}
