/*
 * Holds a connection's id, creation time and data string, and renders all three as one
 * pipe-separated name-value line.
 */
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models
{
    public class OpenTokConnection
    {
        public string ConnectionId { get; set; }
        public long CreationTime { get; set; }
        public string Data { get; set; }
        public override string ToString()
        {
            // Null values appear as empty text after their names, since string interpolation
            // prints null as nothing.
            return $"{nameof(ConnectionId)}: {ConnectionId} | " +
                   $"{nameof(CreationTime)}: {CreationTime} | " +
                   $"{nameof(Data)}: {Data}";
        }
    }
}
