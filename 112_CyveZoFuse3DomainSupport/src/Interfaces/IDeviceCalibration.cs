using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IDeviceCalibration
    {
        DeviceConfiguration DeviceConfig { get; set; }
        string MainPicturePath { get; set; }
        string DeviceImagePath { get; set; }
        string DeveloperCommonDeviceImagePath { get; set; }
        string DeveloperCommonBrandDeviceImagePath { get; set; }
        IUIDeviceImagePaths UIDeviceImagePaths { get; set; }
    }
}
