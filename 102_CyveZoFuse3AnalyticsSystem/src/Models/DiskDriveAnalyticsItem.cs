namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class DiskDriveAnalyticsItem
    {
        public string? Caption { get; set; }
        public string? DeviceID { get; set; }
        public string? InterfaceType { get; set; }
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? Size { get; set; }
        public string? Status { get; set; }
    }
}
