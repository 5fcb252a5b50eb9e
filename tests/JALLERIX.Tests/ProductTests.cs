using System.IO;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.BleIdentifier;
using Xunit;

namespace JALLERIX.Tests
{
    public class ProductTests
    {
        private static string Folder(string root, string name, params string[] files)
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            foreach (var file in files)
            {
                File.WriteAllText(Path.Combine(folder, file), string.Empty);
            }

            return folder;
        }

        [Fact]
        public void DeviceImagesComeFromTheCurrentCalibrationTheDeviceFolderBeforeTheCommonOnes()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            var common = Folder(root, "common", "Thumbnail.png", "Shell.png");
            var device = Folder(root, "device", "Shell.png");
            var product = new Product { AidType = FormFactor.InTheEar, CurrentDeviceConfig = DeviceConfiguration.RIE };
            product.DevicePowerLevels.Add(new DeviceCalibration { DeviceConfig = DeviceConfiguration.BTE, DeviceImagePath = Folder(root, "other", "Shell.png") });
            product.DevicePowerLevels.Add(new DeviceCalibration { DeviceConfig = DeviceConfiguration.RIE, DeveloperCommonDeviceImagePath = common, DeviceImagePath = device });

            var paths = (UIDeviceImagePaths)product.GetDeviceImagePaths();

            Assert.Equal(Path.Combine(common, "Thumbnail.png"), paths.ThumbnailPath);
            Assert.Equal(Path.Combine(device, "Shell.png"), paths.ShellPath);
        }
    }
}
