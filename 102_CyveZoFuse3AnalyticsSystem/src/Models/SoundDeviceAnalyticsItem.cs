namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class SoundDeviceAnalyticsItem
    {
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? Status { get; set; }
    }
}
