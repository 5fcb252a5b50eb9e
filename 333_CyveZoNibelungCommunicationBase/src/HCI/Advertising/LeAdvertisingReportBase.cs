using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
    /// <summary>
    /// The base class for all Advertising reports
    /// </summary>
    public abstract class LeAdvertisingReportBase
    {
        /// <summary>
        /// Kept private and only handed out as a copy, so callers cannot alter the stored bytes
        /// through GetRawData.
        /// </summary>
        private readonly byte[] _rawData;

        /// <summary>
        /// An RSSINotAvailableValue constant
        /// </summary>
        public readonly sbyte RSSINotAvailableValue = sbyte.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="LeAdvertisingReportBase"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="address">The address.</param>
        /// <param name="rssi">The rssi.</param>
        /// <param name="dataTypes">The data types.</param>
        /// <param name="rawData">The raw data.</param>
        /// <param name="packetInfo">The packet information.</param>
        /// <exception cref="System.ArgumentNullException">
        /// address
        /// or
        /// rawData
        /// </exception>
        protected LeAdvertisingReportBase(AdvertisingEventType eventType,
                                          Address address,
                                          sbyte rssi,
                                          DecodedDataTypes dataTypes,
                                          byte[] rawData,
                                          IncomingPacketInfo packetInfo)
        {
            EventType = eventType;
            // The address is required; a null address throws before any other field is set.
            Address = address ?? throw new ArgumentNullException(nameof(address));
            RSSI = rssi;
            // Null data types become an empty set, so DataTypes is never null.
            DataTypes = dataTypes ?? new DecodedDataTypes();
            _rawData = rawData ?? throw new ArgumentNullException(nameof(rawData));
            // May be null when the report did not come from a known packet.
            PacketInfo = packetInfo;
        }

        /// <summary>
        /// Gets the advertising event type.
        /// </summary>
        public AdvertisingEventType EventType { get; }

        /// <summary>
        /// Gets the address of the advertising device
        /// </summary>
        public Address Address { get; }

        /// <summary>
        /// Gets the rssi.
        /// </summary>
        public sbyte RSSI { get; }

        /// <summary>
        /// Gets details about the packet that generated the event, if available.
        /// </summary>
        public IncomingPacketInfo PacketInfo { get; }

        /// <summary>
        /// Gets whether RSSI is available
        /// </summary>
        public bool IsRssiAvailable => !(RSSI == RSSINotAvailableValue);

        /// <summary>
        /// Gets the data types in this report
        /// </summary>
        public DecodedDataTypes DataTypes { get; }

        /// <summary>
        /// Gets whether this report is a direct scan report
        /// </summary>
        public abstract bool IsDirect { get; }
        /// <summary>
        /// Gets the raw data.
        /// </summary>
        /// <returns></returns>
        public byte[] GetRawData()
        {
            // Each call allocates a fresh copy; changes to the returned array do not affect the
            // report.
            return _rawData.ToArray();
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // RSSI equal to sbyte.MaxValue (127) means not available. For example, -60 shows as
            // "-60 dBm" and 127 shows as "N/A".
            var rssiString = IsRssiAvailable ? string.Format("{0} dBm", RSSI) : "N/A";

            return string.Format("EventType: {0}, Address: [{1}], RSSI: {2}", AdvertingEventTypeMapper.MapTypeToString(EventType), Address, rssiString);
        }
    }
}
