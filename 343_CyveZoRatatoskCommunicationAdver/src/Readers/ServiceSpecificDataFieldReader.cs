/*
 * Turns an advertisement's service data entries into one flat ServiceSpecificDataFields record.
 * The public Read keeps only entries with known service UUIDs and parses them. It then takes the
 * last item of each kind and passes it to the private Read overload chosen by that item's static
 * type. Each overload ignores null and writes into the shared result. Several overloads set the
 * same properties, so the fixed call order decides which source wins.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Advertisement.AD.Types;
    using Advertisement.BLE;
    using Advertisement.Model;
    using NLog;
    using XPlatform.BleIdentifier;

    /// <summary>
    ///     Reads the service specific data.
    /// </summary>
    internal static class ServiceSpecificDataFieldReader
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        #region Public methods

        /// <summary>
        ///     Reads the specified service specific data.
        /// </summary>
        /// <param name="serviceSpecificData">The service specific data.</param>
        /// <returns>The result of reading the service specific data.</returns>
        public static ServiceSpecificDataFields Read(IEnumerable<ServiceData> serviceSpecificData)
        {
            // This object is returned as is when the input is null or no entry matches. Every
            // nullable field is then null and ChangeBitSignal is 0.
            var result = new ServiceSpecificDataFields();
            if (serviceSpecificData != null)
            {
                // Only entries whose UUID is in BleUuids.ServiceUuids are parsed; the others are
                // dropped without a log entry.
                var allowed = serviceSpecificData.Where(d => BleUuids.ServiceUuids.Contains(d.Uuid)).ToArray();
                if (allowed.Length > 0)
                {
                    var serviceSpecificDataPack = ServiceSpecificData.Parse(allowed).ToArray();

                    // When several items of one kind are present, LastOrDefault keeps the last
                    // one. When there are none it yields null, and each overload skips null.
                    Read(result, serviceSpecificDataPack.LastOrDefault(d => d is ServiceSpecificData.ChargingIndication) as ServiceSpecificData.ChargingIndication);
                    Read(result, serviceSpecificDataPack.LastOrDefault(d => d is ServiceSpecificData.ConnectAndReadIndication) as ServiceSpecificData.ConnectAndReadIndication);
                    Read(result, serviceSpecificDataPack.LastOrDefault(d => d is ServiceSpecificData.ShortenedDeviceIdData) as ServiceSpecificData.ShortenedDeviceIdData);
                    Read(result, serviceSpecificDataPack.LastOrDefault(d => d is ServiceSpecificData.CompleteDeviceIdData) as ServiceSpecificData.CompleteDeviceIdData);
                    // HdiData is read after CompleteDeviceIdData, so its device ID replaces the
                    // one set on the line above.
                    Read(result, serviceSpecificDataPack.LastOrDefault(d => d is ServiceSpecificData.HdiData) as ServiceSpecificData.HdiData);

                    // Fields for Connect&Read/Nova
                    Read(result, serviceSpecificDataPack.OfType<ServiceSpecificData.PushToDetect>().LastOrDefault());
                    // A serial number set here is overwritten if Snowbird data is also present,
                    // because that is read next.
                    Read(result, serviceSpecificDataPack.OfType<ServiceSpecificData.SerialNumberData>().LastOrDefault());

                    // Fields for Snowbird (AKA hijacking protection):
                    Read(result, serviceSpecificDataPack.OfType<ServiceSpecificData.SnowbirdData>().LastOrDefault());

                    // Fields for Nugget (bimodal)
                    Read(result, serviceSpecificDataPack.OfType<ServiceSpecificData.ConnectAndReadMultipleConnectionIndication>().LastOrDefault());
                }
            }

            return result;
        }

        #endregion

        #region Private methods

        #region Charging indication
        /// <summary>
        /// Any charging indication sets the mode to Charging and supplies the battery level; the
        /// indicator state is only logged.
        /// </summary>
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.ChargingIndication data)
        {
            if (data != null)
            {
                Logger.Trace("Process the charging indication");
                result.BatteryLevel = data.BatteryLevel;
                Logger.Trace("Get the battery level ({0}) from the charging indication", result.BatteryLevel);
                Logger.Trace("Get the charging indicator state ({0}) from the charging indication", data.State);
                result.Mode = AdvertisementNodeMode.Charging;
            }
        }

        #endregion

        #region Connect & Read indication
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.ConnectAndReadIndication data)
        {
            if (data != null)
            {
                Logger.Trace("Process the connect and read indication");
                // Records that the indication was present, which ChangeBitSignal alone cannot
                // show.
                result.ConnectAndReadFlag = true;
                result.ChangeBitSignal = data.ChangeBitSignal;
            }
        }

        #endregion

        #region Shortened device ID
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.ShortenedDeviceIdData data)
        {
            if (data != null)
            {
                Logger.Trace("Process the shortened device ID");
                // ToArray copies the bytes, so the result owns its own array, separate from the
                // parsed item.
                result.ShortenedDeviceId = data.ShortenedDeviceId.ToArray();
            }
        }

        #endregion

        #region Complete device ID
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.CompleteDeviceIdData data)
        {
            if (data != null)
            {
                Logger.Trace("Process the device ID");
                result.CompleteDeviceId = data.CompleteDeviceID.ToArray();
            }
        }

        #endregion

        #region Constituent parts of HiModel

        #region HI data
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.HdiData data)
        {
            if (data != null)
            {
                // Extract all data
                Logger.Trace("Process the HDI Data");
                result.CompleteDeviceId = data.CompleteDeviceId.ToArray();
                result.BleIdentifier = data.BleIdentifier;
                // Side, brand, version and configuration arrive as raw values and are converted
                // through BleConversion before they are stored.
                result.Side = BleConversion.GenerateSide(data.Side);
                result.Brand = BleConversion.GenerateBrand(data.Brand);
                result.ConfigurationVersion = BleConversion.GenerateVersion(data.ConfigurationVersion);
                result.HardwarePlatform = data.HardwarePlatform;
                result.DeviceConfiguration = BleConversion.GenerateDeviceConfiguration(data.DeviceConfiguration);

                // The name is built from the converted values stored just above, so this line must
                // stay after those assignments.
                result.DeviceName =
                    BleConversion.GenerateDeviceName(result.BleIdentifier, result.DeviceConfiguration, result.Brand, result.ConfigurationVersion);
            }
        }

        #endregion

        #region Push to Detect Counter
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.PushToDetect data)
        {
            if (data != null)
            {
                Logger.Trace("Process Push to Detect counter");
                result.PushToDetectCounter = data.PushToDetectCounter;
            }
        }

        #endregion

        #region Serial Number
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.SerialNumberData data)
        {
            if (data != null)
            {
                Logger.Trace("Process Serial Number data");
                result.SerialNumber = data.SerialNumber;
            }
        }

        #endregion

        #region Bimodal
        private static void Read(
            ServiceSpecificDataFields result,
            ServiceSpecificData.ConnectAndReadMultipleConnectionIndication data)
        {
            if (data != null)
            {
                Logger.Trace("Process Can Authenticate data");
                // CanAuthenticate comes only from this indication, so it stays null when the
                // advertisement has none.
                result.CanAuthenticate = data.CanAuthenticate;
            }
        }

        #endregion

        #region Snowbird (AKA hijacking)
        private static void Read(ServiceSpecificDataFields result, ServiceSpecificData.SnowbirdData data)
        {
            if (data != null)
            {
                Logger.Trace("Processing Snowbird (hijacking) data");
                // Runs after the HdiData and serial number readers, so these values override
                // theirs. They are assigned directly without BleConversion, and DeviceName keeps
                // whatever HdiData produced.
                result.SerialNumber = data.SerialNumber;
                result.Brand = data.Brand;
                result.Side = data.Side;
                result.DeviceConfiguration = data.DeviceConfig;
                result.ConfigurationVersion = data.ConfigurationVersion;
                result.BleIdentifier = data.BleIdentifier;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Flat result of one Read call. Nullable properties stay null when their source item was
        /// missing, so callers can tell an absent value from zero.
        /// </summary>
        internal class ServiceSpecificDataFields
        {
            public int? BatteryLevel { get; internal set; }
            public AdvertisementNodeMode? Mode { get; internal set; }
            public bool? ConnectAndReadFlag { get; internal set; }
            /// <summary>
            /// Not nullable, so it reads 0 unless a connect and read indication set it; check
            /// ConnectAndReadFlag to tell the cases apart.
            /// </summary>
            public int ChangeBitSignal { get; internal set; }
            public byte[] ShortenedDeviceId { get; internal set; }
            public byte[] CompleteDeviceId { get; internal set; }
            public Brand? Brand { get; internal set; }
            public Version ConfigurationVersion { get; internal set; }
            public string HardwarePlatform { get; internal set; }
            public int? BleIdentifier { get; internal set; }
            public Side? Side { get; internal set; }
            public DeviceConfiguration? DeviceConfiguration { get; internal set; }
            public string DeviceName { get; internal set; }
            public int? PushToDetectCounter { get; internal set; }
            public string SerialNumber { get; internal set; }
            public bool? CanAuthenticate { get; internal set; }
        }
    }

    #endregion
}
