using System;
using System.Diagnostics.CodeAnalysis;
using Nibelung.Domain;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
    /// <summary>
    /// Represents an advertising report  
    /// </summary>
    /// <seealso cref="CyveZo.Nibelung.Communication.Base.HCI.Advertising.LeAdvertisingReportBase" />
    public class LeAdvertisingReport : LeAdvertisingReportBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeAdvertisingReport" /> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="address">The address.</param>
        /// <param name="rssi">The rssi.</param>
        /// <param name="dataTypes">The data types.</param>
        /// <param name="rawData">The raw data.</param>
        /// <param name="packetInfo">The packet information.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public LeAdvertisingReport(AdvertisingEventType eventType,
                                   Address address,
                                   sbyte rssi,
                                   DecodedDataTypes dataTypes,
                                   byte[] rawData,
                                   IncomingPacketInfo packetInfo) : base(eventType, address, rssi, dataTypes, rawData, packetInfo)
        {
            // The base constructor runs first and already checks the address and raw data. The
            // base would replace null data types with an empty set, but this type rejects null
            // instead.
            if(dataTypes==null)
            {
                throw new ArgumentNullException(nameof(dataTypes));
            }
        }

        /// <inheritdoc />
        public override bool IsDirect => false;

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // The interpolated string is then used as a format string. The doubled braces in {{2}}
            // and {{3}} survive interpolation as {2} and {3}, and the plainly concatenated "{0}
            // ({1})" keeps its single braces.
            return string.Format($"  {nameof(EventType)}: " + AdvertingEventTypeMapper.MapTypeToString(EventType) + "\r\n" +
                                 $"  Address" + "  : {0} ({1})\r\n" +
                                 $"  {nameof(RSSI)}     : {{2}} dBm\r\n" +
                                 $"  {nameof(DataTypes)}: {{3}}\r\n" +
                                 $"  Raw Data : {GetRawData().ToHexString()}",
                                 Address.AddressBytesAsString(),
                                 Address.AddressType,
                                 RSSI,
                                 DataTypes.GetAsStringExtended());
        }
    }
}
