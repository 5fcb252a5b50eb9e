/*
 * Declares the security manager. It covers Start and Stop, sending an SMP command either with a
 * typed response of a given opcode or with no response, resolving an address against a key, and
 * exposing a lock object for bonding.
 */
using System;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP
{
    public interface ISecurityManager : IDisposable
    {
        void Start();

        void Stop();

        T SendCommand<T>(ConnectionHandle connectionHandle,
            SmpOpcode opcode,
            byte[] data,
            SmpOpcode responseOpcode) where T : SmpResponseBase;

        void SendCommandNoResponse(ConnectionHandle connectionHandle,
            SmpOpcode opcode,
            byte[] data);

        bool TryResolveIdentity(global::Nibelung.Domain.Address address,
            byte[] irk);

        object GetBondingLock();
    }
}
