using System.Collections.Generic;

namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class AllSystemAnalytics
    {
        public IList<ComputerSystemAnalyticsItem>? ComputerSystemAnalyticsItems { get; set; }
        public IList<OperatingSystemAnalyticsItem>? OperatingSystemAnalyticsItems { get; set; }
        public IList<DiskDriveAnalyticsItem>? DiskDriveAnalyticsItems { get; set; }
        public IList<NetworkAdapterAnalyticsItem>? NetworkAdapterAnalyticsItems { get; set; }
        public IList<NetworkAdapterConfigurationAnalyticsItem>? NetworkAdapterConfigurationAnalyticsItems { get; set; }
        public LocationAnalyticsItem? LocationAnalyticsItem { get; set; }
        public IList<PnpEntityAnalyticsItem>? PnpEntityAnalyticsItems { get; set; }
        public IList<ProcessorAnalyticsItem>? ProcessorAnalyticsItems { get; set; }
        public IList<ProductAnalyticsItem>? ProductAnalyticsItems { get; set; }
        public IList<SoundDeviceAnalyticsItem>? SoundDeviceAnalyticsItems { get; set; }
        public IList<TimeZoneAnalyticsItem>? TimeZoneAnalyticsItems { get; set; }
        public IList<VideoControllerAnalyticsItem>? VideoControllerAnalyticsItems { get; set; }
        public IList<ScreenAnalyticsItem>? ScreenAnalyticsItems { get; set; }
    }
}
