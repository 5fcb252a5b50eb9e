using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer
{
    /// <summary>
    /// The load balancer's figures for one connection.
    /// </summary>
    public class ConnectEntryStats
    {
        public ConnectEntryStats(ConnectionHandle connectionHandle, int queueSize, long entriesSend, int buffersInUse, int buffersAllocated, bool isHighPriority)
        {
            ConnectionHandle = connectionHandle;
            QueueSize = queueSize;
            EntriesSend = entriesSend;
            BuffersInUse = buffersInUse;
            BuffersAllocated = buffersAllocated;
            IsHighPriority = isHighPriority;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public int QueueSize { get; }

        public long EntriesSend { get; }

        public int BuffersInUse { get; }

        public int BuffersAllocated { get; }

        public bool IsHighPriority { get; }

        public override string ToString() =>
            $"Connection Handle: {ConnectionHandle}, Queue: {QueueSize}, Sent: {EntriesSend}, Buffers: {BuffersInUse}/{BuffersAllocated}, High Priority: {IsHighPriority}";
    }
}
