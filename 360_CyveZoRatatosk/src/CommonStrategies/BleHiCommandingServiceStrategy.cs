/*
 * Runs HiCommandingService operations over a BLE link for C7 devices under the Smart protocol. An
 * operation carries a list of commands. Reads run only the BLE execute commands, in list order,
 * and join their responses, while writes run only the BLE write commands. Both packet size limits
 * come from the device's maximum GATT packet data length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.Ratatosk.HiCommandingService;

namespace CyveZo.Ratatosk.CommonStrategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Smart)]
    public sealed class BleHiCommandingServiceStrategy : HiCommandingServiceStrategy
    {
        private readonly IBluetoothLowEnergyDevice _bleCommunicationDevice;

        public BleHiCommandingServiceStrategy(CommunicationDevice device, IPlatform platform) : base(device, platform)
        {
            // The device must implement IBluetoothLowEnergyDevice; any other device, or null,
            // throws InvalidOperationException here, so later methods use the field without
            // checks.
            _bleCommunicationDevice = device as IBluetoothLowEnergyDevice ?? throw new InvalidOperationException("Device must be an I2CCommunicationDevice");
        }
        
        public override IReadOnlyList<byte> ExecuteCommand(HiCommandingServiceOperation hiCommandingServiceOperation, Side side, TimeSpan timeout)
        {
            var responseBytes = new List<byte>();
            // OfType skips commands of any other type without error, so an operation holding none
            // of this type returns an empty list.
            foreach (var hiCommandingServiceCommand in hiCommandingServiceOperation.HiCommandingServiceCommands.OfType<BleExecuteHiCommandingServiceCommand>())
            {
                var commandResponse = hiCommandingServiceCommand.Execute(side, _bleCommunicationDevice, timeout);
                responseBytes.AddRange(commandResponse);
            }

            return responseBytes;
        }

        public override void Write(HiCommandingServiceOperation writeOperation, Side side, TimeSpan timeout)
        {
            foreach (var hiCommandingServiceCommand in writeOperation.HiCommandingServiceCommands.OfType<BleWriteHiCommandingServiceCommand>())
            {
                hiCommandingServiceCommand.Execute(side, _bleCommunicationDevice, timeout);
            }
        }

        /// <summary>
        /// The receive and send limits are the same value, read from the device for the given side
        /// on every call.
        /// </summary>
        public override int GetMaxReceiveSize(Side side)
        {
            return _bleCommunicationDevice.GetMaxGattPacketDataLength(side);
        }

        public override int GetMaxSendSize(Side side)
        {
            return _bleCommunicationDevice.GetMaxGattPacketDataLength(side);
        }
    }
}
