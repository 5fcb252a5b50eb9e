/*
 * Immutable request for a direct BLE connection: a required device identity plus an optional side
 * and optional authentication token, validated in the constructor. Side and token are internal,
 * and ToString prints "<undefined>" for either when absent.
 */
namespace CyveZo.Ratatosk.Communication
{
    using System;

    public sealed class DirectConnectRequest
    {
        public DirectConnectRequest(BleDeviceIdentity deviceIdentity, Side? side = null, BleAuthenticationToken token = null)
        {
            DeviceIdentity = deviceIdentity ?? throw new ArgumentNullException(nameof(deviceIdentity));
            Token = token;
            // A request may name no side or a single side; Both throws ArgumentException, which
            // happens only after the identity null check has passed.
            if (side == CyveZo.Ratatosk.Side.Both)
            {
                throw new ArgumentException("Side cannot be Both");
            }
            Side = side;
        }

        public BleDeviceIdentity DeviceIdentity { get; }
        internal Side? Side { get; }
        internal BleAuthenticationToken Token { get; }

        public override string ToString()
        {
            return $"{nameof(DeviceIdentity)}: {DeviceIdentity}, " +
                   $"Side: {(Side.HasValue ? Side.ToString() : "<undefined>")}, " +
                   $"Token: {(Token?.ToString() ?? "<undefined>")}";
        }
    }
}
