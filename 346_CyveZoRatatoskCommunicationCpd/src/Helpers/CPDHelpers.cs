/*
 * Static lookups that pull extension interfaces out of CPD and BLE device objects: the live
 * connection, the Jalvivik factory, the CPD BLE device behind a fitting address, and a hardware
 * security module adapter over the HCI layer. The connection, factory and adapter getters throw
 * InvalidOperationException when a piece is missing. The address lookups return null instead.
 */
using System;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.Internal;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;

namespace CyveZo.Ratatosk.Communication.Cpd.Helpers
{
    internal static class CPDHelpers
    {
        /// <summary>
        /// The extension type is checked before the connection state, so an unsupported device
        /// reports the extension error even when it is disconnected.
        /// </summary>
        public static IConnection GetConnection(IBleDevice device)
        {
            var deviceEx = device as IBleDeviceEx;
            if (!(device is IBleDeviceEx))
            {
                throw new InvalidOperationException("Zentor specific device extension missing (0)");
            }

            if (!deviceEx.IsConnected)
            {
                throw new InvalidOperationException("Not connected");
            }

            var connection = deviceEx.GetByType<IConnection>();

            if (connection == null)
            {
                throw new InvalidOperationException("Cannot get Connection interface");
            }

            return connection;
        }

        /// <summary>
        /// Throws when the device is not an ICPDeviceEx or its factory is not the Jalvivik variant.
        /// </summary>
        public static IJalvivikNibelungAbstractFactory GetNibelungFactory(ICPDevice cpDevice)
        {
            var cpDeviceEx = cpDevice as ICPDeviceEx;
            if (!(cpDevice is ICPDeviceEx))
            {
                throw new InvalidOperationException("Zentor Specific CPD extension missing (2)");
            }

            // A factory of another type and a missing factory both become null here, so they throw
            // the same error.
            var factory = cpDeviceEx.GetByType<INibelungAbstractFactory>() as IJalvivikNibelungAbstractFactory;

            if (factory == null)
            {
                throw new InvalidOperationException("Zentor Specific extension missing (3)");
            }

            return factory;
        }

        public static IBleDevice GetCpdBleDeviceFromAddress(FittingNetworkAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Returns null rather than throwing when the address is not a BleNodeIdentifier or its
            // device is not a CpdBleDevice.
            var bleAddress = address as BleNodeIdentifier;
            var device = bleAddress?.Device as Ble.CpdBleDevice;
            return device?.NibelungBleDevice;
        }

        public static string TryGetBleAddress(FittingNetworkAddress address)
        {
            // Gives null when the address has no CPD BLE device, but a null address still throws
            // ArgumentNullException.
            return GetCpdBleDeviceFromAddress(address)?.Address;
        }

        public static IHardwareSecurityModuleAdapter GetHardwareSecurityModuleAdapter(ICPDevice cpDevice)
        {
            // Performs the same lookup and null check as the method on
            // NoahLinkWirelessFittingAuthenticator.
            var hciLayer = GetHciLayer(cpDevice);
            return new HardwareSecurityModuleAdapter(hciLayer ?? throw new InvalidOperationException("Cannot retrieve IJalvivikHciLayer from a cpDevice"));
        }

        private static Stack.IJalvivikHciLayer GetHciLayer(ICPDevice cpDevice)
        {
            return (Stack.IJalvivikHciLayer)((ICPDeviceEx)cpDevice).GetByType<INibelungAbstractFactory>().HciLayer;
        }

    }
}
