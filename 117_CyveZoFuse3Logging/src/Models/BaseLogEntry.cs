namespace CyveZo.Fuse3.Logging.Models
{
    /// <summary>
    /// The part every log entry shares: its message text.
    /// </summary>
    public class BaseLogEntry
    {
        public string Message { get; set; }

        public override bool Equals(object obj) => obj is BaseLogEntry other && Message == other.Message;

        public override int GetHashCode() => Message?.GetHashCode() ?? 0;
    }
}
