/*
 * Host services given to an extender: ensure initialisation, hooks before and after a scan,
 * turning an advertising report into an update event, and the own address type.
 */
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using Nibelung.CPD.Device;

namespace Nibelung.CPD.Internal
{
	public interface ICPDExenderHost
	{
		void EnsureInitialized();

		void BeforeScan();

		void AfterScan(bool scanStopFinal);

		ScannedDeviceUpdateEventArgs AddUpdateBleDevice(LeAdvertisingReportBase report);

		OwnAddressType OwnAddressType { get; }
	}
}
