/*
 * Holds nullable sent-byte, sent-packet and lost-packet counts for a publisher's audio; a missing
 * count prints as empty text in ToString.
 */
namespace CyveZo.Fuse3.OpenTok.Models
{
    public class OpenTokPublisherAudioStats
    {
        public long? BytesSent { get; set; }
        public long? PacketsSent { get; set; }
        public long? PacketsLost { get; set; }

        public override string ToString()
        {
            return $"{nameof(BytesSent)}: {BytesSent} | " +
                   $"{nameof(PacketsSent)}: {PacketsSent} | " +
                   $"{nameof(PacketsLost)}: {PacketsLost}";
        }
    }
}
