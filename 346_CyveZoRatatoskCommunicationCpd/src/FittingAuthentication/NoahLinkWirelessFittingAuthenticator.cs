/*
 * Authenticates a wireless fitting node through the CPD stack. Each call builds a
 * GeneralAuthenticator from a hardware security module adapter over the CP device's HCI layer and
 * the node's remote device, and picks the service UUID from the node's mode. It then authenticates
 * either without a token or with a BLE token's base key and shared index, taking the mic options
 * from the fitting config. The raw result is wrapped in a GNAuthenticationResult, and the instance
 * owns the CP device it was given and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nibelung.CPD;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using CyveZo.Ratatosk.Communication.Cpd.Response;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.Cpd.FittingAuthentication
{
    /// <summary>
    /// Fitting authentication type for wireless BLE fitting.
    /// </summary>
    public sealed class NoahLinkWirelessFittingAuthenticator : FittingAuthenticatorBase
    {
        /// <summary>
        /// Guards Dispose so that the CP device is disposed at most once.
        /// </summary>
        private bool _disposed;
        private readonly ICPDevice _cpDevice;

        /// <inheritdoc />
        public override bool IsAvailable() => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoahLinkWirelessFittingAuthenticator"/> class using the specified logger factory and CP device.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="cpDevice">The CP device.</param>
        public NoahLinkWirelessFittingAuthenticator(ILoggerFactory loggerFactory, ICPDevice cpDevice)
            : base(loggerFactory)
        {
            _cpDevice = cpDevice ?? throw new ArgumentNullException(nameof(cpDevice));
        }

        /// <inheritdoc/>
        public override Task<IGNAuthenticationResult> Authenticate(FittingNetworkNode node, FittingAuthenticationConfig fittingAuthenticationConfig)
        {
            // Delegates with a null token, which selects the tokenless path below.
            return Authenticate(node, fittingAuthenticationConfig, null);
        }

        /// <inheritdoc/>
        public override async Task<IGNAuthenticationResult> Authenticate(FittingNetworkNode node, FittingAuthenticationConfig fittingAuthenticationConfig, BleAuthenticationToken token)
        {
            var remoteDevice = GetRemoteDeviceFromFittingNetworkNode(node);
            var serviceUuid = ServiceUuidHelper.GetServiceUuidFromMode(node.Mode);

            // A new authenticator and adapter are created for each call, and the using block
            // disposes the authenticator after the awaited result has been wrapped.
            using (var authenticator =
                new GeneralAuthenticator(GetHardwareSecurityModuleAdapter(_cpDevice), remoteDevice))
            {
                AuthenticationResult authResult;
                if (token == null)
                {
                    authResult = await authenticator.Authenticate(serviceUuid, true,
                            fittingAuthenticationConfig.DisableMic,
                            fittingAuthenticationConfig.EnableMicMonitor,
                            fittingAuthenticationConfig.EnableMicTestHook)
                        .ConfigureAwait(false);
                }
                else
                {
                    // ToArray copies the token's base key into a new array for this call.
                    authResult = await authenticator.Authenticate(
                        serviceUuid,
                        token.TokenBaseKey.ToArray(),
                        token.SharedIndex,
                        fittingAuthenticationConfig.DisableMic,
                        fittingAuthenticationConfig.EnableMicMonitor,
                        fittingAuthenticationConfig.EnableMicTestHook).ConfigureAwait(false);
                }

                return new GNAuthenticationResult(authResult);
            }
        }

        /// <summary>
        /// The cast in GetHciLayer gives null for a null HCI layer, and that null is turned into
        /// InvalidOperationException here. A layer of another type fails in the cast instead.
        /// </summary>
        public static IHardwareSecurityModuleAdapter GetHardwareSecurityModuleAdapter(ICPDevice cpDevice)
        {
            var hciLayer = GetHciLayer(cpDevice);
            return new HardwareSecurityModuleAdapter(hciLayer ?? throw new InvalidOperationException("Cannot retrieve IJalvivikHciLayer from a cpDevice"));
        }

        internal static Stack.IJalvivikHciLayer GetHciLayer(ICPDevice cpDevice)
        {
            // Both casts are direct, so a CP device that is not ICPDeviceEx throws
            // InvalidCastException.
            return (Stack.IJalvivikHciLayer)((global::Nibelung.CPD.Internal.ICPDeviceEx)cpDevice).GetByType<CyveZo.Nibelung.INibelungAbstractFactory>().HciLayer;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Disposing this authenticator also disposes the CP device passed to the constructor,
            // so callers must not use that device afterwards.
            _cpDevice.Dispose();
            _disposed = true;
        }
    }
}
