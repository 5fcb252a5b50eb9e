namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class NetworkAdapterAnalyticsItem
    {
        public string? AdapterType { get; set; }
        public string? MACAddress { get; set; }
        public string? Manufacturer { get; set; }
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? Speed { get; set; }
    }
}
