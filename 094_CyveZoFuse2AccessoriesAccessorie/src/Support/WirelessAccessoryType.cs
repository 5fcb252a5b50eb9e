using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    /// <summary>
    /// An enum used to describe the type of the wireless accessory
    /// </summary>
    public enum WirelessAccessoryType
    {
        /// <summary>
        /// Card category chosen in WirelessAccessory from the accessory type.
        /// </summary>
        LegacyNonStreamer,

        LegacyStreamer,

        BleTvStreamer,

        BleSpouseMic
    }
}
