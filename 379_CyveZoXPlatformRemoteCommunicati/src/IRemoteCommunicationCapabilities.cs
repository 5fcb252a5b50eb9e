namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    /// <summary>
    /// What the agreed protocol version allows.
    /// </summary>
    public interface IRemoteCommunicationCapabilities
    {
        bool IsInitialized { get; }
        bool IsBiModalSupported { get; }
        bool IsParallelOperationsSupported { get; }
        bool IsReceiverInfoPayloadSupported { get; }
        bool IsWriteBatchSupported { get; }
    }
}
