/*
 * Collects the byte arrays a certificate request needs from a Bluetooth LE hearing device that
 * supports LoLa. ReadBaseInfo checks the channel, the device and the connected node one step at a
 * time and throws at the first check that fails. It then reads the key version, key index, HiId
 * and challenge for the node's side and builds the message from the device id and the challenge.
 * LolaCertificateHandler creates a new CertificateRequestInfo on each call and returns it filled,
 * so no state is shared between requests.
 */
using System;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk;
using System.Linq;
using CyveZo.Hybrid.Dooku3.Controls.Shared;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// OS specific data to be dished out to the most highlevel Sale Certificate Command-object. Since all the serialization
    /// of the message has to take place, the CertificateCommand must get a couple of bytearrays.
    /// </summary>
    public class CertificateRequestInfo : ICertificateRequestInfo
    {
        /// <summary>
        /// c-side only
        /// </summary>
        public byte[] CloudAesBaseKeyVersion { get; internal set; }
        /// <summary>
        /// c-side only
        /// </summary>
        public byte[] CloudKeyIndex { get; internal set; }    
        /// <summary>
        /// Filled by ReadBaseInfo with raw bytes read from the device.
        /// </summary>
        public byte[] HiId { get; internal set; }
        public byte[] UnencryptedMsgByteLength { get; internal set; }
        public byte[] UnencryptedMsg { get; internal set; }

        public void ReadBaseInfo(Channel channel, Blackboard blackboard)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            else if (channel.CurrentProtocol != Protocols.HIBLE)
            {
                throw new NotSupportedException(string.Format("Unsupported protocol: {0}", channel.CurrentProtocol));
            }
            var bleDevice = channel.Device as IBluetoothLowEnergyDevice;
            if (bleDevice == null)
            {
                throw new BlackboardException("Protocol is Ble but Device is not a Ble");
            }
            var device = bleDevice as ILolaEnabledDeviceExtension;
            if (device == null)
            {
                throw new BlackboardException("Device is not a LoLa enabled device.");
            }

            // The node is looked up by the channel's side. If nothing is connected on that side
            // this returns null and the read fails here.
            FittingNetworkNode node = bleDevice.GetConnectedNode(channel.Side);

            if (node == null)
            {
                throw new BlackboardException(string.Format("Hi is not connected to side: {0}", channel.Side));
            }

            FittingNetworkNodeMode mode = node.Mode;
            // Service mode is refused; any other mode passes this check.
            if (mode == FittingNetworkNodeMode.Service)
            {
                throw new BlackboardException("Service mode not supported");
            }

            // Locked and Disabled LoLa states stop the read; every other state continues.
            if (node.LolaState == LolaState.Locked || node.LolaState == LolaState.Disabled)
            {
                throw new BlackboardException(string.Format("Bad Lola state: {0}", node.LolaState));
            }


            var deviceId = node.DeviceId;
            if (deviceId == null)
            {
                throw new BlackboardException("Couldn't read DeviceId in Normal/Dfu mode");
            }


            // These three reads are stored as returned, with no null check. Only the challenge
            // below must be present.
            CloudAesBaseKeyVersion = device.ReadLolaInfo(node.Side, LolaInfoKind.CloudAesBaseKeyVersion);
            CloudKeyIndex = device.ReadLolaInfo(node.Side, LolaInfoKind.CloudKeyIndex);
            HiId = device.ReadLolaInfo(node.Side, LolaInfoKind.HiId);

            var challenge = device.ReadLolaInfo(node.Side, LolaInfoKind.Challenge);
            if (challenge == null)
            {
                throw new BlackboardException(string.Format("Couldn't read challenge in {0}", mode));
            }

            // The plain message is the device id bytes followed by the challenge bytes. For
            // example, a 6-byte id and a 16-byte challenge give 22 bytes. The length field then
            // becomes the two bytes of ushort 22, in the platform's byte order. A total above
            // 65535 wraps under the ushort cast.
            this.UnencryptedMsg = deviceId.Concat(challenge).ToArray();
            this.UnencryptedMsgByteLength = BitConverter.GetBytes((ushort)this.UnencryptedMsg.Length);
        }
    }

    /// <summary>
    /// Although serialization takes place in a command, the Handler gets the job to know what to deliver
    /// </summary>
    public class LolaCertificateHandler : BlackboardComponent
    {
        /// <summary>
        /// No need for serialization afterwards, therefore no outobject
        /// </summary>
        public ICertificateRequestInfo GetInProductionCertificateRequestInfo(Channel channel)
        {
            // Each call reads fresh data over the channel. Exceptions thrown by ReadBaseInfo reach
            // the caller unchanged.
            CertificateRequestInfo requestInfo = new CertificateRequestInfo();
            requestInfo.ReadBaseInfo(channel, this.Blackboard);

            return requestInfo;
        }

        public ICertificateRequestInfo GetInServiceCertificateRequestInfo(Channel channel)
        {
            // Builds the request in exactly the same way as GetInProductionCertificateRequestInfo.
            CertificateRequestInfo requestInfo = new CertificateRequestInfo();
            requestInfo.ReadBaseInfo(channel, this.Blackboard);

            return requestInfo;
        }
    }
}
