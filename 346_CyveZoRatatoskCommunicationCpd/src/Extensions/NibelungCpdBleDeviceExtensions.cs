/*
 * Runs the legacy fitting authentication over an already connected CPD BLE device. It validates
 * the device, takes its connection and the HCI layer from the CPD factory, wraps that layer in a
 * hardware security module adapter, and authenticates against the fixed fitting service UUID. The
 * authenticator is disposed once its result has been wrapped in a GNAuthenticationResult.
 */
using System;
using Nibelung.CPD.Device;
using Nibelung.CPD.Internal;
using Nibelung.Domain;
using CyveZo.Nibelung;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Authentication.Legacy;
using CyveZo.Ratatosk.Communication.Cpd.Response;
using CyveZo.Ratatosk.FittingAuthentication;

namespace CyveZo.Ratatosk.Communication.Cpd.Extensions
{
    public static class NibelungCpdBleDeviceExtensions
    {
        private static readonly Uuid FittingServiceUuid = new Uuid128("A53062B9-7DFD-446C-BCA5-1E13269560BD");

        public static IGNAuthenticationResult Authenticate(this IBleDevice bleDevice)
        {
            return Authenticate(bleDevice, enableMic: true);
        }

        /// <summary>
        /// Checks run in a fixed order: connection state, then IBleDeviceEx, then a non-null
        /// connection, then ICPDeviceEx; the first one that fails throws.
        /// </summary>
        public static IGNAuthenticationResult Authenticate(this IBleDevice bleDevice, bool enableMic)
        {
            if (bleDevice.IsConnected == false)
            {
                throw new InvalidOperationException("Cannot authenticate a device which is not connected");
            }

            if (!(bleDevice is IBleDeviceEx deviceEx))
            {
                throw new InvalidOperationException("Cannot authenticate a device as device cannot be cast to IBleDeviceEx");
            }

            var connection = deviceEx.GetByType<Nibelung.Communication.Base.IConnection>() ?? throw new InvalidOperationException("Cannot authenticate a device which connection is null");
            var cpDeviceEx = deviceEx.CpDevice as ICPDeviceEx;
            if (cpDeviceEx == null)
            {
                throw new InvalidCastException("Unable to cast BleDevice.CpDevice to ICPDeviceEx");
            }

            // This is a direct cast, so an HCI layer of another type throws InvalidCastException
            // here.
            var factory = (Stack.IJalvivikHciLayer)cpDeviceEx.GetByType<INibelungAbstractFactory>().HciLayer;

            using (var authenticator = new Authentication.Legacy.Authenticator(connection, new HardwareSecurityModuleAdapter(factory), null))
            {
                // When enableMic is true, the third and fourth arguments are false and true; when
                // it is false they are true and false. The second and fifth flags are always
                // false.
                var result = authenticator.Authenticate(FittingServiceUuid, false, !enableMic, enableMic, false);
                return new GNAuthenticationResult(result);
            }
        }
    }
}
