/*
 * Supplies a device's raw fitting data bytes by choosing a GATT service from the node mode and
 * reading the fitting data characteristic from it. GetRawFittingData returns null when the token
 * is already cancelled or no service was found, so callers see missing data rather than an
 * exception. Service lookup discovers by UUID and keeps the first returned service whose Uuid
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.Internals;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
	public class HardwareHiRawFittingDataReader : IFittingDataRawDataProvider
	{
		private readonly Logger _logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

		public async Task<IEnumerable<byte>> GetRawFittingData(IBleDevice bleDevice, AdvertisementNodeMode mode, CancellationToken token)
		{
			if (token.IsCancellationRequested)
				return null;

			var service = await DiscoverServiceByMode(bleDevice, mode).ConfigureAwait(false);

			return service == null ? null : await ReadFittingData(bleDevice, service, token).ConfigureAwait(false);
		}

		private async Task<IBleService> DiscoverServiceByMode(IBleDevice device, AdvertisementNodeMode mode)
		{
			IBleService service = null;

			// Dfu looks up the DFU service, Service looks up the HDI service, and Normal and
			// Fitting both look up the fitting service. Any other mode, such as Charging, finds
			// nothing, so the caller returns null.
			switch (mode)
			{
				case AdvertisementNodeMode.Dfu:
					service = await FindService(device, BleDfuCharacteristics.DfuServiceUuid).ConfigureAwait(false);
					if (service == null)
						_logger.Trace($"Couldn't find the DFU Service on device with ID:{device.DeviceId}");
					break;
				case AdvertisementNodeMode.Service:
					service = await FindService(device, HdiServiceCharacteristics.HdiServiceUuid).ConfigureAwait(false);
					if (service == null)
						_logger.Trace($"Couldn't find the HDI Service on device with ID:{device.DeviceId}");
					break;
				case AdvertisementNodeMode.Normal:
				case AdvertisementNodeMode.Fitting:
					service = await FindService(device, BleFitCharacteristics.FittingServiceUuid).ConfigureAwait(false);
					if (service == null)
						_logger.Trace($"Couldn't find the Fitting Service on device with ID:{device.DeviceId}");
					break;
				default:
					_logger.Debug($"Device with ID:{device.DeviceId} was in a mode that is not handled for reading fitting data (mode: {mode}).");
					break;
			}

			return service;
		}

		private static async Task<IBleService> FindService(IBleDevice device, Uuid serviceUuid)
		{
			// FirstOrDefault gives null when no discovered service has the requested Uuid, which
			// DiscoverServiceByMode logs as a missing service.
			return (await device.DiscoverServices(serviceUuid).ConfigureAwait(false)).ToList().FirstOrDefault(bleService => bleService.Uuid == serviceUuid);
		}

		private Task<byte[]> ReadFittingData(IBleDevice device, IBleService service, CancellationToken cancellationToken)
		{
			// The same fitting data characteristic UUID is read whichever service was chosen, so
			// the DFU and HDI services are searched for it too.
			return CharacteristicHelper.ReadCharacteristic(_logger, device, service, BleFitCharacteristics.FitFittingDataUuid, "FITFittingData", cancellationToken);
		}
	}
}
