/*
 * Gathers the inputs for a cloud certificate request from a device connected over BLE in service
 * mode. ReadBaseInfo checks the channel, protocol, device type, connection and node mode in that
 * order. It then reads the key version, key index, identifier and challenge over GATT and fills
 * the public properties. A failure part-way throws and leaves any values already read in place.
 */
using System;
using System.Linq;
using CyveZo.Hybrid.Dooku3.Controls.Shared;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    class CertificateRequestInfo : ICertificateRequestInfo
    {
        public byte[] CloudAesBaseKeyVersion { get; internal set; }
        public byte[] CloudKeyIndex { get; internal set; }
        public byte[] HiId { get; internal set; }
        public byte[] UnencryptedMsgByteLength { get; internal set; }
        public byte[] UnencryptedMsg { get; internal set; }

        public virtual void ReadBaseInfo(Channel channel, Blackboard blackboard)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.CurrentProtocol != Protocols.Ble)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);
            }

            var bleDevice = channel.Device as Ratatosk.Communication.IBluetoothLowEnergyDevice;
            if (bleDevice == null)
            {
                throw new BlackboardException("Protocol is Ble but Device is not a Ble!");
            }

            // A null node means nothing is connected on the channel's side.
            if (bleDevice.GetConnectedNode(channel.Side) == null)
            {
                throw new BlackboardException("Hi is not connected to side: " + channel.Side);
            }

            if (bleDevice.GetConnectedNode(channel.Side).Mode != Ratatosk.FittingNetworkNodeMode.Service)
            {
                throw new BlackboardException("Hi has to be in ServiceMode");
            }

            // The device id is required because it becomes the start of UnencryptedMsg.
            var deviceId = bleDevice.GetConnectedNode(channel.Side).DeviceId;
            if (deviceId == null)
            {
                throw new BlackboardException("Couldn't read DeviceId in ServiceMode");
            }

            // The requested lengths are 2, 2 and 20 bytes. A null result for any of these three
            // aborts with a BlackboardException.
            CloudAesBaseKeyVersion = OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, OsEventHandlerShared.DfuCommands.ReadCloudAesBaseKeyVersion, sizeof(short));
            if (CloudAesBaseKeyVersion == null)
            {
                throw new BlackboardException("Couldn't read CloudAesBaseKeyVersion in ServiceMode");
            }

            CloudKeyIndex = OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, OsEventHandlerShared.DfuCommands.ReadCloudKeyIndex, sizeof(short));
            if (CloudKeyIndex == null)
            {
                throw new BlackboardException("Couldn't read CloudKeyIndex in ServiceMode");
            }

            HiId = OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, OsEventHandlerShared.DfuCommands.ReadHiId, 20);
            if (HiId == null)
            {
                throw new BlackboardException("Couldn't read HiId in ServiceMode");
            }

            // A missing challenge does not fail the read. Sixteen bytes of 0xFF are used in its
            // place.
            var unencryptedMessage = OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, OsEventHandlerShared.DfuCommands.ReadChallenge, 16);
            if (unencryptedMessage == null)
            {
                unencryptedMessage = new byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
            }

            // The message is the device id followed by the 16-byte challenge, e.g. a 6-byte id
            // gives 22 bytes.
            UnencryptedMsg = deviceId.Concat(unencryptedMessage).ToArray();
            // The length is stored as two bytes in BitConverter's platform byte order, so 22 on a
            // little-endian machine becomes {22, 0}.
            UnencryptedMsgByteLength = BitConverter.GetBytes((ushort)UnencryptedMsg.Length);
        }
    }
}
