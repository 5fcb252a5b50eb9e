using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer
{
    /// <summary>
    /// An ACL packet taken from the load balancer, with the connection it belongs to.
    /// </summary>
    public class FetchedDataToSend
    {
        public FetchedDataToSend(ConnectionHandle connectionHandle, byte[] data)
        {
            ConnectionHandle = connectionHandle;
            Data = data;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public byte[] Data { get; }
    }
}
