using System;
using System.Diagnostics.CodeAnalysis;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
    /// <summary>
    /// Represents a direct advertising report
    /// </summary>
    /// <seealso cref="CyveZo.Nibelung.Communication.Base.HCI.Advertising.LeAdvertisingReportBase" />
    public class LeDirectAdvertisingReport:LeAdvertisingReportBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeDirectAdvertisingReport"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="directAddress">The direct address.</param>
        /// <param name="address">The address.</param>
        /// <param name="rssi">The rssi.</param>
        /// <param name="rawData">The raw data.</param>
        /// <param name="packetInfo">Details about the packet that generated the event, if available.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public LeDirectAdvertisingReport(AdvertisingEventType eventType,
                                         Address directAddress,
                                         Address address,
                                         sbyte rssi,
                                         byte[] rawData,
                                         IncomingPacketInfo packetInfo) : base(eventType,
                                                                               address,
                                                                               rssi,
                                                                               null,
                                                                               rawData,
                                                                               packetInfo)
        {
            // The base validates the address and raw data before this line runs, so a null address
            // throws before the direct address is checked. Direct reports pass null data types, so
            // their DataTypes is always the empty set.
            DirectAddress = directAddress ?? throw new ArgumentNullException(nameof(directAddress));
        }

        /// <summary>
        /// Gets the direct address
        /// </summary>
        public Address DirectAddress { get; }

        /// <inheritdoc />
        public override bool IsDirect => true;

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // This text prints EventType by its enum name and RSSI as a plain number. It does not
            // use the mapper or the not-available check that the base ToString uses.
            return string.Format("EventType: {0}, Address: {1}, DirectAddress: {2}, RSSI: {3} dBm",
                                 EventType,
                                 Address,
                                 DirectAddress,
                                 RSSI);
        }
    }
}
