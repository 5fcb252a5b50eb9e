/*
 * Builds BleDevice objects that are all bound to the single CPDevice given at construction, either
 * from a received advertising report, from a bare address, or by copying an existing BleDevice.
 * The same CPDevice is also exposed as CpdInstance.
 */
using System;
using System.Diagnostics;
using Nibelung.CPD.Device;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using Nibelung.CPD.Annotations;

namespace Nibelung.CPD.Internal
{
    internal class CpdInternalFactory : ICpdInternalFactory
    {
        private readonly CPDevice _cpDevice;

        public ICPDevice CpdInstance
        {
            [DebuggerStepThrough]
            get => _cpDevice;
        }

        public CpdInternalFactory([NotNull] CPDevice cpDevice)
        {
            // A null device is rejected here, so every BleDevice created later receives a non-null
            // owner.
            _cpDevice = cpDevice ?? throw new ArgumentNullException(nameof(cpDevice));
        }

        public BleDevice CreateBleDevice(IBleHostController controller, LeAdvertisingReportBase report, bool usesRandomAddress, int deviceId)
        {
            return new BleDevice(_cpDevice, controller, report, usesRandomAddress, deviceId);
        }

        public BleDevice CreateBleDevice(IBleHostController controller, Domain.Address address, bool usesRandomAddress, int deviceId)
        {
            return new BleDevice(_cpDevice, controller, address, usesRandomAddress, deviceId);
        }

        public BleDevice CreateBleDevice(BleDevice bleDevice)
        {
            return new BleDevice(_cpDevice, bleDevice);
        }
    }
}
