namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class ScreenAnalyticsItem
    {
        public int BitsPerPixel { get; set; }
        public string? DeviceName { get; set; }
        public uint DpiX { get; set; }
        public uint DpiY { get; set; }
        public int BoundsHeight { get; set; }
        public int BoundsWidth { get; set; }
        public int BoundsX { get; set; }
        public int BoundsY { get; set; }
        public bool IsPrimary { get; set; }
        public int WorkingAreaHeight { get; set; }
        public int WorkingAreaWidth { get; set; }
        public int WorkingAreaX { get; set; }
        public int WorkingAreaY { get; set; }
    }
}
