/*
 * Property-only result holding a device's HIID, BTAddress, PricePoint, SerialNumber and
 * FirmwareVersion strings.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public class DecryptDhrResponse
    {
        public string HIID { get; set; } 
        public string BTAddress { get; set; } 
        public string PricePoint { get; set; }
        public string SerialNumber { get; set; } 
        public string FirmwareVersion { get; set; }
    }
}
