/*
 * Splits the service-data part of an advertisement into typed custom-data items. Each item is a
 * length byte, a type byte and a payload. The public Parse flattens a sequence of ServiceData
 * records, and the private Parse walks one record's bytes, yielding one subclass instance per
 * recognised type and skipping unknown ones. Every subclass hands its raw length and payload to
 * the shared base constructor, which copies the payload into an array. The subclass then decodes
 * fixed byte positions, but only when the length matches what it expects; otherwise it logs a
 * warning and leaves its properties at default values. Parsing is lazy, so all of this runs only
 * when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.Ratatosk.Communication.Advertisement.Internals;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    using BleDeviceConfiguration = CyveZo.XPlatform.BleIdentifier.DeviceConfiguration;
    using Brand = CyveZo.XPlatform.BleIdentifier.Brand;
    using DcVersionParser = CyveZo.XPlatform.Transform.Parsers.DcVersionParser;

    [ExcludeFromCodeCoverage]
    #pragma warning disable CA1716 // Identifiers should not match keywords
    internal class ServiceSpecificData
    {
        /// <summary>
        /// The payload is materialised here, so the lazy Skip/Take sequence handed in by Parse is
        /// enumerated once, at construction.
        /// </summary>
        protected ServiceSpecificData(byte lengthBytes, CustomDataType type, IEnumerable<byte> customPayload)
        {
            CustomDataLengthBytes = lengthBytes;
            CustomDataType = type;
            CustomPayload = customPayload.ToArray();
        }

        /// <summary>
        /// A null argument gives an empty sequence, not an exception. Null records and records that
        /// yield nothing contribute no items.
        /// </summary>
        public static IEnumerable<ServiceSpecificData> Parse(IEnumerable<ServiceData> data)
        {
            if (data == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"{nameof(ServiceSpecificData)}.{nameof(Parse)}() with null data argument");
                }

                return Array.Empty<ServiceSpecificData>();
            }

            return data
                .SelectMany(Parse)
                .Where(d => d != null);
        }

        /// <summary>
        /// An iterator: none of the checks or logging run until the caller enumerates. A record
        /// needs at least 2 bytes, one length byte and one type byte, before any item can be read.
        /// </summary>
        private static IEnumerable<ServiceSpecificData> Parse(ServiceData data)
        {
            if (data == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"{nameof(ServiceSpecificData)} parsing with null data argument");
                }

                yield break;
            }

            if (data.Data == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"{nameof(ServiceSpecificData)} parsing data argument had no service data. Details: {data}");
                }

                yield break;
            }

            if (data.Data.Count < 2)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"{nameof(ServiceSpecificData)} parsing data argument didn't have enough service data to begin parsing. Details: {data}");
                }

                yield break;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"Parsing the service data: {data.Data.ToArray().ToHexString()}");
            }

            var index = 0;
            var serviceData = data.Data.ToArray();

            //length=payload length+1 type byte

            while (index < serviceData.Length)
            {
                // Bit 7 of the length byte is cleared, so the length ranges 0–127. For example,
                // 0x83 is read as length 3. The length counts the type byte plus the payload.
                byte customDataLength = serviceData[index];
                customDataLength &= 0x7F;

                // A zero length is treated as a padding byte: the walk moves one byte ahead
                // instead of stopping.
                if (customDataLength == 0)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"{nameof(ServiceSpecificData)} parsing with malformed service data. Requested data type length was 0. Details: {data}");
                    }

                    index++;
                    continue;
                }

                // The item spans the length byte plus customDataLength more bytes. With 4 bytes
                // [03, type, a, b] at index 0, 0+3+1=4 fits, and the payload is Skip(2).Take(2) =
                // [a, b]. A length that overruns the buffer ends the walk, and items already
                // yielded are kept.
                if (index + customDataLength + 1 > serviceData.Length)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"{nameof(ServiceSpecificData)} parsing with malformed service data. Requested data type length exceeds data received. Details: {data}");
                    }

                    //we lost remainder of data, skip output
                    break;
                }
                CustomDataType customDataType = (CustomDataType)serviceData[index + 1];
                IEnumerable<byte> payload = serviceData.Skip(index + 2).Take(customDataLength - 1);
                // Each subclass gets the length byte as read, type byte included, so its length
                // checks are one larger than its payload size.
                switch (customDataType)
                {
                    case CustomDataType.ChargingIndication:
                        yield return new ChargingIndication(customDataLength, payload);
                        break;
                    case CustomDataType.ConnectAndReadIndication:
                        yield return new ConnectAndReadIndication(customDataLength, payload);
                        break;
                    case CustomDataType.ShortenedDeviceId:
                        yield return new ShortenedDeviceIdData(customDataLength, payload);
                        break;
                    case CustomDataType.CompleteDeviceId:
                        yield return new CompleteDeviceIdData(customDataLength, payload);
                        break;
                    case CustomDataType.HdiData:
                    case CustomDataType.HiModelData:
                        yield return new HdiData(customDataType, customDataLength, payload);
                        break;
                    case CustomDataType.PushToDetect:
                        yield return new PushToDetect(customDataLength, payload);
                        break;
                    case CustomDataType.SerialNumber:
                        yield return new SerialNumberData(customDataLength, payload.ToArray());
                        break;
                    case CustomDataType.SnowbirdData:
                        yield return new SnowbirdData(customDataLength, payload.ToArray());
                        break;
                    case CustomDataType.ConnectAndReadMultipleConnectionIndication:
                        yield return new ConnectAndReadMultipleConnectionIndication(customDataLength, payload);
                        break;
                    // An unknown type yields nothing, but the index below still advances past it,
                    // so the items that follow are still parsed.
                    default:
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn($"{nameof(ServiceSpecificData)} parsing service type {customDataType} is not handled.");
                        }

                        break;
                }

                // Skips the length byte and the customDataLength bytes it covers, landing on the
                // next item's length byte.
                index += customDataLength + 1;
            }
        }

        protected byte CustomDataLengthBytes { get; }
        protected CustomDataType CustomDataType { get; }
        protected byte[] CustomPayload { get; }

        protected static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        internal class ChargingIndication : ServiceSpecificData
        {
            public enum ChargingState
            {
                Idle = 0,
                Discovering = 1,
                Charging = 2,
                Maintenance = 3,
                DiscoveryFailed = 4
            };

            public ChargingIndication(byte lengthBytes, IEnumerable<byte> customPayload)
                : base(lengthBytes, CustomDataType.ChargingIndication, customPayload)
            {
                if (CustomPayload.Length < 2)
                {
                    Logger.Warn($"The payload length of {nameof(ChargingIndication)} is expected to be at least 2 but is {CustomPayload.Length}, so skipping it");
                    return;
                }

                // The low nibble of byte 0 gives BatteryLevel and the high nibble gives State. For
                // example, 0x2A gives level 10 and state Charging. A high nibble above 4 yields an
                // enum value that has no name.
                BatteryLevel = CustomPayload[0] & 0x0F;
                State = (ChargingState)(CustomPayload[0] >> 4);
                DiscoveryOffTime = CustomPayload[1];
            }

            public int BatteryLevel { get; }

            public ChargingState State { get; }

            public int DiscoveryOffTime { get; }
        }

        /// <summary>
        /// ConnectAndReadMultipleConnectionIndication derives from this class and reuses its
        /// decoding through the protected constructor.
        /// </summary>
        internal class ConnectAndReadIndication : ServiceSpecificData
        {
            public ConnectAndReadIndication(byte lengthBytes, IEnumerable<byte> customPayload)
                : this(lengthBytes, CustomDataType.ConnectAndReadIndication, customPayload)
            {
            }

            protected ConnectAndReadIndication(byte lengthBytes, CustomDataType type, IEnumerable<byte> customPayload)
                : base(lengthBytes, type, customPayload)
            {
                // Length 4 means 3 payload bytes. These are combined big-endian into a 24-bit
                // value: [01, 02, 03] gives 0x010203. Any other length leaves ChangeBitSignal at
                // 0.
                if (lengthBytes != 4)
                {
                    Logger.Warn($"ConnectAndReadIndication: Invalid length {lengthBytes}");
                    return;
                }

                ChangeBitSignal = 0;
                ChangeBitSignal |= CustomPayload[0] << 16;
                ChangeBitSignal |= CustomPayload[1] << 8;
                ChangeBitSignal |= CustomPayload[2];
            }

            public int ChangeBitSignal { get; }
        }

        internal class ShortenedDeviceIdData : ServiceSpecificData
        {
            public ShortenedDeviceIdData(byte lengthBytes, IEnumerable<byte> customPayload)
                : base(lengthBytes, CustomDataType.ShortenedDeviceId, customPayload)
            {
            }

            /// <summary>
            /// Returns the stored payload array itself rather than a copy.
            /// </summary>
            public IEnumerable<byte> ShortenedDeviceId => CustomPayload;
        }

        internal class CompleteDeviceIdData : ServiceSpecificData
        {
            public CompleteDeviceIdData(byte lengthBytes, IEnumerable<byte> customPayload)
                : base(lengthBytes, CustomDataType.CompleteDeviceId, customPayload)
            {
            }

            public IEnumerable<byte> CompleteDeviceID => CustomPayload;
        }

        /// <summary>
        /// Shared by two type codes. The type is checked before the length, so a wrong type throws
        /// even when the length is wrong too.
        /// </summary>
        internal class HdiData : ServiceSpecificData
        {
            public HdiData(CustomDataType type, byte lengthBytes, IEnumerable<byte> customPayload)
                : base(lengthBytes, type, customPayload)
            {
                if (type != CustomDataType.HdiData && type != CustomDataType.HiModelData)
                {
                    throw new ArgumentException($"Must be either HdiData or HdiDataLegacy ({type} was specified)", nameof(type));
                }

                // Length 17 means a 16-byte payload, which are the only indices read below. Other
                // lengths leave every property null.
                if (lengthBytes != 17)
                {
                    Logger.Warn($"Unexpected length for HDI Data {lengthBytes}");
                    return;
                }

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("HDI data bytes from service-specific data is: " + CustomPayload.ToHexString());
                }

                // Byte 8 packs three fields: bit 0 is Side, bits 1–3 are Brand and bits 4–7 are
                // DeviceConfiguration.
                CompleteDeviceId = CustomPayload.Take(8);
                Side = (byte)(CustomPayload[8] & 0x01);
                Brand = (byte)((CustomPayload[8] >> 0x01) & 0x07);
                DeviceConfiguration = (byte)(CustomPayload[8] >> 0x04);
                // BitConverter uses the machine's byte order, so these multi-byte fields are read
                // little-endian only on little-endian hosts.
                ConfigurationVersion = BitConverter.ToUInt16(CustomPayload, 9);
                BleIdentifier = BitConverter.ToInt32(CustomPayload, 11);
                // Byte 15 is printed as two nibbles; for example, 0x21 gives "C2.1".
                HardwarePlatform = "C" + (CustomPayload[15] >> 0x04) + "." + (CustomPayload[15] & 0x0F);
            }

            public IEnumerable<byte> CompleteDeviceId { get; }

            public byte? Side { get; }

            public byte? Brand { get; }

            public byte? DeviceConfiguration { get; }

            public ushort? ConfigurationVersion { get; }

            public int? BleIdentifier { get; }

            public string HardwarePlatform { get; }
        }

        internal class PushToDetect : ServiceSpecificData
        {
            public int PushToDetectCounter { get; }

            public PushToDetect(byte lengthBytes, IEnumerable<byte> customPayload)
                : base(lengthBytes, CustomDataType.PushToDetect, customPayload)
            {
                // Length 2 means one payload byte, which becomes the counter. Any other length
                // leaves the counter at 0.
                if (lengthBytes != 2)
                {
                    Logger.Warn($"The length of {nameof(PushToDetect)} is expected to be 2 but is {lengthBytes}, so skipping it");
                    return;
                }

                PushToDetectCounter = CustomPayload[0];
            }
        }

        internal class SerialNumberData : ServiceSpecificData
        {
            public string SerialNumber { get; }

            public SerialNumberData(byte lengthBytes, IReadOnlyList<byte> customPayload)
                : base(lengthBytes, CustomDataType.SerialNumber, customPayload)
            {
                // Length 6 means a 5-byte payload, all of which is passed to
                // DecodingHelpers.DecodeSerialNumber. Any other length leaves SerialNumber null.
                if (lengthBytes != 6)
                {
                    Logger.Warn($"The length of {nameof(SerialNumberData)} is expected to be 5 but is {lengthBytes - 1}, so skipping it!");
                    return;
                }

                SerialNumber = DecodingHelpers.DecodeSerialNumber(customPayload.Take(5).ToArray());
            }
        }

        internal sealed class ConnectAndReadMultipleConnectionIndication : ConnectAndReadIndication
        {
            public bool CanAuthenticate { get; }

            public ConnectAndReadMultipleConnectionIndication(byte lengthBytes, IEnumerable<byte> customPayload)
                : base(lengthBytes, CustomDataType.ConnectAndReadMultipleConnectionIndication, customPayload)
            {
                // Decoding comes entirely from the base class. This type only adds the flag, which
                // is true for every instance, including those whose length check failed.
                CanAuthenticate = true;
            }
        }

        internal class SnowbirdData : ServiceSpecificData
        {
            public string SerialNumber { get; }

            public Brand Brand { get; }

            public Side Side { get; }

            public BleDeviceConfiguration DeviceConfig { get; }

            public Version ConfigurationVersion { get; }

            public int BleIdentifier { get; }

            public SnowbirdData(byte lengthBytes, IReadOnlyList<byte> customPayload)
                : base(lengthBytes, CustomDataType.SnowbirdData, customPayload)
            {
                // Length 23 means a 22-byte payload. It is laid out as serial (0–4), the packed
                // brand/side/config byte (5), version data (6–17) and BleIdentifier (18–21).
                if (lengthBytes != 23)
                {
                    Logger.Warn($"The length of {nameof(SnowbirdData)} is expected to be {22} but is {lengthBytes - 1}, so skipping it!");
                    return;
                }

                SerialNumber = DecodingHelpers.DecodeSerialNumber(customPayload.Take(5).ToArray());

                var brandSideType = customPayload.ElementAt(5);

                Brand = (Brand)(byte)((brandSideType >> 1) & 0x7);
                var side = (byte)(brandSideType & 0x1);
                // Bit 0 clear means Left and set means Right, so Side is always one of the two
                // after a successful decode.
                Side = side == 0 ? Side.Left : Side.Right;

                var configType = (byte)(brandSideType >> 4);
                // Config codes above 0 are shifted down by one before the cast, while 0 passes
                // through unchanged. For example, code 3 becomes configuration value 2, and codes
                // 0 and 1 both give 0.
                DeviceConfig = (BleDeviceConfiguration)(configType == 0x00 ? configType : (byte)(configType - 1));
                var configVersionData = customPayload.Skip(6).Take(12).ToArray();
                ConfigurationVersion = SafeParseDcVersion(configVersionData);
                var bleIdData = customPayload.Skip(18).Take(4).ToArray();
                BleIdentifier = BitConverter.ToInt32(bleIdData, 0);
            }

            private static Version SafeParseDcVersion(byte[] configVersionData)
            {
                try
                {
                    var parser = new DcVersionParser();
                    var version = parser.FromBytes(configVersionData);
                    return new Version(version.TdiMajorVersion, version.TdiMinorVersion, version.CdiVersion, version.FdiVersion);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error parsing ConfigurationVersion data: " + configVersionData.ToHexString());
                    return new Version(0, 0, 0, 0);
                }
            }
        }
    }
}
