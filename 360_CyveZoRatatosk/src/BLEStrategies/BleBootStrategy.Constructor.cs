using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.BLEStrategies
{
    public partial class BleBootStrategy
    {
        /// <summary>
        /// The generic boot command is the boot event 0x38 followed by the mode to start, the same
        /// event the fallback route writes for a normal start.
        /// </summary>
        private BleBootStrategy(CommunicationDevice device, Platform platform, bool shouldHavePlatform)
            : base(device, platform, shouldHavePlatform)
        {
            btDevice = device as BluetoothCommunicationDevice ?? throw new ArgumentException("Communication device is not a Bluetooth device", nameof(device));
            bleDevice = device as IBluetoothLowEnergyDevice ?? throw new ArgumentException("Communication device is not a BLE device", nameof(device));

            // The three services (fit, HDI, DFU) carry the boot command under one characteristic uuid.
            GenericBootCmdUuid = BleFitCharacteristics.BootCommandUuidString;
            BootCommandId = new byte[] { 0x38 };
            BootCommandParameters = new Dictionary<BootType, byte[]>
            {
                { BootType.Normal, new byte[] { 0x00, 0x00, 0x00 } },
                { BootType.DfuMode, new byte[] { 0x01, 0x00, 0x00 } },
                { BootType.ServiceMode, new byte[] { 0x02, 0x00, 0x00 } }
            };
            _bootTypesSupported = BootCommandParameters.Keys.ToArray();
        }
    }
}
