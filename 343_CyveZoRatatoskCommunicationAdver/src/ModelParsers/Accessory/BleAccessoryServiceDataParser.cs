/*
 * Decodes accessory BLE service data. The low two bits of the first byte give the role, and the
 * remaining bytes form a run of chunks, each laid out as a length byte, a type byte and length-1
 * payload bytes. A DeviceInformation chunk becomes an AccessoryDeviceInfo, while
 * Proximity3StreamPointer chunks and other types are skipped. Malformed chunks throw
 * AccessoryParsingException, and data exactly 15 bytes long is treated as an older format and
 * gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.Internals;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.Accessory
{
    internal class BleAccessoryServiceDataParser
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serves two checks: a whole service data of exactly this length marks the older format,
        /// and a DeviceInformation payload must be at least this long.
        /// </summary>
        private const int OldFormatLength = 15;

        public BleAccessoryServiceData Parse(string deviceId, byte[] serviceData)
        {
            if (deviceId == null) throw new ArgumentNullException(nameof(deviceId));
            if (serviceData == null) throw new ArgumentNullException(nameof(serviceData));

            if (serviceData.Length < 1)
            {
                throw new AccessoryParsingException("Cannot parse empty ServiceData");
            }

            // Only the exact length counts; service data of 14 or 16 bytes goes on to chunk
            // parsing.
            if (serviceData.Length == OldFormatLength)
            {
                Logger.Warn("Old BLE Accessory AD format detected. Skipping device! ADDR: " + deviceId);
                return null;
            }

            return Parse_LTVFormat(deviceId, serviceData);
        }

        private static BleAccessoryServiceData Parse_LTVFormat(string deviceId, IReadOnlyList<byte> serviceData)
        {
            AccessoryDeviceInfo deviceInfo = null;
            // Masking leaves 0 to 3, so bits 2 to 7 of this byte are ignored.
            var role = ParseEnumValue((byte) (serviceData[0] & 0x03), AccessoryRole.Unknown);

            // Trace: for {0x01, 0x10, 0x00} followed by 15 payload bytes, 18 bytes in all, index 1
            // reads length 16 and type 0. The payload is bytes 3 to 17, and index moves to 18,
            // ending the loop.
            for (var index = 1; index < serviceData.Count;)
            {
                if (serviceData.Count - index < 2)
                {
                    throw new AccessoryParsingException("Invalid LTV header");
                }

                var length = serviceData[index];
                var rawType = serviceData[index + 1];
                var chunkType = ParseEnumValue(rawType, (ChunkType) rawType);

                // Zero is rejected because the length must at least cover the type byte.
                if ((length < 1) || (length > (serviceData.Count - index)))
                {
                    // looks like messed up ServiceData
                    throw new AccessoryParsingException(
                        $"Invalid chunk length for type {chunkType}  (0x{(byte) chunkType:X2}). Length: {length}");
                }

                // Fix the length to account for the fact the chunk code is back to back with the length
                length--;

                // Must accounts for and skip the length and chunk byte code.
                var chunkData = serviceData.Skip(index + 2).Take(length).ToArray();

                // Catches a chunk whose length equals the bytes left from index, since Take then
                // returns one byte fewer than asked: length 5 with 5 bytes left yields 3 payload
                // bytes, not 4.
                if (chunkData.Length != length)
                {
                    throw new AccessoryParsingException(
                        $"Invalid chunk of type {chunkType}  (0x{(byte) chunkType:X2}). "
                        + $"Payload length specified as {length} but is {chunkData.Length}");
                }

                switch (chunkType)
                {
                    case ChunkType.Proximity3StreamPointer:
                        break;
                    case ChunkType.DeviceInformation:
                        // A later DeviceInformation chunk replaces an earlier one.
                        deviceInfo = ParseLTV_DeviceInformation(deviceId, chunkData);
                        break;
                    default:
                        Logger.Warn(
                            $"Unknown chunk type 0x{(byte) chunkType:X2}. Skipping! ADDR: {deviceId}");
                        break;
                }

                // Skips the payload plus the length and type bytes.
                index += length + 2;
            }

            // Missing device information only logs a warning; the result carries a null
            // DeviceInformation.
            if (deviceInfo == null)
            {
                Logger.Warn("DeviceInformation is missing! ADDR: " + deviceId);
            }

            return new BleAccessoryServiceData(role, deviceInfo);
        }

        /// <summary>
        /// Parses the "DeviceInformation" chunk in the BleAccessory AD format
        /// </summary>
        /// <param name="deviceId">used for logging purposes, if something doesn't seem valid</param>
        /// <param name="serviceData">Service data of DeviceInformation chunk. Must not be null and be at least 15 bytes long</param>
        /// <returns></returns>
        private static AccessoryDeviceInfo ParseLTV_DeviceInformation(string deviceId, byte[] serviceData)
        {
            // Layout: byte 0 brand, bytes 1 to 4 BleIdentifier in BitConverter's platform byte
            // order, 5 to 9 serial, 10 to 13 version and 14 battery. Bytes past 14 are ignored.
            if (serviceData.Length < OldFormatLength)
            {
                throw new AccessoryParsingException(
                    $"Error parsing DeviceId LTV chunk. Bad length: {serviceData.Length}");
            }

            var brand = ParseEnumValue(serviceData[0], default(Brand));
            var bleIdentifier = BitConverter.ToInt32(serviceData, 1);

            var serial = AccessoryDecodingHelpers.DecodeSerialNumber(serviceData.Skip(5).Take(5).ToArray());

            var firmwareVersion = AccessoryDecodingHelpers.DecodeVersion(serviceData.Skip(10).Take(4).ToArray());

            var batteryLevel = serviceData[14];
            // Values above 10 are clamped to 10; a byte is never negative, so the constructor's
            // battery check always passes.
            if (batteryLevel > 10)
            {
                Logger.Warn(
                    $"BLE Accessory: Battery Level outside expected range ({batteryLevel}). Assuming 10. ADDR: {deviceId}");
                batteryLevel = 10;
            }

            return new AccessoryDeviceInfo(
                1,
                brand,
                bleIdentifier,
                serial,
                firmwareVersion,
                batteryLevel);
        }

        /// <summary>
        /// Parses the byte's decimal text, e.g. 2 becomes "2", and returns defaultValue with a
        /// warning when Enum.TryParse fails.
        /// </summary>
        private static T ParseEnumValue<T>(byte value, T defaultValue) where T : struct
        {
            if (!Enum.TryParse(value.ToString(), out T result))
            {
                Logger.Warn($"Unknown '{typeof(T).Name}' with value: 0x{value:X2}");
                return defaultValue;
            }
            return result;
        }

        private enum ChunkType : byte
        {
            DeviceInformation = 0,
            Proximity3StreamPointer = 1,
        }
    }
}
