namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class ProductAnalyticsItem
    {
        public string? Name { get; set; }
        public string? Version { get; set; }
    }
}
