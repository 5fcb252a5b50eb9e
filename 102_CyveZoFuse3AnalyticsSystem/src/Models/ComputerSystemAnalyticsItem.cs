namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class ComputerSystemAnalyticsItem
    {
        public string? DNSHostName { get; set; }
        public string? Manufacturer { get; set; }
        public string? Model { get; set; }
        public string? Name { get; set; }
        public string? SystemFamily { get; set; }
        public string? SystemSKUNumber { get; set; }
    }
}
