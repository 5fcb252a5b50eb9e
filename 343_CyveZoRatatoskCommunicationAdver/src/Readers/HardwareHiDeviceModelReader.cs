/*
 * Reads the raw model characteristic from a device's Device Information Service. It discovers the
 * service by UUID and, if found, reads the model characteristic through CharacteristicHelper. It
 * returns null when the token is already cancelled or the service is missing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.Ratatosk.Communication.Advertisement.Internals;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
	public class HardwareHiDeviceModelReader : IDeviceModelProvider
	{
		private readonly Logger _logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

		public async Task<IEnumerable<byte>> GetRawDeviceModel(IBleDevice bleDevice, CancellationToken token)
		{
			if (token.IsCancellationRequested)
				return null;

			var service = await FindService(bleDevice, BleDevInfoCharacteristics.ServiceUuid).ConfigureAwait(false);
			if (service == null)
			{
				_logger.Trace($"Couldn't find the Device Information Service on device with ID:{bleDevice.DeviceId}");
				return null;
			}

			return await ReadDeviceModel(bleDevice, service, token).ConfigureAwait(false);
		}

		private static async Task<IBleService> FindService(IBleDevice device, Uuid serviceUuid)
		{
			// DiscoverServices is given the UUID, yet the results are still filtered for an exact
			// Uuid match; FirstOrDefault yields null when nothing matches, which GetRawDeviceModel
			// treats as a missing service.
			return (await device.DiscoverServices(serviceUuid).ConfigureAwait(false)).ToList().FirstOrDefault(bleService => bleService.Uuid == serviceUuid);
		}

		private Task<byte[]> ReadDeviceModel(IBleDevice device, IBleService service, CancellationToken cancellationToken)
		{
			return CharacteristicHelper.ReadCharacteristic(_logger, device, service, BleDevInfoCharacteristics.DevInfoModelUuid, "DeviceModel", cancellationToken);
		}
	}
}
