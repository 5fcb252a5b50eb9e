using System;

namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class VideoControllerAnalyticsItem
    {
        public string? AdapterDACType { get; set; }
        public string? AdapterRAM { get; set; }
        public DateTime DriverDate { get; set; }
        public string? DriverVersion { get; set; }
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? VideoModeDescription { get; set; }
        public string? VideoProcessor { get; set; }
    }
}
