namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class NetworkAdapterConfigurationAnalyticsItem
    {
        public string? Description { get; set; }
        public string[]? IPAddress { get; set; }
        public string? MACAddress { get; set; }
    }
}
