using System;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
    /// <summary>
    /// Mapper used to map <see cref="AdvertisingEventType"/> to a string
    /// </summary>
    public static class AdvertingEventTypeMapper
    {
        /// <summary>
        /// Maps the advertising event type to a string.
        /// </summary>
        /// <param name="advertisingEventType">Type of the advertising event.</param>
        /// <returns>The advertising event type as a string.</returns>
        public static string MapTypeToString(AdvertisingEventType advertisingEventType)
        {
            // Only the five listed types get a name; any other value, say one whose byte is 26,
            // falls to the default and shows as "Unknown Event Type (0x1A)".
            switch(advertisingEventType)
            {
                case AdvertisingEventType.ADV_DIRECT_IND:
                    return nameof(AdvertisingEventType.ADV_DIRECT_IND);
                case AdvertisingEventType.ADV_IND:
                    return nameof(AdvertisingEventType.ADV_IND);
                case AdvertisingEventType.ADV_NONCONN_IND:
                    return nameof(AdvertisingEventType.ADV_NONCONN_IND);
                case AdvertisingEventType.ADV_SCAN_IND:
                    return nameof(AdvertisingEventType.ADV_SCAN_IND);
                case AdvertisingEventType.SCAN_RSP:
                    return nameof(AdvertisingEventType.SCAN_RSP);
                default:
                    // The cast to byte means only the low byte of the value is shown.
                    return string.Format("Unknown Event Type (0x{0:X})", (byte)advertisingEventType);
            }
        }
    }
}
