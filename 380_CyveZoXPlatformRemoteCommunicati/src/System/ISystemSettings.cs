namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    using global::System;

    /// <summary>
    /// Settings of one side of the remote communication: message format and packet queue timing.
    /// </summary>
    public interface ISystemSettings
    {
        bool SerializerFormatIndented { get; }

        /// <summary>
        /// How often the packet queue is checked for packets waiting too long.
        /// </summary>
        TimeSpan PacketQueueCheckFrequency { get; }

        /// <summary>
        /// How long a packet may wait in the queue.
        /// </summary>
        TimeSpan PacketQueueTimeOut { get; }
    }
}
