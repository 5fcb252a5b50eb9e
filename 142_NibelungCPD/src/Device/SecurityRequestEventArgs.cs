/*
 * Passes a peer's security request to user code, with the requested capabilities and the device.
 * IsPairingSupported is the only settable member. The handler sets it to true to say that bonding
 * will be started, and SecurityManager reads it back after the handler returns to decide whether
 * to refuse the request.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [SuppressMessage("ReSharper", "InheritdocConsiderUsage")]
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
    public class SecurityRequestEventArgs : EventArgs
    {
        public bool IsPairingSupported { get; set; }
        public SecurityCapabilities AuthReq { get; }
        public IBleDevice Device { get; }

        public SecurityRequestEventArgs(SecurityCapabilities capabilities, bool isPairingSupported, IBleDevice device)
        {
            AuthReq = capabilities;
            IsPairingSupported = isPairingSupported;
            Device = device ?? throw new System.ArgumentNullException("device");
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"IsParingSupported: {IsPairingSupported}, AuthReq: {AuthReq} (device: {Device.Address})";
        }
    }
}
