/*
 * Property-only container for a device's pairing data: ModelName, SerialNumber, HIID, BTAddress,
 * EarSide, both Lea IDs, LastFittedID and DeviceID. It has no logic.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class CallanoPairingInfoModel
    {
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }  
        public string HIID { get; set; } 
        public string BTAddress { get; set; } 
        public EarSide EarSide { get; set; }
        public string LeaOwnID { get; set; }
        public string LeaOtherID { get; set; } 
        public uint LastFittedID { get; set; }
        public string DeviceID { get; set; } 
    }
}
