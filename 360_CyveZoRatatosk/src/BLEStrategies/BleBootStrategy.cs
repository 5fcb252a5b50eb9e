/*
 * Boots a hearing device side over BLE and reports which mode its connected node is in. Boot first
 * checks the requested type against the supported list. It then tries the generic boot
 * characteristic of the service that matches the node's current mode. If that characteristic is
 * absent, it falls back to LoLa boot when the device enables it, and otherwise to a fixed write on
 * the fit event characteristic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.BLEStrategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote5Platform), Protocols.DirectBle)]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote6Platform), Protocols.DirectBle)]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.DirectBle)]
    public partial class BleBootStrategy : BootStrategy
    {
        
        /// <summary>
        /// Both public constructors delegate to a shared three-argument constructor. This one
        /// passes a null platform and false, while the next passes the given platform and true.
        /// </summary>
        public BleBootStrategy(CommunicationDevice device)
            : this(device, null, false)
        {}

        public BleBootStrategy(CommunicationDevice device, Platform platform)
            : this(device, platform, true)
        {}

        public override IReadOnlyCollection<BootType> SupportedBootTypes
        {
            get { return _bootTypesSupported; }
        }

        public override void Boot(Side side, BootType bootType)
        {
            // This check rejects unsupported types before anything is sent to the device, so a
            // caller gets an ArgumentException instead of a silent no-op.
            if (!_bootTypesSupported.Contains(bootType))
            {
                throw new ArgumentException($"BootType '{bootType}' not supported over BLE");
            }
            // GetGenericBootCommand throws CommunicationException for a side with no connected
            // node. Boot therefore fails there instead of reaching either fallback, whereas
            // DetectDeviceMode returns Unknown in the same situation.
            var bootCommand = GetGenericBootCommand(side);
            if (bootCommand != null)
            {
                // The payload is the boot command id bytes followed by the parameter bytes stored
                // for the requested boot type.
                var parameter = new List<byte>();
                parameter.AddRange(BootCommandId);
                parameter.AddRange(BootCommandParameters[bootType]);

                bleDevice.MonauralGattSendWithoutResponse(side, bootCommand, parameter.ToArray());
            }
            else if (btDevice.IsLolaBootEnabled(side))
            {
                btDevice.LolaBoot(side, bootType);
            }
            else
            {
                // This is the last fallback, used only when neither the generic boot
                // characteristic nor LoLa boot is available; the same four bytes are sent whatever
                // boot type was requested.
                bleDevice.MonauralGattSendWithoutResponse(side, BleFitCharacteristics.EventName, new byte[] {0x38, 0x0, 0x0, 0x0});
            }
        }

        public override DetectedMode DetectDeviceMode(Side side)
        {
            var fittingNetworkNode = bleDevice.GetConnectedNode(side);
            if (fittingNetworkNode == null)
            {
                return DetectedMode.Unknown;
            }
            // Only Fitting, Hdi and Dfu are mapped; any other node mode falls through to Unknown.
            switch (fittingNetworkNode.Mode)
            {
                case FittingNetworkNodeMode.Fitting:
                    return DetectedMode.Normal;
                case FittingNetworkNodeMode.Hdi:
                    return DetectedMode.Hdi;
                case FittingNetworkNodeMode.Dfu:
                    return DetectedMode.Dfu;
            }
            return DetectedMode.Unknown;
        }

        private string GetGenericBootCommand(Side side)
        {
            var fittingNetworkNode = bleDevice.GetConnectedNode(side);
            if (fittingNetworkNode == null)
            {
                throw new CommunicationException(side, "The node is not connected!");
            }
            // The service to probe depends on the node's current mode, so the same side may
            // support generic boot in one mode and not in another.
            var supportsGenericBoot = bleDevice.IsCharacteristicAvailable(side, GetServiceUuid(fittingNetworkNode.Mode), GenericBootCmdUuid);
            return supportsGenericBoot ? GetCommandName(fittingNetworkNode.Mode) : null;
        }

        /// <summary>
        /// Fitting mode and any mode other than Hdi or Dfu share the default service;
        /// GetCommandName below follows the same three-way split, so the two stay paired by mode.
        /// </summary>
        private static string GetServiceUuid(FittingNetworkNodeMode mode)
        {
            switch (mode)
            {
                case FittingNetworkNodeMode.Hdi:
                    return "4FD741F4-4C36-484A-8F2C-F468459DBA42";
                case FittingNetworkNodeMode.Dfu:
                    return "213885C7-488A-412C-BA95-E36436B88C42";
                default:
                    return "A53062B9-7DFD-446C-BCA5-1E13269560BD";
            }
        }
        
        private static string GetCommandName(FittingNetworkNodeMode mode)
        {
            switch (mode)
            {
                case FittingNetworkNodeMode.Hdi:
                    return HdiServiceCharacteristics.HdiCommand;
                case FittingNetworkNodeMode.Dfu:
                    return BleDfuCharacteristics.DfuCommand;
                default:
                    return BleFitCharacteristics.BootCommand;
            }
        }

        private readonly string GenericBootCmdUuid;
        private readonly byte[] BootCommandId;
        private readonly Dictionary<BootType, byte[]> BootCommandParameters;
        private readonly BluetoothCommunicationDevice btDevice;
        private readonly IBluetoothLowEnergyDevice bleDevice;
        private readonly BootType[] _bootTypesSupported;
    }
}
