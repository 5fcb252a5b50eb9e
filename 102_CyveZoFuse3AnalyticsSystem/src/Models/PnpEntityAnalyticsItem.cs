namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class PnpEntityAnalyticsItem
    {
        public string? Manufacturer { get; set; }
        public string? Name { get; set; }
        public string? PNPClass { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? Status { get; set; }
    }
}
