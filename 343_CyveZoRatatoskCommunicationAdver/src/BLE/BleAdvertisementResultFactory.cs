/*
 * Decides whether an advertisement comes from a recognised device and builds a
 * BleAdvertisementResult only in that case. Manufacturer data is checked first, matching the
 * company code of the first record. Service data is considered only when no manufacturer data
 * exists, and it matches when any of its UUIDs is in BleUuids.ServiceUuids.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.BLE
{
    internal static class BleAdvertisementResultFactory
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        /// <summary>
        /// Compared only against the first manufacturer record's company identifier.
        /// </summary>
        private const ushort GNCompanyCode = 137;

        /// <summary>
        /// Returns true with a parsed result, or false with null. When any manufacturer data
        /// exists, service data is never examined, even if that manufacturer data is not
        /// recognised.
        /// </summary>
        public static bool TryCreate(IBleDevice device, IAdStore adStore, out BleAdvertisementResult bleAdvertisementResult)
        {
            var manufacturerSpecificData = adStore.GetManufacturerSpecificData();
            var serviceData = adStore.GetServiceData();
            
            if (manufacturerSpecificData.Any())
            {
                if(IsGNManufacturerData(manufacturerSpecificData))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"Processing advertisement (manufacturerSpecificData) from a GN device: addr={device.DeviceId}");
                    }

                    bleAdvertisementResult = new BleAdvertisementResult(device, adStore);
                    return true;
                }
            }
            else if (serviceData.Any())
            {
                // One match among the service-data UUIDs is enough to accept the advertisement.
                List<Uuid> serviceUuids = serviceData.Select(s => s.Uuid).ToList();
                if (serviceUuids.Any(x => BleUuids.ServiceUuids.Contains(x)))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"Processing advertisement (serviceSpecificData) from a GN device: Id={device.DeviceId}, " +
                                     "service specific data: " + string.Join(", ", serviceUuids.Select(uuid => uuid.ToString())));
                    }

                    bleAdvertisementResult = new BleAdvertisementResult(device, adStore);
                    return true;
                }
            }

            // Reached for unrecognised manufacturer data, service data with no known UUID, or an
            // advertisement with neither.
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"Processing advertisement data from unrecognised device: Id={device.DeviceId}");
            }

            bleAdvertisementResult = null;
            return false;
        }

        /// <summary>
        /// Only the first record is inspected; an empty collection gives false.
        /// </summary>
        private static bool IsGNManufacturerData(IReadOnlyCollection<ManufacturerSpecificData> data)
        {
            return data.Any() && data.First().CompanyIdentifierCode == GNCompanyCode;
        }
    }
}
