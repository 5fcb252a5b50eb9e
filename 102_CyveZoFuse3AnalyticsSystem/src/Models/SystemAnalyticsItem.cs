namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class SystemAnalyticsItem
    {
        public string? Name { get; set; }
        public object? Value { get; set; }
    }
}
