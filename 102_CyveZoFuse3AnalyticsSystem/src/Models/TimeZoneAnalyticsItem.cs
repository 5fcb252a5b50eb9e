namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class TimeZoneAnalyticsItem
    {
        public string? Bias { get; set; }
        public string? Caption { get; set; }
    }
}
