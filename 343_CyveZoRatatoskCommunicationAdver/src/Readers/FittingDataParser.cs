/*
 * Converts one advertisement service-data record into a FittingData object. Parse first has
 * RaiseExceptionIfMalformed check the four-byte header (total length, data type, 16-bit service
 * UUID), then walks the length-prefixed entries that follow, reading each entry's type byte and
 * handing its payload to a matching helper. All helpers write into the same FittingData instance,
 * so a second charging entry, for example, replaces the battery level from the first. Entries
 * whose payload has an unexpected size are logged and skipped instead of ending the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.ModelParsers;
using CyveZo.Ratatosk.Core;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Transform.Parsers;
using CyveZo.XPlatform.Transform.Enums;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    /// Represent a parser for parsing the raw fitting data from service specific data.
    /// </summary>
    internal class FittingDataParser
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        /// <summary>
        /// Size of the header the walk skips: length byte, type byte and the two UUID bytes listed
        /// below, so entries start at index 4.
        /// </summary>
        internal const int HeaderLengthInBytes = 4;

        //byte 0: data length
        //byte 1: datatype service specific : 0x16
        //byte 2: lowbyte uuid 
        //byte 3: highbyte uuid 
        private const int ServiceSpecificDataType = 22;

        /// <summary>
        /// Parsers fitting data based on service specific custom data. 
        /// </summary>
        /// <param name="fittingData">A byte array containing the service specific custom data.</param>
        /// <returns>A <see cref="FittingData"/> object containing the data from the fitting data.</returns>
        public static FittingData Parse(byte[] fittingData)
        {
            Logger.Trace("Parsing fitting data.");

            // Header checks run before anything else reads the array, so the loop can rely on byte
            // 0 fitting within the array and on the record coming from a listed service.
            RaiseExceptionIfMalformed(fittingData);

            // The hex dump is built only when trace logging is on, sparing the string work for
            // every parsed record.
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("Fitting data=" + fittingData.ToHexString());
            }

            var result = new FittingData();

            // Points at the length byte of the current entry; the loop continues while this index
            // is below the total length held in byte 0.
            var offsetToNextEntry = HeaderLengthInBytes;

            //skip the length and type byte because we have already checked for it
            while (offsetToNextEntry < fittingData[0])
            {
                //get the length of this entry
                var length = fittingData[offsetToNextEntry] & 0b0111_1111;
                // The length byte's top bit is masked off, so lengths run 0 to 127 and count the
                // type byte plus payload; a zero length has no room for a type byte, so that
                // single byte is stepped over without reading a type or payload.
                if (length < 1)
                {
                    Logger.Debug($"Found an entry with a stated size of less than 1 at index {offsetToNextEntry}. Moving on to next entry");
                    offsetToNextEntry++;
                    continue;
                }

                //get the type of this data - 
                //the type includes the length and type bytes
                var type = (CustomDataType)fittingData[offsetToNextEntry + 1];

                //copy the payload - excludes the length and type bytes
                var customDataPayload = fittingData.Skip(offsetToNextEntry + 2).Take(length - 1).ToArray();

                // Each handled type gets its own helper; most helpers check the payload size and
                // only log and return on a mismatch, leaving their fields unset while the walk
                // goes on.
                switch (type)
                {
                    case CustomDataType.CompleteDeviceId:
                        Logger.Trace("Found Device ID data.");
                        ParseDeviceId(customDataPayload, ref result);
                        break;
                    case CustomDataType.HiModelData:
                        Logger.Trace("Found HI Model data.");
                        ParseHiModelData(customDataPayload, ref result);
                        break;
                    case CustomDataType.RieDetectionData:
                        Logger.Trace("Found RIE Detection data.");
                        // The receiver payload is stored as raw bytes; nothing here interprets it.
                        result.ReceiverInfoPayload = customDataPayload;
                        break;
                    case CustomDataType.ChargingIndication:
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Found charging beacon data:" + customDataPayload.ToHexString());
                        }

                        ParseChargingBeacon(customDataPayload, ref result);
                        break;
                    case CustomDataType.E2EPairingData:
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Found E2EPairing data:" + customDataPayload.ToHexString());
                        }

                        ParseE2EPairingData(customDataPayload, ref result);
                        break;
                    case CustomDataType.FittingBlockVersionData:
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Found FittingBlockVersion data:" + customDataPayload.ToHexString());
                        }

                        ParseFittingBlockVersionData(customDataPayload, ref result);
                        break;
                    case CustomDataType.AuthenticationWindowCounter:
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Found AuthenticationWindowCounter data:" + customDataPayload.ToHexString());
                        }

                        ParseAuthenticationWindowCounter(customDataPayload, ref result);
                        break;
                    case CustomDataType.IsFlexDevice:
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Found IsFlexDevice data:" + customDataPayload.ToHexString());
                        }

                        ParseIsFlexDevice(customDataPayload, ref result);
                        break;
                    case CustomDataType.E2EPairingCharacteristics:
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Found E2EPairingCharacteristics data:" + customDataPayload.ToHexString());
                        }

                        ParseE2EPairingCharacteristics(customDataPayload, ref result);
                        break;

                    // Types without a case, whether or not CustomDataType names them, are only
                    // logged at debug level; Enum.IsDefined just picks between the two message
                    // texts.
                    default:
                        if (Logger.IsDebugEnabled)
                        {
                            var enumRawValue = (byte)type;
                            var logMessage = Enum.IsDefined(typeof(CustomDataType), enumRawValue)
                                ? $"Found data type not supported in FitFittingData. Data type: {type} (0x{enumRawValue:X2}), Data: {customDataPayload.ToHexString()}"
                                : $"Found unhandled data type 0x{enumRawValue:X2}. Data: {customDataPayload.ToHexString()}";
                            Logger.Debug(logMessage);
                        }
                        break;
                }
                // Skips the length byte plus length more bytes. Example: at offset 4 the bytes 03
                // T a b give length 3, type T and payload a b (length − 1 = 2 bytes), and the next
                // entry starts at 4 + 3 + 1 = 8.
                offsetToNextEntry += length + 1;
            }

            return result;
        }

        /// <summary>
        /// Needs exactly two bytes; BitConverter reads them in the machine's byte order, so on a
        /// little-endian host 34 12 gives 0x1234 = 4660.
        /// </summary>
        private static void ParseAuthenticationWindowCounter(byte[] customDataPayload, ref FittingData result)
        {
            var length = customDataPayload.Length;
            if (length != sizeof(ushort))
            {
                Logger.Warn($"The length of AuthenticationWindowCounter is expected to be {sizeof(ushort)} but is {length}, so skipping it");
                return;
            }
            result.AuthenticationWindowCounter = BitConverter.ToUInt16(customDataPayload, 0);
        }

        /// <summary>
        /// Parses the fitting data's Brand and opt data
        /// </summary>
        /// <param name="rawData">Raw data from fitting data</param>
        /// <param name="outData">The output data</param>
        private static void ParseHiModelData(byte[] rawData, ref FittingData outData)
        {
            Logger.Trace("Parsing HI Model data.");

            IHiModelParser parser;

            // The parser is chosen only by payload length: 40 bytes use the four-part-version
            // parser, 30 bytes the legacy one, and any other size is logged and ignored.
            switch (rawData.Length)
            {
                case 40:
                    parser = new HiModelParserFourPartVersion();
                    break;
                case 30:
                    parser = new HiModelParserLegacy();
                    break;
                default:
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"HI Model data should have been {40} bytes or" +
                                     $" {30} bytes." +
                                     $" Data: {rawData.ToHexString()}");
                    }

                    return;
            }

            // The chosen parser writes straight into the shared result passed by reference.
            parser.Parse(rawData, ref outData);
        }

        /// <summary>
        /// Any charging entry with at least one byte marks the device as charging; the battery
        /// level is the low four bits of the first byte, so 0x2A gives 10, and later bytes are
        /// ignored.
        /// </summary>
        private static void ParseChargingBeacon(IReadOnlyList<byte> rawData, ref FittingData outData)
        {
            if (rawData.Count < 1)
            {
                Logger.Warn($"The length of charging beacon is too small {rawData.Count}, so skipping it");
                return;
            }
            outData.BatteryLevel = rawData[0] & 0xF;
            outData.IsCharging = true;
        }

        private static void ParseE2EPairingData(IReadOnlyList<byte> rawData, ref FittingData outData)
        {
            if (rawData.Count < 1)
            {
                Logger.Warn($"The length of E2EPairingData is too small {rawData.Count}, so skipping it");
                return;
            }

            // Bit 0 gives pairing support and bit 1 the paired state: 0x03 sets both true, 0x02
            // sets only IsBimodalPaired; other bits and bytes are ignored.
            outData.IsBimodalPairingSupported = (rawData[0] & 0x1) == 0x1;
            outData.IsBimodalPaired = ((rawData[0] >> 1) & 0x1) == 0x1;
        }

        private static void ParseFittingBlockVersionData(IReadOnlyList<byte> rawData, ref FittingData outData)
        {
            if (rawData.Count < 10)
            {
                Logger.Warn($"W the length of FittingBlockVersionData is too small {rawData.Count}, so skipping it");
                return;
            }

            // Byte 0 selects the version scheme and its parser; byte 1 is skipped, and bytes 2
            // onward, at least eight after the size check, go to that parser.
            var versionScheme = (VersionScheme)rawData[0];

            var versionParserFactory = new VersionParserFactory();
            var fittingBlockParser = versionParserFactory.Create(versionScheme);
            
            var version = fittingBlockParser.FromBytes(rawData.Skip(2).ToArray());
			outData.FittingBlockVersion = version;
        }

        private static void ParseDeviceId(byte[] rawData, ref FittingData outData)
        {
            Logger.Trace("Parsing device ID.");
            // Stores the payload array as it is; Parse builds a fresh array per entry, so the
            // record's own bytes are not shared.
            outData.DeviceId = rawData;
        }

        private static void ParseIsFlexDevice(IReadOnlyList<byte> rawData, ref FittingData outData)
        {
            Logger.Trace("Parsing is flex device.");

            // sizeof(bool) is 1 in C#, so the entry must be exactly one byte; only the value 1
            // counts as true, any other value sets false.
            var expectedLength = sizeof(bool);
            var length = rawData.Count;
            if (length != sizeof(bool))
            {
                Logger.Warn($"The length of IsFlexDevice is expected to be {expectedLength} but is {length}, so skipping it");
                return;
            }

            outData.IsFlexDevice = rawData[0] == 1;
        }

        private static void ParseE2EPairingCharacteristics(IReadOnlyCollection<byte> rawData, ref FittingData outData)
        {
            Logger.Trace("Parsing E2E Pairing Characteristics.");

            var expectedLength = E2EPairingCharacteristics.E2EPairingCharacteristicsLen;
            var length = rawData.Count;
            // Payloads of at least the fixed characteristics length are accepted, longer ones
            // included, and the whole collection is passed to Deserialize.
            if (length < expectedLength)
            {
                Logger.Warn($"The length of E2EPairingCharacteristics is expected to be at least {expectedLength} but is only {length}, so skipping it");
                return;
            }

            outData.E2EPairingCharacteristics = E2EPairingCharacteristics.Deserialize(rawData);
        }

        /// <summary>
        /// Validates that the data is indeed service specific.
        /// </summary>
        /// <param name="fittingData">The byte array with the raw service specific data in.</param>
        private static void RaiseExceptionIfMalformed(byte[] fittingData)
        {
            if (fittingData == null)
            {
                throw new ArgumentNullException(nameof(fittingData));
            }

            if (fittingData.Length == 0)
            {
                throw new ArgumentException($"Parser called with empty data", nameof(fittingData));
            }

            // An empty array is reported separately above; one to three bytes fail here because
            // they cannot hold the full header.
            if (fittingData.Length < HeaderLengthInBytes)
            {
                throw new ArgumentException(
                    $"Malformed data - header size should be at least {HeaderLengthInBytes} bytes. Actual size: {fittingData.Length}.",
                    nameof(fittingData));
            }

            // Byte 0 counts the bytes after itself, so the array needs at least byte 0 + 1 bytes
            // and may carry extra trailing bytes; byte 0 = 10 requires a Length of 11 or more.
            if (fittingData.Length - 1 < fittingData[0])
            {
                throw new ArgumentException(
                    $"The fitting data was malformed. The size did not match the amount of data.",
                    nameof(fittingData));
            }

            // The second byte must be the service-data type, 22 (0x16).
            if (fittingData[1] != ServiceSpecificDataType)
            {
                throw new ArgumentException(
                    $"The data is not service specific data-type",
                    nameof(fittingData));
            }

            // Bytes 2 and 3 form the 16-bit UUID, read with BitConverter so that on a
            // little-endian host byte 2 is the low byte, matching the header layout above.
            var uuids = new Uuid(BitConverter.ToUInt16(fittingData.ToArray(), 2));

            // Only records whose UUID is in BleUuids.ServiceUuids are parsed; any other service
            // throws.
            if (!BleUuids.ServiceUuids.Contains(uuids))
            {
                throw new ArgumentException(
                    $"Data is not from Nordvik CyveZo service or Nordvik Hearing service",
                    nameof(fittingData));
            }
        }
    }
}
