/*
 * Direction-neutral counters for one audio or video stat snapshot. Publisher sent counts and
 * subscriber received counts share the same properties, and Timestamp holds epoch milliseconds.
 */
namespace CyveZo.Fuse3.OpenTok.Models;

public class Stats
{
    public long BytesSentReceived { get; set; }
    public long PacketsLost { get; set; }
    public long PacketsSentReceived { get; set; }
    public double Timestamp { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        return $@"{nameof(Timestamp)}: {Timestamp} | {nameof(BytesSentReceived)}: {BytesSentReceived} |{nameof(PacketsSentReceived)}: {PacketsSentReceived} | {nameof(PacketsLost)}: {PacketsLost}";
    }
}
