/*
 * Declares the LE secure connection key steps: exposing the local public key, deriving a
 * Diffie-Hellman key from the peer's public key, authenticating against the slave's confirmation,
 * and generating a LongTermKey. It is disposable.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Nibelung.SMP
{
    internal interface ILeSecureConnector : IDisposable
    {
        IReadOnlyList<byte> GetPublicKey();

        byte[] ComputeDiffieHellmanKey(byte[] otherPublicKey);

        void AuthenticateLeSecureConnection(LeSecureConnectorDeviceProperties masterProps,
            LeSecureConnectorDeviceProperties slaveProps, byte[] slavePublicKey, byte[] slaveConfirmation);

        LongTermKey GenerateLongTermKey(LeSecureConnectorDeviceProperties masterProps,
            LeSecureConnectorDeviceProperties slaveProps, byte[] dhKey);
    }
}
