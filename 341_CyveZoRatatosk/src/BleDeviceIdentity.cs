/*
 * Wraps an optional byte blob that identifies a BLE device, hashes it by content and prints it as
 * hex for logging.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    public class BleDeviceIdentity
    {
        public byte[] BleDeviceIdentityBlob { get; }

        #region Constructors

        public BleDeviceIdentity()
        { }

        public BleDeviceIdentity(IEnumerable<byte> bleDeviceIdentityBlob)
        {
            // ToArray makes a new array, so later changes to the caller's sequence don't alter
            // this identity; a null input leaves the blob null.
            this.BleDeviceIdentityBlob = bleDeviceIdentityBlob?.ToArray();
        }

        #endregion

        #region Overrides

        public override int GetHashCode()
        {
            // A null blob hashes to zero; otherwise the hash is computed from the bytes, not the
            // array reference.
            return this.BleDeviceIdentityBlob != null ? HashUtility.GetHashCodeOfByteArray(this.BleDeviceIdentityBlob) : 0;
        }

        public override string ToString()
        {
            var hexString = this.BleDeviceIdentityBlob == null ? null : StringExtentions.ToHexString(this.BleDeviceIdentityBlob);
            return "BleDeviceIdentityBlob: " + (hexString ?? "null");
        }

        #endregion
    }
}
