/*
 * Groups a manufacturer, vendor ID and product ID as a value type.
 */
namespace CyveZo.Fuse2.UICommon
{
    public struct USBHardwareId
    {
        public string Manufacturer { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
    }
}
