/*
 * Turns the parameter bytes of HCI LE Advertising Report and LE Direct Advertising Report events
 * into report objects, with advertising payloads decoded by the supplied DataTypeDecoder. Each
 * Parse method reads a one-byte report count and then walks the records from the given index,
 * building each report through a TryCreate helper. Both helpers use GetAddress and
 * TryCreateAddress to read the byte-reversed six-byte addresses. Every problem goes through
 * LogMalformedData, which logs it and passes the message to the optional callback. A count out of
 * range yields null, a truncated buffer yields the reports parsed so far, and exceptions in the
 * creators are logged and then rethrown.
 */
namespace CyveZo.Nibelung.HCI.Manager.Event
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.ExceptionServices;

    using global::Nibelung.Domain;

    using NLog;

    using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
    using CyveZo.Nibelung.Core;
    using CyveZo.Nibelung.Core.Domain;

    internal class EventDataParser
    {
        /// <summary>
        /// Receives the same formatted message that is logged; it may be null, since it is only
        /// invoked through a null-conditional call.
        /// </summary>
        public delegate void ReportMalformedDataDelegate(string errorMessage);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ReportMalformedDataDelegate _reportMalformedData;
        private readonly DataTypeDecoder _dataTypeDecoder;

        public EventDataParser(DataTypeDecoder dataTypeDecoder, ReportMalformedDataDelegate reportMalformedData)
        {
            _dataTypeDecoder = dataTypeDecoder;
            _reportMalformedData = reportMalformedData;
        }

        /// <summary>
        /// Each record is laid out as event type, address type, six address bytes, data length,
        /// data, RSSI, so it takes 10 + length bytes. For example, a count of 2 whose first record
        /// has length 3 moves the index 13 bytes on to reach the second record.
        /// </summary>
        public IEnumerable<LeAdvertisingReport> ParseLeAdvertisingReports(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            // Report 1 byte
            var numberOfReports = data[index++];
            // A count of zero or above 25 returns null rather than an empty list, so callers must
            // handle null.
            if (numberOfReports == 0 || numberOfReports > 25)
            {
                // Unexpected number of packets
                LogMalformedData(null, "Invalid number of LE Advertising Reports. Must be between 1-25 (actual value {0})", numberOfReports);
                return null;
            }

            var resultList = new List<LeAdvertisingReport>();

            for (var i = 0; i < numberOfReports; i++)
            {
                var remainingSize = data.Length - index;

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(AdvertisingTraceHelpers.DumpRawReport(data, index, i, numberOfReports));
                }

                // Ten bytes is the size of a record with no advertising data; anything shorter
                // ends parsing and returns the reports collected before it.
                if (remainingSize < 10)
                {
                    // This should never happen, unless we receive a corrupt package
                    var restData = data.Skip(index).ToArray();
                    LogMalformedData(null, "Invalid remaining size of LE Advertising report (remaining size {0}, data: {1})", remainingSize, restData.ToHexString());
                    return resultList;
                }

                // Skip 1 byte event type, 1 byte address type, 6 bytes address
                var dataLength = data[index + 8];
                // 2 bytes are rssi plus data length, otherwise remaining size is less than 10
                var leAdvertisingReportSize = 10 + dataLength;

                // For example, with 12 bytes remaining and a length of 5, the record needs 15
                // bytes. It is then built with length zero, so the RSSI is taken from offset 9,
                // and parsing stops without reading any later records.
                if (remainingSize < leAdvertisingReportSize)
                {
                    Logger.Warn("Incomplete LE Advertising Report received: {0}", AdvertisingTraceHelpers.DumpRawReport(data, index));
                    
                    // Try once to create an LE Advertising report without data
                    var noCustomDataAdvertisingReport = TryCreateLeAdvertisingReport(data, index, 0, packetInfo);
                    resultList.Add(noCustomDataAdvertisingReport);

                    LogMalformedData(null, "LE Advertising report with incomplete custom data received. Parsed without custom data: {0}",
                        noCustomDataAdvertisingReport);
                    return resultList;
                }

                resultList.Add(TryCreateLeAdvertisingReport(data, index, dataLength, packetInfo));

                index += 10 + dataLength; // move to next item data address
            }

            return resultList;
        }

        /// <summary>
        /// Direct records have a fixed size of 16 bytes: event type (1), address type and address
        /// (7), direct address type and address (7), and RSSI (1).
        /// </summary>
        public IEnumerable<LeAdvertisingReportBase> ParseLeDirectAdvertisingReport(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            // Report 1 byte
            var numberOfReports = data[index++];
            if (numberOfReports == 0 || numberOfReports > 25)
            {
                // Unexpected number of packets
                LogMalformedData(null, "Invalid number of LE Direct Advertising Reports. Must be between 1-25 (actual value {0})", numberOfReports);
                return null;
            }

            // On an early return, the slots for records that were never parsed stay null in the
            // returned array.
            var resultList = new LeAdvertisingReportBase[numberOfReports]; // reports length

            for (var i = 0; i < numberOfReports; i++)
            {
                // Event Type, Address-Type, Address, Direct Address type, direct address, rssi
                var remainingSize = data.Length - index;

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(AdvertisingTraceHelpers.DumpRawReport(data, index, i, numberOfReports));
                }

                if (remainingSize < 16)
                {
                    // This should never happen, unless we receive a corrupt package
                    var restData = data.Skip(index).ToArray();
                    LogMalformedData(null, "Invalid remaining size of LE Direct Advertising report (remaining size {0}, data: {1})", remainingSize, restData.ToHexString());
                    return resultList;
                }

                resultList[i] = TryCreateLeDirectAdvertisingReport(data, index, packetInfo);

                index += 16; // move to next item data address
            }

            return resultList;
        }

        /// <summary>
        /// The payload starts at offset 9, right after the length byte, and the RSSI follows it.
        /// With a length of 3, the data covers offsets 9 to 11 and the RSSI sits at 12.
        /// </summary>
        internal LeAdvertisingReport TryCreateLeAdvertisingReport(byte[] data, int index, int dataLength, IncomingPacketInfo packetInfo)
        {
            try
            {
                var customData = data.SubArray(index + 9, dataLength);
                var decodedDataTypes = _dataTypeDecoder.DecodeDataTypes(customData);
                var rssi = (sbyte)data[index + dataLength + 9];
                // Create event
                return new LeAdvertisingReport(
                    (AdvertisingEventType)data[index],
                    GetAddress(data, index, 1),
                    rssi,
                    decodedDataTypes,
                    customData,
                    packetInfo);
            }
            catch (Exception e)
            {
                LogMalformedData(e, "Malformed Advertising Event received");
                // Rethrows the original exception with its stack trace intact after it has been
                // logged, so the parse methods do not catch it.
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        internal LeDirectAdvertisingReport TryCreateLeDirectAdvertisingReport(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            try
            {
                // The copy runs from the index to the end of the buffer, so the raw data stored in
                // the report also holds the bytes of any records that follow.
                var reportData = data.Skip(index).ToArray();
                var rssi = (sbyte)reportData[15];

                return new LeDirectAdvertisingReport(
                    (AdvertisingEventType)reportData[0],
                    GetAddress(reportData, 0, 1),
                    GetAddress(reportData, 0, 8),
                    rssi,
                    reportData,
                    packetInfo);
            }
            catch (Exception e)
            {
                LogMalformedData(e, "Malformed Direct Advertising Event received");
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <summary>
        /// The offset points at the address type byte, and the six address bytes come right after
        /// it.
        /// </summary>
        internal Address GetAddress(byte[] data, int index, int offset)
        {
            var addressType = (AddressType)data[index + offset];
            var address = data.SubArray(index + offset + 1, 6);

            return TryCreateAddress(addressType, address);
        }

        /// <summary>
        /// An exception raised here is logged and rethrown, then caught and logged again by the
        /// enclosing TryCreate method, so the callback fires twice.
        /// </summary>
        internal Address TryCreateAddress(AddressType addressType, IEnumerable<byte> address)
        {
            try
            {
                // Invert first, as the correct address is transmitted in reversed order
                return new Address(addressType, address.Reverse());
            }
            catch (Exception e)
            {
                LogMalformedData(e, "Malformed Advertising Event received (bad address)");
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <summary>
        /// The message is logged as a warning when no exception is given and as an error otherwise.
        /// </summary>
        private void LogMalformedData(Exception ex, string format, params object[] args)
        {
            var errorString = string.Format(format, args);
            if (ex == null)
            {
                Logger.Warn(errorString);
            }
            else
            {
                Logger.Error(ex, errorString);
            }

            _reportMalformedData?.Invoke(errorString);
        }
    }
}
