/*
 * Holds the optional tap-gesture counters recorded on the device.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesTappingOnDevice
    {
        TappingOnDevice? TappingOnDevice { get; set; }
    }
}
