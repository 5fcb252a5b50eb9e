/*
 * Counts and returns the connected devices reported by the accessory service, after dropping every
 * device whose lower-cased name starts with one of five fixed prefixes. GetConnectedAccessory
 * returns a device only when exactly one device is left after filtering. Before reading that
 * device, it asks the service to activate a single device and then queries the filtered list
 * again.
 */
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Ratatosk;

namespace CyveZo.Fuse.DeviceAccessLayer.CommunicationService
{
	public class AccessoryFinder
	{
		private const string SpeedLink = "speedlink";
		private const string HiPro = "hipro";
		private const string NoahLink = "noahlink";
		private const string AirLink = "airlink";
		private const string FittingDongle = "fittingdongle";

		private readonly ArgumentValidator _Validator = new ArgumentValidator();

		private readonly IRatatoskAccessoryService _RatatoskService;

		public AccessoryFinder(IRatatoskAccessoryService ratatoskService)
		{
			_Validator.VerifyParamsNonNull(ratatoskService);
			_RatatoskService = ratatoskService;
		}

		public virtual int GetConnectedAccessoryCount()
		{
			return GetConnectedAccessories().Count;
		}

		public virtual CommunicationDeviceId GetConnectedAccessory()
		{
			// Zero or several remaining devices give null, and no activation is requested. When
			// exactly one is left, the list is read a second time after activation, so the device
			// returned comes from that second query.
			if (GetConnectedAccessoryCount() != 1)
				return null;

            _RatatoskService.ActivateSingleDevice();
			
			return GetConnectedAccessories().FirstOrDefault();
		}

		private ICollection<CommunicationDeviceId> GetConnectedAccessories()
		{
			var allConnectedDevices = _RatatoskService.ConnectedDevices;

			// A null device list from the service counts as no devices, so the count is zero
			// rather than an exception.
			if (allConnectedDevices == null)
				return new List<CommunicationDeviceId>();

			return allConnectedDevices
				.Select(acc => new { acc, pl = acc.DeviceName.ToLowerInvariant() })
				.Where(c => !c.pl.StartsWith(SpeedLink)
							&& !c.pl.StartsWith(HiPro)
							&& !c.pl.StartsWith(NoahLink)
							&& !c.pl.StartsWith(AirLink)
							&& !c.pl.StartsWith(FittingDongle)
				)
				.Select(c => c.acc)
				.ToList();
		}
	}
}
