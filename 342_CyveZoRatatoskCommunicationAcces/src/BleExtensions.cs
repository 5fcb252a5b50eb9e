/*
 * Provides guard helpers for GATT setup. One discovers a single characteristic by UUID, and the
 * others assert that a characteristic has a required capability. Each fails with
 * FirmwareUpdaterGattException, whose message carries the caller-supplied name so the failing
 * characteristic can be identified.
 */
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    internal static class BleExtensions
    {
        public static async Task<IBleCharacteristic> DiscoverCharacteristic(this IBleService service,
            string name, Uuid uuid)
        {
            // Only the first returned characteristic is used. ConfigureAwait(false) means the
            // continuation does not resume on the caller's synchronization context.
            var characteristic = (await service.DiscoverCharacteristics(new[] { uuid }).ConfigureAwait(false)).FirstOrDefault();
            if (characteristic == null)
            {
                throw new FirmwareUpdaterGattException(
                    $"Characteristic not found ('{name}' / {uuid})");
            }

            return characteristic;
        }

        /// <summary>
        /// Intended to be called after discovery, so a characteristic lacking notify support is
        /// reported by its given name before it is used.
        /// </summary>
        public static void MustSupport_Notify(this IBleCharacteristic characteristic, string name)
        {
            if (!characteristic.CanNotify)
            {
                throw new FirmwareUpdaterGattException(
                    $"'{name}' characteristic does not support Notify");
            }
        }

        public static void MustSupport_Read(this IBleCharacteristic characteristic, string name)
        {
            if (!characteristic.CanRead)
            {
                throw new FirmwareUpdaterGattException(
                    $"'{name}' characteristic does not support Read");
            }
        }

        public static void MustSupport_WriteWithoutResponse(this IBleCharacteristic characteristic, string name)
        {
            if (!characteristic.CanWriteWithoutResponse)
            {
                throw new FirmwareUpdaterGattException(
                    $"'{name}' characteristic does not support Write-Without-Response");
            }
        }
    }
}
