/*
 * Declares the security manager side of a connection: its bonding and encryption state,
 * capabilities and key size, bonding and encryption-refresh operations that return a device
 * identity, a security request event, and sending a pairing failure.
 */
using System;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.Communication.Base.SMP {
    public interface ISmpController : IController, IDisposable
    {
        event EventHandler<SecurityRequestEventArgs>            OnSecurityRequest;

        ConnectedDeviceIdentity ConnectedDeviceIdentity { get; }

        bool IsBonded { get; }
        bool IsEncrypted { get; }
        NibelungSecurityCapabilities Capabilities { get; }

        int KeySize { get; }

        ConnectedDeviceIdentity PerformBonding(PerformBondingParms parms);

        ConnectedDeviceIdentity RefreshEncryption(ConnectedDeviceIdentity cdi, Address fakeAddress);

        ConnectedDeviceIdentity BondWithKnownDevice(ConnectedDeviceIdentity selfCdi, LeKeyDistributionFormats keysToSend, LeKeyDistributionFormats keysToReceive, Address fakeAddress, bool firstTime, bool doStartEncryption, bool ptsTestMode);

        void SendPairingFailed( SmpErrorCode errorCode);
    }
}
