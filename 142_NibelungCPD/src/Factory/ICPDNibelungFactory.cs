/*
 * Validates an enumerated device, supplies an abstract factory for a device with options, and
 * creates an extender tied to a host.
 */
using CyveZo.Nibelung;
using CyveZo.Nibelung.Core.Device;
using Nibelung.CPD.Internal;

namespace Nibelung.CPD.Factory
{
	public interface ICPDNibelungFactory
	{
		ValidateDeviceResult ValidateEnumeratedDevice(IEnumeratedDevice enumeratedDevice);

		INibelungAbstractFactory GetNibelungFactory(IDevice device, NibelungOptions options);

		Nibelung.CPD.Internal.ICPDExtender CreateExtender(INibelungAbstractFactory factory, ICPDExenderHost host);
	}
}
