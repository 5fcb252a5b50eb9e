/*
 * Exposes a platform device identity as the byte blob from ToBlob, computed once at construction.
 * A null identity throws immediately.
 */
using System;
using Nibelung.CPD.Device;
using IDeviceIdentity = CyveZo.XPlatform.Ble.Contracts.IDeviceIdentity;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble {
    internal class CpdDeviceIdentity : IDeviceIdentity {
        public CpdDeviceIdentity( DeviceIdentity deviceIdentity ) {
            if ( deviceIdentity == null ) {
                throw new ArgumentNullException( "deviceIdentity" );
            }
            this.Identity = deviceIdentity.ToBlob();
        }

        public byte[] Identity { get; }
    }
}
