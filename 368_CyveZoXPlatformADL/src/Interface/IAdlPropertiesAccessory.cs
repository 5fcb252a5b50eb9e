/*
 * Holds the accessory usage record and the bass state of a device.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesAccessory
    {
        Accessory? Accessory { get; set; }
        BassStates BassStates { get; set; }
    }
}
