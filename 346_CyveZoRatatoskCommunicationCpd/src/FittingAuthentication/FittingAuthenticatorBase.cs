/*
 * Abstract base for fitting authenticators that provides a logger, dispose plumbing and a helper
 * that resolves a fitting network node's address to a BLE device. Subclasses implement the
 * Authenticate overloads and IsAvailable, and can call the helper to reach the device. When it has
 * to build a device, the helper also replaces the node's address with one wrapping that device.
 */
using System;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Logging;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.Ratatosk.Communication.Cpd.Ble;

namespace CyveZo.Ratatosk.Communication.Cpd.FittingAuthentication
{
    public abstract class FittingAuthenticatorBase : IFittingAuthenticator, IDisposable
    {
        private ILoggerFactory _loggerFactory;
        
        public abstract System.Threading.Tasks.Task<IGNAuthenticationResult> Authenticate (FittingNetworkNode node, FittingAuthenticationConfig fittingAuthenticationConfig);
        public abstract System.Threading.Tasks.Task<IGNAuthenticationResult> Authenticate (FittingNetworkNode node, FittingAuthenticationConfig fittingAuthenticationConfig, BleAuthenticationToken token);
        public abstract bool IsAvailable ();
        protected ILogger Logger { get; }

        protected FittingAuthenticatorBase (ILoggerFactory loggerFactory)
        {
            // A null factory falls back to NullLoggerFactory, so _loggerFactory is never null; the
            // device helper also passes it on.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            Logger = _loggerFactory.CreateLogger("FittingAuthenticator");
        }

        protected IBleDevice GetRemoteDeviceFromFittingNetworkNode(FittingNetworkNode node)
        {
            if (node.Address is BleNodeIdentifier bleNodeIdentifier)
            {
                // A device already attached to the identifier is returned as is, with no lookup.
                if (bleNodeIdentifier.Device != null)
                {
                    return bleNodeIdentifier.Device;
                }

                // Otherwise the address is resolved through the helper, and a failed lookup throws
                // instead of returning null.
                var cpdBleDevice = CPDHelpers.GetCpdBleDeviceFromAddress(node.Address);
                if (cpdBleDevice == null)
                    throw new InvalidOperationException("No BLE device found for node address");
                var deviceId = DeviceIdHelpers.CreateDeviceIdFromBleDevice(cpdBleDevice);
            
                //CpdBleDevice doesn't use the manager
                var device = new CpdBleDevice((IBleManager)null, cpdBleDevice, deviceId, _loggerFactory);
                // Changes the caller's node: its address now wraps the newly created device.
                node.Address = new CpdBleNodeIdentifier(device);
                return device;
            }
            // Reached for any address that is not a BleNodeIdentifier, including a null address.
            throw new InvalidOperationException("Invalid node address type");
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Subclasses override Dispose(bool) to release their resources; this base class holds
        /// nothing to release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
