/*
 * Builds the data for a certificate request from the node that the channel's device has connected
 * on the channel's side. CertificateRequestInfo.ReadBaseInfo checks the channel, the device and
 * the node in a fixed order. It then reads Lola security values through the device's
 * ILolaEnabledDeviceExtension and assembles the unencrypted message and its length. Both public
 * methods of LolaCertificateHandler create a fresh CertificateRequestInfo and fill it this way, so
 * no state is shared between calls.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System.Linq;
    using CyveZo.Hybrid.Dooku3.Controls.Shared;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Communication;
    using CyveZo.Ratatosk.Product;

    public class CertificateRequestInfo: ICertificateRequestInfo
    {
        public byte[] CloudAesBaseKeyVersion { get; internal set; }
        public byte[] CloudKeyIndex { get; internal set; }
        public byte[] HiId { get; internal set; }
        public byte[] UnencryptedMsgByteLength { get; internal set; }
        public byte[] UnencryptedMsg { get; internal set; }

        /// <summary>
        /// Each check throws before any property is set. A null challenge throws only after the
        /// three key, index and HiId properties have been assigned, so a caught exception can leave
        /// a partly filled object.
        /// </summary>
        public void ReadBaseInfo(Channel channel, Blackboard blackboard)
        {
            if (channel == null)
                throw new System.ArgumentNullException("channel");

            // Only Ble channels pass. The device must then be both a Ble device and a Lola
            // extension, because the values are read through the extension.
            if (channel.CurrentProtocol != Protocols.Ble)
                throw new System.NotSupportedException(
                    string.Format("Unsupported protocol: {0}", channel.CurrentProtocol));

            var bleCommDevice = channel.Device as IBluetoothLowEnergyDevice;
            if (bleCommDevice == null)
                throw new BlackboardException("Protocol is Ble but Device is not a Ble");

            var ext = bleCommDevice as ILolaEnabledDeviceExtension;
            if (ext == null)
                throw new BlackboardException("Device is not a bluetooth communication device.");

            var node = bleCommDevice.GetConnectedNode(channel.Side);
            if (node == null)
                throw new BlackboardException(string.Format("Hi is not connected to side: {0}", channel.Side));

            var mode = node.Mode;

            // Service mode is the only mode rejected here; other modes, such as the Normal and Dfu
            // modes named in the next error text, continue.
            if (mode == FittingNetworkNodeMode.Service)
                throw new BlackboardException("Service mode not supported");

            // NotAvailable and Unknown are the only rejected states; any other Lola state
            // proceeds.
            if (node.LolaState == LolaState.NotAvailable || node.LolaState == LolaState.Unknown)
                throw new BlackboardException(string.Format("Bad Lola state: {0}", node.LolaState));

            var deviceId = node.DeviceId;
            if (deviceId == null)
                throw new BlackboardException("Couldn't read DeviceId in Normal/Dfu mode");

            // These three values are stored as returned, null included; only the challenge below
            // is null-checked.
            CloudAesBaseKeyVersion = ext.ReadLolaInfo(node.Side, LolaInfoKind.LolaSecurityCloudAesKey);
            CloudKeyIndex = ext.ReadLolaInfo(node.Side, LolaInfoKind.LolaSecurityCloudIndex);
            HiId = ext.ReadLolaInfo(node.Side, LolaInfoKind.LolaSecurityHiId);

            var challenge = ext.ReadLolaInfo(node.Side, LolaInfoKind.LolaSecurityChallenge);

            if (challenge == null)
                throw new BlackboardException(string.Format("Couldn't read challenge in {0}", mode));

            // The message is the device id followed directly by the challenge; for example, a
            // 6-byte id and a 16-byte challenge give 22 bytes.
            UnencryptedMsg = deviceId.Concat(challenge).ToArray();
            // The length is cast to ushort and converted to two bytes in the host's byte order, so
            // 22 becomes 16 00 on a little-endian machine; a message of 65536 bytes or more would
            // wrap.
            UnencryptedMsgByteLength = System.BitConverter.GetBytes((ushort) UnencryptedMsg.Length);
        }
    }


    public class LolaCertificateHandler : BlackboardComponent
    {
        /// <summary>
        /// Gets the in production certificate request info.
        /// </summary>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <returns>
        /// </returns>
        /// <exception cref="System.NotSupportedException">
        /// Unsupported protocol: {0}
        /// </exception>
        /// <exception cref="BlackboardException">
        /// Device is not a bluetooth communication device.
        /// or
        /// Bad Lola state: {0}
        /// </exception>
        public ICertificateRequestInfo GetInProductionCertificateRequestInfo(Channel channel)
        {
            var info = new CertificateRequestInfo();
            info.ReadBaseInfo(channel, Blackboard);
            return info;
        }

        /// <summary>
        /// Gets the in service certificate request info.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException">Unsupported protocol: {0}</exception>
        /// <exception cref="BlackboardException">
        /// Device is not a bluetooth communication device.
        /// or
        /// Bad Lola state: {0}
        /// </exception>
        public ICertificateRequestInfo GetInServiceCertificateRequestInfo(Channel channel)
        {
            // Runs the same steps as the production variant, so the result does not depend on
            // which of the two methods is called.
            var info = new CertificateRequestInfo();
            info.ReadBaseInfo(channel, Blackboard);
            return info;
        }
    }
}
