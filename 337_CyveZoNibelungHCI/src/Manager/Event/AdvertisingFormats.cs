/*
 * Byte offsets of the fields in one advertising report record and in one directed advertising
 * report record, matching the layouts the trace helpers read.
 */
namespace CyveZo.Nibelung.HCI.Manager.Event
{
    internal class AdvertisingFormats
    {
        public struct AdvertisingReport
        {
            public const int EventTypeOffset = 0;
            public const int AddressTypeOffset = 1;
            public const int DataLengthOffset = 8;
            public const int DataStartOffset = 9;
            /// <summary>
            /// Counts every fixed byte: the nine before the data plus the RSSI byte after it, so a
            /// record with 5 data bytes spans 15.
            /// </summary>
            public const int FixedRecordSize = 10;
        }

        public struct DirectAdvertisingReport
        {
            public const int EventTypeOffset = 0;
            public const int DirectAddressTypeOffset = 1;
            public const int AddressTypeOffset = 8;
            public const int RSSIOffset = 15;
            /// <summary>
            /// The directed record has no data field and ends with the RSSI at offset 15.
            /// </summary>
            public const int FixedRecordSize = 16;
        }
    }
}
