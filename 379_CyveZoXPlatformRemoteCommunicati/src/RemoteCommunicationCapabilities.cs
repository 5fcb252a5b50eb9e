/*
 * Records which protocol features are available once a protocol version has been agreed, as flags
 * that start false until the first update.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;

namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    /// <summary>
    /// Capabilities are set based on resolved protocol protocol version 
    /// </summary>
    internal sealed class RemoteCommunicationCapabilities : IRemoteCommunicationCapabilities
    {
        public bool IsInitialized { get; private set; }

        public bool IsBiModalSupported { get; private set; }
        public bool IsParallelOperationsSupported { get; private set; }
        public bool IsReceiverInfoPayloadSupported { get; private set; }
        public bool IsWriteBatchSupported { get; private set; }

        /// <summary>
        /// Each flag is a threshold test: version 9 enables bi-modal and receiver info but not
        /// write batch or parallel operations. Calling again recomputes every flag, so a lower
        /// version turns features back off.
        /// </summary>
        public void Update(int protocolVersion)
        {
            IsBiModalSupported               = protocolVersion >= 9;
            IsReceiverInfoPayloadSupported   = protocolVersion >= 8;
            IsInitialized                    = true;
            IsWriteBatchSupported            = protocolVersion >= 10;
            IsParallelOperationsSupported    = protocolVersion >= 11;
        }
    }
}
