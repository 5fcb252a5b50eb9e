/*
 * Reads one characteristic's value from a BLE service. It returns null instead of failing when the
 * token is cancelled before discovery or before the read, when no characteristic matches the UUID,
 * or when NotConnectedException is thrown. Only the first discovered match is read, other
 * exceptions propagate, and characteristicName and the device appear only in trace messages.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.Internals
{
    internal static class CharacteristicHelper
    {
        public static async Task<byte[]> ReadCharacteristic(ILogger logger,
            IBleDevice device,
            IBleService service,
            Uuid characteristicUuid,
            string characteristicName,
            CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return null;
            try
            {
                var characteristic = (await service.DiscoverCharacteristics(characteristicUuid).ConfigureAwait(false)).FirstOrDefault();
                if (characteristic != null)
                {
                    // The token is only polled between steps; it is not passed to the awaited
                    // calls.
                    if (cancellationToken.IsCancellationRequested) return null;
                    return (await characteristic.Read().ConfigureAwait(false)).ToArray();
                }

                logger?.Trace($"Couldn't find the {characteristicName} characteristic on device with ID:{device.DeviceId} ");
                return null;
            }
            catch (NotConnectedException)
            {
                logger?.Trace($"Device id:{device.DeviceId} disconnected. Aborting!");
                return null;
            }
        }
    }
}
