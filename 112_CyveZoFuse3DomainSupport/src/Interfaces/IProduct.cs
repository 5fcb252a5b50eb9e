using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IProduct : ISimpleProduct
    {
        DeviceConfiguration CurrentDeviceConfig { get; set; }
    }
}
