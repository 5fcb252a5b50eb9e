/*
 * Decodes a fixed 40-byte model block into FittingData, reading each field in turn at a running
 * offset. Parse first checks both arguments and the block length, so a block of the wrong size
 * leaves outData untouched. The configuration version is read as four parts into a System.Version.
 * The display name is built last, from the BLE identifier, version, brand and device configuration
 * decoded earlier.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers
{
    using System;
    using System.Linq;

    using CyveZo.Ratatosk.Communication.Advertisement.BLE;
    using CyveZo.Ratatosk.Communication.Advertisement.Internals;
    using CyveZo.Ratatosk.Communication.Advertisement.Readers;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Transform.Parsers;

    /// <summary>
    ///     This implementation of model parser parses hi models on the form with four por parts.
    /// </summary>
    internal class HiModelParserFourPartVersion : HiModelParser
    {
        /// <summary>
        /// Exact block size: 1 version + 1 platform + 5 serial + 1 side/brand/config + 12 version +
        /// 2 options + 2 private label + 4 BLE id + 4 + 4 proximity addresses + 4 fitted time = 40.
        /// </summary>
        public const int FourPartsVersionHiModelDataLengthInBytes = 40;

        public override void Parse(byte[] rawData, ref FittingData outData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData");
            }

            if (outData == null)
            {
                throw new ArgumentNullException("outData");
            }

            // A wrong length only logs at debug level and returns without throwing, so outData is
            // never partly filled.
            if (rawData.Length != FourPartsVersionHiModelDataLengthInBytes)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $"HI Model data should have been {FourPartsVersionHiModelDataLengthInBytes} bytes. Data: {rawData.ToHexString()}");
                }

                return;
            }

            var baseIndex = 0;
            outData.ModelDataVersion = rawData[baseIndex];
            baseIndex += 1;

            // Read platform
            var originalPlatformData = string.Format("{0:X2}", rawData[baseIndex]);
            // Each hex digit of the platform byte becomes one part of the name. For example, 0x12
            // formats as "12" and yields "C1.2". The X2 format always gives two characters, so
            // both indexes exist.
            var versionStringBuilder = "C" + originalPlatformData[0] + "." + originalPlatformData[1];
            outData.PlatformName = versionStringBuilder;
            baseIndex++;

            // Read serial number
            outData.SerialNumber =
                DecodingHelpers.DecodeSerialNumber(rawData.Skip(baseIndex).Take(5).ToArray());
            baseIndex += 5;

            // Read byte with side, brand and CDI
            outData.Side = BleConversion.GenerateSide(new byte?((byte)(rawData[baseIndex] & 0x1)));
            // Bit 0 holds the side, bits 1-3 the brand and bits 4-7 the device configuration. For
            // example, 0x35 gives side bit 1, brand 2 and configuration 3.
            outData.Brand = (Brand)(byte)((rawData[baseIndex] >> 1) & 0x7);
            outData.DeviceConfiguration =
                BleConversion.GenerateDeviceConfiguration(new byte?((byte)(rawData[baseIndex] >> 4)));
            baseIndex++;

            // Read version
            var dcVersion = new DcVersionParser().FromBytes(rawData.Skip(baseIndex).Take(12).ToArray());
            outData.ConfigurationVersionSchemaVersion = new byte?((byte)dcVersion.VersionScheme);
            outData.ConfigurationVersion = new Version(
                (int)dcVersion.TdiMajorVersion,
                (int)dcVersion.TdiMinorVersion,
                (int)dcVersion.CdiVersion,
                (int)dcVersion.FdiVersion);
            // After the 12 version bytes (indexes 8-19) the offset is 20, and the remaining 20
            // bytes are fixed-width integers.
            baseIndex += 12;

            // Read device options
            outData.DeviceOptions = BitConverter.ToUInt16(rawData, baseIndex);
            // BitConverter reads these integers in the host's byte order, which is little-endian
            // on common platforms.
            baseIndex += 2;

            // Read private label
            outData.PrivateLabel = BitConverter.ToUInt16(rawData, baseIndex);
            baseIndex += 2;

            // Read BLE identifier
            outData.BleIdentifier = BitConverter.ToInt32(rawData, baseIndex);
            baseIndex += 4;

            // Read proximity address 0
            outData.OwnProximityAddress =
                BleConversion.ConvertProximityAddress(new uint?(BitConverter.ToUInt32(rawData, baseIndex)));
            baseIndex += 4;

            // Read proximity address 1
            outData.OtherProximityAddress =
                BleConversion.ConvertProximityAddress(new uint?(BitConverter.ToUInt32(rawData, baseIndex)));
            baseIndex += 4;

            // Read Last Fitted time
            var unixTimeStampTicks = BitConverter.ToUInt32(rawData, baseIndex);
            var fittedDateTime = UTCExtensions.ToUniversalTime(unixTimeStampTicks);
            // These four bytes (indexes 36-39) end the block, so the offset is not advanced.
            outData.LastFittedDate = fittedDateTime;

            // Generate device name
            outData.DeviceName = GenerateDeviceName(outData);
        }

        /// <summary>
        /// Needs the fields set by Parse. A missing BLE identifier becomes 0, and brand and
        /// configuration are applied only when present. Any exception is logged and turns into an
        /// empty name, so Parse does not fail at this step.
        /// </summary>
        private static string GenerateDeviceName(FittingData data)
        {
            try
            {
                var b = new XPlatform.BleIdentifier.BleIdentifier(data.BleIdentifier.GetValueOrDefault())
                {
                    VersionTdiMajor = (byte)data.ConfigurationVersion.Major,
                    VersionTdiMinor = (byte)data.ConfigurationVersion.Minor,
                    VersionCdi = (byte)data.ConfigurationVersion.Build,
                    VersionFdi = (byte)data.ConfigurationVersion.Revision
                };
                if (data.Brand.HasValue)
                {
                    b.Brand = data.Brand.Value;
                }

                if (data.DeviceConfiguration.HasValue)
                {
                    b.CalibrationPowerlevel = data.DeviceConfiguration.Value;
                }

                return b.ToDeviceNameWithBrandAndVersionInfo();
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(ex, $"Cannot create BleIdentifier from BleIdentifier value: '{data.BleIdentifier}' : {ex.Message}");
                }

                return string.Empty;
            }
        }
    }
}
