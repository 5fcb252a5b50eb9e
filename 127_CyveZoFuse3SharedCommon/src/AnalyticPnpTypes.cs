/*
 * Six category constants, each with a string value identical to its field name, for plain text
 * comparison.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class AnalyticPnpTypes
    {
        public const string Audio = "Audio";
        public const string Bluetooth = "Bluetooth";
        public const string Camera = "Camera";
        public const string DeviceClass = "DeviceClass";
        public const string Image = "Image";
        public const string Media = "Media";
    }
}
