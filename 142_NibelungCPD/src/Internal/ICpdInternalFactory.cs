/*
 * Internal factory that exposes the current ICPDevice and offers three ways to build a BleDevice:
 * from an advertising report, from an address, or from an existing BleDevice.
 */
using Nibelung.CPD.Device;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;

namespace Nibelung.CPD.Internal
{
    internal interface ICpdInternalFactory
    {
        ICPDevice CpdInstance { get; }
        /// <summary>
        /// The report and address overloads share a controller, random-address flag and numeric
        /// device id, so only the source of the address differs.
        /// </summary>
        BleDevice CreateBleDevice(IBleHostController controller, LeAdvertisingReportBase report, bool usesRandomAddress, int deviceId);
        BleDevice CreateBleDevice(IBleHostController controller, Address address, bool usesRandomAddress, int deviceId);
        BleDevice CreateBleDevice(BleDevice bleDevice);
    }
}
