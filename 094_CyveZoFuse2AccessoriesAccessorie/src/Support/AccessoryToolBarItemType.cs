/*
 * Toolbar entries for accessory families, single accessories and user guides, each carrying a
 * Display Description value.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public enum AccessoryToolBarItemType
    {
        [Display(Description = "1984")]
        ParentItem,
        [Display(Description = "10839")]
        StreamerFamily,
        [Display(Description = "6850")]
        StreamerTwo,
        [Display(Description = "10956")]
        RemoteControlFamily,
        [Display(Description = "3858")]
        RemoteControl,
        [Display(Description = "8836")]
        MultiMicFamily,
        /// <summary>
        /// SpouseMic, SpouseMic2 and SpouseMic2Pro share one Description value, so reading the
        /// Description cannot tell them apart.
        /// </summary>
        [Display(Description = "10957")]
        SpouseMic,
        [Display(Description = "10957")]
        SpouseMic2,
        [Display(Description = "10957")]
        SpouseMic2Pro,
        [Display(Description = "9014")]
        MicroMic,
        [Display(Description = "10958")]
        PhoneClipFamily,
        [Display(Description = "3868")]
        PhoneClip,
        [Display(Description = "2017")]
        UserGuides,
        /// <summary>
        /// Carries the same Description value as StringIDs.TVStreamer3 in WirelessAccessory.
        /// </summary>
        [Display(Description = "10933")]
        Apollo_TVStreamer
    }
}
