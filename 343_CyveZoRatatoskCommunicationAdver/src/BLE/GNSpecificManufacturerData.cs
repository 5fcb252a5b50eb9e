/*
 * Decodes BLE manufacturer-specific payloads into device fields such as platform name, side,
 * brand, serial number, configuration values and network identifiers. Each constructor passes
 * every payload to DecodeManufacturerData, which stores the bytes and defaults in shared fields
 * and picks a parser by payload length and node mode. The parsers read fields in order through the
 * TryGet helpers, which advance a shared index and return a configured default when too few bytes
 * remain. Several payloads are decoded into the same instance one after another, so later payloads
 * overwrite the fields they set, while DataLength keeps the largest length seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.Model;

namespace CyveZo.Ratatosk.Communication.Advertisement.BLE
{
    internal class GNSpecificManufacturerData
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        /// <summary>
        /// Values returned for fields whose bytes are missing; the setters are protected, so other
        /// code gets instances from Standard or a subclass.
        /// </summary>
        internal class DefaultValues
        {
            public byte? DefaultByteValue { get; protected set; }
            public byte[] DefaultByteArrayValue { get; protected set; }
            public ushort? DefaultUshortValue { get; protected set; }
            public uint? DefaultUintValue { get; protected set; }
            public string DefaultStringValue { get; protected set; }

            public static DefaultValues Standard()
            {
                // Every default is null except the byte array, which is empty, so with these
                // defaults DeviceId is never null after a decode.
                return new DefaultValues
                {
                    DefaultByteValue = null,
                    DefaultByteArrayValue = Array.Empty<byte>(),
                    DefaultUshortValue = null,
                    DefaultUintValue = null,
                    DefaultStringValue = null
                };
            }
        }

        /// <summary>
        /// The payload being decoded and its defaults; each DecodeManufacturerData call replaces
        /// both, and the TryGet helpers read them.
        /// </summary>
        private byte[] _data;
        private DefaultValues _defaults;

        public GNSpecificManufacturerData(IEnumerable<byte[]> manufacturerData, AdvertisementNodeMode mode) : this(manufacturerData, null, mode)
        {
        }

        public GNSpecificManufacturerData(IEnumerable<byte[]> manufacturerDatas, DefaultValues defaultValues, AdvertisementNodeMode mode)
        {
            if (manufacturerDatas == null)
            {
                throw new ArgumentNullException(nameof(manufacturerDatas));
            }
            if (defaultValues == null)
            {
                defaultValues = DefaultValues.Standard();
            }

            // Materialized once so the count log and the loop do not enumerate the source twice.
            // An empty sequence decodes nothing, which leaves DataLength 0 (DataType None) and
            // every field unset.
            var consumedData = manufacturerDatas.ToList();

            Logger.Debug("Decoding Manufacturer Specific Data: {0} elements", consumedData.Count);

            foreach (var manufacturerData in consumedData)
            {
                // A payload that throws ends the loop, so the payloads after it are not decoded.
                DecodeManufacturerData(manufacturerData, defaultValues, mode);
            }
        }

        public GNSpecificManufacturerData(byte[] manufacturerData, DefaultValues defaultValues, AdvertisementNodeMode mode)
        {
            if(manufacturerData == null)
            {
                throw new ArgumentNullException(nameof(manufacturerData));
            }
            if (defaultValues == null)
            {
                defaultValues = DefaultValues.Standard();
            }

            DecodeManufacturerData(manufacturerData, defaultValues, mode);
        }

        public int DataLength { get; private set; }

        public AdvertisementNodeMode Mode { get; private set; }

        public enum DataTypes
        {
            None,
            Unknown,
            Hijacked,
            Normal23,
            ServiceMode23,
            Normal27,
            Partial6,
            Partial2
        }

        /// <summary>
        /// Classified from DataLength and the Mode of the last decode. With payloads of 6 and 23
        /// bytes in normal mode the result is Normal23, because DataLength holds 23. A length with
        /// no case, such as 10, gives Unknown.
        /// </summary>
        public DataTypes DataType
        {
            get
            {
                switch (DataLength)
                {
                    case 0:
                        return DataTypes.None;
                    case 5:
                        return DataTypes.Hijacked;
                    case 6:
                        return DataTypes.Partial6;
                    // This guarded case must come before the plain 23 case, or ServiceMode23 would
                    // never be returned.
                    case 23 when Mode == AdvertisementNodeMode.Service:
                        return DataTypes.ServiceMode23;
                    case 23:
                        return DataTypes.Normal23;
                    case 2:
                        return DataTypes.Partial2;
                    case 27:
                        return DataTypes.Normal27;
                    default:
                        return DataTypes.Unknown;
                }
            }
        }

        public string PlatformName { get; private set; }

        public byte? Brand { get; private set; }

        public byte? DeviceReceiverConfig { get; private set; }

        public ushort? ReceiverConfigVersion { get; private set; }

        public byte? Side { get; private set; }

        public string SerialNumber { get; private set; }

        public ushort? OptionsForDevice { get; private set; }

        public ushort? PrivateLabel { get; private set; }

        public uint? DeviceIdentifier { get; private set; }
        /// <summary>
        /// Reset to the default array at the start of every decode and filled only by the
        /// service-mode 23-byte layout, so a later payload with another layout clears it.
        /// </summary>
        public byte[] DeviceId { get; private set; }

        public uint? OwnNetworkId { get; private set; }

        public uint? OtherNetworkId { get; private set; }

        public uint? LastFittingId { get; private set; }

        void DecodeManufacturerData(byte[] manufacturerData, DefaultValues defaults, AdvertisementNodeMode mode)
        {
            _data = manufacturerData;

            _defaults = defaults;
            DeviceId = _defaults.DefaultByteArrayValue;

            Logger.Debug("Decoding Manufacturer Specific Data: {0} ({1} bytes)", DebugBufferToString(manufacturerData), manufacturerData.Length);

            DataLength = Math.Max(DataLength, manufacturerData.Length);

            Mode = mode;

            // 23-byte payloads are parsed by mode. When the mode equals the enum's default value,
            // neither parser runs, and only DataLength, Mode and DeviceId change.
            if (manufacturerData.Length == 23)
            {
                if (mode == AdvertisementNodeMode.Service)
                {
                    Parse_SCANRSP_23Bytes_ServiceMode();
                }
                else if (mode != default(AdvertisementNodeMode))
                {
                    Parse_SCANRSP_23Bytes_Normal();
                }
                return;
            }
            // Six-byte payloads are parsed the same way in every mode, Service included.
            if (manufacturerData.Length == 6)
            {
                Parse_ADVIND_6Bytes();
                return;
            }
            // Service mode is accepted only for the 23- and 6-byte lengths handled above; every
            // other length throws here.
            if (mode == AdvertisementNodeMode.Service)
            {
                throw new InvalidOperationException(
                    $"ServiceMode only valid for full advertisement packages (length: {manufacturerData.Length})");
            }

            if (manufacturerData.Length == 5)
            {
                Parse_ADVIND_5BytesHijacked();
                return;
            }
            if (manufacturerData.Length == 2)
            {
                Parse_ADVIND_2Bytes();
                return;
            }
            if (manufacturerData.Length == 27)
            {
                Parse_ScanRSP_27Bytes();
                return;
            }

            // Every remaining length, 0 included, falls to the generic layout, which fills only
            // the fields its bytes cover.
            Parse_ScanRSP_Other();
        }

        void Parse_ADVIND_6Bytes(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length 6 (Palpatine 6 Final - ADV_IND)");

            var platformCode = TryGetByte(ref index);

            if (!platformCode.HasValue)
            {
                PlatformName = _defaults.DefaultStringValue;
            }
            else
            {
                // The two hex digits of the code become major and minor parts: 0x4A gives "4A" and
                // then "C4.A".
                var platformName = $"{platformCode:X2}";
                PlatformName = $"C{platformName[0]}.{platformName[1]}";
            }

            // Bytes 1 to 5 hold the serial number.
            SerialNumber = TryGetString(5, ref index);
        }

        void Parse_ADVIND_5BytesHijacked(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length 5 (Palpatine 6 Final - Hijacked - ADVIND)");

            SerialNumber = TryGetString(5, ref index);
        }

        void Parse_SCANRSP_23Bytes_Normal(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length 23, Normal (Palpatine 6 Final - SCAN_RSP)");

            var platformSideAndBrand = TryGetByte(ref index);

            if (platformSideAndBrand.HasValue)
            {
                // Byte 0 packs three fields: bit 0 is the side, bits 1 to 3 the brand (the shift
                // binds tighter than &), and bits 4 to 7 the receiver config. For 0x35 this gives
                // side 1, brand (0x35 >> 1) & 7 = 2 and config 3.
                Side = (byte)(platformSideAndBrand & 0x01);
                Brand = (byte)(platformSideAndBrand >> 1 & 0x07);
                DeviceReceiverConfig = (byte)(platformSideAndBrand >> 4);
            }
            // The remaining fields sit at fixed offsets: ushorts at bytes 1, 3 and 5, then uints
            // at 7, 11, 15 and 19, ending exactly at byte 23.
            ReceiverConfigVersion = TryGetUshort(ref index);
            OptionsForDevice = TryGetUshort(ref index);
            PrivateLabel = TryGetUshort(ref index);
            DeviceIdentifier = TryGetUint(ref index);
            OwnNetworkId = TryGetUint(ref index);
            OtherNetworkId = TryGetUint(ref index);
            LastFittingId = TryGetUint(ref index);
        }

        void Parse_SCANRSP_23Bytes_ServiceMode(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length 23, Service Mode (Dooku2 - SCAN_RSP)");

            var platformSideAndBrand = TryGetByte(ref index);

            if (platformSideAndBrand.HasValue)
            {
                Side = (byte)(platformSideAndBrand & 0x01);
                Brand = (byte)(platformSideAndBrand >> 1 & 0x07);
                DeviceReceiverConfig = (byte)(platformSideAndBrand >> 4);
            }
            ReceiverConfigVersion = TryGetUshort(ref index);
            OptionsForDevice = TryGetUshort(ref index);
            PrivateLabel = TryGetUshort(ref index);
            DeviceIdentifier = TryGetUint(ref index);
            // The first 11 bytes match the normal layout, but bytes 11 to 18 are an 8-byte
            // DeviceId in place of the two network IDs. LastFittingId still ends the payload at
            // byte 23, and OwnNetworkId and OtherNetworkId stay unset.
            DeviceId = TryGetBytes(ref index, 8);
            LastFittingId = TryGetUint(ref index);
        }

        static string GetBytesAsText(IEnumerable<byte> buffer, int index, int length)
        {
            // Skip and Take stop at the end of the buffer, so a short buffer yields fewer digits
            // rather than an exception.
            var consumedBuffer = buffer
                .Skip(index)
                .Take(length)
                .ToArray();

            for (var i = 0; i < consumedBuffer.Length; i++)
            {
                // Swaps the two nibbles of each byte before printing, so the low nibble comes
                // first: bytes 0x21 0x43 become 0x12 0x34 and the text "1234".
                consumedBuffer[i] = (byte) ((consumedBuffer[i] << 4 & 0xF0) | (consumedBuffer[i] >> 4 & 0x0F));
            }

            return string.Join("", consumedBuffer.Select(a => a.ToString("X2")));
        }

        byte? TryGetByte(ref int index)
        {
            // On a short buffer the default is returned and index is not advanced. Every TryGet
            // helper follows this rule, so the next read starts from the same position.
            if (index + 1 > _data.Length)
            {
                return _defaults.DefaultByteValue;
            }

            return _data[index++];
        }

        byte[] TryGetBytes(ref int index, int count)
        {
            if (index + count > _data.Length)
            {
                return _defaults.DefaultByteArrayValue;
            }

            var result = _data.Skip(index).Take(count).ToArray();

            index += count;

            return result;
        }

        ushort? TryGetUshort(ref int index)
        {
            if (index + 2 > _data.Length)
            {
                return _defaults.DefaultUshortValue;
            }

            // BitConverter uses the host's byte order; on little-endian machines the byte at index
            // is the low byte.
            var result = BitConverter.ToUInt16(_data, index);

            index += 2;

            return result;
        }

        uint? TryGetUint(ref int index)
        {
            if (index + 4 > _data.Length)
            {
                return _defaults.DefaultUintValue;
            }

            var result = BitConverter.ToUInt32(_data, index);

            index += 4;

            return result;
        }

        string TryGetString(int length, ref int index)
        {
            // Returns the default when fewer than length bytes remain after index.
            if (index + length > _data.Length)
            {
                return _defaults.DefaultStringValue;
            }

            string result = GetBytesAsText(_data, index, 5);

            index += length;

            return result;
        }

        static string DebugBufferToString(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));

            // The buffer is formatted as an argument before Logger.Debug can drop the message, so
            // this check skips the formatting when debug logging is off.
            if (!Logger.IsDebugEnabled)
                return "<n/a>";

            return string.Join(", ", buffer.Select(b => b.ToString("X2")));
        }

        public override string ToString()
        {
            // DeviceReceiverConfig, ReceiverConfigVersion and DeviceId are not included.
            return
                $"HWPlatform: {PlatformName}, Brand: {Brand}, Side: {Side}, SerialNumber: {SerialNumber}, OptionsForDevice: {OptionsForDevice}, PrivateLabel: {PrivateLabel}, DeviceIdentifier: {DeviceIdentifier}, OwnNetworkId: {OwnNetworkId}, OtherNetworkId: {OtherNetworkId}, LastFittingId: {LastFittingId}";
        }

        void Parse_ADVIND_2Bytes(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length 2");

            // Bytes 0 and 1 form the only field in this layout.
            ReceiverConfigVersion = TryGetUshort(ref index);
        }

        void Parse_ScanRSP_Other(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length other (not 2 or 27)");

            var platformCode = TryGetByte(ref index);

            if (!platformCode.HasValue)
            {
                PlatformName = _defaults.DefaultStringValue;
            }
            else
            {
                var platformName = $"{platformCode:X2}";
                PlatformName = $"C{platformName[0]}.{platformName[1]}";
            }

            // Unlike the packed layouts, byte 1 is the side, taken whole.
            Side = TryGetByte(ref index);

            var brand = TryGetByte(ref index);
            if (brand.HasValue)
            {
                // Byte 2 splits into the brand in the low nibble and the receiver config in the
                // high nibble: 0x35 gives brand 5 and config 3.
                Brand = (byte)(brand & 0x0F);
                DeviceReceiverConfig = (byte)(brand >> 4);
            }

            // Bytes 3 to 7 hold the serial. The remaining fields start at bytes 8, 10, 12, 16, 20
            // and 24, so a full read needs 28 bytes, and a shorter payload leaves the tail fields
            // at their defaults.
            SerialNumber = TryGetString(5, ref index);

            // UINT16 OptionsForDevice
            OptionsForDevice = TryGetUshort(ref index);

            // UINT16 PrivateLabel
            PrivateLabel = TryGetUshort(ref index);

            // UINT32 DeviceIdentifier
            DeviceIdentifier = TryGetUint(ref index);

            // UINT32 OwnNetworkId
            OwnNetworkId = TryGetUint(ref index);

            // UINT32 OtherNetworkId
            OtherNetworkId = TryGetUint(ref index);

            // UINT32 LastFittingId
            LastFittingId = TryGetUint(ref index);
        }

        void Parse_ScanRSP_27Bytes(int index = 0)
        {
            Logger.Debug("Decoding Manufacturer Specific Data : Length 27");

            var platformCode = TryGetByte(ref index);

            if (!platformCode.HasValue)
            {
                PlatformName = _defaults.DefaultStringValue;
            }
            else
            {
                var platformName = $"{platformCode:X2}";
                PlatformName = $"C{platformName[0]}.{platformName[1]}";
            }

            // This layout combines the other two: byte 0 is the platform code, as in the 6-byte
            // form, and byte 1 is the packed side, brand and config byte, as in the 23-byte form.
            var platformSideAndBrand = TryGetByte(ref index);

            if (platformSideAndBrand.HasValue)
            {
                Side = (byte) (platformSideAndBrand & 0x01);
                Brand = (byte) (platformSideAndBrand >> 1 & 0x07);
                DeviceReceiverConfig = (byte) (platformSideAndBrand >> 4);
            }

            // Bytes 2 to 6 hold the serial. Then come ushorts at bytes 7 and 9 and uints at 11,
            // 15, 19 and 23, ending exactly at byte 27.
            SerialNumber = TryGetString(5, ref index);

            // UINT16 OptionsForDevice
            OptionsForDevice = TryGetUshort(ref index);

            // UINT16 PrivateLabel
            PrivateLabel = TryGetUshort(ref index);

            // UINT32 DeviceIdentifier
            DeviceIdentifier = TryGetUint(ref index);

            // UINT32 OwnNetworkId
            OwnNetworkId = TryGetUint(ref index);

            // UINT32 OtherNetworkId
            OtherNetworkId = TryGetUint(ref index);

            // UINT32 LastFittingId
            LastFittingId = TryGetUint(ref index);
        }
    }
}
