/*
 * Decodes a fixed 30-byte fitting data record of format version 2.1 into an existing FittingData,
 * reading fields in order with a running index, then derives a device name from the decoded
 * values. Data of any other length is logged at debug level and leaves outData untouched.
 * Multi-byte fields are read with BitConverter, so they follow the platform's byte order.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Internals;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.XPlatform.BleIdentifier;
using static System.BitConverter;

namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers
{
    /// <remarks>
    /// Fitting data HI-model Format Version 2.1
    /// </remarks>
    /// <seealso cref="CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.HiModelParser" />
    #region --- Legacy ---
    internal class HiModelParserLegacy : HiModelParser
    {
        #region --- Public Methods ---

        /// <remarks>
        /// Fitting data HI-model Format Version 2.1
        /// </remarks>
        /// <param name="rawData"></param>
        /// <param name="outData"></param>
        public override void Parse(byte[] rawData, ref FittingData outData)
        {
            if (rawData == null) throw new ArgumentNullException(nameof(rawData));
            if (outData == null) throw new ArgumentNullException(nameof(outData));
            // Byte offsets: 0 revision, 1 device type, 2 to 6 serial, 7 side, brand and
            // configuration, 8 to 9 version, 10 to 11 options, 12 to 13 private label, 14 to 17
            // BleIdentifier, 18 to 21 and 22 to 25 proximity addresses, 26 to 29 timestamp.
            if (rawData.Length != TwoPartsVersionHiModelDataLengthInBytes)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug(
                        "HI Model data should have been" +
                        $" {TwoPartsVersionHiModelDataLengthInBytes} bytes. Data: {rawData.ToHexString()}");
                return;
            }

            var index = 0;

            // FormatRevision
            outData.ModelDataVersion = rawData[index];
            index++;

            // DeviceType
            var deviceType = $"{rawData[index]:X2}";
            // Each hex digit of the type byte becomes one part, e.g. 0x21 gives "C2.1".
            var platformName = $"C{deviceType[0]}.{deviceType[1]}";
            outData.PlatformName = platformName;
            index++;

            // SerialNumber
            outData.SerialNumber = DecodingHelpers.DecodeSerialNumber(rawData.Skip(index).Take(5).ToArray());
            index += 5;

            // ActualLeftRight + ActualBrandType + ActualDeviceConfigurationType
            outData.Side = BleConversion.GenerateSide((byte) (rawData[index] & 1));

            // Example: for byte 0x35 the side bit is 1, the brand is (0x35 >> 1) & 7 = 2 and the
            // configuration is 0x35 >> 4 = 3.
            outData.Brand = (Brand) ((rawData[index] >> 1) & 0x7);
            outData.DeviceConfiguration = BleConversion.GenerateDeviceConfiguration((byte) (rawData[index] >> 4));
            index++;

            // DataVersionMajor
            // DataVersionMinor
            outData.ConfigurationVersion = new Version(rawData[index], rawData[index + 1]);
            index += 2;

            // DeviceOptions
            outData.DeviceOptions = ToUInt16(rawData, index);
            index += 2;

            // PrivateLabel
            outData.PrivateLabel = ToUInt16(rawData, index);
            index += 2;

            // BleIdentifier
            outData.BleIdentifier = ToInt32(rawData, index);
            index += 4;

            // OwnProximityAddress
            outData.OwnProximityAddress = BleConversion.ConvertProximityAddress(ToUInt32(rawData, index));
            index += 4;

            // OtherProximityAddress
            outData.OtherProximityAddress = BleConversion.ConvertProximityAddress(ToUInt32(rawData, index));
            index += 4;

            // LastFittedDate
            var timestamp = ToUInt32(rawData, index);
            // The unsigned 32-bit timestamp is widened to long before the ToUniversalTime
            // extension converts it.
            outData.LastFittedDate = ((long) timestamp).ToUniversalTime();
            // NOTE: Index is no longer needed

            var deviceName = GenerateDeviceName(outData);
            outData.DeviceName = deviceName;
        }

        /// <summary>
        /// Generates for example "OneX Touch D0.1" or "SmartHearingRIC D0.2" based on BleIdentifier. In case BleIdentifier
        /// is corrupted, <see cref="string.Empty"/> will be returned.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        private static string GenerateDeviceName(FittingData data)
        {
            // A missing BleIdentifier becomes 0, and the record's version is written into the
            // identifier. Brand and configuration are written only when present. Any exception is
            // logged and gives an empty name.
            try
            {
                var bleIdentifierInstance =
                    new XPlatform.BleIdentifier.BleIdentifier(data.BleIdentifier.GetValueOrDefault())
                    {
                        VersionMajor = (byte) data.ConfigurationVersion.Major,
                        VersionMinor = (byte) data.ConfigurationVersion.Minor,
                    };
                if (data.Brand.HasValue)
                {
                    bleIdentifierInstance.Brand = data.Brand.Value;
                }
                if (data.DeviceConfiguration.HasValue)
                {
                    bleIdentifierInstance.CalibrationPowerlevel = data.DeviceConfiguration.Value;
                }
                return bleIdentifierInstance.ToDeviceNameWithBrandAndVersionInfo();
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error(ex,
                        "Cannot create BleIdentifier from BleIdentifier value: '{0}' : {1}",
                        data.BleIdentifier, ex.Message);
                return string.Empty;
            }
        }

        #endregion

        #region --- Public Constants ---

        /// <summary>
        /// Sum of the field widths read by Parse: 1+1+5+1+2+2+2+4+4+4+4.
        /// </summary>
        public const int TwoPartsVersionHiModelDataLengthInBytes = 30;

        #endregion
    }

    #endregion
}
