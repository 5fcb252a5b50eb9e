using System;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace Nibelung.CPD.Device
{
    /// <summary>
    /// Pairing, bonding and identity for one link.
    /// </summary>
    public interface ISecurityManager
    {
        /// <summary>
        /// Identity keys from bonding; these allow later reconnection.
        /// </summary>
        DeviceIdentity DeviceIdentity { get; }

        /// <summary>
        /// This event is fired when <c>SmpSecurityRequest</c> request is invoked on the remote device.
        /// </summary>
        event EventHandler<SecurityRequestEventArgs> OnSecurityRequest;

        /// <returns>The index of the first deviceIdentity in the array that was resolved, -1 if none</returns>
        Int32 ResolveDeviceIdentity(DeviceIdentity[] deviceIdentityList);

        /// <returns>The index of the first deviceIdentity in the array that was resolved, -1 if none</returns>
        Int32 ResolveDeviceIdentity(DeviceIdentity deviceIdentity);

        /// <summary>
        /// Bonds using the passcode given and returns the resulting identity.
        /// </summary>
        DeviceIdentity PerformBonding(String passcode);

        /// <summary>
        /// Forgets the stored identity.
        /// </summary>
        void ClearIdentity();

        /// <summary>
        /// True when the device matches an identity that is already known.
        /// </summary>
        Boolean IsKnown { get; }

        /// <summary>
        /// True once keys are stored.
        /// </summary>
        Boolean IsBonded { get; }
        /// <summary>
        /// True while the link is encrypted.
        /// </summary>
        Boolean IsEncrypted { get; }

        /// <summary>
        /// The pairing capabilities that are requested.
        /// </summary>
        SecurityCapabilities Capabilities { get; }

        /// <summary>
        /// Encryption key size in bytes.
        /// </summary>
        Int32 KeySize { get; }

        /// <summary>
        /// Enables the security debug mode.
        /// </summary>
        Boolean IsInDebugMode { get; set; }

        /// <summary>
        /// Selects Secure Connections instead of legacy pairing.
        /// </summary>
        Boolean UseSecureConnections { get; set; }

        /// <summary>
        /// The pairing method that was used.
        /// </summary>
        PairingMethod PairingMethod { get; }

        /// <summary>
        /// How the pairing was verified.
        /// </summary>
        PairingVerificationMethod PairingVerificationMethod { get; }
    }
}
