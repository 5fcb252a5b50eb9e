using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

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
        string SpecificationFilePath { get; set; }
        string DeveloperCommonSpecificationFilePath { get; set; }
        string DeveloperCommonBrandSpecificationFilePath { get; set; }
        string ExtendedBandwidthSpecFilePath { get; set; }
        ObjectName DeviceConfigShortName { get; set; }
        ObjectName DeviceConfigName { get; set; }
    }
}
