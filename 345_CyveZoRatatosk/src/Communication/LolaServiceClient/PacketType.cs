namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System;

    /// <summary>
    /// The values sit in the top two bits of the first packet byte, matching the 0xC0 mask in
    /// Notification.Parse.
    /// </summary>
    [Flags]
    public enum PacketType : byte
    {
        /// <summary>
        /// No packet - should never be specified by application code
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Command start or single packet command
        /// </summary>
        Start = 0x40,
        /// <summary>
        /// Command continuation packet
        /// </summary>
        Continuation = 0x80
    }
}
