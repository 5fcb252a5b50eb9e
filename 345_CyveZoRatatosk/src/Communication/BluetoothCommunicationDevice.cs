/*
 * Decides which BLE characteristics need encryption by checking their Uuid against one fixed set
 * of fitting and DFU characteristic Uuids. The characteristic and string overloads both reduce
 * their input to a Uuid and end in the same set lookup. The abstract device class declares, per
 * side, the low-level memory, identity, boot and certificate operations that concrete Bluetooth
 * devices must supply.
 */
using CyveZo.Ratatosk.Communication.Helpers;
using CyveZo.XPlatform;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication
{
    public class BleEncryptionHandler
    {
        /// <summary>
        /// Fixed at type load. A Uuid is treated as encrypted only if it appears here; everything
        /// else, including other service characteristics, counts as unencrypted.
        /// </summary>
        private static readonly HashSet<Uuid> EncryptedUuids = new HashSet<Uuid>
        {
            BleFitCharacteristics.NotifyUuid,
            BleFitCharacteristics.EventUuid,
            BleFitCharacteristics.CommandBufferUuid,
            BleFitCharacteristics.AssignUuid,
            BleFitCharacteristics.WriteLargeBufferUuid,
            BleDfuCharacteristics.DfuCertificateWriteUuid,
            BleDfuCharacteristics.DfuCommandUuid,
            BleDfuCharacteristics.DfuFlashWriteUuid,
        };

        [CLSCompliant(false)]
        public static bool IsCharacteristicEncrypted(IBleCharacteristic characteristic)
        {
            // A null characteristic gives false instead of throwing, so callers can pass
            // unresolved characteristics directly.
            return characteristic != null && IsCharacteristicEncrypted(characteristic.Uuid);
        }

        public static bool IsCharacteristicEncrypted(Uuid uuid)
        {
            return uuid != null && EncryptedUuids.Contains(uuid);
        }

        public static bool IsCharacteristicEncrypted(string uuidAsString)
        {
            Uuid uuid;
            // Any exception from resolving the string counts as "not encrypted". For example, a
            // malformed Uuid string returns false rather than propagating the error.
            try
            {
                uuid = UuidStore.Resolve(uuidAsString);
            }

            catch
            {
                return false;
            }

            return IsCharacteristicEncrypted(uuid);
        }
    }

    /// <summary>
    /// Memory access, boot and certificate operations all take a Side, so a concrete device
    /// addresses each side's instrument separately.
    /// </summary>
    public abstract class BluetoothCommunicationDevice : CommunicationDevice, ILolaEnabledDeviceExtension, IRptCommandEnabledDeviceExtension
    {
        #region ILolaEnabledDeviceExtension

        internal abstract byte[] DirectAccessRead(Side side, SpaceMarker space, int address, int length);

        internal abstract void DirectAccessWrite(Side side, SpaceMarker space, int address, byte[] data);

        public abstract byte[] GetDeviceId(Side side);

        internal abstract bool IsLolaBootEnabled(Side side);

        internal abstract LolaState GetLolaState(Side side);

        public abstract void InitializeLola(Side side);

        public abstract void UploadLolaCertificate(Side side, byte[] certificate);

        public abstract void SendRptCommand(Side side, byte[] data);

        internal abstract void LolaBoot(Side side, BootType bootType);

        internal abstract MemoryInfo GetLolaMemoryInfo(Side side, SpaceMarker spaceMarker);

        public abstract LolaInfo GetLolaInfo(Side side);

        public abstract LolaProtocolInfo GetLolaProtocolInfo(Side side);

        public abstract byte[] ReadLolaInfo(Side side, LolaInfoKind kind);
        #endregion
    }
}
